/*
 * Localized texts for the download page, each read through Localization.Get on every access rather
 * than cached.
 */
using UnityEngine;

public class TorlelinLocalizationUtils
{
	#region localization accessors
	public static string ReadyToDownload
	{
		get
		{
			return Localization.Get("AreaDownload-ReadyToDownload");
		}
	}

	public static string UpdateAvailable
	{
		get
		{
			return Localization.Get("AreaDownload-UpdateAvailable");
		}
	}
	#endregion
}
