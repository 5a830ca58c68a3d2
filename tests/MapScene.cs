// The map scene for the map jobs' tests: the host's Startup and Map scenes and prefabs over a copy of the sample area (data/).
using System;
using System.IO;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Builds the host's Map scene (Terrascope, its managers, TerrainFacade and BigMap, the camera rig) beside its start-up
/// scene over a copy of the sample area in the test's folder, and runs frames until the terrain and the map objects are loaded.
/// </summary>
public static class MapScene
{
	/// <summary>The repository's data/ folder, as the host finds it.</summary>
	public static string DataFolder
	{
		get { return new Host.Options().DataFolder; }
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
		Host.Program.Copy(Path.Combine(options.DataFolder, "downloaded"), persistent);
		if (!AssetManager.HasInstance()) AssetManager.Init(false);
		AssetManager.OverridePersistenDataPath(persistent);
		AssetManager.Instance.SetArea("Sampleland", "SampleValley");
		return options;
	}

	/// <summary>
	/// The map scene with its terrain loaded; scene adds to it what the test's path needs (built with it, before its Start).
	/// The start-up scene (host/SceneStartup.cs) comes after it, so that a manager the test's scene brings is the one found.
	/// </summary>
	public static void Load(TestWorld world, Action scene = null)
	{
		var options = Prepare(world);
		// Terrascope.Awake sets the terrain's listener; in the app it wakes before BigMap starts loading.
		TerrainFacade.SetListener(new Terrascope.TerrainFacadeListener());
		Engine.Build(() =>
		{
			Host.SceneMap.Build(options);
			if (scene != null) scene();
			Host.SceneStartup.Build(options);
		});
		// The heightmaps are read on threads: frames go on in real time until they are in.
		if (!RunUntil(() => TerrainFacade.Instance.IsHeightmapReady()))
			throw new Exception("the terrain did not load");
	}

	/// <summary>
	/// Runs frames of dt until cond holds, letting real time pass for the local servers and the reading threads: at most
	/// maxFrames frames if given (a bound in game time), else at most a minute of real time.
	/// </summary>
	public static bool RunUntil(Func<bool> cond, float dt = 1f / 30f, int maxFrames = 0)
	{
		var watch = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; maxFrames > 0 ? i < maxFrames : watch.Elapsed.TotalSeconds < 60; i++)
		{
			if (cond()) return true;
			Engine.Tick(dt);
			System.Threading.Thread.Sleep(2);
		}
		return cond();
	}
}
