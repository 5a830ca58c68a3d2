using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using AssemblyCSharp;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using Xunit;

/// <summary>
/// The download integration test (IntegrationTestDataDownload): it empties and refills the area's folders of a bucket
/// through S3 calls (list, delete, put), so the bucket is moto's S3 server (Host.Moto).
/// </summary>
public class DataDownloadIntegrationTests
{
	/// <summary>
	/// The case data as the test folder holds it: the area's main image and image list, and a heightmap zip of a few
	/// tiles (written by HeightmapData) with its zipmeta (RemoteFile.MetaData, as the downloader reads it). The case
	/// expects a 391-byte zipmeta: that is the writer's output for a zip and content of six-digit sizes each (a content
	/// size of seven digits gives 392).
	/// </summary>
	static void WriteCaseData(string dir, long unzippedExtra)
	{
		string images = Directory.CreateDirectory(Path.Combine(dir, "Images")).FullName;
		File.WriteAllText(Path.Combine(images, "ImageList.txt"), "TestArea.jpg\n");
		File.WriteAllBytes(Path.Combine(images, "TestArea.jpg"), new Texture2D(8, 8).EncodeToJPG());

		string zips = Directory.CreateDirectory(Path.Combine(dir, "Zips")).FullName;
		string tiles = Directory.CreateDirectory(Path.Combine(dir, "Source", "Heightmaps")).FullName;
		var random = new System.Random(7);
		foreach (string tile in new[] { "A1", "A2", "B1", "B2", "C1", "C2" })
		{
			var hd = new HeightmapData(77);
			hd.SetBounds(new Bounds(new Vector3(500, 1000, 500), new Vector3(1000, 2000, 1000)));
			for (int x = 0; x < 77; x++)
				for (int z = 0; z < 77; z++)
					hd.SetHeight(x, z, 1000 + (float)random.NextDouble() * 500);
			hd.WriteBinary(Path.Combine(tiles, "Heightmap_" + tile + ".bytes"));
		}
		string zip = Path.Combine(zips, "Heightmaps.zip");
		new FastZip().CreateZip(zip, Path.GetDirectoryName(tiles), true, null);
		long unzipped = 0;
		foreach (string f in Directory.GetFiles(tiles)) unzipped += new FileInfo(f).Length;
		XmlSerialization.SerializeToFile(new RemoteFile.MetaData
		{
			name = "Heightmaps.zip",
			modificationDate = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc),
			size = new FileInfo(zip).Length,
			unzippedSize = unzipped + unzippedExtra,
			dataVersion = CoreAssembly.DataVersion2Part,
			hash = "6012e36ab953e6812c923cf69968323d"
		}, zip + DataDownloader.kZipMetaExtension);
	}

	/// <summary>The case passes when every fetch writes the whole zipmeta; a check that fails ends it, and no pass follows.</summary>
	[Theory]
	[InlineData(0L, true)]
	[InlineData(9000000L, false)]
	public void FlushDownloadCaseRefillsTheBucketAndPassesOnlyWhenEveryFetchWritesTheWholeZipmeta(long unzippedExtra, bool passes)
	{
		using (var world = new TestWorld())
		using (var moto = new Host.Moto())
		{
			moto.CreateBucket("maps");
			string cwd = Directory.GetCurrentDirectory();
			// The test reads its settings and case data relative to the working folder, as in the editor.
			string project = Path.Combine(world.Folder, "Project");
			string credentials = Directory.CreateDirectory(Path.Combine(project, "Assets", "_Apps", "IntegrationTests", "Credentials")).FullName;
			File.WriteAllText(Path.Combine(credentials, "AmazonDev.xml"), "<AmazonSettings><AccessKey>local</AccessKey><SecretKey>local</SecretKey>"
				+ "<Region>EUWest1</Region><Bucket>maps</Bucket><ServiceURL>" + moto.Url + "</ServiceURL></AmazonSettings>");
			WriteCaseData(Path.Combine(world.Folder, "Tests", "IntegrationTests", "DataDownload"), unzippedExtra);
			AssetManager.OverridePersistenDataPath(Path.Combine(world.Folder, "Persistent"));
			Directory.SetCurrentDirectory(project);
			// The log, read here while the download threads write to it (the synchronized writer locks itself).
			var text = new StringWriter();
			var log = TextWriter.Synchronized(text);
			Func<string> logged = () => { lock (log) return text.ToString(); };
			Engine.Log = log;
			try
			{
				// The host's ApplicationInfo prefab over data/'s settings; the test object is the case the test runner places.
				Resources.Folder = Path.Combine(MapScene.DataFolder, "Resources");
				Host.Prefabs.Register(new Host.Options());
				IntegrationTest.Results.Clear();
				GameObject testObject = null;
				Engine.Build(() =>
				{
					testObject = new GameObject("DataDownload-FlushDownload");
					testObject.AddComponent<IntegrationTestDataDownload>().test = IntegrationTestDataDownload.TestCase.FlushDownload;
				});
				Engine.Tick(0.1f);
				var clock = Stopwatch.StartNew();
				while (IntegrationTest.Results.Count == 0 && !logged().Contains("Values are not equal") && clock.Elapsed.TotalSeconds < 60)
				{
					Engine.Tick(0.1f);
					Thread.Sleep(5);
				}
				Engine.Run(1f, 0.1f);

				if (!passes)
				{
					Assert.Contains("File size: Values are not equal: 391 != 392", logged());
					Assert.Empty(IntegrationTest.Results);
					return;
				}
				var result = Assert.Single(IntegrationTest.Results);
				Assert.True(result.passed);
				Assert.Same(testObject, result.gameObject);
				Assert.Equal(ApplicationType.IntegrationTests, CurrentApplicationInfo.GetApplicationType());
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
				Engine.Log = Console.Out;
			}
		}
	}
}
