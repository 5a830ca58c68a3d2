// The app variants as the host starts them: TordeLor, Torlelin and PrisaZo from their first page, TordeLor's deep links, the VELLENO viewer.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class AppVariantTests
{
	/// <summary>
	/// The host started for one app type over a copy of data/ whose Amazon settings point at a local bucket
	/// holding the sample area (under the given country/area too, for the single-area apps); the host's user
	/// acts after every frame.
	/// </summary>
	sealed class HostRun : System.IDisposable
	{
		public readonly TestWorld World = new TestWorld();
		public readonly LocalBucket Bucket;
		public readonly Host.Options Options;
		readonly Host.User user;

		public HostRun(ApplicationType app, string areaPath = null, System.Action<Host.Options> set = null)
		{
			string data = Path.Combine(World.Folder, "data");
			Copy(Path.Combine(MapScene.DataFolder, "Resources"), Path.Combine(data, "Resources"));
			Copy(Path.Combine(MapScene.DataFolder, "parse"), Path.Combine(data, "parse"));
			// The bucket keeps each app's areas under the app's name.
			Bucket = new LocalBucket(Path.Combine(World.Folder, "bucket"));
			Copy(Path.Combine(MapScene.DataFolder, "bucket"), Bucket.Root, "Data/Ski/", "Data/" + app + "/", "Sampleland/SampleValley", areaPath ?? "Sampleland/SampleValley");
			string amazon = Path.Combine(data, "Resources", "AmazonDev.xml");
			File.WriteAllText(amazon, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(amazon), "<ServiceURL>.*</ServiceURL>", "<ServiceURL>" + Bucket.URL + "</ServiceURL>"));
			Options = new Host.Options { AppType = app, DataFolder = data, WorkFolder = Path.Combine(World.Folder, "work") };
			if (set != null) set(Options);
			user = new Host.User(Options);
			Host.Program.Start(Options);
			// The shared AssetManager outlives a test: it follows this run's persistent data (UIMainController makes it if none is there).
			if (AssetManager.HasInstance()) AssetManager.OverridePersistenDataPath(Application.persistentDataPath);
		}

		/// <summary>Frames of 0.1 s (the user acting after each) until cond holds; false after a minute of real time.</summary>
		public bool RunUntil(System.Func<bool> cond)
		{
			return StartupScene.RunUntil(() => { user.Act(); return cond(); });
		}

		public static T Shown<T>() where T : MenuControllerBase
		{
			return Object.FindObjectsOfType<T>().FirstOrDefault(p => p.MainMenuPanelGO.activeInHierarchy);
		}

		/// <summary>Copies a folder; replace holds pairs of path parts and what they become.</summary>
		static void Copy(string from, string to, params string[] replace)
		{
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string relative = Path.GetRelativePath(from, file);
				for (int i = 0; i < replace.Length; i += 2) relative = relative.Replace(replace[i], replace[i + 1]);
				string target = Path.Combine(to, relative);
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
		}

		public void Dispose()
		{
			Engine.Reset();
			Bucket.Dispose();
			World.Dispose();
		}
	}

	static void Click(MenuControllerBase page, string button)
	{
		page.MainMenuPanelGO.transform.Find(button).gameObject.SendMessage("OnClick");
	}

	/// <summary>
	/// TordeLor has no sign-in: it opens on the download page of its one area; "download now" fetches the area
	/// from the bucket, marks the download complete and opens the map of that area.
	/// </summary>
	[Fact]
	public void TordeLorOpensOnItsDownloadPageAndDownloadNowOpensTheMap()
	{
		using (var run = new HostRun(ApplicationType.TordeLor, "France/Pellatia"))
		{
			Assert.True(run.RunUntil(() => HostRun.Shown<SingleAreaDownloadPage>() != null));
			Assert.Null(HostRun.Shown<MenuControllerStartupUserSignIn>());
			Assert.False(SingleAreaDownloadProgressPage.HasFullDownload());

			Click(HostRun.Shown<SingleAreaDownloadPage>(), "ButtonDownloadNow");
			Assert.True(run.RunUntil(() => Engine.LoadedSceneName == Host.Scenes.Map));
			Assert.True(SingleAreaDownloadProgressPage.HasFullDownload());
			Assert.False(SingleAreaDownloadProgressPage.ShowDownloadScreen());
			Assert.Equal("Pellatia", UIMainController.instance.chosenArea.Name);
			Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, AssetManager.Instance.GetSelectedAreaPersistentPath(), "Heightmaps")));
		}
	}
}
