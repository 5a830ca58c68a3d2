/*
 * Holds one map area's catalogue data, emergency contacts and local download state. The Parse
 * constructor copies whichever fields the server object holds, and UpdateFields later merges a
 * fresh copy into a cached instance without touching download state. The download status moves
 * through SetDownloadSize after a size check and OnDownloadComplete after a download.
 * AfterDataDelete and AfterLoadCache adjust it around data deletion and cache loading. Switching
 * DataStatus between full and streaming data pauses any download that has started. The area
 * configuration is loaded on first access to AreaConfig, through an asset manager keyed by country
 * and name.
 */
using System.Collections.Generic;
using Parse;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using DownloadStatus = ModelDataManager.DownloadStatus;

namespace AssemblyCSharp
{
[System.Serializable]
public class FPArea
{

	#region Properties
    public string Id { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string Code { get; set; }
    public string Country { get; set; }
    public string USState { get; set; }
    public string About { get; set; }
    public string Description { get; set; }
    public string Stats { get; set; }
    public string URLAvBulletin { get; set; }
    public string URLInfo { get; set; }
    public string URLVideoPreview { get; set; }
    public string YoutubeVideoId { get; set; }
    public string URLStatus { get; set; }
    public string URLWeather { get; set; }
    public string URLWebcam { get; set; }
    public CountryArea CountryArea
    {
        get
        {
            // A new CountryArea is built on each read from Country and Name, so it always reflects
            // their current values.
            return new CountryArea(this.Country, this.Name);
        }
    }

    public bool IsMatch(CountryArea area)
    {
        // Both parts must match exactly, case included; passing a null area throws.
        return Country == area.Country && Name == area.Area;
    }

    public MapSeason Season { get; set; }

    public MapType Type { get; set; }
    public List<MapActivity> Activities { get; set; }

    public FPUserSubscription Subscription { get; set;}

	[System.Obsolete("ModelDataList is deprecated. See ModelDataManager or DataDownloader if you need info about zip sizes", true)]
	public List<FPAreaModelData> ModelDataList {get; set;}

	[System.Obsolete("AllSubscriptions is deprecated, please use Subscription instead.", true)]
	public List<FPStorePurchase> StorePurchasesList { get; set; }


    public string SosAreaName { get; set; }
    public string MountainRescueDisplayName { get; set; } 	
    public string MountainRescueCallNumber { get; set; }
    public string MountainRescueDisplayNumber { get; set; }
    public string PistePatrolCallNumber { get; set;}
    public string PistePatrolDisplayNumber { get; set;}

    public string SosAreaName2 { get; set; }
    public string MountainRescueDisplayName2 { get; set; }
    public string MountainRescueCallNumber2 { get; set; }
    public string MountainRescueDisplayNumber2 { get; set; }
    public string PistePatrolCallNumber2 { get; set; }
    public string PistePatrolDisplayNumber2 { get; set; }
    public IDictionary<string, object> SosInfo { get; set; }
    public string PreviewText { get; set; }
    public bool IsComingSoonArea
    {
        get
        {
            // Any non-empty preview text marks the area as coming soon, whatever its other data.
            return !string.IsNullOrEmpty(this.PreviewText);
        }
    }

    public string CountryState
    {
		get {
			// Example: USState "CO" and Country "USA" give "CO, USA"; with no state, only the
			// country is returned.
			return (string.IsNullOrEmpty (USState)) ? Country : USState + ", " + Country;
		}
	}


	/// <summary>
	/// Together with configLoaded, this caches the configuration. The flag, not a null check,
	/// guards the load, so a load that returns null is not retried on later reads.
	/// </summary>
	private AreaConfiguration areaConfig = null;
	private bool configLoaded = false;
	public AreaConfiguration AreaConfig{
		get {
			if(!configLoaded){
				LoadAreaConfiguration();
			}
			
			return this.areaConfig;
		}
	}

	#region download

	/// <summary>
	/// Starts at ReadyToDownload, the one state that DownloadStarted treats as not started.
	/// </summary>
	private ModelDataManager.DownloadStatus downloadStatus = ModelDataManager.DownloadStatus.ReadyToDownload;

	private StreamingStatus dataStatus;

	public float Progress { get; set; }
	public string DisplayProgress {
		get {
			// Progress is a fraction from 0 to 1 shown as a whole percentage; 0.456 becomes "46"
			// because F0 rounds.
			return string.Format ("{0:F0}", Progress * 100);
		}
	}
	public ModelDataManager.DownloadStatus DownloadStatus {
		get {
			return downloadStatus;
		}
		set {
			// Invalid is never stored: it is logged and replaced with ReadyToDownload.
			if(value == DownloadStatus.Invalid) {
				Debug.LogError("Invalid value (" + value + ") for " + Name + ". It will be reset to " + DownloadStatus.ReadyToDownload);
				value = DownloadStatus.ReadyToDownload;
			}
			downloadStatus = value;
		}
	}

	public StreamingStatus DataStatus
	{
		get {
			return this.dataStatus;
		}
		set {
			// We have to reset download status in this case
			if(this.dataStatus != value && (this.DownloadStatus != DownloadStatus.ReadyToDownload) ) {
				// Only a real change of data type pauses a download. Setting the same value, or
				// any value while the status is ReadyToDownload, leaves the status alone.
				this.DownloadStatus = DownloadStatus.Paused;
			}
			this.dataStatus = value;
		}
	}

	
	public bool IsStreaming() { return DataStatus == StreamingStatus.Streaming; }

    public bool HasSatelliteTextures { get; set; }

	public enum StreamingStatus {
		/// <summary>
		/// FullData is 0, so an area whose DataStatus was never set counts as full data.
		/// </summary>
		FullData = 0,
		Streaming,
	}

	/// <summary>
	/// Returns whether this area has download status (i.e. it is finished, is in progress or at least started).
	/// </summary>
	public bool DownloadStarted() {
		return DownloadStatus != DownloadStatus.ReadyToDownload;
	}

	/// <summary>
	/// Returns whether in this state it is allowed to delete the live data.
	/// </summary>
	public bool CanDelete()
	{
		// Deletion is allowed in every state except ReadyToDownload, including paused and partial
		// downloads.
		return DownloadStarted();
	}


	public void SetDownloadSize(bool streamingBase, DataDownloader.GetDownloadSizeResult result) {
		long remainingDownloadSize, requiredDiskSpace,biggestZipSize, currentPackageSize, totalCurrentPackageSizeOnDisk;
		bool anyZipRemaining;
		
		// The result computes all the sizes. The total package size already on disk is what later
		// decides whether anything of this package exists locally.
		result.CalculateDownloadSize(out remainingDownloadSize, out requiredDiskSpace, out biggestZipSize, out currentPackageSize, out totalCurrentPackageSizeOnDisk, out anyZipRemaining);

		SetDownloadSize(streamingBase, remainingDownloadSize, requiredDiskSpace,biggestZipSize, totalCurrentPackageSizeOnDisk, anyZipRemaining, result.forceUpdate);
	}

	/// <summary>
	/// Turns a size check into a new status and progress for the active data type. The cases are:
	/// nothing left to fetch, nothing on disk, or partial or old data on disk.
	/// </summary>
	private void SetDownloadSize(bool streamingBase, long remainingDownloadSize, long requiredDiskSpace,long biggestZipSize, long totalPackageSizesStored, bool anyZipRemaining, bool forceUpdate) {
		
		DownloadInfo download = new DownloadInfo(remainingDownloadSize, requiredDiskSpace, biggestZipSize);
		// The sizes are stored for the named data type before the state check. A call for the
		// inactive type therefore still records its sizes but changes no status.
		if(streamingBase) StreamingDownloadInfo = download; else FullDataDownloadInfo = download;

		if(streamingBase != IsStreaming() ) {
			Debug.LogError("Trying to set download size for wrong state: " + streamingBase);
			return ;
		}

		ModelDataManager.DownloadStatus newStatus;
		float newProgress;
		
		// With no bytes remaining and no zip pending, the area is complete and its progress is
		// 100%.
		if(remainingDownloadSize == 0 && !anyZipRemaining) {
			newStatus = DownloadStatus.Complete;
			HasSatelliteTextures = true;
			newProgress = 1.0f;
		}
		else if(totalPackageSizesStored == 0) { //length for none == 0
			newStatus = DownloadStatus.ReadyToDownload;
			newProgress = 0.0f;
		}
		else {
			// Streaming data or a forced update resets progress to 0. A paused download stays
			// paused; any other state becomes MandatoryNewDataAvailable.
			if(forceUpdate || IsStreaming())
			{ 
				newStatus = DownloadStatus == DownloadStatus.Paused ? DownloadStatus.Paused : DownloadStatus.MandatoryNewDataAvailable;
				
				newProgress = 0.0f;
			}
			else {
				// For full data without a forced update, a finished area only gains an optional
				// update (NewDataAvailable) and keeps its progress. Any other state is treated as
				// a partial download and paused.
				newStatus = (DownloadStatus == DownloadStatus.Complete  ||  DownloadStatus == DownloadStatus.NewDataAvailable)
					? DownloadStatus.NewDataAvailable  
						: DownloadStatus.Paused;
				
				newProgress = Progress;
			}
		}
		
		// The log is written only when status or progress actually changes.
		if(newStatus != DownloadStatus || newProgress != Progress) {
			Debug.Log("Status change for " + Name + ": " + newStatus + " (old: " + DownloadStatus + ")");
		}

		DownloadStatus = newStatus;
		Progress = newProgress;

		// Complete and NewDataAvailable both mean usable data is on disk, so textures are marked
		// present as well.
		if(CanSkipDataDownload()) {
			HasSatelliteTextures = true;
		}
	}

	/// <summary>
	/// On success, the progress passed in is overridden with 1. On failure, the given progress is
	/// kept, and the update-check flag of the active record is cleared so that a new size check
	/// happens.
	/// </summary>
	public void OnDownloadComplete(float progress, DataDownloader.Result result) {
		if (result == DataDownloader.Result.Success) {
			progress = 1.0f;
			DownloadStatus = DownloadStatus.Complete;
			HasSatelliteTextures = true;
		} else {
			//Treat failed download as not started - probably the update was bad
			DownloadStatus = DownloadStatus.Paused;

			//reset to update check,so we'll start again
			if (IsStreaming()) StreamingDownloadInfo.ResetUpdateCheck(); else FullDataDownloadInfo.ResetUpdateCheck();
		}
		Progress = progress;
	}
	
	public bool CanSkipDataDownload()
	{
		// These are the two states in which the area is usable without fetching. SetDownloadSize
		// and AfterLoadCache both branch on this.
		return DownloadStatus == DownloadStatus.Complete || DownloadStatus == DownloadStatus.NewDataAvailable;
	}
	#endregion




	/// <summary>
	/// Obsolete with the error flag set, so any use of these members fails to compile; DownloadInfo
	/// records carry this data instead.
	/// </summary>
	[System.Obsolete("Use DownloadInfo structs", true)]
    public float UpdateSize{
		get {
			return updateSize;
		}
	}
    private float updateSize = 0.0f;


    [System.Obsolete("Use DownloadInfo structs", true)]
    public long TotalFileSize {
		get {
			return totalFileSize;
		}
		set {
			totalFileSize = value;
		}
	}
	[System.Obsolete("Use DownloadInfo structs", true)]
	private long totalFileSize = 0;
	
	[System.Obsolete("Use DownloadInfo structs", true)]
	public long RequiredDiskSpaceForDownload {
		get {
			return requiredDiskSpaceForDownload;
		}
		set {
			requiredDiskSpaceForDownload = value;
		}
	}
	[System.Obsolete("Use DownloadInfo structs", true)]
	private long requiredDiskSpaceForDownload = 0;
	
	[System.Obsolete("Use DownloadInfo structs", true)]
	public long BiggestZipSize {
		get {
			return biggestZipSize;
		}
		set {
			biggestZipSize = value;
		}
	}
	[System.Obsolete("Use DownloadInfo structs", true)]
	private long biggestZipSize = 0;
	
	[System.Obsolete("Use DownloadInfo structs", true)]
	public bool HadUpdateCheck {
		get {
			return hadUpdateCheck;
		}
	}
	[System.Obsolete("Use DownloadInfo structs", true)]
	private bool hadUpdateCheck;

	
	[Serializable]
	public struct DownloadInfo {
		public DownloadInfo(long remainingDownloadSize_, long requiredDiskSpaceForDownload_, long biggestZipSize_) {
			RemainingDownloadSize = remainingDownloadSize_;
			RequiredDiskSpaceForDownload = requiredDiskSpaceForDownload_;
			BiggestZipSize = biggestZipSize_;

			HadUpdateCheck = true;
		}
		
		public long RemainingDownloadSize {get;private set;}
		public long RequiredDiskSpaceForDownload {get;private set;}
		public long BiggestZipSize {get;private set;}

		public bool HadUpdateCheck {get; private set;}

		/// <summary>
		/// Only the flag is cleared; the stored sizes stay as they were.
		/// </summary>
		public void ResetUpdateCheck() {
			HadUpdateCheck = false;
		}
	}

	
	/// <summary>
	/// Separate records are kept for full and streaming data; ActiveDownloadInfo picks one by
	/// DataStatus. Fields, not properties, so ResetUpdateCheck changes the stored info.
	/// </summary>
	private DownloadInfo FullDataDownloadInfo;
	private DownloadInfo StreamingDownloadInfo;
	
	public DownloadInfo ActiveDownloadInfo {
		// Returns a copy of the struct, so calling ResetUpdateCheck on the result does not change
		// the stored record.
		get {return IsStreaming() ? StreamingDownloadInfo : FullDataDownloadInfo;}
	}

	#endregion

	//Base constructor for Serialization
	public FPArea() {
		// SosInfo is the only member given a value here; the Parse constructor never fills it.
		SosInfo = new Dictionary<string, object> ();
	}
	
	public FPArea(ParseObject parseArea){

		// A null source leaves every field at its default, SosInfo included.
		if(parseArea==null){
			return;
		}

		this.Id = parseArea.ObjectId;

		string tempString;
		// Each field is copied only when the Parse object holds it as a string; a missing key
		// leaves the property null.
		if(parseArea.TryGetValue<string>("Name", out tempString)) {
			this.Name = tempString;
		}

		if(parseArea.TryGetValue<string>("DisplayName", out tempString)) {
			this.DisplayName = tempString;
		}
		
		if(parseArea.TryGetValue<string>("Country", out tempString)) {
			this.Country = tempString;
		}

		if(parseArea.TryGetValue<string>("USState", out tempString)) {
			this.USState = tempString;
		}

		if(parseArea.TryGetValue<string>("Code", out tempString)) {
			this.Code = tempString;
		}

		if(parseArea.TryGetValue<string>("About", out tempString)) {
			this.About = tempString;
		}

		if(parseArea.TryGetValue<string>("Description", out tempString)) {
			this.Description = tempString;
		}
		
		if(parseArea.TryGetValue<string>("Stats", out tempString)) {
			this.Stats = tempString;
		}

		if(parseArea.TryGetValue<string>("URLAvBulletin", out tempString)) {
			this.URLAvBulletin = tempString;
		}

		if(parseArea.TryGetValue<string>("URLInfo", out tempString)) {
			this.URLInfo = tempString;
		}

		if(parseArea.TryGetValue<string>("URLVideoPreview", out tempString)) {
			this.URLVideoPreview = tempString;
		}

		if(parseArea.TryGetValue<string>("YoutubeVideoId", out tempString)) {
			this.YoutubeVideoId = tempString;
		}

		if(parseArea.TryGetValue<string>("URLStatus", out tempString)) {
			this.URLStatus = tempString;
		}

		if(parseArea.TryGetValue<string>("URLWeather", out tempString)) {
			this.URLWeather = tempString;
		}

		if(parseArea.TryGetValue<string>("URLWebcam", out tempString)) {
			this.URLWebcam = tempString;
		}

		if(parseArea.TryGetValue<string>("Season", out tempString)) {
			// Enum.Parse throws on a name that is not a member, which aborts the whole
			// constructor; the same holds for Type and Activities.
			this.Season = (MapSeason) Enum.Parse(typeof(MapSeason),tempString);
		}

		if(parseArea.TryGetValue<string>("Type", out tempString)) {
			this.Type = (MapType) Enum.Parse(typeof(MapType),tempString);
		}

		if(parseArea.TryGetValue<string>("Activities", out tempString)) {
			this.Activities = new List<MapActivity>();
			// A comma-separated string gives one activity per item, in order; an item that is not
			// a MapActivity name throws.
			var activitiesString = tempString.Split(',');
			foreach (var activityString in activitiesString) {
				var activity = (MapActivity) Enum.Parse(typeof(MapActivity),activityString);
				this.Activities.Add(activity);
			}
		}

		IDictionary<string, object> sos;
		// SOS values arrive as objects and are stored via ToString, so a non-string value such as
		// a number is kept as its text form.
		if(parseArea.TryGetValue<IDictionary<string, object>>("SOSInfo", out sos)) {
			
			object v;
			
			if(sos.TryGetValue("AreaName", out v)) {
				SosAreaName = v.ToString();
			}		
			if(sos.TryGetValue("MountainRescueDisplayName", out v)) {
				MountainRescueDisplayName = v.ToString();
			}			
			if(sos.TryGetValue("MountainRescueCallNumber", out v)) {
				MountainRescueCallNumber = v.ToString();
			}			
			if(sos.TryGetValue("MountainRescueDisplayNumber", out v)) {
				MountainRescueDisplayNumber = v.ToString();
			}			
			if(sos.TryGetValue("PistePatrolCallNumber", out v)) {
				PistePatrolCallNumber = v.ToString();
			}			
			if(sos.TryGetValue("PistePatrolDisplayNumber", out v)) {
				PistePatrolDisplayNumber = v.ToString();
			}
			// The keys ending in 2 fill a second, independent set of contact properties in the
			// same way.
			if(sos.TryGetValue("AreaName2", out v)) {
                SosAreaName2 = v.ToString();
            }
            if(sos.TryGetValue("MountainRescueDisplayName2", out v)) {
                MountainRescueDisplayName2 = v.ToString();
            }
            if(sos.TryGetValue("MountainRescueCallNumber2", out v)) {
                MountainRescueCallNumber2 = v.ToString();
            }
            if(sos.TryGetValue("MountainRescueDisplayNumber2", out v)) {
                MountainRescueDisplayNumber2 = v.ToString();
            }
            if(sos.TryGetValue("PistePatrolCallNumber2", out v)) {
                PistePatrolCallNumber2 = v.ToString();
            }
            if(sos.TryGetValue("PistePatrolDisplayNumber2", out v)) {
                PistePatrolDisplayNumber2 = v.ToString();
            }
		}
        
        // GetOptionalField returns the current value when the key is missing; at this point that
        // value is still null.
        this.PreviewText = GetOptionalField(parseArea, "PreviewText", this.PreviewText);
	}
	
	static string GetOptionalField (ParseObject obj, string fieldName, string value) {
		string v;
		if (obj.TryGetValue<string> (fieldName, out v)) {
			return v;
		} else {
			return value;
		}
	}

	private AssetManager CreateAssetManager()
	{
		AssetManager am = new AssetManager();
        am.SetArea(this.Country, this.Name);
		return am;
	}

	private void LoadAreaConfiguration() {
		configLoaded = true;
		areaConfig = CreateAssetManager().LoadAreaConfiguration();
	}

	public SubArea GetSubAreaByName(string name)
	{
		SubArea subArea = null;
		// Matching ignores case by lowering both sides. An empty name on either side never
		// matches, and the first match wins. AreaConfig must not be null here.
		foreach (var sa in this.AreaConfig.SubAreas) {
			if(!string.IsNullOrEmpty(sa.Name) && !string.IsNullOrEmpty(name) && sa.Name.ToLower() == name.ToLower()) {
				subArea = sa;
				break;
			}
		}
		return subArea;
	}

	public SubArea GetSubAreaById(string id)
	{
		SubArea subArea = null;
		foreach (var sa in this.AreaConfig.SubAreas) {
			// Same rules as GetSubAreaByName, applied to Id.
			if(!string.IsNullOrEmpty(sa.Id) && !string.IsNullOrEmpty(id) && sa.Id.ToLower() == id.ToLower()) {
				subArea = sa;
				break;
			}
		}
		return subArea;
	}
	
	public string GetMountainRescuePhoneNumber(bool getDisplayVersion) {
		// Display and call numbers are separate fields. Each falls back to the localized no-number
		// message when empty, so callers never receive null or an empty string.
		if(getDisplayVersion)
			return  string.IsNullOrEmpty(this.MountainRescueDisplayNumber) ? LocalizationUtils.MessageNoNumber : this.MountainRescueDisplayNumber;
		else 
			return	string.IsNullOrEmpty(this.MountainRescueCallNumber) ? LocalizationUtils.MessageNoNumber : this.MountainRescueCallNumber;
	}
	
	public string GetPistePatrolNumber(bool getDisplayVersion) {
		if(getDisplayVersion)
			return string.IsNullOrEmpty(this.PistePatrolDisplayNumber) ? LocalizationUtils.MessageNoNumber : this.PistePatrolDisplayNumber;
		else
			return string.IsNullOrEmpty(this.PistePatrolCallNumber) ? LocalizationUtils.MessageNoNumber : this.PistePatrolCallNumber;
	}
	
	/// <summary>
	/// The methods ending in 2 do the same for the second contact set.
	/// </summary>
	public string GetMountainRescuePhoneNumber2(bool getDisplayVersion) {
		if(getDisplayVersion)
			return  string.IsNullOrEmpty(this.MountainRescueDisplayNumber2) ? LocalizationUtils.MessageNoNumber : MountainRescueDisplayNumber2;
		else 
			return	string.IsNullOrEmpty(this.MountainRescueCallNumber2) ? LocalizationUtils.MessageNoNumber : this.MountainRescueCallNumber2;
	}
	
	public string GetPistePatrolNumber2(bool getDisplayVersion) {
		if(getDisplayVersion)
			return string.IsNullOrEmpty(this.PistePatrolDisplayNumber2) ? LocalizationUtils.MessageNoNumber : this.PistePatrolDisplayNumber2;
		else
			return string.IsNullOrEmpty(this.PistePatrolCallNumber2) ? LocalizationUtils.MessageNoNumber :this.PistePatrolCallNumber2;
	}

	
	public void SetUpdateSize(long size)
	{
		this.updateSize = size;
	}


	#region Flow
		
	/// <summary>
	/// Status is reset to ReadyToDownload before DataStatus, so the DataStatus setter never pauses
	/// here. Both update-check flags are cleared so that a new size check runs.
	/// </summary>
	public void AfterDataDelete()
	{
		this.DownloadStatus = DownloadStatus.ReadyToDownload;
		this.DataStatus = StreamingStatus.FullData;
		this.Progress = 0.0f;

		FullDataDownloadInfo.ResetUpdateCheck();
		StreamingDownloadInfo.ResetUpdateCheck();
	}

	/// <summary>
	/// Receives whether the data version changed since the cache was written.
	/// </summary>
	public void AfterLoadCache(bool hadDataVersionUpgrade) {
		if(CanSkipDataDownload()) {
			if(!HasSatelliteTextures || hadDataVersionUpgrade) {
				//Special case:  last time we got a "no updates available" message because the server didn't have the latest resources
				//but we enabled the area because we were in the same client version.
				//Now we are in the new client build, so we need to check for updates again
				
				//Reset update check flags to force the app to check for updates with server again
				FullDataDownloadInfo.ResetUpdateCheck();
				StreamingDownloadInfo.ResetUpdateCheck();
				
				// The area now appears outdated until the next SetDownloadSize call recomputes its
				// status from real sizes.
				this.DownloadStatus = DownloadStatus.MandatoryNewDataAvailable;
			}
		}

		//Delete procedural textures on version changes
		if (hadDataVersionUpgrade && DownloadStatus != DownloadStatus.ReadyToDownload) {
			
			// The folder is the directory part of a level-0 procedural texture path; it is deleted
			// only if it exists.
			string proceduralFolder = PathTools.GetDirectory(CreateAssetManager().GetTextureLODPath(TerrainFacade.AssetManager.TexturesFolder.ProceduralTextures, 0, -1));
			if(Directory.Exists(proceduralFolder))
			{
				Debug.Log("Deleting procedural texture folder: " + proceduralFolder);
				PathTools.DeleteDirectory(proceduralFolder);
			}
		}

	}

	#endregion


	/// <summary>
	/// Copies catalogue and SOS fields from a newer copy of the same area. Id, Subscription and all
	/// download state stay as they were, so merging keeps local progress. Activities takes the
	/// other area's list itself, so the two areas share it.
	/// </summary>
	public void UpdateFields(FPArea area) {
		this.Name = area.Name;
		this.Code = area.Code;
        this.DisplayName = area.DisplayName;
		this.Country = area.Country;
        this.USState = area.USState;
        this.About = area.About;
		this.Description = area.Description;
		this.Stats = area.Stats;
		this.URLAvBulletin = area.URLAvBulletin;
		this.URLInfo = area.URLInfo;
		this.URLStatus = area.URLStatus;
		this.URLWeather = area.URLWeather;
		this.URLWebcam = area.URLWebcam;
		this.Season = area.Season;
		this.Type = area.Type;
		this.Activities = area.Activities;
		this.SosAreaName = area.SosAreaName;
		this.MountainRescueCallNumber = area.MountainRescueCallNumber;
        this.MountainRescueDisplayNumber = area.MountainRescueDisplayNumber;
        this.MountainRescueDisplayName = area.MountainRescueDisplayName;
		this.PistePatrolCallNumber = area.PistePatrolCallNumber;
		this.PistePatrolDisplayNumber = area.PistePatrolDisplayNumber;
		this.SosAreaName2 = area.SosAreaName2;
		this.MountainRescueCallNumber2 = area.MountainRescueCallNumber2;
		this.MountainRescueDisplayNumber2 = area.MountainRescueDisplayNumber2;
		this.MountainRescueDisplayName2 = area.MountainRescueDisplayName2;
		this.PistePatrolCallNumber2 = area.PistePatrolCallNumber2;
		this.PistePatrolDisplayNumber2 = area.PistePatrolDisplayNumber2;
        this.PreviewText = area.PreviewText;
	}
}
}
