// Makes data/ with the app's own classes: the settings, one small sample area, the bucket's zips and the Parse catalogue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using AssemblyCSharp;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// The sample area "Sampleland/SampleValley": a synthetic mountain of 2x2 tiles of 2 km, with a few pistes, lifts,
	/// symbols, labels, zones, roads and routes, written in its plainest form (not encrypted). What it writes into DIR:
	/// Resources/ (the settings TextAssets), downloaded/ (a persistent data folder that holds the area as a download
	/// leaves it), bucket/BUCKET/ (the keys DataDownloader asks for), parse/ (the area and premium catalogue of the Parse
	/// store) and billing/ (the billing store's products).
	/// </summary>
	public static partial class SampleArea
	{
		public const string Country = "Sampleland";
		public const string Area = "SampleValley";
		public const string Bucket = "sample-maps";
		/// <summary>The local S3 server (moto's default port); bucket keys are addressed path-style under it.</summary>
		public const string ServiceURL = "http://127.0.0.1:5000";
		/// <summary>The Parse address of the settings; the Parse stand-in keeps its objects in a folder instead.</summary>
		public const string ParseUri = "http://127.0.0.1:1337/parse/";
		public const string AreaId = "SmplValley";
		public const string ActivityId = "DvYaue9yTC";
		public const string StoreId = "jE4hyGaUPH";

		const int kTiles = 2;
		const float kTileSize = 2000f;
		const int kResolution = 65;
		const int kLevels = 4;
		const int kSurroundingResolution = 33;
		const float kForestHeight = 15f;
		static readonly DateTime kDate = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		const string kBundlePlaceholder = "Placeholder asset bundle: its assets are registered by the host (Host.SampleArea.RegisterBundles).\n";

		static int s_guid;

		/// <summary>Writes the whole sample into dir (folders it writes are emptied first, but Resources/, which also holds the language table and art placeholders).</summary>
		public static void Make(string dir)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
			dir = Path.GetFullPath(dir);
			foreach (string sub in new[] { "downloaded", "bucket", "parse", "billing" })
			{
				if (Directory.Exists(Path.Combine(dir, sub)))
					Directory.Delete(Path.Combine(dir, sub), true);
			}
			s_guid = 0;

			WriteSettings(Path.Combine(dir, "Resources"));

			// The app's paths: the area goes where a download unpacks it (persistent data path/Data/Packages/COUNTRY/AREA).
			RegisterApplicationInfo();
			string persistent = Path.Combine(dir, "downloaded");
			AssetManager.OverridePersistenDataPath(persistent);
			var assetManager = new AssetManager();
			assetManager.SetArea(Country, Area);
			string root = assetManager.GetSelectedAreaRootPath();

			var metaData = WriteConfigs(assetManager);
			WriteHeightmaps(assetManager);
			WriteBundles(root);
			WriteMapObjects(assetManager, metaData);
			string images = assetManager.GetSelectedAreaImagePath(false);
			Directory.CreateDirectory(images);
			File.WriteAllText(images + "/ImageList.txt", string.Empty);
			File.WriteAllBytes(images + "/" + Area + ".jpg", MainImage());

			StatusFeeds.WriteSample(Path.Combine(dir, "bucket"));
			WriteBucket(assetManager, Path.Combine(dir, "bucket", Bucket));
			SceneViewer.WriteSample(assetManager, Path.Combine(dir, "bucket", Bucket));
			WriteParse(Path.Combine(dir, "parse"));
			WriteStore(dir);
			Console.WriteLine("sample: wrote " + dir);
		}

		// ------------------------------------------------ settings ------------------------------------------------

		static void WriteSettings(string folder)
		{
			Directory.CreateDirectory(folder);
			XmlSerialization.SerializeToFile(new AmazonSettings
			{
				AccessKey = "sample-access-key",
				SecretKey = "sample-secret-key",
				Region = AmazonRegion.EUWest1,
				Bucket = Bucket,
				Accelerate = false,
				ServiceURL = ServiceURL,
			}, Path.Combine(folder, CurrentApplicationInfo.GetAmazonSettingsFilename(false)));
			XmlSerialization.SerializeToFile(new ParseSettings
			{
				Uri = ParseUri,
				ApplicationId = "sample-application-id",
				DotnetKey = "sample-dotnet-key",
				AppTypeId = "sample-app-type",
			}, Path.Combine(folder, CurrentApplicationInfo.GetParseSettingsFilename(false)));
			XmlSerialization.SerializeToFile(new MixpanelSettings
			{
				AppToken = "sample-token",
				AppKey = "sample-key",
			}, Path.Combine(folder, CurrentApplicationInfo.GetMixpanelSettingsFilename(false)));
		}

		/// <summary>AssetManager asks for the application type (the server path names it): a Ski ApplicationInfo, if none is registered.</summary>
		static void RegisterApplicationInfo()
		{
			if (CurrentApplicationInfo.HasInstance)
				return;
			Engine.RegisterPrefab(CurrentApplicationInfo.kName, () =>
			{
				var go = new GameObject(CurrentApplicationInfo.kName);
				var info = go.AddComponent<CurrentApplicationInfo>();
				info.applicationType = ApplicationType.Ski;
				info.production = false;
				return go;
			});
		}

		// ------------------------------------------------ the terrain ------------------------------------------------

		/// <summary>Height of the ground (DTM): a mountain with a side ridge above a valley floor at 1100 m.</summary>
		static float Ground(float x, float z)
		{
			float dx = x - 2100f, dz = z - 2300f;
			float peak = 1500f * Mathf.Exp(-(dx * dx + dz * dz) / (2f * 850f * 850f));
			float rx = x - 900f, rz = z - 1200f;
			float ridge = 450f * Mathf.Exp(-(rx * rx) / (2f * 400f * 400f) - (rz * rz) / (2f * 1100f * 1100f));
			return 1100f + peak + ridge + 20f * Mathf.Sin(x / 310f) * Mathf.Cos(z / 270f);
		}

		/// <summary>Height of what stands on the ground (DSM minus DTM): a forest band on the lower slopes.</summary>
		static float Forest(float x, float z)
		{
			float h = Ground(x, z);
			return h > 1250f && h < 1650f && x > 400f ? kForestHeight : 0f;
		}

		static HeightmapData Sample(Func<float, float, float> f, int resolution, float minX, float minZ, float size)
		{
			var hd = new HeightmapData(resolution);
			float step = size / (resolution - 1);
			for (int x = 0; x < resolution; x++)
				for (int z = 0; z < resolution; z++)
					hd.SetHeight(x, z, f(minX + x * step, minZ + z * step));
			hd.SetBounds(new Bounds(new Vector3(minX + size / 2f, 0f, minZ + size / 2f), new Vector3(size, 0f, size)));
			hd.RecalculateBoundsY();
			return hd;
		}

		/// <summary>One bit per cell: set where the cell is split along its other diagonal (the one with the smaller height step).</summary>
		static byte[] QuadSplits(HeightmapData hd)
		{
			int cells = hd.resolution - 1;
			var bits = new byte[(cells * cells + 7) / 8];
			for (int x = 0; x < cells; x++)
				for (int z = 0; z < cells; z++)
				{
					float d1 = Mathf.Abs(hd.GetHeightI(x, z) - hd.GetHeightI(x + 1, z + 1));
					float d2 = Mathf.Abs(hd.GetHeightI(x + 1, z) - hd.GetHeightI(x, z + 1));
					int i = x * cells + z;
					if (d2 < d1)
						bits[i / 8] |= (byte)(1 << (i % 8));
				}
			return bits;
		}

		static int LevelResolution(int level)
		{
			// Level 0 is the finest (file order): 65, 33, 17, 9.
			return (kResolution - 1 >> level) + 1;
		}

		/// <summary>A tile's heightmap in every level (finest first), as AdvancedHeightmapData reads it from a tile file.</summary>
		static AdvancedHeightmapData TileHeightmap(int tileX, int tileZ)
		{
			var levels = new HeightmapData[kLevels];
			var splits = new byte[kLevels][];
			for (int i = 0; i < kLevels; i++)
			{
				levels[i] = Sample(Ground, LevelResolution(i), tileX * kTileSize, tileZ * kTileSize, kTileSize);
				splits[i] = QuadSplits(levels[i]);
			}
			// The app makes multi-level heightmaps only by reading them; the generator hands over its levels.
			var ahd = new AdvancedHeightmapData(levels[0]);
			typeof(AdvancedHeightmapData).GetField("hdLODs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ahd, levels);
			ahd.quadSplitDirections = splits;
			return ahd;
		}

		static float[][] TileForest(int tileX, int tileZ, out int[] resolutions)
		{
			resolutions = new int[kLevels];
			var diffs = new float[kLevels][];
			for (int i = 0; i < kLevels; i++)
			{
				HeightmapData hd = Sample(Forest, LevelResolution(i), tileX * kTileSize, tileZ * kTileSize, kTileSize);
				resolutions[i] = hd.resolution;
				diffs[i] = new float[hd.resolution * hd.resolution];
				for (int x = 0; x < hd.resolution; x++)
					for (int z = 0; z < hd.resolution; z++)
						diffs[i][x * hd.resolution + z] = hd.GetHeightI(x, z);
			}
			return diffs;
		}

		static BigMapGrid Grid()
		{
			var cells = new bool[kTiles, kTiles];
			for (int x = 0; x < kTiles; x++)
				for (int z = 0; z < kTiles; z++)
					cells[x, z] = true;
			return new BigMapGrid(cells, new Rect(0f, 0f, kTileSize, kTileSize));
		}

		static MapMetaData WriteConfigs(AssetManager am)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(am.GetGridFilePath()));
			Grid().Save(am.GetGridFilePath());

			var settings = new BigMapSettings();
			settings.meshMipmapCount = 1;
			settings.meshLODCount = kLevels - 1;
			settings.heightmapResolution = kResolution;
			settings.textureMipmapCount = 1;
			settings.textureLODCount = 1;
			settings.textureFirstMipmapResolution = 64;
			settings.gradientMipmapCount = 1;
			settings.gradientLODCount = 1;
			settings.gradientFirstMipmapResolution = 64;
			settings.version = BigMapSettings.kVersion;
			AssetManager.SaveAsXml(settings, am.GetBigMapSettingsFilePath());

			var border = new BorderSettings();
			for (int x = 0; x < kTiles; x++)
				for (int z = 0; z < kTiles; z++)
					border.tileBorders.Add(new BorderSettings.TileBorders { x = x, z = z });
			border.color = new Color(0.2f, 0.2f, 0.2f, 1f);
			float size = kTiles * kTileSize;
			border.polygon = new List<Vector3> { new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, size), new Vector3(size, 0f, size), new Vector3(size, 0f, 0f), new Vector3(0f, 0f, 0f) };
			AssetManager.SaveAsXml(border, am.GetBorderSettingsPath());

			var meta = new MapMetaData
			{
				Name = Area,
				Description = "A synthetic mountain for runs and tests",
				Caption = "Sample Valley, Sampleland",
				Region = Region.Europe,
				ProjectionOriginLatitude = 46.5,
				ProjectionOriginLongitude = 8.0,
				MapOriginXOffset = 0f,
				MapOriginZOffset = 0f,
				UseFileEncryption = false,
				DefaultCameraPosition = new Vector3(2000f, 4500f, -1500f),
				DefaultCameraRotation = new Vector3(45f, 0f, 0f),
				DefaultLightRotation = new Vector3(50f, 150f, 0f),
				DefaultLightSettings = new Vector3(1f, 1f, 1f),
				FillLightSettings = new Vector3(0.3f, 0.3f, 0.3f),
				SunAzimuth = 150f,
			};
			AssetManager.SaveAsXml(meta, am.GetMapMetaDataPath());
			meta.Initialise();

			var config = new AreaConfiguration();
			config.ImageryProvider = "Synthetic";
			config.MapDataProvider = "Synthetic";
			config.StreetDataProvider = "Synthetic";
			AssetManager.SaveAsXml(config, am.GetAreaConfigPath());
			return meta;
		}

		static void WriteHeightmaps(AssetManager am)
		{
			BigMapGrid grid = Grid();
			string heightmaps = am.GetHeightmapPath(false);
			string deltas = am.GetHeightmapPath(true);
			Directory.CreateDirectory(heightmaps);
			Directory.CreateDirectory(deltas);
			using (var combined = new BinaryWriter(File.Open(heightmaps + BigMap.kCombinedHeightmapDTMFileName + "." + Crypto.GetHeightmapExtension(false), FileMode.Create)))
			using (var combinedDelta = new BinaryWriter(File.Open(deltas + BigMap.kCombinedHeightmapDSMFileName + "." + Crypto.GetHeightmapExtension(false), FileMode.Create)))
			{
				AdvancedHeightmapData.Combined.WriteHeader(combined, grid);
				AdvancedHeightmapData.Combined.WriteAdditiveHeightmapHeader(combinedDelta, grid);
				// The combined files hold the tiles in the order BigMap reads them: x, then z.
				foreach (BigMapGrid.Tile tile in grid)
				{
					AdvancedHeightmapData ahd = TileHeightmap(tile.x, tile.z);
					AdvancedHeightmapData.Combined.Write(combined, ahd);
					ahd.WriteBinary(BigMap.GetHeightmapPath(am, tile.x, tile.z, false, false));

					int[] resolutions;
					float[][] forest = TileForest(tile.x, tile.z, out resolutions);
					AdvancedHeightmapData.Combined.WriteAdditiveHeightmapData(combinedDelta, kLevels, 0f, kForestHeight, resolutions, forest);
					AdvancedHeightmapData.WriteAdditiveHeightmapData(BigMap.GetHeightmapPath(am, tile.x, tile.z, false, true), kLevels, 0f, kForestHeight, resolutions, forest);
				}
			}

			float size = (kTiles + 2) * kTileSize;
			Sample(Ground, kSurroundingResolution, -kTileSize, -kTileSize, size).WriteBinary(am.GetSurroundingTerrainDataPath());
		}

		// ------------------------------------------------ asset bundles ------------------------------------------------

		/// <summary>Names of the texture bundles of one tile (satellite textures and gradients use the same names).</summary>
		static string TextureBundle(int x, int z)
		{
			return TerrainTexturePool.GetTextureFileNameWithoutExtension(0, BigMap.GetFileAddress(x, z), 0, 0) + "." + Crypto.GetTextureExtension(false);
		}

		static void WriteBundles(string root)
		{
			var files = new List<string>
			{
				string.Format("{0}/{1}/{2}", AssetManager.GetPlatformDir(), BigMapResources.ZipType.SurroundingTerrain, AssetManager.GetSurroundingTerrainGOFilename(0, false)),
				string.Format("{0}/{1}/Zones.unity3d", AssetManager.GetPlatformDir(), BigMapResources.ZipType.Zones),
				string.Format("{0}/{1}/Houses.unity3d", AssetManager.GetPlatformDir(), BigMapResources.ZipType.Zones),
			};
			foreach (var folder in new[] { TerrainFacade.AssetManager.TexturesFolder.Textures, TerrainFacade.AssetManager.TexturesFolder.Gradients })
				for (int x = 0; x < kTiles; x++)
					for (int z = 0; z < kTiles; z++)
						files.Add(AssetManager.GetPlatformDir() + "/" + AssetManager.GetTextureLODSubPath(folder, 0, 0) + TextureBundle(x, z));
			foreach (string file in files)
			{
				string path = Path.Combine(root, file);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, kBundlePlaceholder);
			}
		}

		/// <summary>
		/// Registers what the placeholder bundles hold (blank textures, an empty surrounding terrain mesh, zone and
		/// house roots) with the engine stand-in; the host calls it before an area is opened.
		/// </summary>
		public static void RegisterBundles()
		{
			AssetBundle.Register(AssetManager.GetSurroundingTerrainGOFilename(0, false), BigMap.kSurroundingTerrainId, () => BlankMesh("SurroundingTerrain"));
			AssetBundle.Register("Houses.unity3d", "House", () => new GameObject("Houses"));
			AssetBundle.Register("Zones.unity3d", TerrainZones.kZonesGOId, () =>
			{
				var zones = new GameObject("Zones");
				foreach (ZoneType type in kFillZones)
				{
					var zone = new GameObject(type.ToString());
					zone.transform.parent = zones.transform;
					for (int level = 1; level <= 5; level++)
						BlankMesh("Level" + level).transform.parent = zone.transform;
				}
				return zones;
			});
			for (int x = 0; x < kTiles; x++)
				for (int z = 0; z < kTiles; z++)
					AssetBundle.Register(TextureBundle(x, z), "tex", () => new Texture2D(64, 64, TextureFormat.ARGB32, false));
		}

		/// <summary>The types of the sample's zones that the skin fills (polygon zones, here "Moguls Bowl"): the Zones bundle's meshes.</summary>
		static readonly ZoneType[] kFillZones = { ZoneType.Moguls };

		static GameObject BlankMesh(string name)
		{
			var go = new GameObject(name);
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		// ------------------------------------------------ map objects ------------------------------------------------

		/// <summary>A fixed Guid per call, so every run writes the same files.</summary>
		static Guid NextGuid()
		{
			var bytes = new byte[16];
			BitConverter.GetBytes(++s_guid).CopyTo(bytes, 0);
			bytes[15] = 0x5A;
			return new Guid(bytes);
		}

		/// <summary>A line over the ground between the given plane points, with a point every 50 m or so.</summary>
		static Line GroundLine(params Vector2[] plane)
		{
			var points = new List<Vector3>();
			for (int i = 0; i + 1 < plane.Length; i++)
			{
				int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(plane[i], plane[i + 1]) / 50f));
				for (int s = 0; s < steps; s++)
				{
					Vector2 p = Vector2.Lerp(plane[i], plane[i + 1], (float)s / steps);
					points.Add(new Vector3(p.x, Ground(p.x, p.y), p.y));
				}
			}
			Vector2 last = plane[plane.Length - 1];
			points.Add(new Vector3(last.x, Ground(last.x, last.y), last.y));
			return new Line(NextGuid(), points.ToArray());
		}

		static T Named<T>(T content, string id, string name) where T : DalvolixContent
		{
			content.Id = id;
			content.AreaId = AreaId;
			content.Filename = PathFormatting.FormatContentFilename(name);
			content.Name.SetTranslation(MultiLangString.kDefaultLanguage, name);
			// Approved and proofread, as Atlas gives its objects (the digitiser publishes only such content).
			content.ContentModeration = Approved();
			content.ContentProofreading = Approved();
			return content;
		}

		static void WriteMapObjects(AssetManager am, MapMetaData meta)
		{
			// Pistes and lifts: the geometry in MapObjects/FOLDER and the content in Content/FOLDER, as their loaders save them.
			// Content ids are numbers, as the CMS gives them (the live status feed is keyed by them).
			WritePiste(am, "11", "Summit Run", PisteType.Red, GroundLine(new Vector2(2100f, 2300f), new Vector2(1700f, 1700f), new Vector2(1300f, 1000f)));
			WritePiste(am, "12", "Valley Way", PisteType.Blue, GroundLine(new Vector2(2150f, 2250f), new Vector2(2600f, 1600f), new Vector2(2700f, 900f)));
			WritePiste(am, "13", "Ridge Line", PisteType.Black, GroundLine(new Vector2(950f, 1300f), new Vector2(800f, 800f), new Vector2(1250f, 950f)));
			WriteLift(am, "21", "Summit Express", LiftType.Chair, GroundLine(new Vector2(1300f, 950f), new Vector2(2080f, 2260f)));
			WriteLift(am, "22", "Valley Drag", LiftType.Drag, GroundLine(new Vector2(2700f, 850f), new Vector2(2450f, 1500f)));

			WriteSymbol(am, meta, "31", "Summit Hut", SymbolType.Restaurant, new Vector2(2050f, 2200f));
			WriteSymbol(am, meta, "32", "Valley Cafe", SymbolType.Cafe, new Vector2(1250f, 900f));
			WriteSymbol(am, meta, "33", "Car Park", SymbolType.CarPark, new Vector2(2750f, 800f));

			WriteLabel(am, meta, "Sample Peak", MapLabelType.Summit, new Vector2(2100f, 2300f), 1);
			WriteLabel(am, meta, "West Ridge", MapLabelType.Summit, new Vector2(900f, 1200f), 3);
			WriteLabel(am, meta, "Sample Village", MapLabelType.Place, new Vector2(2800f, 700f), 2);

			WriteZone(am, meta, "Moguls Bowl", ZoneType.Moguls, new Vector2(1800f, 1900f), 180f);
			WriteZone(am, meta, "Closed Cliffs", ZoneType.Cliffs, new Vector2(2500f, 2700f), 250f);

			var route = Named(new HikeRoute(), "41", "Panorama Trail");
			route.Description = "Round the peak above the forest";
			var routeLine = GroundLine(new Vector2(1400f, 900f), new Vector2(1500f, 2500f), new Vector2(2700f, 2900f), new Vector2(2900f, 1200f));
			am.SaveMapObjectBinary(new ModelLineData(routeLine), RouteDataLoaderBinaryMultipleFiles.kFolder, route.Filename);
			am.SaveContent(route, RouteDataLoaderBinaryMultipleFiles.kFolder, route.Filename);

			// Roads: the digitiser's segments go to MapObjects/Roads, the others to OSM/Roads, as the road loader saves them.
			var roads = new RoadContent { Name = RoadContent.kDefaultName, PathSegments = new List<PathSegment>() };
			roads.PathSegments.Add(new PathSegment(GroundLine(new Vector2(3900f, 500f), new Vector2(3300f, 650f), new Vector2(2750f, 800f))) { Id = "road1", PathType = PathType.MinorRoad, Source = RoadContent.kDigitiserSource });
			roads.PathSegments.Add(new PathSegment(GroundLine(new Vector2(2750f, 800f), new Vector2(2300f, 700f), new Vector2(1300f, 900f))) { Id = "road2", PathType = PathType.Track, Source = RoadContent.kOsmSource });
			new RoadDataLoaderBinaryMultipleFiles(RoadManager.kName).SaveContent(roads, am, false, zipType => am.GetSelectedAreaPersistentZipPath(zipType));
		}

		static DalvolixContent.Moderation Approved()
		{
			return new DalvolixContent.Moderation
			{
				State = DalvolixContent.Moderation.ModerationState.Approved,
				Moderator = new DalvolixContent.AtlasUser { Email = "moderator@example.org" },
			};
		}

		static void WritePiste(AssetManager am, string id, string name, PisteType type, Line line)
		{
			var content = Named(new PisteContent(), id, name);
			content.PisteType = type;
			content.GroomingStatus = GroomingStatus.Usually;
			content.LiftIds = new List<string>();
			am.SaveMapObjectBinary(new ModelLineData(line), "Pistes", content.Filename);
			am.SaveContent(content, "Pistes", content.Filename);
		}

		static void WriteLift(AssetManager am, string id, string name, LiftType type, Line line)
		{
			var content = Named(new LiftContent(), id, name);
			content.LiftType = type;
			content.Capacity = 4;
			content.IsOpen = true;
			am.SaveMapObjectBinary(new ModelLineData(line), "Lifts", content.Filename);
			am.SaveContent(content, "Lifts", content.Filename);
		}

		static void WriteSymbol(AssetManager am, MapMetaData meta, string id, string name, SymbolType type, Vector2 at)
		{
			var content = Named(new SymbolContent(), id, name);
			content.SymbolType = type;
			string folder = SymbolDataLoaderBinaryMultipleFiles.kSymbolsFolder + "/" + type;
			am.SaveMapObjectBinary(new ModelPointData(new Vector3(at.x, Ground(at.x, at.y), at.y)), folder, content.Filename);
			am.SaveContent(content, folder, content.Filename);
		}

		static void WriteLabel(AssetManager am, MapMetaData meta, string name, MapLabelType type, Vector2 at, int importance)
		{
			float altitude = Ground(at.x, at.y);
			var label = new MapLabel
			{
				LabelType = type,
				Name = name,
				Id = PathFormatting.FormatContentFilename(name),
				Caption = name,
				Caption2 = Mathf.RoundToInt(altitude) + " m",
				AltitudeMeters = Mathf.RoundToInt(altitude),
				AltitudeFeet = Mathf.RoundToInt(altitude * UnitConverter.kFeetPerMeter),
				WorldLocation = CoordinateGeometry.ModelToWorld(new Vector3(at.x, altitude, at.y), meta),
				Importance = importance,
			};
			// As LabelManager saves a label: MapObjects/Labels/NAME.bytes.
			BinarySerialization.SerializeToFile(label, am.GetSelectedAreaMapObjectsPath(false) + "/Labels/" + PathFormatting.FormatContentFilename(name) + ".bytes");
		}

		static void WriteZone(AssetManager am, MapMetaData meta, string name, ZoneType type, Vector2 center, float radius)
		{
			var points = new Vector3[13];
			for (int i = 0; i < 12; i++)
			{
				float a = -2f * Mathf.PI * i / 12;
				float x = center.x + radius * Mathf.Cos(a), z = center.y + radius * Mathf.Sin(a);
				points[i] = new Vector3(x, Ground(x, z), z);
			}
			points[12] = points[0];
			// The points run clockwise seen from above and close the ring (as ZoneManagedObject.LoadZone expects); the world
			// copy is projected with the area's metadata.
			var zone = new ZonePolygonDef { Id = PathFormatting.FormatContentFilename(name), Name = name, AreaId = AreaId, ZoneType = type, Clockwise = true };
			zone.ModelPolygon = new Line(NextGuid(), points);
			zone.WorldPolygon = new WorldLine(points.Select(p => CoordinateGeometry.ModelToWorld(p, meta)).ToList());
			// As ZoneManager saves a zone of a type with one level: MapObjects/Zones/TYPE/NAME.bytes.
			BinarySerialization.SerializeToFile(zone, am.GetSelectedAreaMapObjectsPath(false) + "/Zones/" + type + "/" + PathFormatting.FormatContentFilename(name) + ".bytes", true);
		}

		// ------------------------------------------------ the bucket ------------------------------------------------

		/// <summary>
		/// The zips DataDownloader asks for (KEY = Data/APP/VERSION/Zips/COUNTRY/AREA/[Android/]TYPE.zip), each with its
		/// KEY.zipmeta, and the image list; the downloaded folder gets the .timestamp files a finished download leaves.
		/// </summary>
		static void WriteBucket(AssetManager am, string bucket)
		{
			string root = am.GetSelectedAreaRootPath();
			foreach (BigMapResources.ZipType zipType in Enum.GetValues(typeof(BigMapResources.ZipType)))
			{
				if (!BigMapResources.IsZipUsed(zipType))
					continue;
				string platformDir = BigMapResources.IsPlatformSpecificZip(zipType) ? AssetManager.GetPlatformDir() + "/" : string.Empty;
				string source = root + "/" + platformDir + zipType;
				Directory.CreateDirectory(source);
				string key = am.GetSelectedAreaFTPZipsPath() + "/" + platformDir + zipType + ".zip";
				string zipPath = Path.Combine(bucket, key);
				Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
				long unzipped = Zip(source, zipPath);

				byte[] zipBytes = File.ReadAllBytes(zipPath);
				var meta = new RemoteFile.MetaData
				{
					name = zipType + ".zip",
					modificationDate = kDate,
					size = zipBytes.Length,
					unzippedSize = unzipped,
					dataVersion = CoreAssembly.DataVersion2Part,
					hash = Convert.ToHexString(MD5.HashData(zipBytes)).ToLowerInvariant(),
				};
				XmlSerialization.SerializeToFile(meta, zipPath + DataDownloader.kZipMetaExtension);
				new RemoteFile.DownloadableZipPolicy(root + "/" + platformDir + zipType + ".timestamp")
					.SaveFileInfo(zipPath, meta.size, meta.modificationDate, meta.hash, true);
			}
			string imageList = Path.Combine(bucket, am.GetSelectedAreaFTPImagesPath(), "ImageList.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(imageList));
			File.WriteAllText(imageList, string.Empty);
			File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(imageList), am.SelectedArea + ".jpg"), MainImage());
		}

		/// <summary>The area's main image (the area list's picture): a small plain one.</summary>
		static byte[] MainImage()
		{
			var image = new Texture2D(16, 16);
			var pixels = new Color[16 * 16];
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = Color.Lerp(new Color(0.3f, 0.5f, 0.3f), Color.white, (i / 16) / 15f);
			image.SetPixels(pixels);
			return image.EncodeToJPG();
		}

		/// <summary>Zips a folder's files (paths relative to it, sorted, fixed dates) and returns their unzipped size.</summary>
		static long Zip(string folder, string zipPath)
		{
			long size = 0;
			var files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToList();
			using (var zip = new ZipOutputStream(File.Create(zipPath)))
			{
				zip.SetLevel(9);
				foreach (string file in files)
				{
					byte[] bytes = File.ReadAllBytes(file);
					var entry = new ZipEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'))
					{
						DateTime = kDate,
						Size = bytes.Length,
					};
					zip.PutNextEntry(entry);
					zip.Write(bytes, 0, bytes.Length);
					zip.CloseEntry();
					size += bytes.Length;
				}
			}
			return size;
		}

		// ------------------------------------------------ the Parse catalogue ------------------------------------------------

		/// <summary>The Parse store's records (one JSON file per class, as the Parse stand-in keeps them).</summary>
		static void WriteParse(string folder)
		{
			Directory.CreateDirectory(folder);
			WriteClass(folder, "Activity", Record(ActivityId, new JObject { ["Name"] = "Ski" }));
			WriteClass(folder, "Store", Record(StoreId, new JObject { ["Name"] = "google" }));
			WriteClass(folder, "Area", Record(AreaId, new JObject
			{
				["Name"] = Area,
				["DisplayName"] = "Sample Valley",
				["Country"] = Country,
				["Code"] = "SMP",
				["About"] = "A synthetic mountain of 4 x 4 km for runs and tests.",
				["Description"] = "Three pistes, two lifts, a hiking trail and a road.",
				["Stats"] = "1100 m - 2600 m",
				["Season"] = MapSeason.Winter.ToString(),
				["Type"] = MapType.Destination.ToString(),
				["Activities"] = MapActivity.Ski + "," + MapActivity.Hike,
				["Activity"] = Pointer("Activity", ActivityId),
				["Active"] = "true",
				["SOSInfo"] = new JObject { ["AreaName"] = "Sample Valley", ["MountainRescueDisplayName"] = "Sample Rescue", ["MountainRescueCallNumber"] = "112", ["MountainRescueDisplayNumber"] = "112" },
			}));
			WriteClass(folder, "TableUpdate",
				Record("updArea0001", new JObject { ["Name"] = "Area", ["LastUpdated"] = Date(kDate) }),
				Record("updStore001", new JObject { ["Name"] = "StorePurchase", ["LastUpdated"] = Date(kDate) }));
		}

		static JObject Pointer(string className, string id)
		{
			return new JObject { ["__type"] = "Pointer", ["className"] = className, ["objectId"] = id };
		}

		static JObject Date(DateTime date)
		{
			return new JObject { ["__type"] = "Date", ["iso"] = date.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'") };
		}

		static JObject Record(string id, JObject fields)
		{
			fields["createdAt"] = kDate.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'");
			fields["updatedAt"] = fields["createdAt"];
			fields["objectId"] = id;
			return fields;
		}

		static void WriteClass(string folder, string className, params JObject[] records)
		{
			var all = new JObject();
			foreach (JObject record in records)
				all[(string)record["objectId"]] = record;
			File.WriteAllText(Path.Combine(folder, className + ".json"), all.ToString(Formatting.Indented));
		}
	}
}
