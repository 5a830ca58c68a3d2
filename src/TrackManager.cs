/*
 * Tracks recorded and stored GPS routes: loads tracks from a local SQL store into line objects
 * keyed by track id, records a new track from the GPS device, and syncs tracks with Parse. Start
 * creates the data access for the current area and the shared line renderer, and LoadAllTracks
 * loads nothing until that has happened; BuildObjects then creates the dictionary, loads the
 * tracks and starts the Parse sync. While recording, Update calls UpdateLocation, which samples a
 * point every UpdateInterval seconds and writes new points to the store in batches. The track
 * being recorded sits under key 0 in ManagedTracks once it has two points, and StopRecording
 * removes it.
 */
#define DALVOLIX_DEV

using AssemblyCSharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parse;
using UnityEngine;

public class TrackManager : MonoBehaviour, IObjectManager, IMapDataLoader
{

	/// <summary>
	/// Created in Start for the current area; several methods check it for null because it stays
	/// null until then.
	/// </summary>
	private SimpleSqlDataAccess simpleSqlDataAccess;
	
	public Material LineMaterial;

	/// <summary>
	/// One renderer shared by every TrackManagedObject, the recording track included.
	/// </summary>
	private GenericLineRenderer lineRenderer;

	private bool isRecording;

	private TrackManagedObject currentTrack;

	/// <summary>
	/// Keyed by track id, with key 0 kept for the track being recorded. BuildObjects replaces it
	/// with a new empty dictionary.
	/// </summary>
	public Dictionary<long, TrackManagedObject> ManagedTracks;

	/// <summary>
	/// Both thresholds are in degrees, derived from displacementThreshold (meters) by
	/// CalculateDisplacementThresholds.
	/// </summary>
	public float latitudeDisplacementThreshold;

	public float longitudeDisplacementThreshold;

	/// <summary>
	/// Last accepted point; AddPoint measures a new sample's displacement from it.
	/// </summary>
	private PointData lastPoint;

	/// <summary>
	/// Adds up frame time between samples; AddPoint resets it to zero whether or not the point is
	/// kept.
	/// </summary>
	private float elapsedTime;

	/// <summary>
	/// Outside test mode, samples whose HorizontalAccuracy is above this value are rejected.
	/// </summary>
	private float minimumAccuracy = 50.0f;


	public bool IsRecording {
		get { return isRecording; }
	}

	public TrackManagedObject CurrentTrack {
		get { return currentTrack; }
	}
	
