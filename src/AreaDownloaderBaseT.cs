using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using AssemblyCSharp;

#if DALVOLIX_DEV
public abstract class AreaDownloaderBaseT<T> : AreaDownloaderBase where T : AreaDownloaderBase.Result, new () {
	private State state = State.None;
	private int launchAreaIndex = 0;
	private DataDownloader downloader; 
	
	private List<T> results = new List<T>();
	private List<string> logErrorMessages = new List<string>();

	protected AreaDownloaderBaseT () { }

	#region MonoBehaviour

	void Start () {
		ParseUtils.MaxRetries = 7;

		Debug.Log("Starting tests: " + AreaDownloaderBase.closeUnity + " " + AreaDownloaderBase.onlyDownload);

		if (!string.IsNullOrEmpty(persistenDataPath)) {
			AssetManager.OverridePersistenDataPath(persistenDataPath);
		}

		this.downloader = new DataDownloader(
			AssetManager.Instance,
			CurrentApplicationInfo.GetAmazonSettings()
		);
		
		ModelDataManager.Instance.CheckForUpdatesInMapScene = false;

		StartCoroutine(DownloadAllAreas());
	}
	
	private void OnLevelWasLoaded () {
		if (state == State.OpenArea) { 
			StartCoroutine(LoadMapScenesCo());
		} else if(state == State.TestArea) {
			StartCoroutine(OpenMapScenesCo());
		} else {
			Debug.LogError("Unwknown state: " + state);
		}
	}
	
	private void Update () {
		Unpause();
	}

	private void Unpause() {}
	
	private void OnApplicationQuit () {
		if (downloader != null) { 
			downloader.CancelDownload();
		}
		
		ResetSettings();
	}

	#endregion

	#region Helper methods

	protected abstract List<FPArea> FilterAreas(List<FPArea> areas);
	protected abstract bool OnComplete (List<T> results);

	#endregion

	#region Coroutines

	IEnumerator DownloadAllAreas () {
		yield return StartCoroutine(OnStart());

		state = State.Download;

		FPUpdateManager updateManager = FPManager.Instance.GetComponent<FPUpdateManager>();

		CoroutineResult<bool> success = new CoroutineResult<bool>();
		yield return StartCoroutine(updateManager.GetAreasFromParse(success));

		if (!success.val) {
			Debug.LogError("AreaDownloader failed. Cannot retrieve areas from Parse...");
			CloseUnity(false);
			yield break;
		}


		List<FPArea> areas = FPManager.Instance.cacheObject.AreaList;
		yield return StartCoroutine(OnAreaListUpdated(areas));

		areas = FilterAreas(new List<FPArea>(areas));
		for (int i = 0; i < areas.Count; i++) {
			FPArea area = areas[i];
			if (area.IsComingSoonArea) {
				continue;
			}

			yield return StartCoroutine(DownloadArea(area));
		}
		
		Debug.Log("Completed downloading areas.");

		yield return StartCoroutine(OnDownloadsCompleted(areas));


		if (AreaDownloaderBase.onlyDownload) {
			Complete();
		} else {
			StartCoroutine(OpenMapScenesCo());
		}
	}

	IEnumerator DownloadArea(FPArea area) {
		Debug.Log("Starting to download area: " + area.Name);
		
		AssetManager.Instance.SetArea(area.Country, area.Name);
		area.DataStatus = isStreaming
			? FPArea.StreamingStatus.Streaming
			: FPArea.StreamingStatus.FullData;

		bool downloadStreamingBase = area.IsStreaming();
		bool downloadSummer = area.Season == MapSeason.Summer;


		CoroutineResult<DataDownloader.Result> result = new CoroutineResult<DataDownloader.Result>();
		CoroutineResult<Exception> exception = new CoroutineResult<Exception>();		
		CoroutineResult<float> progress = new CoroutineResult<float>();

		T res = new T();
		res.area = area;
		
		// Download the main image to start with
		yield return StartCoroutine(downloader.DownloadMainImage(this, result, exception));
		ProcessDownloadResults(downloadSummer, result.val, exception.val, res);

		if (res.downloadStatus == Result.Status.Success) {
			yield return StartCoroutine(downloader.DownloadFiles(this, downloadSummer, downloadStreamingBase, result, exception, progress));
			ProcessDownloadResults(downloadSummer, result.val, exception.val, res);
		}

		results.Add(res);
	}

