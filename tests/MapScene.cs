// The map scene for the map jobs' tests: the host's Map scene and prefabs over a copy of the sample area (data/).
using System;
using System.IO;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Builds the host's Map scene (Terrascope, its managers, TerrainFacade and BigMap, the camera rig) over a copy of
/// the sample area in the test's folder, and runs frames until the terrain and the map objects are loaded.
/// </summary>
public static class MapScene
{
	public static string DataFolder
	{
		get
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
				if (File.Exists(Path.Combine(dir.FullName, "AssemblyCSharp.sln")))
					return Path.Combine(dir.FullName, "data");
			throw new DirectoryNotFoundException("data/");
		}
	}

	/// <summary>Registers the prefabs and points the AssetManager at a copy of the sample area under the test's folder.</summary>
	public static Host.Options Prepare(TestWorld world)
	{
		var options = new Host.Options { DataFolder = DataFolder, WorkFolder = world.Folder };
		Application.dataPath = options.DataFolder;
		Resources.Folder = Path.Combine(options.DataFolder, "Resources");
		Host.Prefabs.Register(options);
		Host.SampleArea.RegisterBundles();
		string persistent = Path.Combine(world.Folder, "app");
		Copy(Path.Combine(options.DataFolder, "downloaded"), persistent);
		if (!AssetManager.HasInstance()) AssetManager.Init(false);
		AssetManager.OverridePersistenDataPath(persistent);
		AssetManager.Instance.SetArea("Sampleland", "SampleValley");
		return options;
	}

	/// <summary>The map scene with its terrain loaded; scene adds to it what the test's path needs (built with it, before its Start).</summary>
	public static void Load(TestWorld world, Action scene = null)
	{
		var options = Prepare(world);
		// Terrascope.Awake sets the terrain's listener; in the app it wakes before BigMap starts loading.
		TerrainFacade.SetListener(new Terrascope.TerrainFacadeListener());
		Engine.Build(() =>
		{
			var startup = Startup();
			Host.SceneMap.Build(options);
			if (scene != null) scene();
			// The start-up scene's UIMainController, unless the test's scene brings its own (with its chosen area).
			if (UnityEngine.Object.FindObjectOfType<UIMainController>() == null) Host.Make.Go("Managers", startup).AddComponent<UIMainController>();
			Host.Serialized.Fill(startup);
		});
		// The heightmaps are read on threads: frames go on in real time until they are in.
		if (!RunUntil(() => TerrainFacade.Instance.IsHeightmapReady()))
			throw new Exception("the terrain did not load");
	}

	/// <summary>Runs frames of dt until cond holds, letting real time pass for the local servers and the reading threads (at most 60 s).</summary>
	public static bool RunUntil(Func<bool> cond, float dt = 1f / 30f)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		while (!cond())
		{
			if (watch.Elapsed.TotalSeconds > 60) return false;
			Engine.Tick(dt);
			System.Threading.Thread.Sleep(2);
		}
		return true;
	}

	/// <summary>
	/// The start-up scene's objects the map runs on, held as host/SceneStartup.cs holds them: ApplicationController
	/// on its own child (the terrain asks it about the device and the foreground), SceneLoader with its UI root and
	/// loading screen (the map shows it while it loads).
	/// </summary>
	static GameObject Startup()
	{
		var root = new GameObject("Startup");
		Host.Make.Child<ApplicationController>(root, "ApplicationController");
		var uiRoot = Host.Make.Go("UI Root", root);
		uiRoot.AddComponent<UIRoot>();
		var camera = Host.Make.Child<Camera>(uiRoot, "Camera");
		camera.orthographic = true;
		camera.gameObject.AddComponent<UICamera>();
		var loadingScreen = Host.Make.Child<LoadingScreen>(camera.gameObject, "LoadingScreen");
		loadingScreen.background = Host.Make.Panel(loadingScreen.gameObject, "Background");
		loadingScreen.foreground = Host.Make.Panel(loadingScreen.gameObject, "Foreground");
		loadingScreen.labelStatus = Host.Make.Label(loadingScreen.foreground.gameObject, "LabelStatus");
		loadingScreen.labelTimer = Host.Make.Label(loadingScreen.foreground.gameObject, "LabelTimer");
		var sceneLoader = Host.Make.Child<SceneLoader>(root, "SceneLoader");
		sceneLoader.uiRoot = uiRoot.transform;
		sceneLoader.uiCamera = camera;
		sceneLoader.loadingScreen = loadingScreen;
		return root;
	}

	static void Copy(string from, string to)
	{
		foreach (string dir in Directory.GetDirectories(from, "*", SearchOption.AllDirectories))
			Directory.CreateDirectory(dir.Replace(from, to));
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			File.Copy(file, file.Replace(from, to), true);
	}
}
