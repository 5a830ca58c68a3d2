using System.Globalization;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Every setting reads and writes PlayerPrefs under its own key, so a change is seen at once
/// everywhere; SaveToDisk flushes PlayerPrefs to storage. Only GPSEnabled (whether the GPS runs
/// now) is kept for this run alone.
/// </summary>
public static class UserSettings
{
	private const string kPrefix = "UserSettings.";

	private const string kLanguage = kPrefix + "Language";
	private const string kLastLoadedAreaId = kPrefix + "LastLoadedAreaId";
	private const string kCurrentSeason = kPrefix + "CurrentSeason";
	private const string kCurrentActivity = kPrefix + "CurrentActivity";
	private const string kSelectedZone = kPrefix + "SelectedZone";
	private const string kSelectedSubArea = kPrefix + "SelectedSubArea";
	private const string kUIScale = kPrefix + "UIScale";
	private const string kBrightness = kPrefix + "Brightness";
	private const string kRecordingEnabled = kPrefix + "RecordingEnabled";
	private const string kOnScreenControlsEnabled = kPrefix + "OnScreenControlsEnabled";
	private const string kPointRotationEnabled = kPrefix + "PointRotationEnabled";
	private const string kCrosshairEnabled = kPrefix + "CrosshairEnabled";
	private const string kTestModeEnabled = kPrefix + "TestModeEnabled";
	private const string kLocationBroadcastingEnabled = kPrefix + "LocationBroadcastingEnabled";
	private const string kLocationReceivingEnabled = kPrefix + "LocationReceivingEnabled";
	private const string kGPSBroadcastingOff = kPrefix + "GPSBroadcastingOff";
	private const string kGPSNotificationOff = kPrefix + "GPSNotificationOff";
	private const string kUserToggledOffGPS = kPrefix + "UserToggledOffGPS";
	private const string kLogoutScheduled = kPrefix + "LogoutScheduled";
	private const string kLiveStatusEnabled = kPrefix + "LiveStatusEnabled";
	private const string kLiveStatusAvailable = kPrefix + "LiveStatusAvailable.";
	private const string kLovedItFilter = kPrefix + "LovedItFilter";
	private const string kFilterEnabled = kPrefix + "FilterEnabled.";
	private const string kDoneItFilter = kPrefix + "DoneItFilter";
	private const string kLabelsEnabled = kPrefix + "LabelsEnabled";
	private const string kLiftsEnabled = kPrefix + "LiftsEnabled";
	private const string kSymbolEnabled = kPrefix + "SymbolEnabled.";
	private const string kPathTypeEnabled = kPrefix + "PathTypeEnabled.";
	private const string kPisteEnabled = kPrefix + "PisteEnabled.";
	private const string kRouteEnabled = kPrefix + "RouteEnabled.";
	private const string kSkiedIt = kPrefix + "SkiedIt.";
	private const string kLovedIt = kPrefix + "LovedIt.";
	private const string kTrackUploaded = kPrefix + "TrackUploaded.";

	public const float kDefaultBrightness = 0.5f;

	private static bool gpsEnabled;

	#region General

	/// <summary>
	/// The localisation language name; the English dialect of the device's country until one is
	/// chosen.
	/// </summary>
	public static string Language
	{
		get { return LoadString(kLanguage, LocalizationUtils.GetEnglishDialect()); }
		set { SaveString(kLanguage, value); }
	}

	/// <summary>
	/// Id of the area open in the map, empty when none; the app reopens it after a restart.
	/// </summary>
	public static string LastLoadedAreaId
	{
		get { return LoadString(kLastLoadedAreaId, string.Empty); }
		set { SaveString(kLastLoadedAreaId, value ?? string.Empty); }
	}

	public static MapSeason CurrentSeason
	{
		get { return (MapSeason)LoadInt(kCurrentSeason, (int)MapSeason.Winter); }
		set { PlayerPrefs.SetInt(kCurrentSeason, (int)value); }
	}

	/// <summary>
	/// Null until the user picks an activity.
	/// </summary>
	public static MapActivity? CurrentActivity
	{
		get
		{
			int value = LoadInt(kCurrentActivity, -1);
			if (value < 0)
			{
				return null;
			}
			return (MapActivity)value;
		}
		set { PlayerPrefs.SetInt(kCurrentActivity, value.HasValue ? (int)value.Value : -1); }
	}

