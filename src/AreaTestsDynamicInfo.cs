#if DALVOLIX_DEV
using AssemblyCSharp;
public class AreaTestsDynamicInfo : CurrentApplicationInfo.ApplicationDynamicInfo {
	#region CurrentApplicationInfo.ApplicationDynamicInfo

	public MapSeason CurrentSeason {
		get { return MapSeason.Winter; } 
	}

	public IPopUp LiftPopup {
		get { return FMMapUIController.instance.mapSummary_LiftSymbol; }
	}

	public IPopUp PistePopup {
		get { return FMMapUIController.instance.mapSummary_Piste; }
	}

	public IPopUp SymbolPopup {
		get { return FMMapUIController.instance.mapSummary_MapSymbol; }
	}

	public int RestaurantListItemTitleLength {
		get { return 17; }
	}

	public virtual bool ShowRestaurantListItemFullLength {
		get { return false; }
	}

	public bool ShowPisteFilterMountain {
		get { return true; }
	}

	public bool ShowPisteFilterHeart {
		get { return true; }
	}

	public bool IsTestUser () {
		return true;
	}

	public string GetLanguage (string defaultLanguage) {
		return defaultLanguage;
	}

	public bool CanDownloadMaps () {
		return true;
	}

	public bool StreamingEnabled () {
		return true;
	}

	public bool ShowOffPisteLines () {
		return true;
	}

	public bool ShowWhatsNew () {
		return false;
	}

	public bool CanDoLocationSharing () {
		return false;
	}

	public bool CanLogDownloadInfo () {
		return true;
	}

	public void DidFinishMapDownload () { }

	#endregion
}
#endif
