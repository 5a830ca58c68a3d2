/*
 * Drives scene changes between the download-data and map phases. Awake loads the shared scenes and
 * prefabs, then starts the download-data scenes. The public launch methods start the LaunchScenes
 * coroutine, which can show a loading screen, removes the previous phase's UI, loads a main scene
 * plus additive scenes, and moves each additive scene's UI under the shared uiCamera through
 * LaunchUI. The launchingScenes flag makes overlapping launches run one after another. When a
 * launch asks to delay its UI, allowUILoading holds it until outside code calls AllowUILoading.
 */
using System.Collections;
using AssemblyCSharp;
using mixpanel;
using UnityEngine;

public class SceneLoader : MonoBehaviourSingleton<SceneLoader>
{
	public Transform uiRoot;
	public Camera uiCamera;
	public LoadingScreen loadingScreen;
	
	/// <summary>
	/// Reset to false at the start of each launch, so AllowUILoading only releases a launch if it
	/// is called after that launch has begun its work.
	/// </summary>
	private bool allowUILoading;
	/// <summary>
	/// True from when a launch passes its wait for earlier launches until its scenes and UI are in
	/// place; any later launch spins on it.
	/// </summary>
	private bool launchingScenes;

	protected override void Awake()
	{
		base.Awake();

		Localization.language = UserSettings.Language;

		loadingScreen.Init();

		var sharedScenes = CurrentApplicationInfo.GetGO().sharedScenes;
		// Index 0 is skipped; only the remaining shared scenes are added on top of what is already
		// loaded.
		for (int i = 1; i < sharedScenes.Length; i++)
		{
			Application.LoadLevelAdditive(sharedScenes[i].name);
		}

		var sharedPrefabs = CurrentApplicationInfo.GetGO().sharedPrefabs;
		if (sharedPrefabs.Length > 0)
		{
			// Shared prefabs are grouped under one object that carries the DontDestroy component,
			// unlike per-phase prefabs, which LaunchScenes instantiates with no parent.
			var obj = new GameObject("_SharedPrefabs", new[] { typeof(DontDestroy) });
			LoadPrefabs(sharedPrefabs, obj.transform);
		}

		// At start-up appStart turns off unloading, main-scene loading and async loading, and no
		// loading screen is shown, so the additive download-data scenes load synchronously.
		LaunchDownloadDataScenes(true, false);
	}

	private static void LoadPrefabs(GameObject[] prefabs, Transform parent)
	{
		foreach (var prefab in prefabs)
		{
			if (prefab == null)
			{
				Debug.LogError("Target prefab is null");
			}
			var go = (GameObject) Object.Instantiate(prefab);
			go.transform.parent = parent;
		}
	}

	public bool IsLaunchingScenes()
	{
		return launchingScenes;
	}

	public void LaunchDownloadDataScenes()
	{
		LaunchDownloadDataScenes(false, true);
	}

	private void LaunchDownloadDataScenes(bool appStart, bool showLoadingScreen)
	{
		var downloadDataPrefabs = CurrentApplicationInfo.GetGO().downloadDataPrefabs;
		var downloadDataScenes = CurrentApplicationInfo.GetDownloadDataScenes();
		// Only a later return to download data has map scenes whose UI must be torn down.
		var mapScenes = appStart ? null : CurrentApplicationInfo.GetMapScenes();

		StartCoroutine(LaunchScenes(false, downloadDataPrefabs, downloadDataScenes, mapScenes,
			!appStart, showLoadingScreen, "downloadData", LocalizationUtils.LoadingMessageUnloadingMap,
			LocalizationUtils.LoadingMessageDownloadScenes, false, !appStart));

		// Set as soon as the coroutine has started, while its loading is still running over later
		// frames.
		UIMainController.instance.scene = SceneType.DownloadData;
	}

	public void LaunchMapScenes()
	{
		var mapPrefabs = CurrentApplicationInfo.GetGO().mapPrefabs;
		var mapScenes = CurrentApplicationInfo.GetMapScenes();
		var unloadScenes = CurrentApplicationInfo.GetDownloadDataScenes();

		// Map launches remove the download-data UI, replace the main scene, show a loading screen,
		// wait for AllowUILoading and load the additive scenes asynchronously.
		StartCoroutine(LaunchScenes(true, mapPrefabs, mapScenes, unloadScenes, true, true, "map",
			LocalizationUtils.LoadingMessageMakingMountains, LocalizationUtils.LoadingMessageMapScenes, true, true));

		UIMainController.instance.scene = SceneType.Map;
	}
	
	public void AllowUILoading()
	{
		allowUILoading = true;
	}

	public bool IsLoadingScreenBlending()
	{
		return loadingScreen.IsBlending();
	}

