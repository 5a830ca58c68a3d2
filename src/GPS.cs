using System.Collections;
using System;

using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// A test MonoBehaviour that records device GPS fixes into a GPSTrack and stores it through dbGPS
/// when recording stops.
/// </summary>
public class GPS : MonoBehaviour {
	
	public GPSDatabase dbGPS; 
	private bool isRecording = false;
	private GPSTrack activeTrack; //If not null, tracking is in progres. 
	/// <summary>
	/// This counts down during init and is never reset, so a later init gets whatever time is left.
	/// </summary>
	public int secondsToWaitInit = 20; //Initialize GPS timeout in seconds  
	public string user = "BlahBlah"; //user name 
	
	//simple User interaction methods, should be replaced by API calls 
	public void StartRecording() { 
		Debug.Log("GPS: Starting..."); 
		
		if(Input.location.status!=LocationServiceStatus.Running){ 
			// The coroutine only starts the service; recording is marked active right away, so
			// points added before it reaches Running are rejected.
			StartCoroutine(LocationInit()); 
		} 
		
		//create a new track to save GPS data to, unless one is already being recorded 
		if (!isRecording || activeTrack == null) {
			activeTrack=StartNewTrack(); 
		}
		isRecording = true; 
	} 
	
	//stops Updating location and persists all points 
	public void StopRecording(){ 
		Debug.Log("GPS: Stopping..."); 
		isRecording = false; 
		// Stops the service even if it was started elsewhere.
		Input.location.Stop (); 
		// Add last point in time off GPS tracking: 
		if (activeTrack != null) {
			activeTrack.EndTime = DateTime.Now;
		}
		//save GPS data to local database
		PersistData();
	}
	
	//adds a checkpoint to be process later 
	public void AddPoint(){ 
		Debug.Log("GPS: adding new point..."); 
		//use GPS only when recording and GPS service is enabled 
		if(!isRecording ||Input.location.status != LocationServiceStatus.Running){ 
			Debug.Log("GPS: not recording. Cannot add point."); 
			return; 
		} 
		//get the data from GPS service 
		GPSWorldPoint wp =  new GPSWorldPoint (); 
		
		wp.latitude = Input.location.lastData.latitude; 
		wp.longitude = Input.location.lastData.longitude; 
		
		wp.altitude = Input.location.lastData.altitude;  
		wp.verticalAccuracy = Input.location.lastData.verticalAccuracy; 
		wp.horizontalAccuracy = Input.location.lastData.horizontalAccuracy; 
		// The Unity location timestamp is seconds since the Unix epoch.
		wp.time = secToDateTime( Input.location.lastData.timestamp ); 
		wp.isGPS = true; 
		wp.isGPSAltitude=true; 
		
		//convert wp to unityWP for visualization 
		GPSUnityPoint unityWP = wp.Convert();
		
		// Add to track: 
		activeTrack.WorldPoints.Add ( wp ); 
		activeTrack.UnityPoints.Add ( unityWP ); 
	} 
	
	//saves track to database. Should be replaced by API calls 
	public void PersistData(){ 
		//Make sure track exists and contains data 
		if(activeTrack == null||activeTrack.WorldPoints.Count == 0){ 
			return; 
		} 
		
		Debug.Log("GPS: Saving active track..."); 
		//save the track 
		dbGPS.PersistTrack(activeTrack); 
		//clear the track data 
		activeTrack = null; 
	} 
	
	//# Start GUI methods ************************************ 
	//Simple GUI for testing the GPS application 
	void OnGUI(){ 
		//buttons to control GPS service 
		if( GUI.Button( new Rect(5,300,100,30),"Start GPS")) 
		{ 
			StartRecording(); 
		} 
		if( GUI.Button(new Rect(5,335,100,30),"Stop GPS") ) 
		{ 
			StopRecording(); 
		} 
		if( GUI.Button(new Rect(5,370,100,30),"CheckPoint") ) 
		{ 
			//an example of 'point of interest in the real world' 
			AddPoint(); 
		} 
	} 
	//#End GUI methods 
	
	
	private GPSTrack StartNewTrack(){ 
		//a new track to gether data 
		GPSTrack track = new GPSTrack(); 
		//user who is currently using the track 
		track.Name = user; 
		//start time of the new track 
		track.StartTime = DateTime.Now; 
		return track; 
	} 
	
	//If application is running when the scene is loaded and 
	//when the object script is attached to is in it, 
	//we start GPS service...ASAP 
	void Start () { 
		// Recording starts as soon as the scene loads.
		StartRecording(); 
	} 

	void OnApplicationQuit(){ 
		//if it is too late to make the API call, we should 
		//persist data to databae. PersistData(); can be called from from StopRecording() 
		StopRecording(); 
	} 
	
	//Initialization process.Can be called whenever application is resumed or GPS service is turned back ON 
	IEnumerator LocationInit () { 
		//Will initialize only if GPS is enabled. 
		//Player settings or device settings may prohibit it 
		if(!Input.location.isEnabledByUser){ 
			isRecording = false; 
			Debug.LogWarning("GPS is not enabled"); 
			yield break; 
		} 
		Input.location.Start();// start GPS  
		// Wait until service initializes 
		while (Input.location.status == LocationServiceStatus.Initializing && secondsToWaitInit > 0) { 
			yield return new WaitForSeconds(1); 
			secondsToWaitInit--; 
		} 
		// Service did not initialize in  time 
		if (secondsToWaitInit < 1) { 
			isRecording = false; 
			Debug.LogWarning("GPS timed out. Cannot initialize..."); 
			yield break; 
		} 
		
		// Connection has failed, the most bad case..devices that do not have GPS service installed  
		if (Input.location.status == LocationServiceStatus.Failed) { 
			isRecording = false; 
			Debug.LogWarning("GPS cannot determine device location. Cannot initialize..."); 
			yield break; 
		} 
		
		//WE ARE GO FOR TAKEOFF 
		//Request successful
		Debug.Log( "GPS initialized successfully! " 
		          + "Location: " 
		          + Input.location.lastData.latitude + " " + Input.location.lastData.longitude + " " + Input.location.lastData.altitude + " " 
		          + Input.location.lastData.horizontalAccuracy + " " + Input.location.lastData.timestamp); 
	} 
	
	//CONVERTION HELPERS
	DateTime secToDateTime(double seconds){ 
		// For example, 86400 seconds becomes 2 January 1970. DateTimeKind is unspecified, while
		// the track times use DateTime.Now, which is local time.
		return new DateTime(1970, 1, 1).AddSeconds( seconds ); 
	} 
	
}
