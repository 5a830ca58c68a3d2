/*
 * Central access point to per-application configuration. A component on a prefab named by kName is
 * loaded from Resources on first use and cached in a static field, and static getters read its
 * scenes, skins, colour schemes and feature flags. Settings for Amazon, Parse and Mixpanel are
 * deserialized from XML TextAssets, with the production flag choosing between Prod and Dev file
 * names. Behaviour that varies by application type comes from a static table of
 * ApplicationDynamicInfo objects, filled in the static constructor and indexed by the configured
 * applicationType.
 */
using AssemblyCSharp;
using System;
using UnityEngine;

public class CurrentApplicationInfo : MonoBehaviour
{
  /// <summary>
  /// Extra hook for application types that show a single area; SingleAreaDynamicInfo casts the
  /// current dynamic info to this interface.
  /// </summary>
  public interface SingleAreaApplicationDynamicInfo {
    AssemblyCSharp.FPArea SetupSelectedArea(out bool alwaysCheckForUpdate);
  }

  public interface ApplicationDynamicInfo
  {
    // user info
    bool IsTestUser();

    // environment
    string GetLanguage(string defaultLanguage);
    bool CanDownloadMaps();
    bool StreamingEnabled();

    // Piste info
    bool ShowOffPisteLines();

    // general
    bool ShowWhatsNew();
    bool CanDoLocationSharing();
    void DidFinishMapDownload();

    MapSeason CurrentSeason { get; }

    IPopUp LiftPopup { get; }
    IPopUp PistePopup { get; }
    IPopUp SymbolPopup { get; }

    int RestaurantListItemTitleLength { get; }
    bool ShowRestaurantListItemFullLength { get; }
    bool ShowPisteFilterMountain { get; }
    bool ShowPisteFilterHeart { get; }
  }

  [Serializable]
  public class SceneInfo
  {
    public string name;
    public bool integrateUI;
  }

  #region application config getters

  public const string kName = "ApplicationInfo";

  public int settingsVersion;
  public ApplicationType applicationType;

  public string applicationVersion2Part;
  public string applicationVersion3Part;

  public bool production;

	public AppSettings settings;
	public AppSkin appSkin;
	public AppColorBase colorScheme;
	public AppFontScheme fontScheme;

	public TextAsset amazonSettings;
	public TextAsset parseSettings;
	public TextAsset mixpanelSettings;

	public string defaultLanguage;
	public string androidLicenseKey;
	public string applicationName;

  [Header("Bundle IDs")]
  public string bundleId;
  public string iapBundleIdHolliday;
  public string iapBundleIdYearly;

  /// <summary>
  /// The production flag selects the Prod or Dev file name. LoadSettings uses this name only in its
  /// error message, because the data itself comes from the assigned TextAsset.
  /// </summary>
  public static string GetAmazonSettingsFilename(bool production) { return production ? "AmazonProd.xml" : "AmazonDev.xml"; }
	public static string GetParseSettingsFilename(bool production) { return production ? "ParseProd.xml" : "ParseDev.xml"; }
    public static string GetMixpanelSettingsFilename(bool production) { return production ? "MixpanelProd.xml" : "MixpanelDev.xml"; }

  [Header("Scenes")]
  public SceneInfo[] sharedScenes;
  public SceneInfo[] downloadDataScenes;
  public SceneInfo[] mapScenes;

  [Header("Prefabs")]
  public GameObject[] sharedPrefabs;
  public GameObject[] downloadDataPrefabs;
	public GameObject[] mapPrefabs;

  #region get info

  [Header("Internal Features")]
  public bool usesAltitudeMaterial = true;
  public bool usesPeopleManager = true;
  public bool usesTrackManager = true;
  public bool usesSOSConfig;
  public bool usesContributors;
  public bool usesFreerideMenu = true;

  public bool usesDescriptions = true;
  public bool usesRestaurantFullDescription = true;