	/// <summary>
	/// Linear scan that also counts the recording track under key 0.
	/// </summary>
	public bool IsAnyTrackEnabled
	{
		get
		{
			foreach (TrackManagedObject trackManagedObject in ManagedTracks.Values)
			{
				if (trackManagedObject.Enabled)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Applies to every managed track, including the one being recorded.
	/// </summary>
	public void ShowTracks(bool show)
	{
		foreach (TrackManagedObject trackManagedObject in ManagedTracks.Values)
		{
			trackManagedObject.Enabled = show;
		}
	}

	[HideInInspector]
	public long idOfLastSavedTrack;

	public float UpdateInterval = 2f;
	private float displacementThreshold = 5f;//in meters

	public bool Highlighting = true;
	public bool PopUpsEnabled = true;

	/// <summary>
	/// When true, the track row is created as recording starts and points are appended in batches;
	/// when false, the whole track is written once by SaveTrack.
	/// </summary>
	private bool continuousSaveMode = true;
	private float saveIntervalSeconds = 10f;

	private float lineThickness = 0.002f;

	public bool UseSurface = true;

	private const string popUpPrefabResourcePath = "Prefabs/UI/PopUps/Track PopUp";

	public const float kGradientSampleLength = 30;

	private DateTime lastSaved;

	/// <summary>
	/// Store id of the row created by StartNewTrack in continuous save mode.
	/// </summary>
	private long currentTrackId;

	/// <summary>
	/// Index of the last point written to the store; -1 means none yet.
	/// </summary>
	private int lastSavedIndex;


	private bool highlightingEnabled;
	public bool HighlightingEnabled
	{
		get { return highlightingEnabled; }
	}

	private bool popUpInfoEnabled = true;
	public bool PopUpInfoEnabled
	{
		get { return popUpInfoEnabled; }
	}

	private TrackPopUp popUp;
	/// <summary>
	/// Fetched lazily and stays null while pop-ups are disabled, since CreateReusablePopUp then
	/// assigns nothing.
	/// </summary>
	public IPopUp PopUp
	{
		get
		{
			if (popUp == null)
			{
				CreateReusablePopUp();
			}
			return popUp;
		}
	}

	public bool NeedsHeightmapData
	{
		get
		{
			return true;
		}
	}

	#region IMapDataLoader
	public void ReadData(AssetManager assetManager)
	{
		//nothing to be done
	}
	public void BuildObjects()
	{
		ManagedTracks = new Dictionary<long, TrackManagedObject>();
		LoadAllTracks(true);
		highlightingEnabled = Highlighting;
		CalculateDisplacementThresholds();
	}
	#endregion

	/// <summary>
	/// The component removes itself when the application config does not use tracks, so the data
	/// access and renderer are never created.
	/// </summary>
	void Start()
	{
		if (!CurrentApplicationInfo.GetGO().usesTrackManager)
		{
			DestroyImmediate(this);
			return;
		}
		
		simpleSqlDataAccess = new SimpleSqlDataAccess(FPManager.Instance.CurrentArea.Id);
		
		lineRenderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("Tracks", LineMaterial, null);
	}

	void Update()
	{
		// Copied from the public flags every frame, so setting only the private field would be
		// undone; EnableHighlighting sets both for that reason.
		highlightingEnabled = Highlighting;
		popUpInfoEnabled = PopUpsEnabled;

		if (popUp != null && !popUpInfoEnabled)
		{
			popUp.Hide();
		}

		if (isRecording)
		{
			if (ApplicationController.instance.isAppInForeground)
			{
				UpdateLocation();
			}
		}
	}

	/// <summary>
	/// A track wins only if it is within the threshold and strictly closer than the best so far.
	/// Example: threshold 10, tracks at 8 and 5 give the one at 5; a later track at exactly 5 does
	/// not replace it.
	/// </summary>
	public bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject selectedObject)
	{
		selectedObject = null;
		bool isAnySelected = false;
		float selectedDistance = thresholdDistance;
		
		foreach (var managedTrack in ManagedTracks)
		{
			float distanceFromObject;

			if (managedTrack.Value.IsWithinDistance(target, thresholdDistance, out distanceFromObject)
			    && distanceFromObject < selectedDistance)
			{
				isAnySelected = true;
				selectedObject = managedTrack.Value;
				selectedDistance = distanceFromObject;
			}
		}

		return isAnySelected;
	}

	public void EnableHighlighting(bool on)
	{
		Highlighting = on;
		highlightingEnabled = on;
	}

	public void HighlightObject(string name, bool on)
	{
		TrackManagedObject track = GetTrackByName(name);
		if (track != null)
		{
			track.Highlight(on);
		}
	}

	public String GetFolder(ISelectableObject iSelectableObject)
	{
		return string.Empty;
	}

	#region Public Methods

	/// <summary>
	/// ValidateUnityPoints runs before lines are built. LoadLine uses Dictionary.Add, which throws
	/// on a duplicate id, so calling this again needs UnloadAllTracks first, as
	/// GetUserTracksFromParseCo does.
	/// </summary>
	public void LoadAllTracks(bool syncToParse)
	{
		if (simpleSqlDataAccess != null)
		{
			List<TrackData> gpsTracks = simpleSqlDataAccess.GetAllTracks(true);
            
			simpleSqlDataAccess.ValidateUnityPoints(gpsTracks, UseSurface);
			foreach (TrackData track in gpsTracks)
			{			
				LoadLine(track);
			}
			if (syncToParse)
			{
				StartCoroutine(SyncUserTracksToParse());
			}
			
		}
	}

	/// <summary>
	/// Runs in three passes: uploads every track with neither a Parse object id nor an uploaded
	/// flag, checks that none is still pending, and only then deletes local copies flagged as
	/// uploaded but lacking an object id before pulling the user's tracks from Parse. A single
	/// pending track skips the deletion and download.
	/// </summary>
	public IEnumerator SyncUserTracksToParse()
	{
		List<TrackData> gpsTracks = simpleSqlDataAccess.GetAllTracks(true);
		foreach (TrackData gpsTrack in gpsTracks)
		{
			if (string.IsNullOrEmpty(gpsTrack.ParseObjectId) && !UserSettings.GetTrackUploaded(gpsTrack.Name))
			{
				yield return StartCoroutine(FPManager.Instance.SendUserTrackToParseCo(gpsTrack.Name, gpsTrack.GenerateGPX1_1(), FPManager.Instance.CurrentArea, gpsTrack.Id));
			}
		}

		bool allTrackUploaded = true;
		foreach (TrackData gpsTrack in gpsTracks)
		{
			if (string.IsNullOrEmpty(gpsTrack.ParseObjectId) && !UserSettings.GetTrackUploaded(gpsTrack.Name))
			{
				allTrackUploaded = false;
				break;
			}
		}
		
		if (allTrackUploaded && ParseUser.CurrentUser != null)
		{
			foreach (TrackData track in gpsTracks)
			{
				if (string.IsNullOrEmpty(track.ParseObjectId) && UserSettings.GetTrackUploaded(track.Name))
				{
					simpleSqlDataAccess.DeleteTrack(track.Id);
				}
			}
			GetUserTracksFromParse(ParseUser.CurrentUser.ObjectId, FPManager.Instance.CurrentArea.Id, gpsTracks);
		}

	}


	public void LoadTrack(long id, bool activate)
	{
		if (simpleSqlDataAccess != null)
		{
			TrackData track = simpleSqlDataAccess.GetTrack(id);
			if (track != null)
			{
				LoadLine(track, activate);
			}
		}
	}

	public void UnloadAllTracks()
	{
		// Each track is disabled before the dictionary is cleared, so its line is hidden rather
		// than left on screen.
		for (int i=0; i<ManagedTracks.Count; i++)
		{
			TrackManagedObject track = ManagedTracks.Values.ElementAt(i);
			track.Enabled = false;
			track = null;

		}
		ManagedTracks.Clear();
	}
	
	/// <summary>
	/// An id that is not loaded is ignored.
	/// </summary>
	public void UnloadTrack(long id)
	{
		//removing any track previously loaded with that id
		if (ManagedTracks.ContainsKey(id))
		{
			TrackManagedObject track = ManagedTracks[id];
			track.Enabled = false;
			track = null;
			ManagedTracks.Remove(id);
		}
	}

	/// <summary>
	/// Returns -1 when there is no recording or it has fewer than two points; otherwise the id from
	/// the store.
	/// </summary>
	public long SaveTrack(string name)
	{
		long id = -1;
		if (currentTrack != null && currentTrack.Track.Points.Count > 1)
		{
			currentTrack.Track.Name = name;
			currentTrack.Track.AreaId = FPManager.Instance.CurrentArea.Id;
			currentTrack.Track.EndTime = DateTime.Now;
			id = PersistTrack(currentTrack.Track);
		}
		return id;
	}

	public long PersistTrack(TrackData trackData)
	{
		return simpleSqlDataAccess.PersistTrack(trackData);
	}

	/// <summary>
	/// The track is unloaded from the map, marked deleted in the store, and its Parse object id is
	/// passed on for remote deletion.
	/// </summary>
	public void DeleteTrack(long id)
	{
		UnloadTrack(id);
		if (simpleSqlDataAccess != null)
		{
			TrackData userTrackData = simpleSqlDataAccess.GetTrack(id);
			simpleSqlDataAccess.MarkTrackAsDeleted(id);
			FPManager.Instance.DeleteUserTrackFromParse(userTrackData.ParseObjectId, id);
		}
	}	
	
	public string GetName()
	{
		// Example: with last id 7 the label is built for 8.
		long newId = simpleSqlDataAccess.GetLastTrackId() + 1;
		return LocalizationUtils.LabelRecordingMyTrack(newId);
	}

	/// <summary>
	/// Appends an increasing counter until the name is free. Example: if "Walk" and "Walk (1)"
	/// exist, the result is "Walk (2)".
	/// </summary>
	public string GetValidName(string name)
	{
		if (IsValidName(name))
		{
			return name;
		}

		int i = 1;
		string validName = name + " (" + i + ")";

		while(!IsValidName(validName))
		{
			i++;
			validName = name + " (" + i + ")";
		}
		return validName;
	}

	public bool IsValidName(string name)
	{
		return !simpleSqlDataAccess.TrackNameExists (name);
	}

	public TrackManagedObject GetTrackByName(string name)
	{
		TrackManagedObject track = null;
		foreach (TrackManagedObject t in ManagedTracks.Values)
		{
			if (t.Track.Name == name)
			{
				track = t;
				break;
			}
		}
		return track;
	}

	public TrackManagedObject GetTrackById(long id)
	{
		TrackManagedObject track = null;
		foreach (TrackManagedObject t in ManagedTracks.Values)
		{
			if (t.Track.Id == id)
			{
				track = t;
				break;
			}
		}
		return track;
	}



	public TrackManagedObject GetCurrentTrack()
	{
		return currentTrack;
	}


	/// <summary>
	/// The recording track is added first and then skipped in the loop by its id of 0, so it
	/// appears only once.
	/// </summary>
	public List<TrackManagedObject> GetAllTracks()
	{
		List<TrackManagedObject> tracks = new List<TrackManagedObject>();
		if (currentTrack != null)
		{
			tracks.Add(currentTrack);
		}
		foreach (TrackManagedObject t in ManagedTracks.Values)
		{
			if (t.Track.Id != 0) // 0 = current track
			{
				tracks.Add(t);
			}
		}
		return tracks;
	}

	/// <summary>
	/// Start recording a new track
	/// </summary>
	public bool StartRecording()
	{
		Debug.Log("StartRecording()");
		if (Terrascope.Instance.GpsDevice.IsRunning)
		{
			isRecording = true;
			StartNewTrack();
		}
		return isRecording;
	}

	public void PauseRecording()
	{
		Debug.Log("PauseRecording()");
		isRecording = false;
	}

	/// <summary>
	/// Keeps appending to the same current track; no new track or row is created.
	/// </summary>
	public void ResumeRecording()
	{
		Debug.Log("ResumeRecording()");
		if (Terrascope.Instance.GpsDevice.IsRunning)
		{
			isRecording = true;
		}
	}

	/// <summary>
	/// StopRecording removes key 0 first; in continuous mode the row created at the start is then
	/// unloaded and deleted from the store.
	/// </summary>
	public void DiscardRecording()
	{
		StopRecording();
		if (continuousSaveMode)
		{
			UnloadTrack(currentTrackId);
			if (simpleSqlDataAccess != null)
			{
				simpleSqlDataAccess.DeleteTrack(currentTrackId);
			}
		}

		MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("TrackDiscarded", null);
	}

	/// <summary>
	/// Needs at least two points. In continuous mode the unsaved points are flushed and the
	/// existing row renamed; otherwise the whole track is written now. After the Parse upload,
	/// StopRecording removes key 0 and LoadTrack reloads the track from the store under its real id
	/// and shows it.
	/// </summary>
	public void SaveRecording(string name)
	{
		Debug.Log("SaveRecording(), name: " + name);

		if (currentTrack.Track.Points.Count < 2)
		{
			Debug.Log("Error: There should be at aleast 2 points to save a track");
			return;
		}

		if (continuousSaveMode)
		{
			SaveNewPoints();
			currentTrack.Track.Name = name;
			simpleSqlDataAccess.UpdateTrackName(currentTrackId, name);
		}
		else
		{
			currentTrackId = SaveTrack(name);
		}

		idOfLastSavedTrack = currentTrackId;

		Debug.Log("Saving Track. To Parse now " + Time.time);
		
		FPManager.Instance.SendUserTrackToParse(currentTrack.Track.Name, currentTrack.Track.GenerateGPX1_1(), currentTrackId);


		StopRecording();

		LoadTrack(currentTrackId, true);
		MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("TrackRecordSave", null);
	}

	/// <summary>
	/// Clears the recording state and removes the key 0 entry, so a later recording can add it
	/// again.
	/// </summary>
	public void StopRecording()
	{
		isRecording = false;
		UnloadTrack(0); //unloads current track
		currentTrack = null;
	}

	public void UpdateTrackParseObjectId(long trackId, string parseObjectId, long updatedAt)
	{
		simpleSqlDataAccess.UpdateTrackParseObjectId(trackId, parseObjectId, updatedAt);
	}

	public void GetUserTracksFromParse(string userId, string areaId, List<TrackData> gpsTracksLocal)
	{
		Debug.Log("Getting user tracks from Parse. ");
		StartCoroutine(GetUserTracksFromParseCo(userId, areaId, gpsTracksLocal));
	}

	/// <summary>
	/// For each remote track of this user and area: with no local track holding its object id it is
	/// imported; if the remote copy is newer its name and deleted flag overwrite the local row; if
	/// the local copy is newer it is pushed to Parse. Any import or local update reloads all
	/// tracks.
	/// </summary>
	IEnumerator GetUserTracksFromParseCo(string userId, string areaId, List<TrackData> gpsTracksLocal)
	{
		CoroutineResult<bool> success = new CoroutineResult<bool>();
		List<TrackData> trackData = new List<TrackData>();

		// Request user tracks from parse.
		List<ParseObject> parseTrackData = new List<ParseObject>();
		ParseQuery<ParseObject> task = ParseObject.GetQuery("UserTrack")
			.WhereMatches("User", ParseUser.CurrentUser.ObjectId)
			.WhereMatches("Area", areaId)
			;

		yield return StartCoroutine(ParseUtils.ExecuteQuery(this, task, "GetUserTracksFromParseCo",success, parseTrackData));

		if (success.val)
		{
			bool requireReload = false;
			bool allTracksLoaded = true;

			foreach (ParseObject userTrack in parseTrackData)
			{
				TrackData track = gpsTracksLocal.Find((TrackData trc)=>{return trc.ParseObjectId == userTrack.ObjectId;});

				if (track == null)
				{
					requireReload = true;
					bool result = true;
					yield return ImportTrack(areaId, userTrack, (bool value)=>{result = value;});
					if (!result)
					{
						allTracksLoaded = false;
					}
				}
				else
				{
					// A missing UpdatedAt gives the default DateTime, whose tick count is 0, so
					// any stored local timestamp counts as newer.
					DateTime parseTrackUpdateAt = userTrack.UpdatedAt.GetValueOrDefault ();
					if (parseTrackUpdateAt.Ticks > track.UpdatedAt)
					{
						requireReload = true;

						string name = string.Empty;
						userTrack.TryGetValue("Name", out name);
						bool deleted = false;
						userTrack.TryGetValue("Deleted", out deleted);

						simpleSqlDataAccess.UpdateTrack(track.Id, userTrack.ObjectId, name, parseTrackUpdateAt.Ticks, deleted);
					}
					else if (parseTrackUpdateAt.Ticks < track.UpdatedAt)
					{
						yield return StartCoroutine (FPManager.Instance.UpdateUserTrackOnParseCo (track));
					}
				}                
			}            

			if (requireReload)
			{
				UnloadAllTracks ();
				LoadAllTracks (false);
			}
		}
		yield break;
    }

	/// <summary>
	/// Downloads the GPX file only when its URL ends in ".gpx". A download error reports false and
	/// stores nothing; no file or a failed TrackData build still stores a TrackData carrying the
	/// Parse name, deleted flag, area and timestamps.
	/// </summary>
	IEnumerator ImportTrack(string AreaId, ParseObject userTrack, System.Action<bool> result)
	{
		TrackData trackData = null;
		ParseFile gpxFile = null;
		userTrack.TryGetValue("GPXFile", out gpxFile);

		if (gpxFile != null && System.IO.Path.GetExtension(gpxFile.Url.AbsoluteUri) == ".gpx")
		{
			WWW www = new WWW(gpxFile.Url.AbsoluteUri);
			yield return www;

			if (!string.IsNullOrEmpty (www.error))
			{
				Debug.LogError("GPX FILE ERROR: " + www.error);
				result(false);
				yield break;
			}

			{
				GPX1_1.gpxType g = XmlSerialization.Deserialize<GPX1_1.gpxType>(www.text, null, null);
				try
				{
					trackData = new TrackData(g);
				} 
				catch (Exception e)
				{
					Debug.LogError(e.Message);
				}
			}
		}

		if (trackData == null)
		{
			trackData = new TrackData ();
		}

		bool deleted = false;
		userTrack.TryGetValue("Deleted", out deleted);
        
		string trackName = string.Empty;
		userTrack.TryGetValue("Name", out trackName);
		trackData.Deleted = deleted;
		trackData.AreaId = AreaId;
		trackData.ParseObjectId = userTrack.ObjectId;
		trackData.UpdatedAt = userTrack.UpdatedAt.GetValueOrDefault ().Ticks;
		trackData.Name = trackName;

		long trackId = Terrascope.Instance.TrackManager.PersistTrack(trackData);
		trackData.Id = trackId;
		result(true);

	}

	/// <summary>
	/// Tracks with fewer than two points or marked deleted are never added; loaded tracks stay
	/// hidden unless show is true.
	/// </summary>
	private void LoadLine(TrackData track, bool show = false)
	{
		if (track.Points.Count > 1 && !track.Deleted)
		{
			TrackManagedObject trackManagedObject = new TrackManagedObject(track, lineRenderer, lineThickness);
			trackManagedObject.Enabled = show;
			ManagedTracks.Add(track.Id, trackManagedObject);
        }
	}

    #endregion
	#region Tracking behaviours


	/// <summary>
	/// In continuous mode the row is created before any point exists, so later batches have an id
	/// to append to; lastSavedIndex -1 makes the first batch start at index 0. The first point is
	/// offered straight away and passes through AddPoint's checks.
	/// </summary>
	private void StartNewTrack()
	{
		TrackData trackData = new TrackData();
		trackData.StartTime = DateTime.Now;
		trackData.Name = LocalizationUtils.LabelRecordingName;
		trackData.AreaId = FPManager.Instance.CurrentArea.Id;
		if (!Terrascope.Instance.CurrentActivity.HasValue)
		{
			Debug.LogError("Activity should be set when starting recording of a new track");
		}
		else
		{
			trackData.Activity = Terrascope.Instance.CurrentActivity.Value;
		}

		if (continuousSaveMode)
		{
			currentTrackId = simpleSqlDataAccess.CreateTrack(trackData);
			lastSaved = DateTime.Now;
			lastSavedIndex = -1;
		}

		currentTrack = new TrackManagedObject(trackData, lineRenderer, lineThickness);
        
        if (Terrascope.Instance.TestMode)
		{
			Terrascope.Instance.GpsDevice.SimulateMove(true);
		}
		
        AddPoint(Terrascope.Instance.GpsDevice.GPSLocation);

		MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("TrackRecordStart", null);
		MonoBehaviourSingleton<AnalyticsController>.Instance.LogTimeEvent("TrackRecordSave");
		MonoBehaviourSingleton<AnalyticsController>.Instance.LogTimeEvent("TrackRecordStop");
		MonoBehaviourSingleton<AnalyticsController>.Instance.People_SetOnce("HasUsedTrackRecording", true);
		MonoBehaviourSingleton<AnalyticsController>.Instance.People_Increment("TracksRecordedCount");
	}

	/// <summary>
	/// Because AddPoint resets elapsedTime, a sample is taken about every UpdateInterval seconds (2
	/// by default). The save check runs only at sample times, so a batch is written at the first
	/// sample after 10 seconds have passed.
	/// </summary>
	private void UpdateLocation()
	{
		elapsedTime += Time.deltaTime;
		if (elapsedTime >= UpdateInterval)
        {
			if (Terrascope.Instance.TestMode)
			{
				Terrascope.Instance.GpsDevice.SimulateMove(false);
			}
		
	        PointData newPoint = Terrascope.Instance.GpsDevice.GPSLocation;
	        AddPoint(newPoint);

	        if (continuousSaveMode)
	        {
	            if ((DateTime.Now - lastSaved).TotalSeconds >= saveIntervalSeconds)
				{
					SaveNewPoints();
				}
	        }
		}
	}

	public bool AddPoint(PointData gpsPoint)
	{
		bool pointAdded = false;
		
		//iOs Native app stops updating the position when on the background
		//so we need to make sure that the gps position is within the map.
		//For android this is not needed, since it use a background service.

		if ((ApplicationController.instance.isAppInForeground == false || TerrainFacade.Instance.IsHeightmapReady()) &&
			Terrascope.Instance.TerrainManager.IsInMapFromLatLon(gpsPoint.Latitude, gpsPoint.Longitude) ||
			Terrascope.Instance.TestMode)
		{

			if (Terrascope.Instance.TestMode)
	        {
	            pointAdded = true;
	        }
	        else if (gpsPoint.HorizontalAccuracy <= minimumAccuracy)//only puts a point if is has a high enough accuracy
	        {
	            if (currentTrack.Track.Points.Count < 1)
	            {
	                pointAdded = true;
	            }
	            else
	            {
	                //the point is added if it is far enough from the last added point
	                float displacementLat = Mathf.Abs(gpsPoint.Latitude - lastPoint.Latitude);
	                float displacementLon = Mathf.Abs(gpsPoint.Longitude - lastPoint.Longitude);
					// A move on either axis is enough. Example: a lat threshold of 0.000045 and a
					// latitude change of 0.00005 adds the point even if the longitude does not
					// change.
					if (displacementLat > latitudeDisplacementThreshold || displacementLon > longitudeDisplacementThreshold)
					{
						pointAdded = true;
					}
	            }
	        }
	    }
        if (pointAdded)
        {
			currentTrack.AddPoint(gpsPoint);
            lastPoint = gpsPoint;

            // The track is registered at its second point, matching LoadLine's two-point minimum
            // for drawing a line.
            if (currentTrack.Track.Points.Count == 2)
            {
                ManagedTracks.Add(0, currentTrack);
            }
        }

        elapsedTime = 0;
		
		return pointAdded;
	}

	/// <summary>
	/// Writes only points after lastSavedIndex. Example: lastSavedIndex 4 with 9 points gives start
	/// 5 and count 4, writes indices 5 to 8, then sets lastSavedIndex to 8; with no new points the
	/// count is 0.
	/// </summary>
	public void SaveNewPoints()
	{
		if (continuousSaveMode)
		{
			int pointsCountToSave = lastSavedIndex + 1; //the it should be the index of the last added point +1
			int count = currentTrack.Track.Points.Count - pointsCountToSave; //count of remaining points to save
			List<PointData> pointsToSave = currentTrack.Track.Points.GetRange(pointsCountToSave, count);

			simpleSqlDataAccess.AddTrackPoints(currentTrackId, pointsToSave);
			lastSaved = DateTime.Now;
			lastSavedIndex = currentTrack.Track.Points.Count - 1;
		}
	}

	#endregion
	#region PopUp

	/// <summary>
	/// Assigns nothing while pop-ups are disabled.
	/// </summary>
	private void CreateReusablePopUp()
	{
		if (popUpInfoEnabled)
		{
			popUp = FMMapUIController.instance.mapSummary_Track;
		}
	}

	/// <summary>
	/// Meters divided by degree size give degrees. Example: 5 m over a latitude degree size of
	/// 111000 gives about 0.000045 degrees.
	/// </summary>
	public void CalculateDisplacementThresholds()
	{
		latitudeDisplacementThreshold = (displacementThreshold) / Terrascope.Instance.TerrainManager.MapMetaData.LatitudeDegreeSize;
		longitudeDisplacementThreshold = (displacementThreshold) / Terrascope.Instance.TerrainManager.MapMetaData.LongitudeDegreeSize;
	}

	#endregion
}
