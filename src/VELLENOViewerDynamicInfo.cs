/*
 * Fixed runtime settings for the viewer build: no test users, the caller's default language, map
 * downloads allowed, streaming and what's-new off, and the same popups and filters as the main
 * app.
 */
using AssemblyCSharp;

public class VELLENOViewerDynamicInfo : CurrentApplicationInfo.ApplicationDynamicInfo
{
    public bool IsTestUser()
    {
        return false;
    }

    /// <summary>
    /// Returns its argument unchanged, unlike the system-language lookup in FMDynamicInfo.
    /// </summary>
    public string GetLanguage(string defaultLanguage)
    {
        return defaultLanguage;
    }

    public bool CanDownloadMaps()
    {
        return true;
    }

    public bool StreamingEnabled()
    {
        return false;
    }

    public bool ShowOffPisteLines()
    {
        return true;
    }

    public bool ShowWhatsNew()
    {
        return false;
    }

    public bool CanDoLocationSharing()
    {
        return true;
    }

    public void DidFinishMapDownload()
    {
    }

    /// <summary>
    /// Getter only: the season is always Summer and cannot be changed through this object.
    /// </summary>
    public MapSeason CurrentSeason
    {
        get
        {
            return MapSeason.Summer;
        }
    }

    public IPopUp LiftPopup
    {
        get { return FMMapUIController.instance.mapSummary_LiftSymbol; }
    }

    public IPopUp PistePopup
    {
        get { return FMMapUIController.instance.mapSummary_Piste; }
    }

    public IPopUp SymbolPopup
    {
        get { return FMMapUIController.instance.mapSummary_MapSymbol; }
    }

    public int RestaurantListItemTitleLength { get { return 17; }}
    public virtual bool ShowRestaurantListItemFullLength { get { return false; } }
    
    public bool ShowPisteFilterMountain {
        get
        {
            return true;
        }
    }
    
    public bool ShowPisteFilterHeart {
        get
        {
            return true;
        }
    }
}
