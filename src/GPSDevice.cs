using UnityEngine;
using System.Collections;
using AssemblyCSharp;
using System;

public class GPSDevice : MonoBehaviour, ILocationProvider 
{
    public WorldLocation Location { get; set; }
    public static string gpsError = string.Empty;
    private double previousLocationUpdateTimestamp = 0;
    private IUpdateableLocation locatedObject;
    private float previousLocationUpdateUnityTime = -2;
    private PointData gpsLocation;
    
    [HideInInspector]
    public bool enablingGPS;

    private Vector2 lastMove;

    public IUpdateableLocation LocatedObject 
    {
        get 
        {
            return this.locatedObject;
        }
    }

    public bool IsRunning 
    {
        get 
        {
            if (  (Terrascope.Instance.TestMode == true) || (UserSettings.GPSEnabled == true))
            {
                return true;
            }
            else 
            {
                return false;
            }
        }
    }

    public PointData GPSLocation
    {
        get { return gpsLocation; }
    }

    //ExGPS: each 'n' seconds the GPS will try to find a satellite
    public int InitialiseTimeOut = 20;

    //ExGPS: the GPS will ignore inacurate points. The phone wont update the actual position if the new GPS point is more inacurate.
    public float MinimumAccuracy = 5.0f;

    //ExGPS: GPS will update the point only if will move this amount of meters
    public float UpdateDistance = 10;


    // If accuracy is less than this value, use the point
    private float MinimumAccuracyForUsingPoint = 55; 

    // If accuracy is less than this value, use the point if sufficient time has passed since the last point was touched.
    private float MinimumAccuracyForUsingPointIfLongEnoughTimePassed = 100;

    // Rating offsets, just an indication of how the gps is currently performing. i.e. "Above Average Accuracy, etc.
    private float AverageAccuracyRatingOffset = 15;
    private float BarelyUsableAccuracyRatingOffset = 30;

    void Start ()
    {
        Debug.Log("MinimumAccuracyForUsingPoint:" + MinimumAccuracyForUsingPoint);
    }

    void Update ()
    {
        if (TerrainFacade.Instance == null)
        {
            return;
        }
        
        if (!TerrainFacade.Instance.IsHeightmapReady())
        {
            return;
        }

        UpdateLocation();

        if (LocatedObject != null && Location != null)
        {
            LocatedObject.UpdateLocation (Location);
        }
    }
  
    IEnumerator LocationInit()
    {
        while (this.enablingGPS)
        {
            yield return null;
        }
        
        gpsError = string.Empty;
        
        if (Input.location.status == LocationServiceStatus.Running)
        {
            Debug.Log("Skipping initalization");
            yield break;
        }
        
        // Flag that we are about to start
        this.enablingGPS = true;
        
        #if UNITY_ANDROID
        
        if (!Input.location.isEnabledByUser)
        {
            UserSettings.GPSEnabled = false;
            GpsError(LocalizationUtils.GPSServiceNotEnabledAndroidMessage);
            this.enablingGPS = false;
            yield break;
        }
        #endif
        
        Input.location.Start(MinimumAccuracy, UpdateDistance);

        
        // ExGPS uses the method: start->wait to see if were lucky->if not, stop and try later
        int timeLeft = InitialiseTimeOut;
        while (Input.location.status == LocationServiceStatus.Initializing && timeLeft > 0)
        {
            yield return new WaitForSeconds(1);
            timeLeft--;
        }
        
        if (timeLeft < 1)
        {
            GpsError(LocalizationUtils.GPSServiceInitializationTimedOutMessage + "\n" + LocalizationUtils.GPSServicePermissionsAndroidMessage);
            UserSettings.GPSEnabled = false;
            this.enablingGPS = false;
            yield break;
        }
        
        if (Input.location.status == LocationServiceStatus.Failed)
        {
            GpsError(LocalizationUtils.GPSServiceInitializationFailureMessage);
            UserSettings.GPSEnabled = false;
            this.enablingGPS = false;
            yield break;
        }
        else if (Input.location.status == LocationServiceStatus.Running)
        {
            // Access granted and location value could be retrieved
            UserSettings.GPSEnabled = true;
            Debug.Log("GPS initialized successfully! Location: " + Input.location.lastData.latitude + " " + Input.location.lastData.longitude + " " + Input.location.lastData.altitude + " " + Input.location.lastData.horizontalAccuracy + " " + Input.location.lastData.timestamp);
        }
        else if (Input.location.status == LocationServiceStatus.Stopped)
        {
            Debug.LogWarning("Someone else must have stopped the location services");
        }
        else
        {
            Debug.LogError("Unexpected code path");
        }
        
        this.enablingGPS = false;
    }
    
