/*
 * Refreshes the attached UILabel every frame with a location's latitude, longitude and abbreviated
 * altitude, once a location has been supplied through SetLocation.
 */
using UnityEngine;
using AssemblyCSharp;

public class PositionLabelUpdater : MonoBehaviour {
	
	private UILabel label;
	private WorldLocation location;
	
	void Start () {
		label = this.GetComponent<UILabel>();
	}
	
	void Update () {
		// Until SetLocation is called, the label keeps its existing text.
		if (location != null) {
			label.text = (location.DisplayLatitude) + "  " +  (location.DisplayLongitude) + " \n " + LocalizationUtils.LabelAltitudeAbbr(location.DisplayAltitude);
		}
	}
	
	public void SetLocation(WorldLocation worldLocation) {
		location = worldLocation;
	}
	
}