	protected virtual void CloseUnity (bool success) { }

	protected virtual IEnumerator OnStart () {
		yield break;
	}

	protected virtual IEnumerator OnAreaListUpdated (List<FPArea> areas) {
		yield break;
	}

	protected virtual IEnumerator OnDownloadsCompleted (List<FPArea> areas) {
		yield break;
	}

	protected virtual IEnumerator OnAreaUnloaded () {
		yield break;
	}

	private void ProcessDownloadResults (bool downloadedSummer, DataDownloader.Result downloadResult, Exception exception, T res) {
		bool success = downloadResult == DataDownloader.Result.Success;
		res.downloadStatus = success ? Result.Status.Success : Result.Status.Failed;
		res.downloadResult = downloadResult;
		res.downloadException = exception;
		
		Debug.Log("Downloaded area status: " + downloadResult);
		if (!success) { 
			Debug.LogError("Download failed. Exception: " + exception);
		}
	}

	abstract protected IEnumerator OnAreaLoaded (T res);

	private IEnumerator OpenMapScenesCo () {
		// The next map opens once the download scenes are all loaded and started.
		while (SceneLoader.Instance.IsLaunchingScenes()) {
			yield return null;
		}
		yield return null;
		state = State.OpenArea;
		if (launchAreaIndex >= results.Count) { 
			Debug.Log("Completed loading areas.");
			Complete();
		} else if (!results[launchAreaIndex].downloaded) { 
			Debug.Log("Skipping area " + results[launchAreaIndex].area.Name + ", because it failed to download");
			launchAreaIndex++;
			StartCoroutine(OpenMapScenesCo());
		} else {
			FPArea area = results[launchAreaIndex].area;
			AssetManager.Instance.SetArea(area.Country, area.Name);
			AssetManager.Instance.IsStreaming = area.IsStreaming();
			UIMainController.instance.chosenArea = area;
			launchAreaIndex++;
			SceneLoader.Instance.LaunchMapScenes();
		}
		
	}

	private void LogCallback (string message, string stackTrace, LogType type) {
		if (type == LogType.Error || type == LogType.Exception) {
			logErrorMessages.Add(type + ": " + message + "\n" + stackTrace);
		}
	}

	IEnumerator LoadMapScenesCo () {
		state = State.TestArea;
		logErrorMessages.Clear();

		Application.logMessageReceived += LogCallback;
		
		
		float loadTime = 0;
		bool timeout = false;
		while (
			TerrainFacade.Instance == null
			|| !TerrainFacade.Instance.IsHeightmapReady()
			|| SceneLoader.Instance.loadingScreen.IsLoading()
		) {
			yield return null;
			loadTime += Time.deltaTime;
			if (loadTime > 60f) {
				timeout = true;
				break;
			}
		}

		T res = results.Find(r => r.area == UIMainController.instance.chosenArea);
		
		res.launchStatus = timeout ? Result.Status.Timeout : Result.Status.Success;
		if (timeout) {
			res.lauchErrors = new List<string>(logErrorMessages);
			Debug.LogError("==============================================================================\n" +
				"We failed to load area " + AssetManager.Instance.SelectedCountry + "/" + AssetManager.Instance.SelectedArea + ". " +
				"Loading got a timeout. Aborting!\n" + 
				"==============================================================================\n");

			Complete();
			yield break;
		} else {
			yield return StartCoroutine(OnAreaLoaded(res));
			
			if (res.area.Season == MapSeason.Summer) { 
				res.lauchErrors = new List<string>(logErrorMessages);
			} else {
				foreach (string error in logErrorMessages) { 
					if (error.Split(':')[1] != " Topology Error") { 
						res.lauchErrors.Add(error);
					}
				}
			}
		}
		
		yield return StartCoroutine(TerrainFacade.Instance.UnloadBigMapCo());

		logErrorMessages.Clear();
		
		yield return StartCoroutine(OnAreaUnloaded());
		
		res.lauchErrors.AddRange(logErrorMessages);
		
		Application.logMessageReceived -= LogCallback;

		// Leaving the map as FMMapUIController.ExitMap does.
		UserSettings.LastLoadedAreaId = string.Empty;
		SceneLoader.Instance.LaunchDownloadDataScenes();
	}




	private void Complete () {
		bool success = this.OnComplete(results);
	}

	#endregion

	private enum State {
		None,
		Download,
		OpenArea,
		TestArea
	};
}
#endif