	public static ZoneType SelectedZone
	{
		get { return (ZoneType)LoadInt(kSelectedZone, (int)ZoneType.None); }
		set { PlayerPrefs.SetInt(kSelectedZone, (int)value); }
	}

	/// <summary>
	/// The sub-area name picked in the sub-area list; the "all" entry until one is picked.
	/// </summary>
	public static string SelectedSubArea
	{
		get { return LoadString(kSelectedSubArea, LocalizationUtils.SubareaNameAll); }
		set { SaveString(kSelectedSubArea, value); }
	}

	public static UIScaleSetting UIScale
	{
		get { return (UIScaleSetting)LoadInt(kUIScale, (int)UIScaleSetting.Default); }
		set { PlayerPrefs.SetInt(kUIScale, (int)value); }
	}

	/// <summary>
	/// Terrain brightness factor from 0 to 1.
	/// </summary>
	public static float Brightness
	{
		get
		{
			float value;
			string text = LoadString(kBrightness, string.Empty);
			if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return kDefaultBrightness;
		}
		set { PlayerPrefs.SetString(kBrightness, value.ToString("R", CultureInfo.InvariantCulture)); }
	}

	public static bool RecordingEnabled
	{
		get { return LoadBool(kRecordingEnabled, true); }
		set { SaveBool(kRecordingEnabled, value); }
	}

	public static bool OnScreenControlsEnabled
	{
		get { return LoadBool(kOnScreenControlsEnabled, false); }
		set { SaveBool(kOnScreenControlsEnabled, value); }
	}

	public static bool PointRotationEnabled
	{
		get { return LoadBool(kPointRotationEnabled, false); }
		set { SaveBool(kPointRotationEnabled, value); }
	}

	public static bool CrosshairEnabled
	{
		get { return LoadBool(kCrosshairEnabled, false); }
		set { SaveBool(kCrosshairEnabled, value); }
	}

	public static bool TestModeEnabled
	{
		get { return LoadBool(kTestModeEnabled, false); }
		set { SaveBool(kTestModeEnabled, value); }
	}

	/// <summary>
	/// Set when a logout must happen at the next start (e.g. the session was refused).
	/// </summary>
	public static bool LogoutScheduled
	{
		get { return LoadBool(kLogoutScheduled, false); }
		set { SaveBool(kLogoutScheduled, value); }
	}

	#endregion

	#region GPS and location sharing

	/// <summary>
	/// Whether the GPS runs now; set by GPSDevice. Not stored, so every run starts with it off.
	/// </summary>
	public static bool GPSEnabled
	{
		get { return gpsEnabled; }
		set { gpsEnabled = value; }
	}

	/// <summary>
	/// The user switched the GPS off by hand; it is not restarted when the app comes back.
	/// </summary>
	public static bool userToggledOffGPS
	{
		get { return LoadBool(kUserToggledOffGPS, false); }
		set { SaveBool(kUserToggledOffGPS, value); }
	}

	/// <summary>
	/// The "your location is no longer shared" notice was shown.
	/// </summary>
	public static bool GPSBroadcastingOff
	{
		get { return LoadBool(kGPSBroadcastingOff, false); }
		set { SaveBool(kGPSBroadcastingOff, value); }
	}

	/// <summary>
	/// The "stopping GPS" notice was shown.
	/// </summary>
	public static bool GPSNotificationOff
	{
		get { return LoadBool(kGPSNotificationOff, false); }
		set { SaveBool(kGPSNotificationOff, value); }
	}

	public static bool LocationBroadcastingEnabled
	{
		get { return LoadBool(kLocationBroadcastingEnabled, false); }
		set { SaveBool(kLocationBroadcastingEnabled, value); }
	}

	public static bool LocationReceivingEnabled
	{
		get { return LoadBool(kLocationReceivingEnabled, false); }
		set { SaveBool(kLocationReceivingEnabled, value); }
	}

	#endregion

	#region Live status

	public static bool LiveStatusEnabled
	{
		get { return LoadBool(kLiveStatusEnabled, true); }
		set { SaveBool(kLiveStatusEnabled, value); }
	}

