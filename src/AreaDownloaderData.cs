using System;
using System.Collections.Generic;

#if DALVOLIX_DEV
[Serializable]
public class AreaDownloaderData {
	public List<string> downloadSuccessAreas;
	public List<string> launchSuccessAreas;
	
	public AreaDownloaderData () {
		downloadSuccessAreas = new List<string>();
		launchSuccessAreas = new List<string>();
	}

	public bool IgnoreDownload (string areaName, bool success) {
		return Ignore(areaName, success, downloadSuccessAreas);
	}
	public bool IgnoreLaunch (string areaName, bool success) { 
		return Ignore(areaName, success, launchSuccessAreas);
	}

	private static bool Ignore (string areaName, bool success, List<string> areas) { 
		bool ignore = !areas.Contains(areaName);
		if (ignore && success) {
			areas.Add(areaName);
		}

		return (!success && ignore);
	}
}
#endif