  public bool usesLiftOpenHours;
  public bool liveStatusAlwaysEnabled;

  [Header("External Features / Tools")]
  public bool usesDalvolixAccount = true;
  public bool usesPurchases = true;
  public bool usesMixpanel = true;
  public bool usesAdjust = true;
  public bool usesExternalUrls;

  static CurrentApplicationInfo s_currentAppInfo;

  /// <summary>
  /// Sized by the number of ApplicationType values and indexed by each value cast to int, so a
  /// lookup assumes the enum values run from zero without gaps.
  /// </summary>
  static ApplicationDynamicInfo[] s_dynamicInfo = new ApplicationDynamicInfo[System.Enum.GetValues(typeof(ApplicationType)).Length];

  /// <summary>
  /// Fills one entry per supported application type, and the two area test types each get their own
  /// AreaTestsDynamicInfo instance. Types left out stay null, and DynamicInfo logs an error for
  /// them.
  /// </summary>
  static CurrentApplicationInfo()
  {
    s_dynamicInfo[(int)ApplicationType.Ski] = new SkiDynamicInfo();
    s_dynamicInfo[(int)ApplicationType.VELLENOViewer] = new VELLENOViewerDynamicInfo();
    s_dynamicInfo[(int)ApplicationType.TordeLor] = new TordelorDynamicInfo();
    s_dynamicInfo[(int)ApplicationType.Torlelin] = new TorlelinDynamicInfo();
    s_dynamicInfo[(int)ApplicationType.AreaLoadTests] = new AreaTestsDynamicInfo();
    s_dynamicInfo[(int)ApplicationType.AreaRunTests] = new AreaTestsDynamicInfo();
    s_dynamicInfo[(int)ApplicationType.Jaldarel] = new JaldarelDynamicInfo();
    s_dynamicInfo[(int)ApplicationType.PrisaZo] = new PrisaZoDynamicInfo();
  }

  /// <summary>
  /// Loads the prefab only while nothing is cached; a failed load leaves the cache null, so the
  /// next call tries again.
  /// </summary>
  private static CurrentApplicationInfo TryGetGO()
  {
    if (s_currentAppInfo == null) {
      var go = Resources.Load(kName) as GameObject;
      if (go != null) {
        s_currentAppInfo = go.GetComponent<CurrentApplicationInfo>();
      }
    }

    return s_currentAppInfo;
  }

  public static bool HasInstance { get { return TryGetGO() != null; } }

  /// <summary>
  /// Logs an error and returns null when the prefab or its component is missing; every static
  /// getter below goes through here.
  /// </summary>
  public static CurrentApplicationInfo GetGO()
  {
    if (s_currentAppInfo == null) {
      s_currentAppInfo = TryGetGO();
      if (s_currentAppInfo == null) {
          Debug.LogError("Failed to find CurrentApplicationInfo");
      }
    }

    return s_currentAppInfo;
  }

  public static ApplicationType GetApplicationType()
  {
    return GetGO().applicationType;
  }

  public static bool IsProduction()
  {
    return GetGO().production;
  }

  public static AppSkin GetAppSkin()
  {
    return GetGO().appSkin;
  }

  /// <summary>
  /// Uses an as-cast, so a scheme of another type logs an error and yields null instead of
  /// throwing.
  /// </summary>
  public static T GetColorScheme<T>() where T : AppColorBase
  {
    var colorScheme = GetGO().colorScheme;
    var tColorScheme = GetGO().colorScheme as T;
    if (tColorScheme == null) {
      Debug.LogError("Cannot convert color scheme (" + colorScheme.GetType() + ") to a new type (" + typeof(T) + ").", colorScheme);
    }

    return tColorScheme;
  }

  public static PisteColorsConfig GetPisteColors(Region region)
  {
    // Region.USA selects the USA piste colours, and every other region uses the EU set.
    return region == Region.USA ? GetGO().colorScheme.pisteColorsUSA : GetGO().colorScheme.pisteColorsEU;
  }