	/// <summary>
	/// Whether the area's live status feed answered last time, so its icons show before the first
	/// answer of this run.
	/// </summary>
	public static bool IsLiveStatusAvailable(string area)
	{
		return LoadBool(kLiveStatusAvailable + area, false);
	}

	public static void SetLiveStatusAvailable(string area, bool available)
	{
		SaveBool(kLiveStatusAvailable + area, available);
	}

	#endregion

	#region Map layers and filters

	public static bool LovedItFilter
	{
		get { return LoadBool(kLovedItFilter, false); }
		set { SaveBool(kLovedItFilter, value); }
	}

	public static bool GetFilterEnabled(int type)
	{
		return LoadBool(kFilterEnabled + type, true);
	}

	public static void SetFilterEnabled(int type, bool enabled)
	{
		SaveBool(kFilterEnabled + type, enabled);
	}

	public static bool DoneItFilter
	{
		get { return LoadBool(kDoneItFilter, false); }
		set { SaveBool(kDoneItFilter, value); }
	}

	public static bool GetLabelsEnabled()
	{
		return LoadBool(kLabelsEnabled, true);
	}

	public static void SetLabelsEnabled(bool enabled)
	{
		SaveBool(kLabelsEnabled, enabled);
	}

	public static bool GetLiftsEnabled()
	{
		return LoadBool(kLiftsEnabled, true);
	}

	public static void SetLiftsEnabled(bool enabled)
	{
		SaveBool(kLiftsEnabled, enabled);
	}

	public static bool GetSymbolEnabled(SymbolType type)
	{
		return LoadBool(kSymbolEnabled + type, true);
	}

	public static void SetSymbolEnabled(SymbolType type, bool enabled)
	{
		SaveBool(kSymbolEnabled + type, enabled);
	}

	public static bool GetPathTypeEnabled(PathType type)
	{
		return LoadBool(kPathTypeEnabled + type, true);
	}

	public static void SetPathTypeEnabled(PathType type, bool enabled)
	{
		SaveBool(kPathTypeEnabled + type, enabled);
	}

	/// <summary>
	/// Keyed by piste type and name, so same-named pistes of one type share the flag.
	/// </summary>
	public static bool GetPisteEnabled(string pisteType, string name)
	{
		return LoadBool(kPisteEnabled + pisteType + "." + name, true);
	}

	public static void SetPisteEnabled(string pisteType, string name, bool enabled)
	{
		SaveBool(kPisteEnabled + pisteType + "." + name, enabled);
	}

	public static bool GetRouteEnabled(string name)
	{
		return LoadBool(kRouteEnabled + name, true);
	}

	public static void SetRouteEnabled(string name, bool enabled)
	{
		SaveBool(kRouteEnabled + name, enabled);
	}

	#endregion

	#region Done it, loved it, tracks

	public static bool GetSkiedIt(string type, string id)
	{
		return LoadBool(kSkiedIt + type + "." + id, false);
	}

	public static void SetSkiedIt(string type, string id, bool value)
	{
		SaveBool(kSkiedIt + type + "." + id, value);
	}

	public static bool GetLovedIt(string type, string id)
	{
		return LoadBool(kLovedIt + type + "." + id, false);
	}

	public static void SetLovedIt(string type, string id, bool value)
	{
		SaveBool(kLovedIt + type + "." + id, value);
	}

	/// <summary>
	/// Whether the named track went up to the server already.
	/// </summary>
	public static bool GetTrackUploaded(string trackName)
	{
		return LoadBool(kTrackUploaded + trackName, false);
	}

	#endregion

	#region Storage

	public static bool LoadBool(string key, bool defaultValue)
	{
		return LoadInt(key, defaultValue ? 1 : 0) != 0;
	}

	public static void SaveBool(string key, bool value)
	{
		PlayerPrefs.SetInt(key, value ? 1 : 0);
	}

	/// <summary>
	/// Writes every change so far to storage.
	/// </summary>
	public static void SaveToDisk()
	{
		PlayerPrefs.Save();
	}

	private static int LoadInt(string key, int defaultValue)
	{
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key) : defaultValue;
	}

	private static string LoadString(string key, string defaultValue)
	{
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : defaultValue;
	}

	private static void SaveString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	#endregion
}
