// The map scenes: the 3D map (Terrascope and its managers, the terrain, camera rig, lights) and the map UI.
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

			// The folders the managers put their objects in (found by name).
			Make.Go("Symbols");
			Make.Go("People");
			Make.Go("Person Labels").AddComponent<UIPanel>();
			Make.Go("Map Labels").AddComponent<UIPanel>();

			SceneVariants.Map(options);
			foreach (var root in new[] { rig, terrain, go, defaultLight.gameObject, fillLight.gameObject, viewLight.gameObject, outerLight.gameObject })
				Serialized.Fill(root);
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
			SceneVariants.MapUI(options, ui, controller);
			Serialized.Fill(sceneRoot);
		}
	}
}
