using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using AssemblyCSharp;

#if DALVOLIX_DEV
public class AreaRunner : AreaDownloaderBaseT<AreaDownloaderBase.Result> {
	protected override IEnumerator OnAreaListUpdated (List<FPArea> areas) {
		if (!AreaDownloaderBase.isStreaming) {
			yield break;
		}

		// cleanup existing data
		foreach (FPArea area0 in areas) { 
			FPArea area = area0;
			if (area.DownloadStatus != ModelDataManager.DownloadStatus.ReadyToDownload) {
				ModelDataManager.Delete(ref area);
			}
		}
		yield return null;
	}

	protected override List<FPArea> FilterAreas (List<FPArea> areas) {
		if (!AreaDownloaderBase.isStreaming) {
			return areas.Where(a => (a.Name == "BenNevis")).ToList();
		}
		
		int random = UnityEngine.Random.Range(0, areas.Count);
		return new List<FPArea>() { areas[random] };
	}

	protected override IEnumerator OnAreaLoaded (Result res) {
		Application.RegisterLogCallback(LogUtils.RuntimeBatchModeLogCallback);
		
		Camera cam = CameraController.instance.GetComponentInChildren<Camera>();
		RandomizedCamera randomCamera = cam.gameObject.AddComponent<RandomizedCamera>();
		
		PathTools.CreateDirectoryRecursive(Path.GetFullPath("AreaRunner/"));
		
		randomCamera.cameraTrackFilePath = "AreaRunner/Camera-" + UIMainController.instance.chosenArea.CountryArea.ToString().Replace('/', '-') + ".txt";
		
		float t = Time.time;
		while (Time.time - t < 15 * 60) {
			yield return null;
		}
		
		Application.RegisterLogCallback(null);
	}

	protected override bool OnComplete (List<Result> results) {
		return true;
	}
}
#endif
