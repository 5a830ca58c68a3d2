/*
 * Moves the camera to the device's GPS position when the button is clicked. GPSLocate starts the
 * GPS device and shows a waiting message while it is enabling. It then waits up to one extra frame
 * for a location and either shows an error popup or calls GoToSelectedPersonLocation. That method
 * checks the position against the terrain and glides the camera to a viewpoint looking at it.
 */
using UnityEngine;
using System.Collections;
using AssemblyCSharp;

public class LocationButtonHandler : MonoBehaviour 
{
	public float moveTime = 1f;
	public float viewDistance = 2000f;
	private float viewAngle = 28f;
	
	void OnClick()
	{
        StartCoroutine(GPSLocate());
	}

    private IEnumerator GPSLocate()
    {
        Terrascope.Instance.GpsDevice.StartReceiving();

        if (!Terrascope.Instance.GpsDevice.IsRunning || Terrascope.Instance.GpsDevice.Location == null)
        {
			Debug.LogWarning("Locate button: GPS is not running");
            // Shown under the key "gps" so it can be closed once the enabling loop ends.
            MonoBehaviourSingleton<UIStatusMessageController>.Instance.ShowMessage("gps",LocalizationUtils.GPSWaitingForSignalErrorMessageText, true);
        }
		Debug.Log("GPSDevice.gpsError: " + GPSDevice.gpsError);

        // Polls once per frame until the device finishes enabling.
        while (Terrascope.Instance.GpsDevice.enablingGPS)
            yield return null;

        MonoBehaviourSingleton<UIStatusMessageController>.Instance.CloseMessage("gps");

        if (Terrascope.Instance.GpsDevice.Location == null)
        {
            yield return null;
			Debug.LogWarning("Waiting one frame to get location");
            if (Terrascope.Instance.GpsDevice.Location == null)
            {
                Debug.LogError("Location not set yet");
            }
        }

        if (!Terrascope.Instance.GpsDevice.IsRunning || Terrascope.Instance.GpsDevice.Location == null)
        {
			Debug.Log("GPSDevice.gpsError: " + GPSDevice.gpsError);

			// A specific error text from the device is preferred over the generic not-running
			// message.
			if (GPSDevice.gpsError.Length > 0)
			{
				MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.GPSServiceInitializationErrorTitle, GPSDevice.gpsError);
			}
			else
			{
            	MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.GPSServiceInitializationErrorTitle, LocalizationUtils.GPSNotRunningErrorMessageText);
			} 
			yield break;
        }

        GoToSelectedPersonLocation();
    }
	
	public void GoToSelectedPersonLocation()
	{
		if (Terrascope.Instance.GpsDevice != null && Terrascope.Instance.GpsDevice.Location != null)
		{
            Vector3 gpsLocation = Terrascope.Instance.GpsDevice.Location.ModelLocation;
			// A position outside the inner terrain only produces a popup; the camera does not
			// move.
			if (!Terrascope.Instance.TerrainManager.IsInInnerTerrain(gpsLocation.x, gpsLocation.z))
			{
				Debug.LogWarning("Location button: Gps coordinates are not in the terrain bounds");
				MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.GPSOutsideMapErrorMessageTitle, LocalizationUtils.GPSOutsideMapErrorMessageText);
				
				return;
			}
		}
		
		MenuControllerCenterPopup.instance.Hide();

	    WorldLocation loc = Terrascope.Instance.GpsDevice.Location;
	    Vector3 position = loc.ModelLocation;
	    Vector3 gpsPointNormal = Terrascope.Instance.TerrainManager.GetNormal(position.x, position.z, false);

	    Vector3 newCameraLocation = position + (gpsPointNormal * viewDistance);

	    // With y cleared, this is the horizontal direction the terrain normal leans toward, so the
	    // camera ends up on the side the slope faces.
	    Vector3 earthCenterToNewCam = newCameraLocation - position;
	    earthCenterToNewCam.y = 0.0f;

		// Pitches that heading up by viewAngle. The sign is forced, so a negative setting still
		// gives a view looking down at the point.
		Quaternion newCameraAngle = Quaternion.LookRotation(earthCenterToNewCam) * Quaternion.Euler(-Mathf.Abs(viewAngle), 0, 0);

		// The camera ends up viewDistance from the point, raised 28 degrees above horizontal.
		// LerpTo then moves it there over moveTime while aiming at the point.
		newCameraLocation = (newCameraAngle * (Vector3.forward * viewDistance)) + position;
		
		CameraController.instance.LerpTo(newCameraLocation, position, moveTime);
	}
}