    public float GetMinimumAccuracyForUsingPoint()
    {
        return MinimumAccuracyForUsingPoint;
    }
    public float GetMinimumAccuracyForUsingPointIfLongEnoughTimePassed()
    {
        return MinimumAccuracyForUsingPointIfLongEnoughTimePassed;
    }
    public float GetAverageAccuracyRatingOffset()
    {
        return AverageAccuracyRatingOffset;
    }
    public float GetBarelyUsableAccuracyRatingOffset()
    {
        return BarelyUsableAccuracyRatingOffset;
    }

    public void StartReceiving()
    {
        Debug.Log("GPS: Starting...");
        StartCoroutine(LocationInit());
        this.previousLocationUpdateTimestamp = 0;
    }

    public void StopReceiving()
    {
        Debug.Log("GPS: Stopping...");
        Input.location.Stop();
        UserSettings.GPSEnabled = false;
        this.Location = null;
    }

    /* 
     * Simulate a person walking
     */
    public void SimulateMove(bool firstMove)
    {
        if (TerrainFacade.Instance == null)
        {
            return;
        }
        
        if (!TerrainFacade.Instance.IsHeightmapReady())
        {
            return;
        }
        
        if (firstMove)
        {
            lastMove = new Vector2 (0, 0);
            float x = UnityEngine.Random.Range (0f, 1000f);
            float y = UnityEngine.Random.Range (0f, 1000f);
            WorldPoint worldPoint = CoordinateGeometry.ModelToWorld(new Vector3(x, 0, y));
            SetLocation((float)worldPoint.Latitude, (float)worldPoint.Longitude);
        }
        else
        {
            float maxMoveToZ = +20;
            float maxMoveToZNegative = -maxMoveToZ;
            
            float maxMoveToX = +20;
            float maxMoveToXNegative = -maxMoveToX;
            
            float moveZ = UnityEngine.Random.Range (maxMoveToZNegative, maxMoveToZ);
            float moveX = UnityEngine.Random.Range (maxMoveToXNegative, maxMoveToX);
            
            lastMove = new Vector2 (lastMove.x + moveZ, lastMove.y + moveX);
            
            Vector3 lastPosition = CoordinateGeometry.WorldToModel(this.Location.Latitude, this.Location.Longitude, UseSurface());
            
            float newX = lastPosition.x + lastMove.x;
            float newZ = lastPosition.z + lastMove.y;
            
            WorldPoint worldPoint = CoordinateGeometry.ModelToWorld (new Vector3 (newX, 0, newZ));
            SetLocation((float)worldPoint.Latitude, (float)worldPoint.Longitude);
        }
    }
    

    /* Called to set the object that will be updated with the GPS location */
    public void SetLocationObject (IUpdateableLocation obj)
    {
        this.locatedObject = obj;
    }

    void GpsError (string error)
    {
        gpsError = error;
        Debug.LogWarning(error);
    }

    private static bool UseSurface()
    {
        return CurrentApplicationInfo.GetGO().usesTrackManager ? Terrascope.Instance.TrackManager.UseSurface : true;
    }

    private void UpdateLocation()
    {
        if (UserSettings.GPSEnabled == true && (Terrascope.Instance == null || Terrascope.Instance.TestMode == false))
        {
            if (Input.location.lastData.timestamp != this.previousLocationUpdateTimestamp)             // Prevent the same last lat+lon being re-set every frame
            {
                this.previousLocationUpdateTimestamp = Input.location.lastData.timestamp;
                gpsLocation = new PointData(Input.location.lastData, true, UseSurface());
                Location = new WorldLocation(Input.location.lastData);
            }
        }
        else
        {
            // Simulation mode or GPS failed
            if (Time.time > this.previousLocationUpdateUnityTime+2f)
            {
                this.previousLocationUpdateUnityTime = Time.time;
                if (Location == null && Terrascope.Instance.TestMode)
                {
                    MapMetaData metaData = Terrascope.Instance.TerrainManager.MapMetaData;
                    this.SetLocation((float)metaData.ProjectionOriginLatitude, (float)metaData.ProjectionOriginLongitude);
                }
            }
        }
    }
    
    private void SetLocation(float lat, float lon)
    {
        float alt = Terrascope.Instance.TerrainManager.GetAltitudeFromLatLon(lat, lon, UseSurface());
        Location = new WorldLocation(lat, lon);
        float horizontalAccuracy = UnityEngine.Random.Range (0f, 15f);
        gpsLocation = new PointData (lat, lon, alt, DateTime.Now, horizontalAccuracy, UseSurface());
    }
    
    private DateTime SecToDateTime(double seconds)
    {
        return new DateTime(1970, 1, 1).AddSeconds(seconds);
    }
}
