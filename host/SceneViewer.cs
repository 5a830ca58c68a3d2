// The VELLENO viewer's own scenes: its download screen (DataDownloaderUI, drawn in OnGUI) and "MapScene", the terrain it opens.
using System.IO;
using AssemblyCSharp;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The viewer has no sign-in and no area catalogue: its download-data scene is DataDownloaderUI alone (the area list
	/// from the bucket's Areas.txt, "Open Area" downloads the area and its saved SceneData.bytes), and it opens its map
	/// by name, "MapScene": the terrain with UIController (its listener, water level, pylons and saved camera).
	/// </summary>
	public static class SceneViewer
	{
		/// <summary>The map scene DataDownloaderUI loads by name.</summary>
		public const string Map = "MapScene";

		public static bool Is(Options options) { return options.AppType == ApplicationType.VELLENOViewer; }

		public static void Register(Options options)
		{
			if (Is(options)) Engine.RegisterScene(Map, () => BuildMap(options));
		}

		/// <summary>The viewer's scene lists: the download screen alone (in the first scene), then its map.</summary>
		public static void SceneLists(Options options, CurrentApplicationInfo info)
		{
			if (!Is(options)) return;
			info.downloadDataScenes = new[] { new CurrentApplicationInfo.SceneInfo { name = Scenes.DownloadData } };
			info.mapScenes = new[] { new CurrentApplicationInfo.SceneInfo { name = Map } };
		}

		/// <summary>downloadDataScenes[0]: the download screen with its logos (blank art) and colours.</summary>
		public static void Build(Options options)
		{
			var ui = Make.Child<DataDownloaderUI>(null, "DataDownloaderUI");
			ui.vellenoLogoTexture = Make.Blank("VellenoLogo");
			ui.dalvolixLogoTexture = Make.Blank("DalvolixLogo");
			ui.TextColor = Color.white;
			ui.ButtonColor = Color.grey;
			Serialized.Fill(ui.gameObject);
		}

		/// <summary>
		/// The viewer's sample data in the bucket: its area list (Data/VERSION/Zips/Areas.txt, "COUNTRY/AREA" a line) and the
		/// sample area's saved scene (SceneData.bytes beside the area's images: the camera over the valley, two pylons, the
		/// water range), written as UIController saves it.
		/// </summary>
		public static void WriteSample(AssetManager am, string bucket)
		{
			string list = Path.Combine(bucket, "Data", am.GetBuildNumber(), "Zips", DataDownloaderUI.kRegionListFilename);
			Directory.CreateDirectory(Path.GetDirectoryName(list));
			File.WriteAllText(list, am.SelectedCountry + "/" + am.SelectedArea + "\n");
			var scene = new SceneData { minWaterHeight = 1100f, maxWaterHeight = 1600f, MainCameraTransform = new TransformObject(new Vector3(2000f, 3200f, -800f), new Vector3(40f, 0f, 0f)) };
			scene.PylonTransforms.Add(new TransformObject(new Vector3(1200f, 1150f, 1000f), Vector3.zero));
			scene.PylonTransforms.Add(new TransformObject(new Vector3(2800f, 1150f, 1000f), Vector3.zero));
			AssetManager.SaveAsBinary(scene, Path.Combine(bucket, am.GetSelectedAreaFTPImagesPath(), "SceneData.bytes"));
		}

		/// <summary>
		/// "MapScene": UIController first (its Awake gives TerrainFacade the listener BigMap asks for the area) with its
		/// water plane and pylon prefab, the camera it places, a light and the terrain.
		/// </summary>
		static void BuildMap(Options options)
		{
			var controller = Make.Child<UIController>(null, "UIController");
			controller.waterObject = Make.Quad("Water");
			controller.lerpTime = 0.1f;
			controller.maxWaterHeight = 100f;
			controller.pylonPrefab = Prefabs.Asset("Host/Pylon", () => Make.Quad("Pylon"));
			controller.WaterMarkTexture = Make.Blank("WaterMark");
			Serialized.Fill(controller.gameObject);
			var camera = Make.Child<Camera>(null, "Main Camera");
			camera.tag = "MainCamera";
			camera.fieldOfView = 45f;
			camera.nearClipPlane = 10f;
			camera.farClipPlane = 200000f;
			Make.Child<Light>(null, "DefaultLight").type = LightType.Directional;
			var terrain = Make.Go("TerrainFacade");
			terrain.AddComponent<TerrainFacade>();
			Make.Art(terrain.AddComponent<BigMap>());
			Serialized.Fill(terrain);
		}
	}
}
