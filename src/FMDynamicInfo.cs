/*
 * Supplies the main app's runtime settings: user rights from FPUserManager, the season stored in
 * UserSettings, the language from the system setting and popups from FMMapUIController. Most
 * feature switches are fixed to true, and several are virtual so a subclass can change them.
 */
using AssemblyCSharp;

public class FMDynamicInfo : CurrentApplicationInfo.ApplicationDynamicInfo
{
    public bool IsTestUser()
    {
        return FPUserManager.Instance.IsTestUser();
    }

    /// <summary>
    /// Ignores defaultLanguage: a French system gives "French", and any other gives the English
    /// dialect from LocalizationUtils.
    /// </summary>
    public virtual string GetLanguage(string defaultLanguage)
    {
        bool isFrench = UnityEngine.Application.systemLanguage == UnityEngine.SystemLanguage.French;
        return isFrench ? "French" : LocalizationUtils.GetEnglishDialect();
    }

    public virtual bool CanDownloadMaps()
    {
        // Either a premium or a VIP account allows map downloads.
        return FPUserManager.Instance.CurrentUser.HasPremium || FPUserManager.Instance.CurrentUser.IsVIP;
    }

    public virtual bool StreamingEnabled()
    {
        return true;
    }

    public virtual bool ShowOffPisteLines()
    {
        return true;
    }

    public virtual bool ShowWhatsNew()
    {
        return true;
    }

    public bool CanDoLocationSharing()
    {
        return true;
    }

    public void DidFinishMapDownload()
    {
    }

    public virtual MapSeason CurrentSeason
    {
        get
        {
            return UserSettings.CurrentSeason;
        }

        set
        {
            // Writes through to UserSettings, so reads and writes share the one stored value.
            UserSettings.CurrentSeason = value;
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

    public int RestaurantListItemTitleLength { get { return 17; } }
    public virtual bool ShowRestaurantListItemFullLength { get { return false; } }
    
    public virtual bool ShowPisteFilterMountain
    {
        get { return true; }
    }
    
    public virtual bool ShowPisteFilterHeart
    {
        get { return true; }
    }
}
