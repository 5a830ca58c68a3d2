// The Resources prefabs the code loads by name (ApplicationInfo, person marker, map label, topology indicators) and the prefabs scenes point at.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AssemblyCSharp;
using UnityEngine;

namespace Host
{
	public static class Prefabs
	{
		public static void Register(Options options)
		{
			Engine.RegisterPrefab(CurrentApplicationInfo.kName, () => ApplicationInfo(options));
			Engine.RegisterPrefab("Prefabs/PersonMarker", PersonMarker);
			Engine.RegisterPrefab("Prefabs/UI/PersonLabel", () => LabelPrefab<PersonLabel>("PersonLabel"));
			Engine.RegisterPrefab("Prefabs/UI/MapLabel", () => LabelPrefab<MapLabelController>("MapLabel"));
			Engine.RegisterPrefab("Topology/NodeMarkerPrefab", NodeMarker);
			Engine.RegisterPrefab("Topology/ArcIndicatorParentPrefab", ArcIndicatorParent);
		}

		/// <summary>A prefab a scene field points at (not loaded by name by the code): registered under a host path and loaded.</summary>
		public static GameObject Asset(string path, Func<GameObject> create)
		{
			if (Resources.Load(path, typeof(GameObject)) == null) Engine.RegisterPrefab(path, () => Serialized.Fill(create()));
			return (GameObject)Resources.Load(path, typeof(GameObject));
		}

		/// <summary>
		/// The app's configuration: CurrentApplicationInfo for the --app type, its settings, skin, colour and font
		/// schemes, the settings TextAssets from data/Resources and the scene lists.
		/// </summary>
		static GameObject ApplicationInfo(Options options)
		{
			var go = Make.Go(CurrentApplicationInfo.kName);
			var info = go.AddComponent<CurrentApplicationInfo>();
			info.applicationType = options.AppType;
			info.settingsVersion = 1;
			info.applicationVersion2Part = "1.0";
			info.applicationVersion3Part = "1.0.0";
			info.production = false;
			info.defaultLanguage = "English";
			info.applicationName = options.AppType.ToString();
			info.bundleId = "host." + options.AppType.ToString().ToLowerInvariant();
			info.iapBundleIdYearly = SampleArea.YearlyProductId;
			info.iapBundleIdHolliday = SampleArea.MonthlyProductId;
			// Adjust's events are the Ski app's only (FPUserManager, FPPurchaseManager have none for the others).
			info.usesAdjust = options.AppType == ApplicationType.Ski;
			// TordeLor has no sign-in and no friends: its own TordelorUserController shows the user ("Me") on the map.
			info.usesPeopleManager = options.AppType != ApplicationType.TordeLor;

			info.amazonSettings = Settings(CurrentApplicationInfo.GetAmazonSettingsFilename(info.production));
			// The bucket's address is where the host serves it (another port when the settings' one is taken).
			if (info.amazonSettings != null && Bucket.Url != null && Bucket.Url != SampleArea.ServiceURL)
				info.amazonSettings = new TextAsset(info.amazonSettings.text.Replace(SampleArea.ServiceURL, Bucket.Url)) { name = info.amazonSettings.name };
			info.parseSettings = Settings(CurrentApplicationInfo.GetParseSettingsFilename(info.production));
			info.mixpanelSettings = Settings(CurrentApplicationInfo.GetMixpanelSettingsFilename(info.production));

			info.sharedScenes = new[] { Scene(Scenes.First, false), Scene(Scenes.Shared, false) };
			info.downloadDataScenes = new[] { Scene(Scenes.DownloadData, false), Scene(Scenes.DownloadDataUI, true) };
			info.mapScenes = new[] { Scene(Scenes.Map, false), Scene(Scenes.MapUI, true) };
			SceneViewer.SceneLists(options, info);
			SceneHarness.SceneLists(options, info);
			info.sharedPrefabs = new GameObject[0];
			info.downloadDataPrefabs = new GameObject[0];
			info.mapPrefabs = new GameObject[0];

			info.settings = go.AddComponent<AppSettings>();
			info.settings.symbolPrefab = Asset("Host/MapSymbol", MapSymbol);
			var symbols = new List<AppSettings.SymbolSettings>();
			int index = 0;
			foreach (SymbolType symbol in Enum.GetValues(typeof(SymbolType)))
				symbols.Add(new AppSettings.SymbolSettings { symbol = symbol, used = options.AppType != ApplicationType.TordeLor || SceneVariants.TordeLorSymbols.Contains(symbol),
					index = index++, icon = Make.Blank("icon_" + symbol) });
			info.settings.symbols = symbols.ToArray();
			info.settings.mapLabel = new AppSettings.SymbolSettingsBase { used = true, index = index, icon = Make.Blank("icon_MapLabel") };

			info.appSkin = Skin(go);
			info.colorScheme = ColorScheme(go, options.AppType);
			info.fontScheme = options.AppType == ApplicationType.Torlelin ? (AppFontScheme)go.AddComponent<TorlelinFontScheme>() : go.AddComponent<FMFontScheme>();
			return Serialized.Fill(go);
		}

