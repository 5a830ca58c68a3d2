// The map scenes: the 3D map (Terrascope and its managers, the terrain, camera rig, lights) and the map UI.
using System;
using System.Linq;
using UnityEngine;

namespace Host
{
	public static class SceneMap
	{
		/// <summary>mapScenes[0], loaded with LoadLevel when an area is opened.</summary>
		public static void Build(Options options)
		{
			// The camera rig: CameraController on the rig, the main camera under it.
			var rig = Make.Go("CameraRig");
			rig.AddComponent<CameraController>();
			var cameraGo = Make.Go("Main Camera", rig);
			cameraGo.tag = "MainCamera";
			var camera = cameraGo.AddComponent<Camera>();
			camera.fieldOfView = 45f;
			camera.nearClipPlane = 10f;
			camera.farClipPlane = 200000f;

			// Lights, looked up by name by the layer manager as well.
			var defaultLight = Light("DefaultLight", LightType.Directional);
			var fillLight = Light("FillLight", LightType.Directional);
			var viewLight = Light("ViewLight", LightType.Directional);
			var outerLight = Light("OuterTerrainLight", LightType.Directional);

			// Terrascope first: its Awake gives TerrainFacade the listener that BigMap's Awake asks for the area.
			var go = Make.Go("Terrascope");

			// The terrain: TerrainFacade with the BigMap it drives, and the zone stencils.
			var terrain = Make.Go("TerrainFacade");
			terrain.AddComponent<TerrainFacade>();
			var bigMap = terrain.AddComponent<BigMap>();
			Make.Art(bigMap);
			var terrainZones = Make.Child<TerrainZones>(terrain, "TerrainZones");
			Make.Art(terrainZones);

			// Terrascope and the managers it takes from its own object in Awake.
			go.AddComponent<GPSDevice>();
			go.AddComponent<TerrainManager>();
			go.AddComponent<SymbolManager>();
			go.AddComponent<PisteManager>();
			go.AddComponent<TrackManager>();
			go.AddComponent<LiftManager>();
			var zones = go.AddComponent<ZoneManager>();
			zones.terrainZones = terrainZones;
			go.AddComponent<HouseManager>();
			go.AddComponent<RoadManager>();
			go.AddComponent<RouteManager>();
			go.AddComponent<PeopleManager>().CreateGPSMarker = true;
			var layers = go.AddComponent<LayerManager>();
			layers.terrainZones = terrainZones;
			layers.DefaultLight = defaultLight.gameObject;
			layers.FillLight = fillLight.gameObject;
			layers.ViewLight = viewLight.gameObject;
			layers.outerTerrainLight = outerLight.gameObject;
			layers.borderLight = outerLight;
			layers.KeysFolder = Make.Go("Keys", go);
			layers.GradientKeyGraphics = Make.Go("GradientKeyGraphics", layers.KeysFolder);
			layers.GradientKeyLabels = Make.Go("GradientKeyLabels", layers.KeysFolder);
			layers.AltitudeKeyGraphics = Make.Go("AltitudeKeyGraphics", layers.KeysFolder);
			layers.AltitudeKeyLabels = Make.Go("AltitudeKeyLabels", layers.KeysFolder);
			layers.gradObj = Make.Go("GradientObject", go);
			go.AddComponent<ProfileManager>();
			go.AddComponent<LiveStatusController>();
			go.AddComponent<TouchGestureListener>();
			go.AddComponent<FlyThroughController>();
			go.AddComponent<LabelManager>().CamRigTransform = rig.transform;
			go.AddComponent<CameraDistanceEstimator>();
			var terrascope = go.AddComponent<Terrascope>();
			terrascope.CameraController = rig.GetComponent<CameraController>();
			terrascope.DefaultLight = defaultLight;
			terrascope.FillLight = fillLight;
			foreach (var c in go.GetComponents<MonoBehaviour>()) Make.Art(c);
			StatusFeeds.Point(go);
			SceneSharing.Map();

			// The folders the managers put their objects in (found by name).
			Make.Go("Symbols");
			Make.Go("People");
			Make.Go("Person Labels").AddComponent<UIPanel>();
			Make.Go("Map Labels").AddComponent<UIPanel>();

			var recorder = Recorder();
			SceneMapPages.Map(go);

			SceneVariants.Map(options);
			if (options.Digitiser) SceneDigitiser.Build(options);
			foreach (var root in new[] { rig, terrain, go, defaultLight.gameObject, fillLight.gameObject, viewLight.gameObject, outerLight.gameObject, recorder })
				Serialized.Fill(root);
		}

