/*
 * Supplies the settings for a single winter club area that always checks for map updates. They are
 * fixed feature flags, the default language passed through unchanged, and separate map summary
 * popups for lifts, pistes and symbols.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleSQL;
using AssemblyCSharp;

public class TorlelinDynamicInfo : CurrentApplicationInfo.ApplicationDynamicInfo, CurrentApplicationInfo.SingleAreaApplicationDynamicInfo
{
	public TorlelinDynamicInfo()
	{
	}

	public bool IsTestUser()
	{
		return false;
	}
	
	public string GetLanguage(string defaultLanguage) {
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
    
    /// <summary>
    /// Nothing happens here when a map download finishes.
    /// </summary>
    public void DidFinishMapDownload()
    {

    }

	public bool CanLogDownloadInfo()
	{
		return true;
	}

	/// <summary>
	/// Unlike Pellatia, this area always checks for map updates.
	/// </summary>
	public FPArea SetupSelectedArea(out bool alwaysCheckForUpdate)
	{
		alwaysCheckForUpdate = true;

		// This area carries an id, status and webcam addresses, and exactly one activity. Because
		// of that single activity, the activity selection menu picks it directly without opening.
		var area = new FPArea();
		area.Country = "USA";
		area.Name = "TorlelinClub";			
		area.DisplayName = "Torlelin Club";
		
		area.Activities = new List<MapActivity>();
		
		//Using Ski, as we don't show it on the screen anyway
		area.Activities.Add(MapActivity.Ski);

		area.Id = "YC1";			
		area.URLStatus = "http://club.example/ski/ski_report";
		area.URLWebcam = "http://maps.example/club/webcams.html";

		return area;
	}

	public MapSeason CurrentSeason
	{
		get
		{
			return MapSeason.Winter;
		}
	}

	public IPopUp LiftPopup
	{
		get
		{
			// Each popup property returns a different summary object from the map UI controller
			// instead of one shared popup.
			return FMMapUIController.instance.mapSummary_LiftSymbol;
		}
	}
	
	public IPopUp PistePopup
	{
		get
		{
			return FMMapUIController.instance.mapSummary_Piste;
		}
	}
	
	public IPopUp SymbolPopup
	{
		get
		{
			return FMMapUIController.instance.mapSummary_MapSymbol;
		}
	}
	
	
	public int RestaurantListItemTitleLength
	{
		get 
		{
			return 17;
		}
	}
	
	public bool ShowRestaurantListItemFullLength
	{
		get
		{
			return false;
		}
	}
	
	/// <summary>
	/// Both the mountain and heart piste filters are shown.
	/// </summary>
	public bool ShowPisteFilterMountain
	{
		get
		{
			return true;
		}
	}
	
	public bool ShowPisteFilterHeart
	{
		get
		{
			return true;
		}
	}
}
