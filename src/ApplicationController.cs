/*
 * Manages app-wide lifecycle behaviour: a single instance per scene, an idle frame-rate saver and
 * switching between foreground and background. On Android, OnApplicationPause hands an active
 * track recording to a native GPS service. On resume it asks that service for its points, which
 * return as a string to OnNativeLocationListPassedIn and are added to the track manager and saved.
 * On iOS, OniOSNativeEvent logs analytics sessions and, in the background, stops GPS and freezes
 * time unless a track is recording or location is being shared; in the foreground it restores
 * both. Update lowers the frame rate when the map is idle, and CheckForUserInputAndAdjustTimescale
 * raises it again on input.
 */
using System;
using UnityEngine;
using Ionic.Zip;
using SmartLocalization;
using AssemblyCSharp;
using BackgroundLocationService;
using MicroMsg.Sdk;
using JsonFx.Json;


public class ApplicationController : MonoBehaviour
{
	/// <summary>
	/// True while Update has dropped the frame rate to 15, and cleared when input restores 60.
	/// </summary>
	bool currentlySetToLowFPS = false;
	/// <summary>
	/// The Time.time of the latest touch, click or fly-through activity seen by the input check.
	/// Update compares against it to detect idleness.
	/// </summary>
	private float lastUserInputTime = 0f;

    private BackgroundLocationService.BgLocationService _IOSLocationService;

    /// <summary>
    /// These handles are set in Start and used by the pause, resume and callback methods. They stay
    /// null on a duplicate controller, because Start returns early there.
    /// </summary>
    private AndroidJavaClass gpsActivityJavaClass;
    private AndroidJavaObject unityContext;
	/// <summary>
	/// Recorded on pause, so that resuming asks the native side for points only when it was
	/// actually given a recording.
	/// </summary>
	private bool wasRecordingWhenPushedToBackground = false;


    [HideInInspector]
    public string iOSNativeVendorId = string.Empty;

    public bool lowerFramerateWhenIdle = true;
    public bool isAppInForeground = true;
    bool inAutoDisableGPSAfterTimeOutMode = false;
    private int ApplicationDisableGPSInBackgroundTimeOut = 30; // in seconds

    /// <summary>
    /// Holds Time.realtimeSinceStartup at the last entry into the background. That clock keeps
    /// counting while timeScale is 0, so the timeout in Update is measured in real seconds.
    /// </summary>
    float enteredBackgroundAtOffsetTime;

    FlyThroughController flyThroughController;

    /// <summary>
    /// Returns false whatever the argument is.
    /// </summary>
    public bool IsUnsupportedDevice(bool supportsiPhone4S)
	{
		return false;
	}

	/// <summary>
	/// Uses Unity's device unique identifier. iOSNativeVendorId is filled separately, by
	/// OniOSEventVendorId.
	/// </summary>
	public string GetVendorId()
	{
		string vendorId = string.Empty;
		vendorId = SystemInfo.deviceUniqueIdentifier;
		return vendorId;
	}

	
	public static ApplicationController instance
	{
		get
		{
			// The scene is searched only while no instance is cached. If no controller is found,
			// this logs a warning and returns null.
			if (_instance == null) 
			{
				_instance = FindObjectOfType(typeof(ApplicationController)) as ApplicationController;
				
				if (_instance == null) {
					Debug.Log("Warning: there should always be an instance of ApplicationController in the scene.");
				}
			}
			return _instance;
		}
	}

	public bool HasInternetConnection()
    {
        return MonoBehaviourSingleton<InternetChecker>.Instance.IsInternetAvailable;
    }
	
	void Awake () 
	{
        // A second controller destroys its parent object and disables itself, so it does no
        // further updates before the destruction takes effect at the end of the frame.
        if ( (instance != null) && (instance != this) ) 
		{
			Destroy(transform.parent.gameObject);

			enabled=false;
		}

		// Each surviving instance starts at 60 fps. Update and the input check later switch the
		// rate between 15 and 60.
		Application.targetFrameRate = 60;
	}

	protected static ApplicationController _instance = null;

    public void GetReadyForApplicationQuit()
    {
        // Stops pending Invoke calls, such as SetTimeScale0 and the repeating input check, along
        // with any running coroutines.
        CancelInvoke();
        StopAllCoroutines();
    }

