/*
 * Drives an area picker screen. It builds a list of "Country/Area" entries from an Inspector
 * array, a downloaded or cached text file, or a fixed local entry, and shows them in a combo box.
 * The chosen country and area are written into AssetManager every frame. The button either loads
 * MapScene at once when offline or starts a DataDownloader whose callback loads MapScene; the
 * VELLENO viewer build first downloads an extra SceneData.bytes file. While a download runs,
 * dataDownloader is non-null, which shows the progress label and lets OnDestroy cancel it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AssemblyCSharp;

public class DataDownloaderUI : MonoBehaviour {
	
	/// <summary>
	/// Set while a download started here is running; OnDownloadComplete and
	/// OnGetDownloadSizeComplete clear it.
	/// </summary>
	DataDownloader dataDownloader;
	GUIStyle 		listStyle = new GUIStyle();
	/// <summary>
	/// One label per areaList entry at the same index, so the combo box index can be used on
	/// areaList directly.
	/// </summary>
	List<GUIContent> contents = new List<GUIContent>();
	ComboBox comboBoxControl;
	public const string kRegionListFilename = "Areas.txt";
	public string[] preferinedAreaList;
	/// <summary>
	/// Rect the combo box was last built with; it starts empty, so the first OnGUI always rebuilds
	/// the box at its real position.
	/// </summary>
	Rect       		comboBoxRect = new Rect(0,0,0,0);
	int         	selectedRegionIndex = 0;
	List<string>    areaList = new List<string>();
	string          progress = string.Empty;
	
	bool alreadyTriggeredSceneSwitch;
	
	void Awake()
	{
		if(!AssetManager.HasInstance())
            AssetManager.Init(false);
		
		System.GC.Collect();
        // The TordeLor build forces a single fixed entry, whatever the Inspector holds.
        if (CurrentApplicationInfo.GetApplicationType() == ApplicationType.TordeLor)
        {
            preferinedAreaList = new string[1] { "France/Tignes" };
        }

        // A non-empty preset list replaces the region list entirely; only an empty one falls
        // through to the online or cached file.
        if(preferinedAreaList.Length > 0)
        {
            PopulateAreaList(new List<string>(preferinedAreaList));
        }
		else
		{
			RefreshRegionList();
		}
	}
	
	void OnDestroy()
	{
		if(dataDownloader != null)
			dataDownloader.CancelDownload();
	}
	
	/// <summary>
	/// On success, the VELLENO viewer starts a second download of SceneData.bytes, built from
	/// application type, data version and the country and area that OnGUI keeps writing into
	/// AssetManager, and MapScene loads only when that finishes. Other builds load MapScene at
	/// once. On failure the result and progress are logged and the picker stays.
	/// </summary>
	void OnDownloadComplete(float progress, DataDownloader.Result result, System.Exception exception, bool downloadedSummer)
	{
		// Clearing first hides the progress label; the VELLENO branch then assigns a fresh
		// downloader for the follow-up file.
		dataDownloader = null;
		if(result == DataDownloader.Result.Success)
		{
			if (IsVELLENOViewer())
			{
				dataDownloader = new DataDownloader(AssetManager.Instance, CurrentApplicationInfo.GetAmazonSettings());
				string remoteSceneDataFile = "Data/" + CurrentApplicationInfo.GetApplicationType().ToString()+ "/"+CoreAssembly.DataVersion2Part+"/Images/" + AssetManager.Instance.SelectedCountry + "/" + AssetManager.Instance.SelectedArea + "/SceneData.bytes";
				string localSceneDataFile =  AssetManager.Instance.GetSelectedAreaImagePath(false) + "/SceneData.bytes";
				dataDownloader.DownloadAdHocFile(this, remoteSceneDataFile, localSceneDataFile, OnSceneDataDownloadComplete);
			}
			else
			{
				Application.LoadLevel("MapScene");				
			}
		}
		else
		{
			string message = result + " " + LocalizationUtils.DownloadProgress(progress);
			LogProgress(message);
			Debug.LogWarning(message + "\n" + exception);		
		}
	}
	
	void OnSceneDataDownloadComplete(float progress, DataDownloader.Result result, System.Exception exception)
	{
		if(result == DataDownloader.Result.Success)
		{
			Application.LoadLevel("MapScene");
		}
		else
		{
			Debug.LogError("Failed to download SceneData " + exception);	
		}
	}
	
	/// <summary>
	/// Logs whether changes exist and the reported total size, or the failure result, after
	/// clearing the downloader.
	/// </summary>
	void OnGetDownloadSizeComplete(bool hasModifications, long totalDownloadSize, DataDownloader.Result result, System.Exception exception)
	{
		dataDownloader = null;
		if(result == DataDownloader.Result.Success)
		{
			LogProgress("Has modifications: " + hasModifications + " download size: " + totalDownloadSize);				
		}
		else
		{
			LogProgress(result.ToString());
			Debug.LogWarning(result + "\n" + exception);	
		}
	}
	
	void OnGUI()
	{
		GUIScaler.Begin();
		// Layout unit from the scaled screen: with guiScale (1,1) at 1024x768, min(1024,
		// 768/0.5=1536) * 0.125 = 128, so padding is about 21 and the combo box is 512 by 51 at
		// (21, 21).
		float baseSize = Mathf.Min(Screen.width/GUIScaler.guiScale.x, Screen.height/(GUIScaler.guiScale.y*0.5f)) * 0.125f;
        float padding = baseSize/6;
	         
		GUI.skin.label.fontSize = GUI.skin.button.fontSize = listStyle.fontSize = 32;
		GUI.contentColor = TextColor;
		GUI.backgroundColor = ButtonColor;
		{
			Rect rect = new Rect(padding, padding, baseSize * 4f, baseSize * 0.4f);

			// Rebuilding when the rect changes keeps the box in step with the layout; the Count
			// check avoids indexing an empty contents list.
			if(comboBoxRect != rect
			   && contents.Count > 0)
			{
				// recreate the combo box
			    comboBoxControl = new ComboBox(rect, contents[selectedRegionIndex], contents.ToArray(), "button", "box", listStyle);
			}
			comboBoxRect = rect;
			if(areaList.Count > 0)
			{
				// The button sits right of the combo box, 3 units wide (384 with a 128 unit).
				rect.x += rect.width + padding;
				rect.width = baseSize * 3;
				if(GUI.Button(rect, "Open Area"))
				{
					// Offline, MapScene opens with no download; online, the area files are
					// downloaded first and OnDownloadComplete loads the scene.
					if(ApplicationController.instance.HasInternetConnection() == false)
					{
						Application.LoadLevel("MapScene");
					}
					else
					{
						dataDownloader = new DataDownloader(AssetManager.Instance, CurrentApplicationInfo.GetAmazonSettings());
						dataDownloader.DownloadFiles(this, false, false, OnDownloadComplete);
					}
				}
			}
			
			// The next row starts below the button, or below the combo box when there is no list.
			rect = new Rect(rect.x + padding, rect.y + rect.height + padding, baseSize * 8, baseSize * 8);
			rect.y += padding*2;
			// The fraction is multiplied by 100 and shown to one decimal, so 0.4567 becomes
			// "45.7%".
			if(dataDownloader != null)
				GUI.Label(rect, "Total progress: " + (dataDownloader.Progress*100).ToString("0.0") + "%");
			
			if(comboBoxControl != null)
			{
		        // Show draws the box and returns the current choice; splitting that entry into
		        // AssetManager every frame makes the download and path code follow the visible
		        // selection.
		        selectedRegionIndex = comboBoxControl.Show();	
				string countryString;
				string areaString;
				GetArea(areaList[selectedRegionIndex], out countryString, out areaString);
				AssetManager.Instance.SelectedCountry = countryString;
				AssetManager.Instance.SelectedArea = areaString;	
			}
			
			GUI.skin.label.fontSize = 24;
			
			// VELLENO Viewer Logo
			if (IsVELLENOViewer())
			{
				GUI.DrawTexture(new Rect(padding, (Screen.height/GUIScaler.guiScale.y)-baseSize, 2.5f*baseSize, 0.5f*baseSize), vellenoLogoTexture, ScaleMode.ScaleToFit, true, 4.3027525f);
				GUI.Label(new Rect(padding*2.8f, (Screen.height/GUIScaler.guiScale.y)-baseSize*0.5f, baseSize * 8, baseSize * 8), "www.mapviewer.example");
			}			
			
			// DALVOLIX logo
			GUI.Label(new Rect((Screen.width/GUIScaler.guiScale.x)-baseSize*2.6f, (Screen.height/GUIScaler.guiScale.y)-baseSize*0.5f, baseSize * 8, baseSize * 8), "Powered by");
			GUI.DrawTexture(new Rect((Screen.width/GUIScaler.guiScale.x)-baseSize*1.5f, (Screen.height/GUIScaler.guiScale.y)-baseSize*0.5f, 1.25f*baseSize, 0.25f*baseSize), dalvolixLogoTexture, ScaleMode.ScaleToFit, true, 6.571429f);

			
		}
		GUIScaler.End();
	}
	
	/// <summary>
	/// Takes the last two path parts: "France/Tignes" gives country "France" and area "Tignes", and
	/// "A/B/C" gives "B" and "C".
	/// </summary>
	static void GetArea(string path, out string country, out string area)
	{
		area = Path.GetFileName(path);
		country = Path.GetFileName(Path.GetDirectoryName(path));
	}
	
	/// <summary>
	/// Online, fetches the list from a build-numbered path; offline, reads the copy that
	/// DownloadRegionList saved under persistentDataPath with the same file name.
	/// </summary>
	public void RefreshRegionList()
	{
		if(ApplicationController.instance.HasInternetConnection())
		{
			StartCoroutine(DownloadRegionList("Data/"+AssetManager.Instance.GetBuildNumber()+"/Zips/"+kRegionListFilename));
		}
		else
		{
			// Offline, the cached region list from an earlier download is read when such a file
			// exists.
			string cachedListPath = Application.persistentDataPath+"/"+kRegionListFilename;
			if(!File.Exists(cachedListPath))
			{
				LogProgress("No cached region list available.");
				return;
			}
			string fileText = File.ReadAllText(cachedListPath);
            // Strips carriage returns, splits on newlines and drops blank lines, so either line
            // ending and a trailing newline give the same entries.
            List<string> areaList = new List<string>(fileText.Replace("\r", string.Empty).Split(new string[]{"\n"}, System.StringSplitOptions.RemoveEmptyEntries));
			PopulateAreaList(areaList);
		}
	}
	
	/// <summary>
	/// LocalData uses one fixed entry and Amazon downloads the list file; any other connection type
	/// leaves the list as it is.
	/// </summary>
	IEnumerator DownloadRegionList(string filename)
	{
		if (DataDownloader.kConnectionType == DataDownloader.ConnectionType.LocalData)
		{
			List<string> areaList = new List<string>();
			areaList.Add("France/Chamonix");
			PopulateAreaList (areaList);
		}
		else if (DataDownloader.kConnectionType == DataDownloader.ConnectionType.Amazon)
		{
			AmazonSettings amazonSettings = CurrentApplicationInfo.GetAmazonSettings();
			AmazonS3Helper s3Helper = new AmazonS3Helper(amazonSettings);
			// get the download URL for the region list
			string fileURLGet;
			string fileURLHead;
			s3Helper.GetPublicURLs(amazonSettings.Bucket, filename, 360, out fileURLGet, out fileURLHead);
			// Without a GET URL the refresh stops with a log message and keeps the current list.
			if (fileURLGet == null)
			{
				LogProgress("Failed to get URLs for " + filename);
				yield break;
			}

			// download the region list
			string fullOutputPath = Application.persistentDataPath + "/" + Path.GetFileName(filename);
			PathTools.CreateDirectoryRecursive(Path.GetDirectoryName(fullOutputPath));

			RemoteFile remoteFile = new RemoteFile(fileURLGet, fullOutputPath, false, new RemoteFile.GetFileInfoFromHTTPHeaderPolicy(fileURLHead), new RemoteFile.AlwaysDownloadPolicy());
			// Waits for the nested download coroutine to finish before checking errors or reading
			// the file.
			yield return StartCoroutine(remoteFile.Download());
			if (remoteFile.HasError())
			{
				LogProgress("Failed to download region list.");
				yield break;
			}
		
			// open it and split it into lines for the list of regions
			string fileText = File.ReadAllText(remoteFile.GetSavedFilename());
			List<string> areaList = new List<string>(fileText.Replace("\r", string.Empty).Split(new string[]{"\n"}, System.StringSplitOptions.RemoveEmptyEntries));
			PopulateAreaList(areaList);
			LogProgress("Region list successfully refreshed.");
		}
	}

	/// <summary>
	/// Replaces the list, rebuilds the "Country - Area" labels, styles the drop-down and recreates
	/// the box at comboBoxRect. Before the first OnGUI that rect is empty, and OnGUI then rebuilds
	/// the box in place.
	/// </summary>
	void PopulateAreaList(List<string> _areaList)
	{
		areaList = _areaList;
		// populate the combo control
		contents = new List<GUIContent>();
		for(int i=0; i < areaList.Count; i++)
		{
			string areaString;
			string countryString;
			GetArea(_areaList[i], out countryString, out areaString);
			contents.Add(new GUIContent(countryString + " - " + areaString));
		}
		
		listStyle.normal.textColor = Color.white; 
		listStyle.onHover.background =
		listStyle.hover.background = new Texture2D(2, 2);
	    listStyle.padding.left =
	    listStyle.padding.right =
	    listStyle.padding.top =
	    listStyle.padding.bottom = 4;
	
		// A selection past the end of a shorter new list resets to the first entry, so index 7
		// with 3 entries becomes 0.
		if(selectedRegionIndex >= contents.Count)
		{
			selectedRegionIndex = 0;
		}
		
	    comboBoxControl = new ComboBox(comboBoxRect, contents[selectedRegionIndex], contents.ToArray(), "button", "box", listStyle);	
	}
	
	/// <summary>
	/// Prepends, so the newest message comes first, then keeps the first 1000 characters, dropping
	/// the oldest text.
	/// </summary>
	void LogProgress(string message)
	{
		progress = message + "\n" + progress;
		progress = progress.Substring(0, Mathf.Min(progress.Length, 1000));
	}
	
	bool IsVELLENOViewer()
	{
		return (CurrentApplicationInfo.GetApplicationType() == ApplicationType.VELLENOViewer);
	}
	
	public Texture vellenoLogoTexture; 
	public Texture dalvolixLogoTexture;
	public Color TextColor;
	public Color ButtonColor;	
	
}
