using UnityEngine;

public class TordelorDownloadUIController : MonoBehaviour
{
	public SingleAreaDownloadProgressPage downloadProgressPage;

	void Start()
	{
		// Makes sure the shared AssetManager exists before login success starts the data scene.
		if (!AssetManager.HasInstance())
		{
            AssetManager.Init(false);
		}
        MonoBehaviourSingleton<DownloadDataUIController>.Instance.OnLoginSuccess();
	}

	void Update() {
		// Waits while scenes are loading, so no page opens in the middle of a scene change; a map
		// already asked for (waiting behind the scenes loading at start) counts as one.
		if (SceneLoader.Instance.IsLaunchingScenes() || UIMainController.instance.IsInMapScene())
			return;

		// A pending deep link goes straight to the map only when a full download is stored; this
		// is checked every frame while it holds.
		if (DeepLinksController.Instance.haveDeepLink && SingleAreaDownloadProgressPage.HasFullDownload()) {
			downloadProgressPage.OpenMap();
		}
	}
}
