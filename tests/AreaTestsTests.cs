using System;
using System.IO;
using AssemblyCSharp;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>The area tests from the host's start: AreaDownloader takes the areas from Parse, downloads each from the host's bucket and writes its results file.</summary>
public class AreaTestsTests
{
	/// <summary>Runs body with the folder as the working directory, where the area tests write their results.</summary>
	static void InFolder(string folder, Action body)
	{
		string cwd = Directory.GetCurrentDirectory();
		Directory.SetCurrentDirectory(folder);
		try
		{
			body();
		}
		finally
		{
			Directory.SetCurrentDirectory(cwd);
		}
	}

	static AreaDownloaderData History()
	{
		return AssetManager.LoadXmlSerializedAsset<AreaDownloaderData>(
			Path.Combine(AssetManager.Instance.GetPersistentDataPath(), "PreviousAreaDownloaderData.xml"), LogLevel.Error);
	}

	/// <summary>
	/// The host's area tests downloading only (--only-download), with an area the bucket lacks added to the catalogue:
	/// the sample is downloaded from the host's bucket and unpacked, the missing area fails and is ignored as it never
	/// succeeded, and the results file names both.
	/// </summary>
	[Fact]
	public void AreaDownloaderDownloadsTheParseAreasFromTheBucketAndWritesItsResults()
	{
		using (var world = new TestWorld())
		{
			InFolder(world.Folder, () =>
			{
				MapApp.Start(world, new Host.Options { AppType = ApplicationType.AreaLoadTests, OnlyDownload = true }, StartupScene.AreaRow(Host.SampleArea.Country, "Missing", "Missing"));
				string results = Path.Combine(world.Folder, "AreaTests_DownloadResults.html");
				Assert.True(MapApp.RunUntil(() => File.Exists(results)));
				string html = File.ReadAllText(results);
				Assert.Contains("Sampleland / SampleValley", html);
				Assert.Contains("NEVER SUCCEEDED", html);
				Assert.Contains("Total: 2, success: 1, failures: 0, ignored: 1", html);
				Assert.Equal(new[] { "SampleValley" }, History().downloadSuccessAreas.ToArray());
				Assert.True(Directory.Exists(Path.Combine(world.Folder, "Data", "Packages", "Sampleland", "SampleValley", "Heightmaps")));
			});
		}
	}

	/// <summary>
	/// The host's area run tests downloading only, over a copy of data/ whose bucket also holds the sample as BenNevis,
	/// that area added to the catalogue: not streaming, only BenNevis is downloaded.
	/// </summary>
	[Fact]
	public void AreaRunnerOnlyDownloadsBenNevisWhenNotStreaming()
	{
		using (var run = new AppVariantTests.HostRun(ApplicationType.AreaRunTests, null, o =>
		{
			o.DataFolder = Path.Combine(o.WorkFolder, "..", "data");
			foreach (string folder in new[] { "Resources", "parse", "bucket" })
				Host.Program.Copy(Path.Combine(MapScene.DataFolder, folder), Path.Combine(o.DataFolder, folder));
			Host.Program.Copy(Path.Combine(MapScene.DataFolder, "bucket"), Path.Combine(o.DataFolder, "bucket"), Host.SampleArea.Area, "BenNevis");
			o.OnlyDownload = true;
		}))
		{
			ParseObject.SaveAllAsync(new[] { StartupScene.AreaRow(Host.SampleArea.Country, "BenNevis", "Ben Nevis") }).Wait();
			bool completed = false;
			Application.LogCallback log = (text, stack, type) => completed |= text == "Completed downloading areas.";
			Application.logMessageReceived += log;
			try
			{
				InFolder(run.Options.WorkFolder, () => Assert.True(run.RunUntil(() => completed)));
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			string packages = Path.Combine(run.Options.WorkFolder, "Data", "Packages", Host.SampleArea.Country);
			Assert.True(Directory.Exists(Path.Combine(packages, "BenNevis", "Heightmaps")));
			Assert.False(Directory.Exists(Path.Combine(packages, Host.SampleArea.Area)));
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
			InFolder(world.Folder, () =>
			{
				MapApp.Start(world, new Host.Options { AppType = ApplicationType.AreaLoadTests }, StartupScene.AreaRow(Host.SampleArea.Country, Host.SampleArea.Area, "Again"),
					StartupScene.AreaRow(Host.SampleArea.Country, Host.SampleArea.Area, "Once more"));
				string results = Path.Combine(world.Folder, "AreaTests_LoadResults.html");
				Assert.True(MapApp.RunUntil(() => File.Exists(results)));
				Assert.Contains("Total: 3,", File.ReadAllText(results));
				// Left as the app leaves a map: back on the area list, no tested area reopened.
				Assert.True(MapApp.RunUntil(() => MapApp.AreaRows() != null));
				Assert.Equal(Host.Scenes.DownloadData, Engine.LoadedSceneName);
			});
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