		static CurrentApplicationInfo.SceneInfo Scene(string name, bool integrateUI)
		{
			return new CurrentApplicationInfo.SceneInfo { name = name, integrateUI = integrateUI };
		}

		/// <summary>A settings XML of data/Resources (written by the sample data), as the TextAsset the inspector holds.</summary>
		static TextAsset Settings(string fileName)
		{
			var asset = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(fileName));
			if (asset == null) Scenes.Log("no " + fileName + " in " + Resources.Folder + " (the app logs the missing setting)");
			return asset;
		}

		/// <summary>
		/// The map's skin: a colour per path type, the lift line, altitude bands, and the zones the app shows (shader
		/// layers, contour zones drawn as lines, polygon zones from the area's zone meshes), one level each.
		/// </summary>
		static AppSkin Skin(GameObject go)
		{
			var skin = go.AddComponent<AppSkin>();
			skin.LineHighlightColour = Color.yellow;
			skin.MapSymbolHighlightColor = Color.yellow;
			skin.SymbolColorForMenus = new Color(0.9f, 0.45f, 0.1f);
			var paths = new List<AppSkin.PathColor>();
			foreach (PathType type in Enum.GetValues(typeof(PathType)))
				paths.Add(new AppSkin.PathColor { type = type, color = new Color(0.55f, 0.35f, 0.2f) });
			skin.pathColors = paths.ToArray();
			skin.Lift = new PathColorsConfig.Line { lineColor = Color.black, borderColor = Color.white, lineCap = new PathColorsConfig.LineCap() };
			skin.altitudeColors = new Color[8];
			for (int i = 0; i < skin.altitudeColors.Length; i++)
				skin.altitudeColors[i] = Color.Lerp(Color.green, Color.white, i / 7f);
			skin.shaderZones = new[] { ZoneType.Aspect, ZoneType.Gradient, ZoneType.Altitude }
				.Select(z => new AppSkin.Zone { zoneType = z }).ToArray();
			skin.otherShaderZones = new ZoneType[0];
			skin.contourZones = new[] { ZoneType.Cliffs, ZoneType.AvalancheHotSpot, ZoneType.SkiAreaBoundary, ZoneType.ProhibitedArea }
				.Select(z => new AppSkin.ContourZone { zoneType = z, material = Make.Material("Zones-" + z) }).ToArray();
			// The zones ZoneManager.ShowZones fills on the terrain.
			skin.polygonZones = new[] { ZoneType.Moguls, ZoneType.Crevasses, ZoneType.OutOfBounds, ZoneType.OffPiste, ZoneType.FunPark,
				ZoneType.ImpenetrableForest, ZoneType.Flats, ZoneType.Beginners, ZoneType.UnreliableData }
				.Select(z => new AppSkin.PolygonZone { zoneType = z }).ToArray();
			return skin;
		}

		static AppColorBase ColorScheme(GameObject go, ApplicationType app)
		{
			AppColorBase scheme;
			if (app == ApplicationType.TordeLor)
			{
				var tordelor = go.AddComponent<TordelorColorScheme>();
				tordelor.buttonNormal = new Color(0.4f, 0.4f, 0.4f);
				tordelor.buttonPressed = new Color(0f, 0.45f, 0.8f);
				tordelor.statusNotAvailable = new Color(0.6f, 0.6f, 0.6f);
				scheme = tordelor;
			}
			else if (app == ApplicationType.Torlelin) scheme = go.AddComponent<TorlelinColorScheme>();
			else scheme = go.AddComponent<FMColorScheme>();

			scheme.pisteColorsEU = PisteColors(go, "PisteColorsEU", false);
			scheme.pisteColorsUSA = PisteColors(go, "PisteColorsUSA", true);

			scheme.pathColors = Make.Child<PathColorsConfig>(go, "PathColors");
			var paths = new List<PathColorsConfig.PathColor>();
			foreach (PathType type in Enum.GetValues(typeof(PathType)))
				paths.Add(new PathColorsConfig.PathColor { pathType = type, lineColor = new Color(0.55f, 0.35f, 0.2f), borderColor = Color.white });
			scheme.pathColors.colors = paths.ToArray();

			scheme.routeColors = Make.Child<RouteColorsConfig>(go, "RouteColors");
			var routes = new List<RouteColorsConfig.RouteColor>();
			foreach (RouteGrade grade in Enum.GetValues(typeof(RouteGrade)))
				routes.Add(new RouteColorsConfig.RouteColor { grade = grade, used = true, lineColor = Color.magenta, filterColor = Color.magenta, borderColor = Color.white });
			scheme.routeColors.colors = routes.ToArray();
			return scheme;
		}

		static PisteColorsConfig PisteColors(GameObject parent, string name, bool usa)
		{
			var config = Make.Child<PisteColorsConfig>(parent, name);
			var colors = new List<PisteColorsConfig.PisteColor>();
			foreach (PisteType type in Enum.GetValues(typeof(PisteType)))
			{
				Color c = PisteColor(type, usa);
				colors.Add(new PisteColorsConfig.PisteColor { pisteType = type, used = type != PisteType.Unknown, lineColor = c, filterColor = c });
			}
			config.colors = colors.ToArray();
			config.colorFreerideExtreme = new PisteColorsConfig.PisteColor { pisteType = PisteType.Extreme, used = true, lineColor = Color.black, filterColor = Color.black };
			return config;
		}

