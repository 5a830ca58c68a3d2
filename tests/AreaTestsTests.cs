using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AssemblyCSharp;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>The area tests: AreaDownloader takes the areas from Parse, downloads each from the local bucket and writes its results file.</summary>
public class AreaTestsTests
{
	/// <summary>A bucket served from a folder on 127.0.0.1, by path (signed URLs' query strings are ignored); a missing file is a 404.</summary>
	sealed class LocalBucket : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly string root;
		public readonly string Url;

		public LocalBucket(string root)
		{
			this.root = root;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(Url + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext c;
				try { c = listener.GetContext(); } catch (Exception) { return; }
				string path = Path.Combine(root, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
				if (File.Exists(path))
				{
					byte[] bytes = File.ReadAllBytes(path);
					c.Response.ContentLength64 = bytes.Length;
					if (c.Request.HttpMethod != "HEAD") c.Response.OutputStream.Write(bytes, 0, bytes.Length);
				}
				else c.Response.StatusCode = 404;
				c.Response.Close();
			}
		}

		public void Dispose() { listener.Stop(); listener.Close(); }
	}

	static void ClearStatic(Type type, string field)
	{
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
	}

	[Fact]
	public void AreaDownloaderReportsAnAreaMissingFromTheBucketAsFailedAndKeepsTheHistory()
	{
		using (var world = new TestWorld())
		using (var bucket = new LocalBucket(Path.Combine(world.Folder, "bucket")))
		{
			string cwd = Directory.GetCurrentDirectory();
			string run = Path.Combine(world.Folder, "run");
			Directory.CreateDirectory(run);
			Directory.SetCurrentDirectory(run);
			try
			{
				string amazon = "<AmazonSettings><AccessKey>local</AccessKey><SecretKey>local</SecretKey><Region>EUWest1</Region>"
					+ "<Bucket>maps</Bucket><ServiceURL>" + bucket.Url + "</ServiceURL></AmazonSettings>";
				RecorderTests.AppInfo(ApplicationType.AreaLoadTests, i => i.amazonSettings = new TextAsset(amazon));
				ClearStatic(typeof(FPManager), "_instance");
				typeof(AssetManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
				AssetManager.Init(false);

				var activity = new ParseObject("Activity") { ObjectId = "DvYaue9yTC" };
				var area = new ParseObject("Area");
				area["Name"] = "TestValley";
				area["Country"] = "Testland";
				area["Activity"] = activity;
				area.SaveAsync().Wait();

				AreaDownloader.onlyDownload = true;
				Engine.Build(() =>
				{
					var managers = new GameObject("FPManager");
					managers.AddComponent<FPUpdateManager>();
					managers.AddComponent<FPManager>().cacheObject = new FPCacheObject();
					new GameObject("ModelDataManager").AddComponent<ModelDataManager>();
					new GameObject("AreaTests").AddComponent<AreaDownloader>();
				});
				string report = Path.Combine(run, "AreaTests_DownloadResults.html");
				// The downloads run on a thread: frames go on in real time until the report is written.
				var clock = System.Diagnostics.Stopwatch.StartNew();
				while (!File.Exists(report) && clock.Elapsed.TotalSeconds < 60)
				{
					Engine.Tick(0.1f);
					Thread.Sleep(10);
				}

				Assert.True(File.Exists(report));
				string html = File.ReadAllText(report);
				Assert.Contains("Testland / TestValley", html);
				Assert.Contains("Total: 1, success: 0, failures: 0, ignored: 1", html);
				// The history of areas that never downloaded is kept beside the data for the next run.
				Assert.True(File.Exists(Path.Combine(AssetManager.Instance.GetPersistentDataPath(), "PreviousAreaDownloaderData.xml")));
			}
			finally
			{
				AreaDownloader.onlyDownload = false;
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