		/// <summary>
		/// The dev build's camera recorder (it moves the camera rig through recorded checkpoints), its settings dialog,
		/// and the snake tracker it drives (a stored track drawn up to the playback time), with the buttons that call them
		/// and the inputs whose labels they read (the record's name, a checkpoint's duration, a snake checkpoint's time and pause).
		/// </summary>
		static GameObject Recorder()
		{
			var root = Make.Go("Recorder");
			var recorder = root.AddComponent<Recorder>();
			recorder.NameLabel = Make.Input(root, "NameInput").label;
			recorder.DurationLabel = Make.Input(root, "DurationInput").label;
			Make.Wire(recorder, 0);

			var settings = Make.Child<RecorderSettings>(root, "RecorderSettings");
			settings.owner = recorder;
			Make.Wire(settings, 0);
			Make.Button(root, "ButtonSettings").onClick.Add(new EventDelegate(settings, "ToggleDialog"));
			Make.Button(settings.dialog, "ButtonHighEnd").onClick.Add(new EventDelegate(settings, "HighEndSettings"));
			Make.Button(settings.dialog, "ButtonPreloadAll").onClick.Add(new EventDelegate(settings, "PreloadAll"));

			var snake = Make.Child<SnakeTracker>(root, "SnakeTracker");
			snake.TrackPointPrefab = Prefabs.Asset("Host/TrackPoint", () =>
			{
				var point = Make.Quad("TrackPoint");
				point.AddComponent<ScaleRelativeToCamera>();
				return point;
			});
			snake.TimestampLabel = Make.Input(snake.gameObject, "TimestampInput").label;
			snake.DurationLabel = Make.Input(snake.gameObject, "PauseDurationInput").label;
			Make.Wire(snake, 0);
			Make.Button(root, "ButtonSnakeTracker").onClick.Add(new EventDelegate(snake, "ToggleContainer"));
			foreach (string handler in new[] { "OnNewButtonClick", "OnUpdateButtonClick", "OnDeleteButtonClick" })
				Make.Button(snake.ToolsContainer, handler.Replace("On", "").Replace("Click", "")).onClick.Add(new EventDelegate(snake, handler));
			snake.ColorInput.onChange.Add(new EventDelegate(snake, "OnColorInputChanged"));
			snake.TimeScaleInput.onChange.Add(new EventDelegate(snake, "OnTimeScaleInputChanged"));
			return root;
		}

		static Light Light(string name, LightType type)
		{
			var light = Make.Child<Light>(null, name);
			light.type = type;
			return light;
		}

