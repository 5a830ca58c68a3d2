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

	/// <summary>
	/// Starts the app with the host's options (by default: the sample downloaded) and the test's own catalogue rows
	/// beside data/parse's; a user signed up earlier (the stored session skips the sign-in page). Returns once the
	/// first scene is up.
	/// </summary>
	public static void Start(TestWorld world, Host.Options options = null, params Parse.ParseObject[] rows)
	{
		string data = MapScene.DataFolder;
		Host.Program.Copy(Path.Combine(data, "parse"), Parse.ParseClient.StoreFolder);
		Parse.ParseObject.SaveAllAsync(rows).Wait();
		SignUp();
		options = options ?? new Host.Options { Downloaded = true };
		options.DataFolder = data;
		options.WorkFolder = world.Folder;
		Host.Program.Start(options);
		if (!AssetManager.HasInstance()) AssetManager.Init(false);
		Engine.Run(1f, 0.1f);
	}

	/// <summary>Ann, a user of the Parse store with a stored session, as an earlier start left her.</summary>
	public static void SignUp()
	{
		var user = new Parse.ParseUser { Username = "ann@example.com", Password = "secret1", Email = "ann@example.com" };
		user["DisplayName"] = "Ann Lee";
		user["loginWfb"] = false;
		user.SignUpAsync().Wait();
	}

	/// <summary>Runs body with loaded called with each scene's name as it loads, before its objects start (where a test points a part at its own server).</summary>
	public static void WhileScenesLoad(Action<string> loaded, Action body)
	{
		Action<string, int, bool> handler = (name, index, additive) => loaded(name);
		Engine.SceneLoaded += handler;
		try
		{
			body();
		}
		finally
		{
			Engine.SceneLoaded -= handler;
		}
	}

	/// <summary>The rows of the area list once it shows; null before.</summary>
	public static ListItemControllerResortSelectionMenu[] AreaRows()
	{
		var page = UnityEngine.Object.FindObjectOfType<MenuControllerStartupResortSelection>();
		return page != null && page.IsShowing() ? page.listItemsContainerGO.GetComponentsInChildren<ListItemControllerResortSelectionMenu>() : null;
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

	/// <summary>The object pressed as the user presses it (Host.User.Click), and a few frames run.</summary>
	public static void Press(GameObject go)
	{
		Host.User.Click(go);
		RunUntil(() => false, 3);
	}

	public static void Press(MenuControllerBase page, string button)
	{
		Press(page.MainMenuPanelGO.transform.Find(button).gameObject);
	}

	/// <summary>On the open map, the menu toggle pressed, then the main menu's button (e.g. "ButtonPistes").</summary>
	public static void OpenFromMenu(string button)
	{
		Press(FMMapUIController.instance.MenuToggleGO);
		if (!RunUntil(() => MenuControllerMapMainMenu.instance.IsShowing())) throw new Exception("the main menu did not show");
		Press(MenuControllerMapMainMenu.instance, button);
	}

	/// <summary>Frames of 0.05 s until the condition holds: at most maxFrames frames if given, else a minute of real time.</summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames = 0)
	{
		return MapScene.RunUntil(condition, 0.05f, maxFrames);
	}
}
