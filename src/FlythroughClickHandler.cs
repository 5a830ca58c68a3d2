/*
 * Starts a flythrough when its button is pressed down, hiding the popup first. An assigned proxy
 * supplies its default line, name, type name and selectable. Otherwise an assigned track supplies
 * its line, its track's name, the fixed type "Track" and itself. IsRecordingButton is passed
 * through unchanged as the first argument.
 */
using UnityEngine;
using AssemblyCSharp;

public class FlythroughClickHandler : MonoBehaviour
{
	public IManagedObjectUIProxy ManagedObject;
	public TrackManagedObject ManagedTrack;
	public bool IsRecordingButton;
	
	public void OnPress (bool down)
	{
		Debug.Log ("CLICKING FLYTHORUGH, isRecording: " + IsRecordingButton + "\tIsDown: " + down);
		if (down) {
			Debug.Log ("Clicked DOWN");
			// The proxy is checked before the track, so when both are assigned the proxy is used.
			if (ManagedObject != null) {
				Debug.Log ("Recording Piste");
				Terrascope.Instance.HidePopUp ();
				Terrascope.Instance.FlyThroughController.StartFlyThrough (IsRecordingButton, ManagedObject.GetDefaultLine (), ManagedObject.Name, ManagedObject.GetObjectTypeName(), ManagedObject.GetISelectable());
			} else if (ManagedTrack != null) {
				Debug.Log ("Recording Track");
				Terrascope.Instance.HidePopUp ();
				Terrascope.Instance.FlyThroughController.StartFlyThrough (IsRecordingButton, ManagedTrack.Line, ManagedTrack.Track.Name, "Track", ManagedTrack);
			} else {
				Debug.LogError ("No object is selected");
			}
		}
	}
}
