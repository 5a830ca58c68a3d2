using System;
using System.IO;
using System.Threading;
using AssemblyCSharp;
using ICSharpCode.SharpZipLib.Zip;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>The area tests: AreaDownloader takes the areas from Parse, downloads each from the local bucket and writes its results file.</summary>
public class AreaTestsTests
{
	/// <summary>
	/// The area in the bucket as the data pipeline leaves it: the main image and image list, and the winter zips with
	/// their zipmeta; heightmap tiles written by HeightmapData, the other zips a small placeholder
	/// each.
	/// </summary>
	static void PublishArea(string bucketRoot, string country, string area)
	{
		string data = Path.Combine(bucketRoot, "maps", "Data", "Ski", CoreAssembly.DataVersion2Part);
		string images = Directory.CreateDirectory(Path.Combine(data, "Images", country, area)).FullName;
		File.WriteAllText(Path.Combine(images, "ImageList.txt"), area + ".jpg\n");
		File.WriteAllBytes(Path.Combine(images, area + ".jpg"), new Texture2D(8, 8).EncodeToJPG());

		string zips = Path.Combine(data, "Zips", country, area);
		string source = Path.Combine(bucketRoot, "source", area);
		foreach (BigMapResources.ZipType type in new[] { BigMapResources.ZipType.Configs, BigMapResources.ZipType.Content, BigMapResources.ZipType.Heightmaps,
			BigMapResources.ZipType.MapObjects, BigMapResources.ZipType.Gradients, BigMapResources.ZipType.SurroundingTerrain, BigMapResources.ZipType.Zones,
			BigMapResources.ZipType.Textures })
		{
			string folder = Directory.CreateDirectory(Path.Combine(source, type.ToString(), type.ToString())).FullName;
			if (type == BigMapResources.ZipType.Heightmaps)
			{
				foreach (string tile in new[] { "A1", "B1" })
				{
					var hd = new HeightmapData(11);
					hd.SetBounds(new Bounds(new Vector3(50, 100, 50), new Vector3(100, 200, 100)));
					hd.SetHeight(5, 5, 150f);
					hd.WriteBinary(Path.Combine(folder, "Heightmap_" + tile + ".bytes"));
				}
			}
			else
				File.WriteAllText(Path.Combine(folder, type + ".txt"), type.ToString());

			string zip = Path.Combine(BigMapResources.IsPlatformSpecificZip(type) ? Path.Combine(zips, "Android") : zips, type + ".zip");
			Directory.CreateDirectory(Path.GetDirectoryName(zip));
			new FastZip().CreateZip(zip, Path.GetDirectoryName(folder), true, null);
			long unzipped = 0;
			foreach (string f in Directory.GetFiles(folder)) unzipped += new FileInfo(f).Length;
			XmlSerialization.SerializeToFile(new RemoteFile.MetaData
			{
				name = type + ".zip",
				modificationDate = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc),
				size = new FileInfo(zip).Length,
				unzippedSize = unzipped,
				dataVersion = CoreAssembly.DataVersion2Part,
				hash = type.ToString()
			}, zip + DataDownloader.kZipMetaExtension);
		}
	}

	/// <summary>
	/// Runs the area tests' download pass (AreaDownloader with onlyDownload) over the areas in Parse and the bucket
	/// served from the given folder; returns the report it writes.
	/// </summary>
	static string RunDownloadTests(TestWorld world, string bucketRoot)
	{
		string report = null;
		RunDownloadPass<AreaDownloader>(world, bucketRoot, new[] { "TestValley" }, run =>
		{
			report = Path.Combine(run, "AreaTests_DownloadResults.html");
			return File.Exists(report);
		});
		Assert.True(File.Exists(report));
		return File.ReadAllText(report);
	}

	/// <summary>The download pass of an area test runner T over the named areas of Testland in Parse, until done(run folder).</summary>
	static void RunDownloadPass<T>(TestWorld world, string bucketRoot, string[] areaNames, Func<string, bool> done) where T : AreaDownloaderBase
	{
		Host.Bucket.Start(bucketRoot);
		{
			string cwd = Directory.GetCurrentDirectory();
			string run = Directory.CreateDirectory(Path.Combine(world.Folder, "run")).FullName;
			Directory.SetCurrentDirectory(run);
			try
			{
				string amazon = "<AmazonSettings><AccessKey>local</AccessKey><SecretKey>local</SecretKey><Region>EUWest1</Region>"
					+ "<Bucket>maps</Bucket><ServiceURL>" + Host.Bucket.Url + "</ServiceURL></AmazonSettings>";
				Variants.RegisterApplicationInfo(ApplicationType.AreaLoadTests, i => i.amazonSettings = new TextAsset(amazon));
				AssetManager.Init(false);

				var activity = new ParseObject("Activity") { ObjectId = "DvYaue9yTC" };
				foreach (string name in areaNames)
				{
					var area = new ParseObject("Area");
					area["Name"] = name;
					area["Country"] = "Testland";
					area["Activity"] = activity;
					area.SaveAsync().Wait();
				}

				AreaDownloader.onlyDownload = true;
				Engine.Build(() =>
				{
					var managers = new GameObject("FPManager");
					managers.AddComponent<FPUpdateManager>();
					managers.AddComponent<FPManager>().cacheObject = new FPCacheObject();
					new GameObject("ModelDataManager").AddComponent<ModelDataManager>();
					new GameObject("SleepTimeoutController").AddComponent<SleepTimeoutController>();
					new GameObject("AreaTests").AddComponent<T>();
				});
				// The downloads run on a thread: frames go on in real time until the pass is done.
				var clock = System.Diagnostics.Stopwatch.StartNew();
				while (!done(run) && clock.Elapsed.TotalSeconds < 60)
				{
					Engine.Tick(0.1f);
					Thread.Sleep(10);
				}
			}
			finally
			{
				AreaDownloader.onlyDownload = false;
				Directory.SetCurrentDirectory(cwd);
			}
		}
	}

	static AreaDownloaderData History()
	{
		return AssetManager.LoadXmlSerializedAsset<AreaDownloaderData>(
			Path.Combine(AssetManager.Instance.GetPersistentDataPath(), "PreviousAreaDownloaderData.xml"), LogLevel.Error);
	}

	[Fact]
	public void AreaDownloaderDownloadsTheParseAreasFromTheBucketAndWritesItsResults()
	{
		using (var world = new TestWorld())
		{
			string bucketRoot = Path.Combine(world.Folder, "bucket");
			PublishArea(bucketRoot, "Testland", "TestValley");
			string html = RunDownloadTests(world, bucketRoot);

			Assert.Contains("Testland / TestValley", html);
			Assert.Contains("Total: 1, success: 1, failures: 0, ignored: 0", html);
			Assert.Equal(new[] { "TestValley" }, History().downloadSuccessAreas.ToArray());
			// The zips were unpacked into the area's folder.
			var tile = new HeightmapData();
			tile.ReadBinary(Path.Combine(AssetManager.Instance.GetSelectedAreaPersistentPath(), "Heightmaps", AssetManager.kHeightmapFolder, "Heightmap_B1.bytes"), new HeightmapData.Buffer());
			Assert.Equal(150f, tile.GetHeightI(5, 5));
		}
	}

	[Fact]
	public void AnAreaMissingFromTheBucketFailsAndIsIgnoredUntilItFirstSucceeds()
	{
		using (var world = new TestWorld())
		{
			string html = RunDownloadTests(world, Path.Combine(world.Folder, "bucket"));

			Assert.Contains("Testland / TestValley", html);
			Assert.Contains("NEVER SUCCEEDED", html);
			Assert.Contains("Total: 1, success: 0, failures: 0, ignored: 1", html);
			Assert.Empty(History().downloadSuccessAreas);
		}
	}

	[Fact]
	public void AreaRunnerOnlyDownloadsBenNevisWhenNotStreaming()
	{
		using (var world = new TestWorld())
		{
			string bucketRoot = Path.Combine(world.Folder, "bucket");
			PublishArea(bucketRoot, "Testland", "BenNevis");
			PublishArea(bucketRoot, "Testland", "TestValley");
			bool completed = false;
			Application.LogCallback log = (text, stack, type) => completed |= text == "Completed downloading areas.";
			Application.logMessageReceived += log;
			try
			{
				RunDownloadPass<AreaRunner>(world, bucketRoot, new[] { "TestValley", "BenNevis" }, run => completed);
			}
			finally
			{
				Application.logMessageReceived -= log;
			}

			Assert.True(completed);
			string packages = Path.Combine(AssetManager.Instance.GetPersistentDataPath(), "Packages", "Testland");
			Assert.True(File.Exists(Path.Combine(packages, "BenNevis", "Heightmaps", AssetManager.kHeightmapFolder, "Heightmap_A1.bytes")));
			Assert.False(Directory.Exists(Path.Combine(packages, "TestValley")));
		}
	}

	/// <summary>
	/// The area tests from the host's start (AreaDownloader in the startup scene, the download scenes' UI beside it) with
	/// three areas in the catalogue (more rows for the sample's data): each map is opened and tested in turn, the next one
	/// once the download scenes are back, the results name them all, and the tests end on the area list.
	/// </summary>
	[Fact]
	public void TheHostsAreaLoadTestsOpenEveryAreaAndWriteTheirResults()
	{
		using (var world = new TestWorld())
		{
			string cwd = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(world.Folder);
			try
			{
				MapApp.Start(world, new Host.Options { AppType = ApplicationType.AreaLoadTests }, StartupScene.AreaRow(Host.SampleArea.Country, Host.SampleArea.Area, "Again"),
					StartupScene.AreaRow(Host.SampleArea.Country, Host.SampleArea.Area, "Once more"));
				string results = Path.Combine(world.Folder, "AreaTests_LoadResults.html");
				Assert.True(MapApp.RunUntil(() => File.Exists(results)));
				Assert.Contains("Total: 3,", File.ReadAllText(results));
				// Left as the app leaves a map: back on the area list, no tested area reopened.
				Assert.True(MapApp.RunUntil(() => MapApp.AreaRows() != null));
				Assert.Equal(Host.Scenes.DownloadData, Engine.LoadedSceneName);
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
		}
	}

	[Fact]
	public void HistoryIgnoresOnlyFailuresOfAreasThatNeverSucceeded()
	{
		var history = new AreaDownloaderData();
		Assert.True(history.IgnoreDownload("A", false));
		Assert.False(history.IgnoreDownload("A", true));
		// Once an area succeeded, its failures count again.
		Assert.False(history.IgnoreDownload("A", false));
		Assert.Contains("A", history.downloadSuccessAreas);
		Assert.Empty(history.launchSuccessAreas);
		Assert.True(history.IgnoreLaunch("A", false));
	}
}