		/// <summary>
		/// mapScenes[1] (integrateUI): "MapUIRoot" holding the UI object "MapUI" with FMMapUIController, its menus
		/// and pop-ups (each inspector slot filled with a child of the right kind) and the "PopUps" folder.
		/// </summary>
		public static void BuildUI(Options options)
		{
			var sceneRoot = Make.Go(Scenes.MapUI + "Root");
			var ui = Make.Go(Scenes.MapUI, sceneRoot);
			ui.AddComponent<UIWidget>();
			ui.AddComponent<PageSwitcher>();
			Make.Go("PopUps", ui);
			// The label with the user's position, found by name by PeopleManager.
			Make.Label(ui, "TextLabelAltGPS").gameObject.AddComponent<PositionLabelUpdater>();
			var controller = ui.AddComponent<FMMapUIController>();
			Make.Wire(controller, 1);
			// The zone key button opens the legend of the zone shown.
			Make.OnClick(controller.zoneKeyButtonController.keyButton, controller.zoneKeyButtonController, "HandleKeyButtonClick");
			foreach (Type type in kPages)
			{
				if (ui.GetComponentsInChildren<MenuControllerBase>(true).Any(type.IsInstanceOfType)) continue;
				Make.Wire(Make.Menu(type, ui, type.Name), 1);
			}
			SceneMapTracks.UI(ui, controller);
			SceneSharing.UI(ui, controller);
			RootParents(ui, controller.menuControllerMapMainMenu);
			Owners(ui);
			foreach (var menu in ui.GetComponentsInChildren<MenuController>(true)) Slide(menu);
			foreach (var labels in ui.GetComponentsInChildren<TrackInfoLabels>(true)) Make.Wire(labels, 0);
			Parts(ui);
			Rows(ui);
			SceneMapPages.UI(ui, controller);
			SceneVariants.MapUI(options, ui, controller);
			// The symbol pop-ups are inactive until their Show activates them, as the scene holds them.
			foreach (var popUp in ui.GetComponentsInChildren<SymbolPopUp>(true)) popUp.gameObject.SetActive(false);
			StatusFeeds.Point(ui);
			Serialized.Fill(sceneRoot);
		}

		/// <summary>The map UI's pages that FMMapUIController has no field for (the code finds them by type or .instance).</summary>
		static readonly Type[] kPages =
		{
			typeof(MenuControllerFreerideMenu), typeof(MenuControllerLiftsMenu), typeof(MenuControllerRestaurantCafeBarMenu),
			typeof(MenuControllerRestaurantDetailMenu), typeof(MenuControllerCommentsMenu), typeof(MenuControllerMoreMaps),
			typeof(MenuControllerFreerideChecklist), typeof(MenuControllerKeyAltitudeMenu), typeof(MenuControllerKeyAspectMenu),
			typeof(MenuControllerKeyAspectOverlay), typeof(MenuControllerKeyGradientMenu), typeof(MenuControllerKeyZoneColorMenu),
			typeof(MenuControllerCrevassesMenu), typeof(MenuControllerProfileWidgetDisplayMenu), typeof(MenuControllerAvalancheHotspotsMenu),
			typeof(MenuControllerMapObjects),
		};

		/// <summary>The pages that go back to the root menu (settings, SOS, avalanche hot spots) point at the map's main menu, not a page of their own.</summary>
		static void RootParents(GameObject ui, MenuController mainMenu)
		{
			foreach (var page in ui.GetComponentsInChildren<MenuControllerBase>(true))
			{
				var field = page.GetType().GetField("menuControllerRootParentMenu");
				if (field == null || field.GetValue(page) as MenuController == mainMenu) continue;
				var made = field.GetValue(page) as MenuController;
				field.SetValue(page, mainMenu);
				if (made != null) UnityEngine.Object.DestroyImmediate(made.gameObject);
			}
		}

		/// <summary>A page's list generator reports to the page it sits in (its owner), not a page of its own.</summary>
		static void Owners(GameObject ui)
		{
			foreach (var c in ui.GetComponentsInChildren<MonoBehaviour>(true))
			{
				var field = c.GetType().GetField("owner");
				if (field == null || !typeof(MenuControllerBase).IsAssignableFrom(field.FieldType)) continue;
				MenuControllerBase page = null;
				for (Transform t = c.transform; t != null && page == null; t = t.parent)
				{
					var p = t.GetComponent(field.FieldType) as MenuControllerBase;
					if (p != null && p != field.GetValue(c) as MenuControllerBase) page = p;
				}
				if (page == null) continue;
				var made = field.GetValue(c) as MenuControllerBase;
				field.SetValue(c, page);
				if (made != null) UnityEngine.Object.DestroyImmediate(made.gameObject);
			}
		}