  public static PathColorsConfig GetPathColors()
  {
    return GetGO().colorScheme.pathColors;
  }

  public static RouteColorsConfig GetRouteColors()
  {
    return GetGO().colorScheme.routeColors;
  }

  public static AppFontScheme GetFontScheme()
  {
    return GetGO().fontScheme;
  }

	public static AppSettings GetSettings ()
	{
		return GetGO().settings;
	}

  public static SceneInfo[] GetDownloadDataScenes()
  {
    return GetGO().downloadDataScenes;
  }

  public static SceneInfo[] GetMapScenes()
  {
    return GetGO().mapScenes;
  }

  public static AmazonSettings GetAmazonSettings()
  {
    return LoadSettings<AmazonSettings>(GetAmazonSettingsFilename(IsProduction()), GetGO().amazonSettings, "AmazonS3");
  }

  public static ParseSettings GetParseSettings()
  {
    return LoadSettings<ParseSettings>(GetParseSettingsFilename(IsProduction()), GetGO().parseSettings, "Parse");
  }

  public static MixpanelSettings GetMixpanelSettings()
  {
    return LoadSettings<MixpanelSettings>(GetMixpanelSettingsFilename(IsProduction()), GetGO().mixpanelSettings, "Mixpanel");
  }

  /// <summary>
  /// Deserializes the TextAsset's text through AssetManager. When the asset is unassigned, it first
  /// logs an error naming the expected file and the application type.
  /// </summary>
  private static T LoadSettings<T>(string filePath, TextAsset settings, string settingsName) where T : class
  {
    if (settings == null) {
      Debug.LogError(settingsName + " settings are not set on your ApplicationInfo. Do you have " + filePath + " file for this application (" + GetApplicationType() + ")?");
    }
    return AssetManager.LoadXmlSerializedAsset<T>(settings.text);
  }

  /// <summary>
  /// Looks up the entry for the configured application type and logs an error when that type has no
  /// registered object.
  /// </summary>
  public static ApplicationDynamicInfo DynamicInfo {
    get {
      var applicationType = GetApplicationType();
      var at = (int) applicationType;
      if (at >= s_dynamicInfo.Length || s_dynamicInfo[at] == null) {
        Debug.LogError("Dynamic info for application " + applicationType + " is not set");
      }
      return s_dynamicInfo[at];
    }
  }

  public static SingleAreaApplicationDynamicInfo SingleAreaDynamicInfo {
    // A direct cast, so an application type whose dynamic info does not implement
    // SingleAreaApplicationDynamicInfo throws InvalidCastException here.
    get { return (SingleAreaApplicationDynamicInfo) DynamicInfo; }
  }

  /// <summary>
  /// Only Monthly and YearlyNew have fixed bundle ids, with Monthly mapping to iapBundleIdHolliday.
  /// Any other edition logs an error and returns null.
  /// </summary>
  public string GetBundleId(FPEdition.EditionType product) {
    switch (product) {
      case FPEdition.EditionType.Monthly: return iapBundleIdHolliday;
      case FPEdition.EditionType.YearlyNew: return iapBundleIdYearly;
    }

    Debug.LogError("Unexpected product " + product + ". Bundle ids are set only for non-dynamic IAPs");
    return null;
  }

  /// <summary>
  /// Summer maps to true and Winter to false; any other season logs an error and returns false, the
  /// same as winter.
  /// </summary>
  public static bool IsSummer
  {
    get {
      var currentSeason = DynamicInfo.CurrentSeason;
      switch (currentSeason)
      {
        case MapSeason.Summer: return true;
        case MapSeason.Winter: return false;
      }

      Debug.LogError("Unwknown season: " + currentSeason);
      return false;
    }
  }

#endregion // application config getters
  #endregion application config getters
}
