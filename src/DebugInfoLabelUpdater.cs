/*
 * Shows a debug label whose text is rebuilt every updateInterval seconds from an averaged frame
 * rate, the pointer location set through SetLocation, the GPS service status and accuracy, and in
 * test mode the vendor id. It only runs while Terrascope reports ShowDebugInfo. Otherwise it
 * blanks the label each frame and leaves its counters paused. Test mode also forces the FPS part
 * on and colours the GPS parts green, yellow or red.
 */
using UnityEngine;
using AssemblyCSharp;

public class DebugInfoLabelUpdater : MonoBehaviour
{
	private float fps;

	public float Fps
	{
		get { return fps; }
	}
	
	public bool showFPS = true;
	public bool showDetailedGPSInfo = true;
	public float updateInterval = 0.5f;

	private float accum;
	private int frames;
	private float timeleft;

	private UILabel label;
    private WorldLocation location;
	
	private bool locationServicesRunning;
	
	// Color tags
	private string labelColorDefault = "[666666]";
	private string labelColorGPStatusGreen = "[00FF00]";
	private string labelColorGPStatusYellow = "[FFFF00]";
	private string labelColorGPStatusRed = "[FF0000]";
	/// <summary>
	/// Read lazily from the GPS device; 0 means it has not been read yet.
	/// </summary>
	private float averageAccuracyRatingOffset;
	private float barelyUsableAccuracyRatingOffset;

	void Start()
	{
		label = GetComponent<UILabel>();

		timeleft = updateInterval;
		
		if (!showFPS && Terrascope.Instance && Terrascope.Instance.TestMode)
		{
			showFPS = true;
		}
	}

	void Update()
	{
		if (Terrascope.Instance && Terrascope.Instance.ShowDebugInfo)
		{
			// Checked every frame as well, so switching test mode on after Start still turns the
			// FPS part on.
			if (!showFPS && Terrascope.Instance.TestMode)
			{
				showFPS = true;
			}

			// Retried every frame while the offset is still 0.
			if (averageAccuracyRatingOffset == 0.0f)
			{
				averageAccuracyRatingOffset = Terrascope.Instance.GpsDevice.GetAverageAccuracyRatingOffset();
				barelyUsableAccuracyRatingOffset = Terrascope.Instance.GpsDevice.GetBarelyUsableAccuracyRatingOffset();
			}

			timeleft -= Time.deltaTime;
			// Sums timeScale-scaled instantaneous rates. At a steady 60 fps with timeScale 1,
			// about 30 frames pass in 0.5 s, giving accum 1800 and fps 1800 / 30 = 60.
			accum += Time.timeScale / Time.deltaTime;
			++frames;
		
			// Interval ended - update lable and start new interval 
			if (timeleft <= 0.0)
			{
				string labelString = string.Empty;
				labelString = labelColorDefault;

				if (showFPS)
				{
					fps = accum / frames;
					labelString = labelColorDefault + string.Format("{0:F2} FPS", fps);
				}

				// Location
				if (location != null)
				{
					if (showFPS)
					{
						labelString = labelString + "  |  ";
					}

					// Without FPS, the pointer is shown only when the crosshair is enabled; the
					// separator above appears only with FPS.
					if (showFPS || UserSettings.CrosshairEnabled)
					{
						labelString = labelString + string.Format("Pointer:  {0}  {1}  {2}", location.DisplayAltitude, location.DisplayLatitude, location.DisplayLongitude);
					}

					// GPS status
					if (Input.location.status == LocationServiceStatus.Running)
						locationServicesRunning = true;
					else
						locationServicesRunning = false;

					if (Terrascope.Instance.TestMode)
					{
						if (locationServicesRunning)
						{
							labelString = labelString + labelColorGPStatusGreen;
						}
						else
						{
							labelString = labelString + labelColorGPStatusRed;
						}
					}
					
					if (showDetailedGPSInfo)
					{
						labelString = labelString + "  |  Location service status:" + Input.location.status;
						
						if (locationServicesRunning)
						{
							// Colorize accuracy text
							float locationAccuracy = Input.location.lastData.horizontalAccuracy;
							if (Terrascope.Instance.TestMode)
							{
								// Lower horizontal accuracy is better. Values at or below the
								// average offset are green, values up to the barely usable offset
								// are yellow, and anything beyond that is red.
								if (locationAccuracy <= averageAccuracyRatingOffset)
								{
									labelString = labelString + labelColorGPStatusGreen;
								}
								else if (locationAccuracy <= barelyUsableAccuracyRatingOffset)
								{
									labelString = labelString + labelColorGPStatusYellow;
								}
								else
								{
									labelString = labelString + labelColorGPStatusRed;
								}
							}

							labelString = labelString + " accuracy: " + Input.location.lastData.horizontalAccuracy + labelColorDefault;
						}
					}
				}

				if (Terrascope.Instance.TestMode)
				{
					// Vendor id for looking up device logs
					labelString = labelString + "id:" + ApplicationController.instance.GetVendorId();
				}

				timeleft = updateInterval;
				label.text = labelString;
				// Resetting here starts a fresh averaging window for the next label update.
				accum = 0.0f;
				frames = 0;
			}
		}
		else
		{
			label.text = string.Empty;
		}
	}

	public void SetLocation(WorldLocation worldLocation)
	{
		location = worldLocation;
	}
}