	void Start()
	{
		// A duplicate skips the Android setup, because Awake is already destroying it.
		if(instance != null && instance != this )
		{
			return;
		}

		//http://answers.unity3d.com/questions/811447/androidjavaclass-means-system-exit-0-when-an-insta.html
		//Still needed for newer versions of unity that use their own attachment of threads
		AndroidJNI.AttachCurrentThread();

		// Gets the application context from the current Unity activity, plus a handle to the
		// native GPS handler class. Both are reused by every later native call.
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        unityContext = activity.Call<AndroidJavaObject>("getApplicationContext");
        gpsActivityJavaClass = new AndroidJavaClass("com.zalvelio.fatmapski.NativeBGGPSHandler");

		TouchScreenKeyboard.hideInput = true;

        Handheld.SetActivityIndicatorStyle( AndroidActivityIndicatorStyle.Small );
		
	}

    public void QuitApplication()
	{
        GetReadyForApplicationQuit();

        Time.timeScale = 0.1f;
       	Debug.Log("quitting"); 

        Debug.Log("out");
		Application.Quit();
	}
	
	
	/// <summary>
	/// Acts only in the map scene with Terrascope present. Pausing while recording starts the native
	/// service. Resuming asks it to send its points back, which arrive in
	/// OnNativeLocationListPassedIn.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
        if (UIMainController.instance.IsInMapScene() && Terrascope.Instance != null)
        {
            if (paused)
            {
                Debug.Log("unity: paused");
                //if we are already recording, we will pass over the recording to native
                wasRecordingWhenPushedToBackground = IsRecording();

                if (wasRecordingWhenPushedToBackground)
                {
                    triggerRecordingOnNativeSide();
                }
            }
            else
            {
                Debug.Log("unity: unpaused");

                //request the native side to pass back any data that was recorded in the background
                if (wasRecordingWhenPushedToBackground)
                {
                    gpsActivityJavaClass.CallStatic("onUnityRequestPassDataBackToUnity");
                }
            }
        }
	}

    private void triggerRecordingOnNativeSide()
    {
       
        Debug.Log("triggerRecordingOnNativeSide()");
        // The thresholds are recomputed before they are read, so the service gets values that
        // match the current track settings. The casts pass them to Java as doubles, alongside the
        // context.
        Terrascope.Instance.TrackManager.CalculateDisplacementThresholds();
        object[] parameters = new object[3] { unityContext, (double)Terrascope.Instance.TrackManager.latitudeDisplacementThreshold, (double)Terrascope.Instance.TrackManager.longitudeDisplacementThreshold };
        gpsActivityJavaClass.CallStatic("StartGPSService", parameters);
    }

    public void OnNativeLocationListPassedIn(string gpsPointsString)
    {
        Debug.Log("gpsPointsString: \n" + gpsPointsString);
        // The service is stopped as soon as the points arrive, even when the list is empty.
        gpsActivityJavaClass.CallStatic("StopGPSService");

        if (gpsPointsString == string.Empty)
        {
            return;
        }


        int countReceived = 0;

        bool areGPSPointsOnlineAndNotOffline = true;

        bool updateElevationsWhenAddingToTrackManager = Terrascope.Instance.TrackManager.UseSurface;
        // Points are separated by '$' and the fields within each point by '|'. Empty segments,
        // such as the one after a trailing '$', are skipped.
        string[] receivedGPSPoints = gpsPointsString.Split(new[] { "$"[0] });
        foreach (string receivedGPSPoint in receivedGPSPoints)
        {
            if (receivedGPSPoint.Length > 0)
            {
                countReceived++;
                string[] nativeStoredCoordinateParameters = receivedGPSPoint.Split(new[] { "|"[0] });
                // Each point needs at least five fields: latitude, longitude, accuracy, speed and
                // satellite time. For example, "46.5|7.9|5|0|1234" gives lat 46.5, lon 7.9,
                // accuracy 5 and time 1234. Points with fewer fields are dropped.
                if (nativeStoredCoordinateParameters.Length > 4)
                {
                    float lat = float.Parse(nativeStoredCoordinateParameters[0]);
                    float lon = float.Parse(nativeStoredCoordinateParameters[1]);
                    float acc = float.Parse(nativeStoredCoordinateParameters[2]);
                    float speed = float.Parse(nativeStoredCoordinateParameters[3]);
                    double satTime = double.Parse(nativeStoredCoordinateParameters[4]);

                    // Elevation updating follows the track manager's UseSurface setting read
                    // above, and every point is flagged as online.
                    PointData pointData = new PointData(0f, acc, lat, lon, satTime, areGPSPointsOnlineAndNotOffline, updateElevationsWhenAddingToTrackManager);
                    // AddPoint may refuse a point. Only accepted points are logged here, and
                    // SaveNewPoints after the loop saves them together.
                    if (Terrascope.Instance.TrackManager.AddPoint(pointData))
                    {
                        Debug.Log("NATIVE point time:" + pointData.Time.ToLongTimeString());
                    }
                }

            }
        }

        Terrascope.Instance.TrackManager.SaveNewPoints();
    }
	

	public void OniOSEventVendorId(string vendorId)
	{
		iOSNativeVendorId = vendorId;
	}
	
	public void OniOSNativeEvent(string message)
	{
		Debug.Log("Unity: Appcontroller: OniOSNativeEvent(),message:" + message);
        // Analytics sessions are logged before the scene check below, so they are recorded in
        // every scene, including the download scene.
        if (message == "iOSApplicationWillEnterForeground")
        {
            Debug.Log("Called SessionStart (iOSApplicationWillEnterForeground)");
            MonoBehaviourSingleton<AnalyticsController>.Instance.LogSessionStart();
        }
        else if (message == "iOSApplicationDidEnterBackground")
        {
            Debug.Log("Called SessionEnd (iOSApplicationDidEnterBackground)");
            MonoBehaviourSingleton<AnalyticsController>.Instance.LogSessionEnd();
            
        }

		if(UIMainController.instance.IsInDownloadDataScene())
		{
			return;
		}
		
		if(message == "iOSApplicationWillEnterForeground")
		{
			Debug.Log("unity: native switching to fg event received");

            //cancel GPS disabling
            this.CancelInvoke("SetTimeScale0");
            // Restores normal time, since SetTimeScale0 may already have set it to 0 one second
            // after the app entered the background.
            Time.timeScale = 1f;

            if (UIMainController.instance.IsInMapScene())
            {
                this.CancelInvoke("CheckForUserInputAndAdjustTimescale");
                // Cancelling first keeps a single repeating input check running, however many
                // foreground messages arrive.
                this.InvokeRepeating("CheckForUserInputAndAdjustTimescale", 0f, 0.001f);
            }

			inAutoDisableGPSAfterTimeOutMode = false;
			isAppInForeground = true;

            if (PubnubLocationSharingController.instance)
            {
                PubnubLocationSharingController.instance.OnApplicationEntersForeground();
            }

            // GPS restarts on entering the foreground only if the user has not switched it off in
            // the settings.
            if (!UserSettings.userToggledOffGPS)
            {
            	Debug.Log("unity: starting gps again");
            	if(Terrascope.Instance != null) { Terrascope.Instance.GpsDevice.StartReceiving(); }
			}
            else
            {
                Debug.Log("user disabled gps, not auto starting it on enter foreground");
            }
            if (TerrainFacade.Instance != null)
            {
                TerrainFacade.Instance.ReloadBigmapIfNeededOnSwitchToFG();
            }
		} else if(message == "iOSApplicationDidEnterBackground"){
			// Downloads are cancelled on entering the background, but only when a ModelDataManager
			// exists.
			if(MonoBehaviourSingleton<ModelDataManager>.HasInstance) {
				MonoBehaviourSingleton<ModelDataManager>.Instance.CancelDownloads();
			}
            enteredBackgroundAtOffsetTime = Time.realtimeSinceStartup;
            this.CancelInvoke("CheckForUserInputAndAdjustTimescale");

            if (PubnubLocationSharingController.instance)
            {
                PubnubLocationSharingController.instance.OnApplicationEntersBackground();
            }

			Debug.Log("unity: native switching to bg event received");

            

            // Low-power mode applies only when no track is recording and no location is being
            // published. Otherwise GPS keeps running in the background.
            if (!IsRecording())
			{
                if (!PubnubLocationSharingController.instance || (PubnubLocationSharingController.instance && !PubnubLocationSharingController.instance.IsPublishingRightNow()))
                {
                    Debug.Log("unity: user was not recording a track and not publishing location while pushed to bg, entering low power usage mode. GPS and app will be fully paused in " + ApplicationDisableGPSInBackgroundTimeOut + " seconds");
                    if (Terrascope.Instance != null) { Terrascope.Instance.GpsDevice.StopReceiving(); }
                    Input.location.Stop();

                    this.CancelInvoke("SetTimeScale0");
                    // Time is frozen one second later rather than at once. If the foreground
                    // message arrives first, it cancels this call.
                    this.Invoke("SetTimeScale0", 1f);
                }
			}
			
			isAppInForeground = false;
		}
		
	}

    /// <summary>
    /// False when the app doesn't use the people manager or Terrascope is missing.
    /// </summary>
    private static bool IsRecording()
    {
        return CurrentApplicationInfo.GetGO().usesPeopleManager ? (Terrascope.Instance != null && Terrascope.Instance.TrackManager.IsRecording) : false;
    }

    void SetTimeScale0()
    {
        Time.timeScale = 0f;
    }

    void StopGPS()
    {
        Debug.Log("in bg while user not recording track for " + ApplicationDisableGPSInBackgroundTimeOut + " seconds,StopGPS()");
        Terrascope.Instance.GpsDevice.StopReceiving();
    }

    /// <summary>
    /// Runs repeatedly while the app is in the map scene and in the foreground. Any touch, mouse
    /// press or running fly-through counts as input: it refreshes lastUserInputTime and restores 60
    /// fps if Update had lowered the rate.
    /// </summary>
    void CheckForUserInputAndAdjustTimescale()
    {
        if (!FlyThroughController.HasInstance)
        {
            return;
        }

        if (isAppInForeground)
        {
            if (!flyThroughController)
            {
                flyThroughController = FlyThroughController.instance; // NOTE: be wary of possible null references here.
            }

			if (Input.touchCount > 0 || Input.GetMouseButtonDown(0) || Input.GetMouseButton(0) || (flyThroughController != null && flyThroughController.GetIsInProgress()))
			{
				lastUserInputTime = Time.time;
				if(lowerFramerateWhenIdle && currentlySetToLowFPS)
				{
					Application.targetFrameRate = 60;
					currentlySetToLowFPS = false;
					Debug.Log("power saver: setting to high fps");
				}
			}
		}
	}

	void Update()
    {
        // Drops to 15 fps once the map scene is in the foreground, the camera is still and no
        // input has been seen for 5 seconds. For example, with the last input at 100 s, the switch
        // happens on the first frame after 105 s.
        if (UIMainController.instance.IsInMapScene() && isAppInForeground && lowerFramerateWhenIdle && !currentlySetToLowFPS && CameraController.instance != null && !CameraController.instance.IsMoving && Time.time > lastUserInputTime + 5f)
        {
                currentlySetToLowFPS = true;
                Application.targetFrameRate = 15;
                Debug.Log("power saver: user idle, setting to low fps");
        }

        // Stops GPS once the background timeout has passed in real time. For example, entering the
        // background at 200 s with the 30 s timeout stops GPS after 230 s.
        if (!isAppInForeground && inAutoDisableGPSAfterTimeOutMode && Time.realtimeSinceStartup > (enteredBackgroundAtOffsetTime + ApplicationDisableGPSInBackgroundTimeOut))
        {
            inAutoDisableGPSAfterTimeOutMode = false;
            StopGPS();
        }
        
        // While the app is in the background and nothing is being recorded or published, Unity's
        // location service is stopped again on each Update.
        if (!isAppInForeground && !IsRecording())
        {
            if (!PubnubLocationSharingController.instance || (PubnubLocationSharingController.instance && !PubnubLocationSharingController.instance.IsPublishingRightNow()))
            {
                Input.location.Stop();
            }
            
        }
	}
}