		static Color PisteColor(PisteType type, bool usa)
		{
			switch (type)
			{
				case PisteType.Green: return Color.green;
				case PisteType.Blue: return Color.blue;
				case PisteType.Red: return usa ? Color.blue : Color.red;
				case PisteType.Itinerary: return new Color(1f, 0.6f, 0f);
				case PisteType.OffPiste: return new Color(1f, 0.8f, 0f);
				default: return Color.black;
			}
		}

		/// <summary>AppSettings.symbolPrefab: a quad with its collider (tapped), the selectable-symbol script, occlusion and camera scaling.</summary>
		static GameObject MapSymbol()
		{
			var go = Make.Quad("MapSymbol");
			go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f);
			go.AddComponent<HideIfBehindTerrain>();
			go.AddComponent<ScaleRelativeToCamera>();
			go.AddComponent<MapSymbolControllerSelectableSymbol>();
			return go;
		}

		/// <summary>A person's marker: its pin a quad with its collider (tapped), scaled with the camera as the symbols are.</summary>
		static GameObject PersonMarker()
		{
			var go = Make.Go("PersonMarker");
			go.AddComponent<HideIfBehindTerrain>();
			go.AddComponent<ScaleRelativeToCamera>().objectScale = 0.026f;
			var marker = go.AddComponent<MapSymbolControllerPersonMarker>();
			var pin = Make.Quad("Pin", go);
			pin.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f);
			pin.AddComponent<PersonMarkerControllerSelectableSymbol>();
			marker.markerPinRenderer = pin.GetComponent<Renderer>();
			return Serialized.Fill(go);
		}

		/// <summary>A map or person label: a label with two shadow labels behind it.</summary>
		static GameObject LabelPrefab<T>(string name) where T : MonoBehaviour
		{
			var go = Make.Go(name);
			var fg = go.AddComponent<UILabel>();
			var bg1 = Make.Label(go, "LabelBG1");
			var bg2 = Make.Label(go, "LabelBG2");
			var c = go.AddComponent<T>();
			if (c is MapLabelController map) { map.labelFG = fg; map.labelBG1 = bg1; map.labelBG2 = bg2; }
			if (c is PersonLabel person) { person.labelFG = fg; person.labelBG1 = bg1; person.labelBG2 = bg2; }
			return Serialized.Fill(go);
		}

		/// <summary>A node's marker: a 4 m quad lying on the ground with its collider (tapped).</summary>
		static GameObject NodeMarker()
		{
			var go = Make.Quad("NodeMarker");
			go.transform.localScale = Vector3.one * 4f;
			go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
			go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f);
			go.AddComponent<NodeIndicator>();
			return Serialized.Fill(go);
		}

		/// <summary>An arc's indicator: a 4 m square with its collider (tapped), 6 m along its parent's forward, which the code turns to the arc.</summary>
		static GameObject ArcIndicatorParent()
		{
			var go = Make.Go("ArcIndicatorParent");
			var arc = Make.Quad("ArcIndicator", go);
			arc.transform.localPosition = new Vector3(0f, 0f, 6f);
			arc.transform.localScale = Vector3.one * 4f;
			arc.AddComponent<BoxCollider>().size = new Vector3(1f, 0f, 1f);
			arc.AddComponent<ArcIndicator>();
			return Serialized.Fill(go);
		}
	}

	/// <summary>
	/// What Unity's serializer gives a scene object: serialized fields left null by the scene code become empty
	/// arrays and lists, empty strings and new [Serializable] objects (never null, as loaded from a scene file).
	/// </summary>
	public static class Serialized
	{
		public static GameObject Fill(GameObject go)
		{
			foreach (var c in go.GetComponentsInChildren<MonoBehaviour>(true))
				FillObject(c, 0);
			return go;
		}

		static void FillObject(object o, int depth)
		{
			if (o == null || depth > 4) return;
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					object value = f.GetValue(o);
					if (value == null)
					{
						value = Default(f.FieldType);
						if (value == null) continue;
						f.SetValue(o, value);
					}
					if (!(value is UnityEngine.Object) && !(value is string) && !f.FieldType.IsValueType && f.FieldType.GetCustomAttribute<SerializableAttribute>() != null)
						FillObject(value, depth + 1);
				}
			}
		}

		static object Default(Type type)
		{
			if (type == typeof(string)) return "";
			if (type.IsArray && type.GetArrayRank() == 1) return Array.CreateInstance(type.GetElementType(), 0);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
			if (typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || typeof(Delegate).IsAssignableFrom(type)) return null;
			if (type.IsClass && type.GetCustomAttribute<SerializableAttribute>() != null && type.GetConstructor(Type.EmptyTypes) != null)
				return Activator.CreateInstance(type);
			return null;
		}
	}
}
