// The sample area opened the way the app opens it: the host's scenes, the downloaded sample, the app's own OpenMap.
using System;
using System.IO;
using System.Linq;
using System.Threading;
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

	public static string DataFolder()
	{
		for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			if (File.Exists(Path.Combine(dir.FullName, "AssemblyCSharp.sln")))
				return Path.Combine(dir.FullName, "data");
		throw new DirectoryNotFoundException("data/");
	}

	static void Copy(string from, string to)
	{
		foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
		{
			string target = Path.Combine(to, Path.GetRelativePath(from, file));
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			File.Copy(file, target, true);
		}
	}

	/// <summary>Starts the app with the sample downloaded; returns once the first scene is up.</summary>
	public static void Start(TestWorld world)
	{
		string data = DataFolder();
		Copy(Path.Combine(data, "downloaded"), world.Folder);
		Copy(Path.Combine(data, "parse"), Parse.ParseClient.StoreFolder);
		// A user signed up earlier: the stored session skips the sign-in page.
		var user = new Parse.ParseUser { Username = "ann@example.com", Password = "secret1", Email = "ann@example.com" };
		user["DisplayName"] = "Ann Lee";
		user["loginWfb"] = false;
		user.SignUpAsync().Wait();
		Host.Program.Start(new Host.Options { DataFolder = data, WorkFolder = world.Folder });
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

	/// <summary>Opens the sample's map as the area list does; true once the map UI is loaded and the terrain ready.</summary>
	public static bool Open()
	{
		// The listener Terrascope's Awake sets; BigMap's Awake (built first in the host's map scene) already asks it.
		TerrainFacade.SetListener(new Terrascope.TerrainFacadeListener());
		Skin(CurrentApplicationInfo.GetAppSkin());
		// The user's own marker, which the map scene shows (the host's scene leaves PeopleManager's default).
		Action<string, int, bool> loaded = (name, index, additive) =>
		{
			if (name == Host.Scenes.Map) UnityEngine.Object.FindObjectOfType<PeopleManager>().CreateGPSMarker = true;
			if (name == Host.Scenes.MapUI)
			{
				MapMenus();
				foreach (var menu in UnityEngine.Object.FindObjectsOfType<MenuController>())
				{
					Slide(menu);
					foreach (var labels in menu.GetComponentsInChildren<TrackInfoLabels>(true)) Host.Make.Wire(labels, 0);
					// The profile's gradient asset: eight colour keys, one per gradient band.
					var profile = menu as ProfilePopUp;
					if (profile != null && profile.gradientObject == null)
					{
						profile.gradient = new Gradient();
						profile.gradient.SetKeys(Enumerable.Range(0, 8).Select(i => new GradientColorKey(Color.white, i / 7f)).ToArray(), new[] { new GradientAlphaKey(1f, 0f) });
					}
				}
			}
		};
		Engine.SceneLoaded += loaded;
		MenuControllerStartupResortSelection.OpenMap(Area());
		try
		{
			return RunUntil(() => FMMapUIController.instance != null && TerrainFacade.Instance != null && TerrainFacade.Instance.IsHeightmapReady()
			&& !TerrainFacade.Instance.IsInitialLoad() && !SceneLoader.Instance.IsLaunchingScenes());
		}
		finally
		{
			Engine.SceneLoaded -= loaded;
		}
	}

	/// <summary>The map UI's pages that FMMapUIController does not point at (the host's map UI has only those it does).</summary>
	static readonly Type[] kMapPages =
	{
		typeof(MenuControllerFreerideMenu), typeof(MenuControllerLiftsMenu), typeof(MenuControllerRestaurantCafeBarMenu),
		typeof(MenuControllerRestaurantDetailMenu), typeof(MenuControllerCommentsMenu), typeof(MenuControllerMoreMaps),
		typeof(MenuControllerFreerideChecklist), typeof(MenuControllerKeyAltitudeMenu), typeof(MenuControllerKeyAspectMenu),
		typeof(MenuControllerKeyAspectOverlay), typeof(MenuControllerKeyGradientMenu), typeof(MenuControllerKeyZoneColorMenu),
		typeof(MenuControllerCrevassesMenu), typeof(MenuControllerProfileWidgetDisplayMenu), typeof(MenuControllerAvalancheHotspotsMenu),
	};

	/// <summary>Adds the missing pages under the map UI, each wired as the host wires FMMapUIController's pages.</summary>
	static void MapMenus()
	{
		var ui = GameObject.Find(Host.Scenes.MapUI);
		Engine.Build(() =>
		{
			// The comments cache, a manager of the start-up scene's that the host leaves out.
			if (UnityEngine.Object.FindObjectOfType<CommentsController>() == null) GameObject.Find("Managers").AddComponent<CommentsController>();
			foreach (Type type in kMapPages)
			{
				if (UnityEngine.Object.FindObjectOfType(type) != null) continue;
				var page = Host.Make.Menu(type, ui, type.Name);
				Host.Make.Wire(page, 1);
				Host.Serialized.Fill(page.gameObject);
				// The profile widget draws its curve into a mesh object of its prefab.
				var profile = page as MenuControllerProfileWidgetDisplayMenu;
				if (profile != null)
				{
					profile.profileMeshContainer.AddComponent<MeshFilter>();
					profile.profileMeshContainer.AddComponent<MeshRenderer>();
				}
			}
		});
	}

	/// <summary>
	/// What a page's prefab holds for MenuController's sliding (the host's pages have none yet): the anchor the slide
	/// tweens, the scroll view of the list, and the toggle that opens the page.
	/// </summary>
	static void Slide(MenuController menu)
	{
		if (menu.panelMainAnchor == null) menu.panelMainAnchor = menu.MainMenuPanelGO.AddComponent<UIAnchor>();
		// The list scrolls with the page's panel (NGUI keeps a scroll view and its panel on one object).
		if (menu.myScrollView == null) menu.myScrollView = menu.MainMenuPanelGO.AddComponent<UIScrollView>();
		if (menu.myToggle == null) menu.myToggle = Host.Make.Child<UIToggle>(menu.gameObject, "Toggle");
	}

	/// <summary>The skin's altitude bands and zones, which the host's ApplicationInfo leaves empty (its art and inspector lists).</summary>
	static void Skin(AppSkin skin)
	{
		skin.altitudeColors = new[] { Color.green, Color.yellow, new Color(1f, 0.5f, 0f), Color.red, Color.magenta, Color.blue, Color.white, Color.gray };
		var polygon = new[] { ZoneType.Moguls, ZoneType.Crevasses, ZoneType.OffPiste, ZoneType.FunPark, ZoneType.ImpenetrableForest, ZoneType.AvalancheHotSpot, ZoneType.Beginners };
		skin.polygonZones = Array.ConvertAll(polygon, t => new AppSkin.PolygonZone { zoneType = t, levels = new[] { Color.red, Color.yellow } });
		var shader = new[] { ZoneType.Flats, ZoneType.Aspect, ZoneType.Gradient, ZoneType.Altitude };
		skin.shaderZones = Array.ConvertAll(shader, t => new AppSkin.Zone { zoneType = t, levels = new[] { Color.cyan } });
		var contour = new[] { ZoneType.OutOfBounds, ZoneType.Cliffs, ZoneType.UnreliableData, ZoneType.SkiAreaBoundary, ZoneType.ProhibitedArea };
		skin.contourZones = Array.ConvertAll(contour, t => new AppSkin.ContourZone { zoneType = t, levels = new[] { Color.red }, material = Host.Make.Material("Contour" + t) });
		skin.otherShaderZones = new ZoneType[0];
	}

	/// <summary>
	/// Runs frames of 0.05 s (letting real time pass for the background reads) until the condition holds: at most
	/// maxFrames frames if given (a bound in game time), else for at most a minute of real time.
	/// </summary>
	public static bool RunUntil(Func<bool> condition, int maxFrames = 0)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		for (int i = 0; maxFrames > 0 ? i < maxFrames : clock.Elapsed.TotalSeconds < 60; i++)
		{
			if (condition()) return true;
			Engine.Tick(0.05f);
			Thread.Sleep(2);
		}
		return condition();
	}
}
