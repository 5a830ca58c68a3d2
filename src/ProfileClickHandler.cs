/*
 * Asks the profile manager to display the assigned proxy's profile on press down, hiding the popup
 * first; a track alone does nothing.
 */
using UnityEngine;
using AssemblyCSharp;

public class ProfileClickHandler : MonoBehaviour
{
	public IManagedObjectUIProxy ManagedObject;
	public TrackManagedObject ManagedTrack;
	
	public void OnPress(bool down){
		if (down){
			if(ManagedObject != null){
				Terrascope.Instance.HidePopUp();
				Terrascope.Instance.ProfileManager.DisplayProfile(ManagedObject);
			}
		}
	}
}