	/// <summary>
	/// scenes[0] is the main scene, loaded with LoadLevel only when loadMainScene is set; scenes[1]
	/// onward are loaded additively and can have their UI integrated.
	/// </summary>
	private IEnumerator LaunchScenes(bool mapScenes, GameObject[] prefabs, CurrentApplicationInfo.SceneInfo[] scenes,
		CurrentApplicationInfo.SceneInfo[] oldScenes, bool loadMainScene, bool showLoadingScreen, string sceneName,
		string loadingMessage, string loadingDebugMessage, bool delayUILoading, bool asyncSceneLoading)
	{
		// Leaving here, before the loading screen is shown and sleep is disabled, leaves nothing
		// to undo.
		if (scenes.Length == 0)
		{
			Debug.LogError("No " + sceneName + " scenes in CurrentApplicationInfo. Cancelling load...");
			yield break;
		}

		LoadingScreen.Instance loadingScreenInstance = null;
		if (showLoadingScreen)
		{
			loadingScreenInstance = ShowLoadingScreen(false, loadingMessage, loadingDebugMessage);
		}

		var sleepTimeout = MonoBehaviourSingleton<SleepTimeoutController>.Instance.DisableSleep();

		// A second launch keeps its loading screen and sleep lock while it waits for the running
		// launch to clear the flag.
		if (launchingScenes)
		{
			Debug.LogWarning("Already loading scenes");

			while (launchingScenes)
			{
				yield return null;
			}
		}

		launchingScenes = true;
		allowUILoading = false;

		if (mapScenes)
		{
			// This forces a map to reload after we leave. Stop this being happen.
			UserSettings.LastLoadedAreaId = string.Empty;
		}

		if (showLoadingScreen)
		{
			// No scene is torn down until the loading screen has stopped blending.
			while (IsLoadingScreenBlending())
			{
				yield return null;
			}
		}

		if (oldScenes != null)
		{
			foreach (var scene in oldScenes)
			{
				UnloadUI(scene.name);
			}

			// One frame passes so the Destroy calls take effect before unused controllers are
			// removed.
			yield return null;

			if (UIMainController.instance != null)
			{
				UIMainController.instance.RemoveUnusedControllers();
			}
		}

		if (loadMainScene)
		{
			if (Application.loadedLevelName == scenes[0].name)
			{
				Debug.LogError("You're trying to load the same scene as the one that is loaded now: " +
					Application.loadedLevelName);
			}
			
			var timer = new LoadingTimer("Loading: " + scenes[0].name, 1);
			timer.Start();
			// LoadLevel finishes on the following frame, so the yield lets the level switch
			// complete before prefabs are instantiated into it.
			Application.LoadLevel(scenes[0].name);
			timer.End();
			yield return null;
		}

		// With a null parent these prefabs sit at the scene root, so a later non-additive
		// LoadLevel removes them.
		LoadPrefabs(prefabs, null);

		if (delayUILoading)
		{
			if (showLoadingScreen)
			{
				// The first loading screen is swapped for a transparent one showing the UI message
				// while the coroutine waits for AllowUILoading.
				HideLoadingScreen(ref loadingScreenInstance);
				loadingScreenInstance = ShowLoadingScreen(true, loadingMessage, LocalizationUtils.LoadingMessageUI);
			}

			while (!allowUILoading)
			{
				yield return null;
			}

			while (IsLoadingScreenBlending())
			{
				yield return null;
			}
		}

		if (!asyncSceneLoading)
		{
			// All additive loads are issued first; after one frame the scenes exist, and their UI
			// can be found by name.
			for (int i = 1; i < scenes.Length; i++)
			{
				Application.LoadLevelAdditive(scenes[i].name);
			}

			yield return null;

			for (int i = 1; i < scenes.Length; i++)
			{
				IntegrateSceneUI(scenes[i]);
			}
		}
		else
		{
			for (int i = 1; i < scenes.Length; i++)
			{
				var timer = new LoadingTimer("Loading: " + scenes[i].name, 1);
				timer.Start();

				var ao = Application.LoadLevelAdditiveAsync(scenes[i].name);
				// With activation held back, progress stops at 0.9 once loading is done, so the
				// loop waits for that point before activating.
				ao.allowSceneActivation = false;

				Debug.Log("Started loading: " + scenes[i].name);
				
				while (ao.progress < 0.9f)
				{
					yield return null;
				}

				timer.End();
				timer = new LoadingTimer("Activating: " + scenes[i].name, 1);
				timer.Start();

				Debug.Log("Activating");
				ao.allowSceneActivation = true;

				// Scenes load one at a time; each scene's UI is integrated before the next load
				// starts.
				yield return ao;

				timer.End();
				Debug.Log("LaunchUI");
				IntegrateSceneUI(scenes[i]);
			}
		}

		if (mapScenes)
		{
			// Recorded only after every scene has loaded, so an interrupted map load leaves the id
			// empty.
			UserSettings.LastLoadedAreaId = UIMainController.instance.chosenArea.Id;
			OnSwitchToMapSceneComplete();
		}

		// Cleared before the loading screen is hidden, so a waiting launch can go ahead from the
		// next frame.
		launchingScenes = false;

		if (showLoadingScreen)
		{
			HideLoadingScreen(ref loadingScreenInstance);

			if (UIMainController.instance.IsInMapScene())
			{
				LogMapLoaded();
			}
		}

		// The token returned by DisableSleep is handed back here to restore sleep.
		MonoBehaviourSingleton<SleepTimeoutController>.Instance.ResumeSleep(ref sleepTimeout);
	}