		/// <summary>What a page's prefab holds for MenuController's sliding: the anchor the slide tweens, the list's scroll view (on the page's panel, as NGUI keeps them), the toggle that opens the page.</summary>
		static void Slide(MenuController menu)
		{
			if (menu.panelMainAnchor == null) menu.panelMainAnchor = menu.MainMenuPanelGO.AddComponent<UIAnchor>();
			// A page whose prefab has a scroll view of its own (a pop-up's contents) slides that one.
			if (menu.myScrollView == null) menu.myScrollView = menu.GetComponentInChildren<UIScrollView>(true) ?? menu.MainMenuPanelGO.AddComponent<UIScrollView>();
			if (menu.myToggle == null) menu.myToggle = Make.Child<UIToggle>(menu.gameObject, "Toggle");
		}

		/// <summary>Nested parts of the pages' prefabs: the profile widget's mesh object, the profile pop-up's gradient asset (a key per gradient band).</summary>
		static void Parts(GameObject ui)
		{
			var widget = ui.GetComponentInChildren<MenuControllerProfileWidgetDisplayMenu>(true);
			widget.profileMeshContainer.AddComponent<MeshFilter>();
			widget.profileMeshContainer.AddComponent<MeshRenderer>();
			foreach (var profile in ui.GetComponentsInChildren<ProfilePopUp>(true))
			{
				if (profile.gradientObject != null) continue;
				profile.gradient = new Gradient();
				profile.gradient.SetKeys(Enumerable.Range(0, 8).Select(i => new GradientColorKey(Color.white, i / 7f)).ToArray(), new[] { new GradientAlphaKey(1f, 0f) });
			}
		}

		/// <summary>
		/// The list pages' row prefabs and clipped panels: tracks, lifts, restaurants, comments, and the pistes list with
		/// its colour filters (the filter button is a template in the page, its toggle calling the page).
		/// </summary>
		static void Rows(GameObject ui)
		{
			ui.GetComponentInChildren<MenuControllerTracksMenu>(true).listItemPrefab = Row<ListItemControllerTrackMenu>("ListItem_Track", 0);
			ui.GetComponentInChildren<MenuControllerRestaurantCafeBarMenu>(true).listItemPrefab = Row<ListItemControllerRestaurantCafeBarMenu>("ListItem_Restaurant", 0);
			ui.GetComponentInChildren<MenuControllerCommentsMenu>(true).listItemPrefab = Prefabs.Asset("Host/ListItem_Comment", () =>
			{
				var go = Make.Go("ListItem_Comment");
				Make.Label(go, "Header");
				Make.Label(go, "Text");
				return go;
			});

			var lifts = ui.GetComponentInChildren<MenuControllerLiftsMenu>(true);
			lifts.listGenerator.prefab = Row<ListItemControllerLiftsMenu>("ListItem_Lift", 100);
			Clip(lifts.mainPanel);

			var pistes = ui.GetComponentInChildren<MenuControllerPistesMenu>(true);
			pistes.listGenerator.prefab = Row<ListItemControllerPistesMenu>("ListItem_Piste", 100);
			Make.Wire(pistes.filtersGenerator, 0);
			var filter = Make.Go("PisteFilter", pistes.gameObject);
			Make.Widget(filter, "Bounds").SetDimensions(60, 60);
			filter.AddComponent<UIToggle>().onChange.Add(new EventDelegate(pistes, "OnFilterChanged"));
			Make.Wire(filter.AddComponent<PisteFilter>(), 0);
			filter.SetActive(false);
			pistes.filtersGenerator.prefab = filter;
			Clip(pistes.mainPanel);
		}

		/// <summary>A row prefab: the controller on a widget (height 0: unsized), its inspector references made as children.</summary>
		static GameObject Row<T>(string name, int height) where T : Component
		{
			return Prefabs.Asset("Host/" + name, () =>
			{
				var go = Make.Go(name);
				var widget = go.AddComponent<UIWidget>();
				if (height > 0) widget.SetDimensions(600, height);
				Make.Wire(go.AddComponent<T>(), 0);
				return go;
			});
		}

		static void Clip(UIPanel panel)
		{
			panel.clipping = UIDrawCall.Clipping.SoftClip;
			panel.baseClipRegion = new Vector4(0, 0, 600, 1000);
		}
	}
}
