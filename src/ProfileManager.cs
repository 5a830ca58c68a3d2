
/*
 * Shows and hides an elevation profile for either a UI-proxied object or a track. It draws the
 * profile widget, highlights the object, and slides in the map summary panel. HideProfile closes
 * both panels, but only when both are showing, and then clears the highlight.
 */
using AssemblyCSharp;

using Vectrosity;


using UnityEngine;


public class ProfileManager : MonoBehaviour
{
	
	#region Members

	private IManagedObjectUIProxy managedObject;
	private TrackManagedObject managedTrack;

	private GameObject profileGraphics;
	private GameObject profileLabels;

	public Material GradientMaterial;

	public bool UseSegmentation = false;
	public float InterpolationResolution = 2f;
	public float ProfileResolution = 10f;
	public float MovingAverageSampleLength = 20f;
	public float InflectionPointThreshold = 20f;
	public float MeanGradientChangeThreshold = 5f;
	
	public bool UseColour = true;
	public float Alpha = 0.8f;
	
#endregion

	private void Start()
	{
		// Hides the widget on scene start if it already exists, so no profile is visible until
		// DisplayProfile is called.
		if (MenuControllerProfileWidgetDisplayMenu.instance != null)
		{
			MenuControllerProfileWidgetDisplayMenu.instance.Hide();
		}
	}
	
	private void Update() { }

	public void DisplayProfile(IManagedObjectUIProxy mo)
	{
		// Stored so HideProfile can later clear its highlight; the track overload stores into a
		// separate field.
		managedObject = mo;

		// Assumes the widget instance exists; unlike Start and HideProfile, neither overload
		// checks it for null.
		MenuControllerProfileWidgetDisplayMenu.instance.Draw(managedObject);

		managedObject.GetISelectable().Highlight(true);

		FMMapUIController.instance.mapSummary_Profile.Format(Vector3.zero, managedObject);
		FMMapUIController.instance.mapSummary_Profile.ScrollInFromTop(true);

	}

	public void DisplayProfile(TrackManagedObject trackManagedObject)
	{
		managedTrack = trackManagedObject;

		MenuControllerProfileWidgetDisplayMenu.instance.Draw(managedTrack);

		managedTrack.Highlight(true);

		FMMapUIController.instance.mapSummary_Profile.Format(Vector3.zero, managedTrack);
		FMMapUIController.instance.mapSummary_Profile.ScrollInFromTop(true);

	}

	/// <summary>
	/// Returns true only if both panels were showing and were closed. The highlight is cleared
	/// either way.
	/// </summary>
	public bool HideProfile()
	{
		bool hideProfileOnExit = false;
		
		if(MenuControllerProfileWidgetDisplayMenu.instance							!= null &&
		   MenuControllerProfileWidgetDisplayMenu.instance.IsShowing() == true	&&
		   FMMapUIController.instance.mapSummary_Profile.IsShowing() == true)
		{
			hideProfileOnExit = true;
			FMMapUIController.instance.mapSummary_Profile.ScrollOutAndHide();
			MenuControllerProfileWidgetDisplayMenu.instance.Hide();
		}
		
		// When both fields are set, only managedObject is unhighlighted; nothing here resets
		// either field.
		if(managedObject != null) { managedObject.GetISelectable().Highlight(false); }
		else if(managedTrack != null) { managedTrack.Highlight(false); }

		return hideProfileOnExit;
	}

}