	private void IntegrateSceneUI(CurrentApplicationInfo.SceneInfo scene)
	{
		if (scene.integrateUI)
		{
			var timer = new LoadingTimer("LaunchUI: " + scene.name, 1);
			timer.Start();
			LaunchUI(scene.name);
			timer.End();
		}
	}

	/// <summary>
	/// Expects two objects named after the scene, for example "HudRoot" and "Hud" for a scene named
	/// Hud, where "Hud" is the UI root carrying a UIWidget.
	/// </summary>
	private void LaunchUI(string sceneName)
	{
		var sceneRoot = GameObject.Find(sceneName + "Root");
		if (sceneRoot == null)
		{
			Debug.LogError("Failed to find scene root: " + sceneName);
		}

		var sceneUI = GameObject.Find(sceneName);
		if (sceneUI == null)
		{
			Debug.LogError("Failed to find UI root");
		}

		sceneUI.transform.parent = uiCamera.transform;
		sceneUI.transform.localScale = Vector3.one;

		var uiRootWidget = sceneUI.GetComponent<UIWidget>();
		// Zero offsets on all four sides make the scene's UI root fill the shared uiRoot.
		uiRootWidget.SetAnchor(uiRoot.gameObject, 0, 0, 0, 0);

		var uiAnchors = sceneUI.GetComponentsInChildren<UIAnchor>(true);
		foreach (var uiAnchor in uiAnchors)
		{
			uiAnchor.uiCamera = uiCamera;
		}

		var uiAnchorWidgets = sceneUI.GetComponentsInChildren<UIWidget>(true);

		// Widget anchors that pointed at the scene's own UI root, matched by object name, are
		// redirected to the shared uiRoot.
		foreach (var uiWidget in uiAnchorWidgets)
		{
			if (EqualsAnchorTargetName(uiWidget.leftAnchor.target, sceneUI.name))
			{
				uiWidget.leftAnchor.target = uiRoot;
			}
			if (EqualsAnchorTargetName(uiWidget.rightAnchor.target, sceneUI.name))
			{
				uiWidget.rightAnchor.target = uiRoot;
			}
			if (EqualsAnchorTargetName(uiWidget.bottomAnchor.target, sceneUI.name))
			{
				uiWidget.bottomAnchor.target = uiRoot;
			}
			if (EqualsAnchorTargetName(uiWidget.topAnchor.target, sceneUI.name))
			{
				uiWidget.topAnchor.target = uiRoot;
			}
		}
		
		// We need to remove the scene root object so that the anchors in the label stuff get destroyed.
		// These anchors can try and get to their target after we've changed the scene.
		// What is supposed to happen is that they get destroyed when the camera is destroyed, but there's too
		// much going on, for me to trust that. Should *always* be safe to just destroy the anchor roots.
		// The scene doesn't live on after this method anyway.
		Destroy(sceneRoot);
	}

	private static void UnloadUI(string name)
	{
		// If no object has that name, nothing is destroyed.
		var obj =  GameObject.Find(name);
		if (obj != null)
		{
			Destroy(obj);
		}
	}

	private bool EqualsAnchorTargetName(Transform target, string name)
	{
		// A null target means that side is unanchored, so it never matches.
		return target != null && target.gameObject.name == name;
	}

	private void LogMapLoaded()
	{
		MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("MapLoadComplete");
		MonoBehaviourSingleton<AnalyticsController>.Instance.People_Increment("MapLoadCompleteCount");
		MonoBehaviourSingleton<AnalyticsController>.Instance.People_Set("LastMapUsed",
			UIMainController.instance.chosenArea.CountryArea.ToString());
	}

	private bool IsLoading()
	{
		return loadingScreen.IsLoading();
	}

	public LoadingScreen.Instance ShowLoadingScreen(bool transparentColor, string label, string debugLabel)
	{
		return loadingScreen.Show(transparentColor, label, debugLabel);
	}

	public void HideLoadingScreen(ref LoadingScreen.Instance instance)
	{
		loadingScreen.Hide(ref instance);
	}

	private void OnSwitchToMapSceneComplete()
	{
		Debug.Log("********************************************************************************************************");
		Debug.Log("SceneLoader.OnSwitchToMapSceneComplete()");

		MonoBehaviourSingleton<AnalyticsController>.Instance.LogAreaEvent("LoadedMap");
	}
}
