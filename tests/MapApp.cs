// The sample area opened the way the app opens it: the host's scenes, the downloaded sample, the app's own OpenMap.
using System;
using System.IO;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// The sample area SmplValley as a download leaves it (data/downloaded copied into the test's folder,
/// the Parse catalogue of data/parse in the test's store), the host's first scene loaded, and the map
/// opened through MenuControllerStartupResortSelection.OpenMap, so SceneLoader loads the map scenes.
/// </summary>
static class MapApp
{
	public const string AreaId = Host.SampleArea.AreaId;

	/// <summary>Starts the app with the sample downloaded (and the host's options, if given); returns once the first scene is up.</summary>
	public static void Start(TestWorld world, Host.Options options = null)
	{
		string data = MapScene.DataFolder;
		Host.Program.Copy(Path.Combine(data, "downloaded"), world.Folder);
		Host.Program.Copy(Path.Combine(data, "parse"), Parse.ParseClient.StoreFolder);
		// A user signed up earlier: the stored session skips the sign-in page.
		var user = new Parse.ParseUser { Username = "ann@example.com", Password = "secret1", Email = "ann@example.com" };
		user["DisplayName"] = "Ann Lee";
		user["loginWfb"] = false;
		user.SignUpAsync().Wait();
		options = options ?? new Host.Options();
		options.DataFolder = data;
		options.WorkFolder = world.Folder;
		Host.Program.Start(options);
		Host.SampleArea.RegisterBundles();
		if (!AssetManager.HasInstance()) AssetManager.Init(false);
		Engine.Run(1f, 0.1f);
	}

	/// <summary>The sample area as the catalogue describes it.</summary>
	public static FPArea Area()
	{
		return new FPArea
		{
			Id = AreaId,
			Name = Host.SampleArea.Area,
			DisplayName = "Sample Valley",
			Country = Host.SampleArea.Country,
			Season = MapSeason.Winter,
			Type = MapType.Destination,
			Activities = new System.Collections.Generic.List<MapActivity> { MapActivity.Ski, MapActivity.Hike },
		};
	}

	/// <summary>Opens the sample's map (or the given area's) as the area list does; true once the map UI is loaded and the terrain ready.</summary>
	public static bool Open(FPArea area = null)
	{
		MenuControllerStartupResortSelection.OpenMap(area ?? Area());
		return RunUntil(() => FMMapUIController.instance != null && TerrainFacade.Instance != null && TerrainFacade.Instance.IsHeightmapReady()
			&& !TerrainFacade.Instance.IsInitialLoad() && !SceneLoader.Instance.IsLaunchingScenes());
	}

	/// <summary>Frames of 0.05 s until the condition holds: at most maxFrames frames if given, else a minute of real time.</summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames = 0)
	{
		return MapScene.RunUntil(condition, 0.05f, maxFrames);
	}
}
