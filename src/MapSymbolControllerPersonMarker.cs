using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// Swaps a friend's pin to faded materials when their location updates stop arriving, and back when
/// they resume.
/// </summary>
public class MapSymbolControllerPersonMarker : MonoBehaviour {

	public Renderer markerPinRenderer;

	[HideInInspector]
	public bool usingFadedMaterial=false;

	[HideInInspector]
	public Person myPerson;

	/// <summary>
	/// The guard keeps the status label update and material swap to one run per change of state.
	/// </summary>
	public void SetFadedMaterial()
	{
		if (!usingFadedMaterial)
		{
			Debug.Log("SetFadedMaterial(),myPerson.matFadedNormal:"+myPerson.matFadedNormal);
			MenuControllerLocationSharingMenu.instance.UpdateFriendStatusLabelOnLocationStatusUpdate(myPerson);
			
			//change the material
			usingFadedMaterial = true;

			if (myPerson.Highlighted)
			{
				markerPinRenderer.material = myPerson.matFadedSelected;
			}
			else
			{
				markerPinRenderer.material = myPerson.matFadedNormal;
			}
		}		
	}

	public void SetNotFadedMaterial()
	{
		if (usingFadedMaterial)
		{
			usingFadedMaterial = false;

			MenuControllerLocationSharingMenu.instance.UpdateFriendStatusLabelOnLocationStatusUpdate(myPerson);

			Debug.Log("SetNotFadedMaterial()");
			if (myPerson.Highlighted)
			{
				markerPinRenderer.material = myPerson.matSelected;
			}
			else
			{
				markerPinRenderer.material = myPerson.matNormal;
			}
		}
	}


	/// <summary>
	/// Waits two broadcast intervals plus half a second, e.g. 5 s interval gives 10.5 s, so one
	/// late update does not fade the pin.
	/// </summary>
	public void TriggerDisplayFadedState()
	{
		//we need to do it this way in case OnTriggerEnter happens again before the time is up.
		CancelInvoke("DisplayFadedState");

		//we wait here in case we want to revert to non faded material if we got TriggerOnEnter again
		Invoke("DisplayFadedState", PubnubLocationSharingController.instance.broadcastingInterval*2f + 0.5f);
		
	}


	/// <summary>
	/// Never fades the user's own marker; fades only when no position update came within two
	/// broadcast intervals.
	/// </summary>
	void DisplayFadedState()
	{
		if(!myPerson.isMe && !usingFadedMaterial)
		{
			if (Time.time > myPerson.lastMarkerPosUpdatedTime + PubnubLocationSharingController.instance.broadcastingInterval*2f)
			{
				SetFadedMaterial();
			}
			else
			{
				SetNotFadedMaterial();
			}
		}
	}
}
