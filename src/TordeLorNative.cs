/*
 * Singleton bridge between the map and the native host app. Its enums name analytics activities,
 * categories and events, and its deep-link methods forward to DeepLinksController. The analytics,
 * POI-click and download-finished methods only log in debug builds. Awake passes this GameObject
 * and its expected prefab path to MemoryManager.ValidaGOPath.
 */
using UnityEngine;
using AssemblyCSharp;

public class TordeLorNative : MonoBehaviourSingleton<TordeLorNative>
{
    /// <summary>
    /// Passed to GoogleAnalyticsActivity, for example by a GoogleAnalyticsAction whose type is
    /// Activity.
    /// </summary>
    public enum AnalyticsActivity
    {
        MapDownload,
        Dalvolix,
        DalvolixFilter,
        DalvolixPisteList,
        DalvolixPiste,
        DalvolixLift,
        DalvolixPOI,
        DalvolixZones
    }

    /// <summary>
    /// Paired with an event in GoogleAnalyticsEvent; symbol events always use FM_POIList.
    /// </summary>
    public enum AnalyticsCategory
    {
        FM_DownloadMap,
        FM_Map,
        FM_Filters,
        FM_TrackList,
        FM_Track,
        FM_POIList,
        FM_Zones,
    }

    /// <summary>
    /// Event names start with the activity they belong to. The POI entries are the ones
    /// GetSymbolAnalyticsEvent maps symbol types to.
    /// </summary>
    public enum AnalyticsEvent
    {
        MapDownload_Download,
        MapDownload_Later,
        MapDownload_Wifi,

        Dalvolix_Filter,
        Dalvolix_POI,

        DalvolixFilter_Piste,
        DalvolixFilter_Lift,
        DalvolixFilter_POI,
        DalvolixFilter_Zones,
        DalvolixFilter_Freeride,

        DalvolixPisteList_Search,
        DalvolixPisteList_Piste,
        DalvolixPisteList_Fav,

        DalvolixPiste_Fav,
        DalvolixPiste_Go,
        DalvolixPiste_Discover,

        DalvolixPOI_POV,
        DalvolixPOI_Wifi,
        DalvolixPOI_Resto,
        DalvolixPOI_Rescue,
        DalvolixPOI_SkiBus,
        DalvolixPOI_Toilets,

        DalvolixZones_Muggles,
        DalvolixZones_Flat,
        DalvolixZones_Begginers,
        DalvolixZones_Fun,

    }

    public TordeLorNative()
        : base()
    {
    }

	/// <summary>
	/// Called from SingleAreaDownloadPage when Download Later is pressed and no full download
	/// exists.
	/// </summary>
	public void GoBackToNativeUI()
	{
	}

	/// <summary>
	/// Called from SingleAreaDownloadPage's wifi spots button.
	/// </summary>
	public void OpenWifiLocations()
	{
	}
	
	
	public void OnClickFreeride()
	{
	}	
	
	/// <summary>
	/// Only logs the id, and only in debug builds.
	/// </summary>
	public void OnClickPOIPopup(string id)
	{
        if (Debug.isDebugBuild)
            Debug.Log("Sending OnClickPOIPopup() with id: " + id);
	}

    public void DidFinishMapDownload()
    {
        if(Debug.isDebugBuild)
            Debug.Log("Notifying native: DidFinishMapDownload()");
    }

	#region DeepLinks
    /// <summary>
    /// Each deep-link method passes its call, and any id, straight to the DeepLinksController
    /// singleton.
    /// </summary>
    public void CancelDeepLinks()
    {
        MonoBehaviourSingleton<DeepLinksController>.Instance.CancelDeepLinks();
    }

	public void OpenMap()
    {
        MonoBehaviourSingleton<DeepLinksController>.Instance.OpenMap();
    }

	public void OpenPistesPage()
    {
        MonoBehaviourSingleton<DeepLinksController>.Instance.OpenPistesPage();
    }

	public void HighlightPiste(string id)
    {
        MonoBehaviourSingleton<DeepLinksController>.Instance.HighlightPiste(id);
    }

    public void OpenLiftsPage()
    {
        MonoBehaviourSingleton<DeepLinksController>.Instance.OpenLiftsPage();
    }

    public void OpenPOIPage()
    {
        MonoBehaviourSingleton<DeepLinksController>.Instance.OpenPOIPage();
    }

    public void OpenZonesPage()
    {
        MonoBehaviourSingleton<DeepLinksController>.Instance.OpenZonesPage();
    }

    #endregion

    /// <summary>
    /// Maps map symbols to POI analytics events; note that Information maps to the Wifi event.
    /// </summary>
    private static AnalyticsEvent GetSymbolAnalyticsEvent(SymbolType type)
    {
        switch (type)
        {
        case SymbolType.Restaurant:
            return AnalyticsEvent.DalvolixPOI_Resto;
        case SymbolType.FirstAid:
            return AnalyticsEvent.DalvolixPOI_Rescue;
        case SymbolType.Information:
            return AnalyticsEvent.DalvolixPOI_Wifi;
        case SymbolType.ViewPoint:
            return AnalyticsEvent.DalvolixPOI_POV;
        case SymbolType.BusStop:
            return AnalyticsEvent.DalvolixPOI_SkiBus;
        case SymbolType.Toilets:
            return AnalyticsEvent.DalvolixPOI_Toilets;
        // Any other symbol type logs an error in debug builds and falls back to the Toilets event;
        // release builds return it without logging.
        default:
            if(Debug.isDebugBuild)
                Debug.LogError("Wrong symbol type for analytics! Implement if you use it! Returning random value...");

            return AnalyticsEvent.DalvolixPOI_Toilets;
        }
    }

	/// <summary>
	/// In debug builds this logs the event and category; otherwise it does nothing.
	/// </summary>
	public static void GoogleAnalyticsEvent(AnalyticsEvent eventName, AnalyticsCategory category)
    {
        if (Debug.isDebugBuild)
            Debug.Log("Sending GoogleAnalyticsEvent: " + eventName.ToString() + ", " + category.ToString());
    }

    public static void GoogleAnalyticsActivity(AnalyticsActivity eventName)
    {
        if (Debug.isDebugBuild)
            Debug.Log("Sending GoogleAnalyticsActivity: " + eventName.ToString());
    }

    /// <summary>
    /// Always sends under the FM_POIList category.
    /// </summary>
    public static void GoogleAnalyticsSymbolEvent(SymbolType type)
    {
        GoogleAnalyticsEvent(GetSymbolAnalyticsEvent(type), AnalyticsCategory.FM_POIList);
    }
    
	/// <summary>
	/// Runs the base Awake before the prefab path check.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		const string prefabResourcePath = "_GlobalCrossScenesContent/ApplicationController";
		MemoryManager.ValidaGOPath("TordeLorNative", this.gameObject, prefabResourcePath);
	}
}
