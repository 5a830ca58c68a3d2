/*
 * Supplies the per-application settings for a single winter area. They are fixed feature flags, a
 * language chosen from the device, and one shared popup for lifts, pistes and symbols. Finished
 * map downloads are passed on to the native host bridge singleton.
 */
#define DALVOLIX_DEV

using System;
using SimpleSQL;
using SimpleJSON;
using AssemblyCSharp;

using Object = UnityEngine.Object;

/// <summary>
/// Single-area setup for the Pellatia resort: winter only, with no streaming and no forced update
/// check.
/// </summary>
public class TordelorDynamicInfo : CurrentApplicationInfo.ApplicationDynamicInfo, CurrentApplicationInfo.SingleAreaApplicationDynamicInfo
{
	public TordelorDynamicInfo()
	{
	}

	public bool IsTestUser()
	{
		return false;
	}

	public string GetLanguage(string defaultLanguage)
	{
		// defaultLanguage is ignored. Only a French device language selects French and every other
		// language gives English, and the same choice is pushed into MultiLangString as "FR" or
		// "EN".
		bool isFrench = UnityEngine.Application.systemLanguage == UnityEngine.SystemLanguage.French;
		
		string language = isFrench ? "French" : "English";
		
		MultiLangString.SetCurrentLanguage(isFrench ? "FR" : "EN");
		
		return language;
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
		MonoBehaviourSingleton<TordeLorNative>.Instance.DidFinishMapDownload();
	}

	public FPArea SetupSelectedArea(out bool alwaysCheckForUpdate)
	{
		// Returns a new area on each call with only a country and names. No activities or ids are
		// assigned here.
		alwaysCheckForUpdate = false;
		
		return new FPArea()
		{
			Country = "France",
			Name = "Pellatia",
			DisplayName = "Pellatia",
		};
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
			// All three popup properties return this same controller popup, so lifts, pistes and
			// symbols reuse one instance.
			return MonoBehaviourSingleton<TordeLorMapUIController>.Instance.popup;
		}
	}
	
	public IPopUp PistePopup
	{
		get
		{
			return MonoBehaviourSingleton<TordeLorMapUIController>.Instance.popup;
		}
	}
	
	public IPopUp SymbolPopup
	{
		get
		{
			return MonoBehaviourSingleton<TordeLorMapUIController>.Instance.popup;
		}
	}
	
	
	public int RestaurantListItemTitleLength
	{
		get 
		{
			return 17;
		}
	}
	
	public virtual bool ShowRestaurantListItemFullLength
	{
		get
		{
			return false;
		}
	}
	
	public bool ShowPisteFilterMountain
	{
		get
		{
			return false;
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
