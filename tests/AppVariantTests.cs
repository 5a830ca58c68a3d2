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
	/// The host started for one app type over data/ (the host's bucket serves the sample under each app's folder and
	/// the single-area apps' own area; downloaded, it is put under that area, areaPath); set changes the options before
	/// the start (the test's own input); the host's user acts after every frame.
	/// </summary>
	internal sealed class HostRun : System.IDisposable
	{
		public readonly TestWorld World = new TestWorld();
		public readonly Host.Options Options;
		readonly Host.User user;

		public HostRun(ApplicationType app, string areaPath = null, System.Action<Host.Options> set = null)
		{
			Options = new Host.Options { AppType = app, DataFolder = MapScene.DataFolder, WorkFolder = Path.Combine(World.Folder, "work") };
			if (set != null) set(Options);
			// The sample downloaded as the app's own area.
			if (Options.Downloaded) Host.Program.Copy(Path.Combine(MapScene.DataFolder, "downloaded"), Options.WorkFolder, "Sampleland/SampleValley", areaPath ?? "Sampleland/SampleValley");
			Options.Downloaded = false;
			user = new Host.User(Options);
			Host.Program.Start(Options);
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

		public void Dispose()
		{
			Engine.Reset();
			World.Dispose();
		}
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

			Host.User.Click(HostRun.Shown<SingleAreaDownloadPage>(), "ButtonDownloadNow");
			Assert.True(run.RunUntil(() => Engine.LoadedSceneName == Host.Scenes.Map));
			Assert.True(SingleAreaDownloadProgressPage.HasFullDownload());
			Assert.False(SingleAreaDownloadProgressPage.ShowDownloadScreen());
			Assert.Equal("Pellatia", UIMainController.instance.chosenArea.Name);
			Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, AssetManager.Instance.GetSelectedAreaPersistentPath(), "Heightmaps")));
		}
	}

	/// <summary>
	/// Torlelin signs in, then shows its area's download page: a first download (no "later"), and the size to
	/// fetch once the update check running behind the page has found it in the bucket; the host's user, having read
	/// it, presses "download now", and the map of the area opens.
	/// </summary>
	[Fact]
	public void TorlelinShowsTheDownloadSizeTheUpdateCheckFoundAndDownloadNowOpensTheMap()
	{
		using (var run = new HostRun(ApplicationType.Torlelin, "USA/TorlelinClub", o => { o.SignIn = "member@example.invalid:pw1234"; o.Area = "own"; }))
		{
			Assert.True(run.RunUntil(() => HostRun.Shown<TorlelinDownloadPage>() != null));
			var page = HostRun.Shown<TorlelinDownloadPage>();
			Assert.Equal(TorlelinLocalizationUtils.ReadyToDownload, page.labelDownloadTypeText.text);
			Assert.False(page.downloadLaterButton.activeSelf);

			Assert.True(run.RunUntil(() => page.labelDownloadSizeWarning.gameObject.activeSelf));
			long zips = Directory.GetFiles(Path.Combine(run.Options.DataFolder, "bucket", Host.SampleArea.Bucket, "Data", "Ski"), "*.zip", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
			Assert.Equal(LocalizationUtils.DownloadSizeWarning(zips), page.labelDownloadSizeWarning.text);
			Assert.True(run.RunUntil(() => Engine.LoadedSceneName == Host.Scenes.Map));
			Assert.True(SingleAreaDownloadProgressPage.HasFullDownload());
			Assert.Equal("TorlelinClub", UIMainController.instance.chosenArea.Name);
		}
	}

	/// <summary>
	/// PrisaZo lets every user download its maps (CanDownloadMaps): an area picked without premium downloads and
	/// opens, where the Ski app asks for an upgrade (StartupTests).
	/// </summary>
	[Fact]
	public void PrisaZoDownloadsAPickedAreaWithoutPremium()
	{
		using (var run = new HostRun(ApplicationType.PrisaZo, null, o => { o.SignIn = "guest@example.invalid:pw1234"; o.Area = "SmplValley"; }))
		{
			Assert.True(run.RunUntil(() => Engine.LoadedSceneName == Host.Scenes.Map));
			Assert.False(FPUserManager.Instance.CurrentUser.HasPremium);
			Assert.Equal("SampleValley", UIMainController.instance.chosenArea.Name);
			Assert.Equal(ModelDataManager.DownloadStatus.Complete, UIMainController.instance.chosenArea.DownloadStatus);
		}
	}

	/// <summary>
	/// The VELLENO viewer opens on its own download screen (OnGUI): the area list from the bucket, "Open Area" downloads
	/// the area and its saved scene, and its map scene places the camera, the pylons and the water range saved for it.
	/// </summary>
	[Fact]
	public void TheVellenoViewerDownloadsThePickedAreaAndOpensItsSavedScene()
	{
		using (var run = new HostRun(ApplicationType.VELLENOViewer))
		{
			Assert.True(run.RunUntil(() => GUI.Controls.Exists(c => c.text == "Open Area")));
			Assert.Contains(GUI.Controls, c => c.text == "Sampleland - SampleValley");
			GUI.Press("Open Area");
			Assert.True(run.RunUntil(() => Engine.LoadedSceneName == Host.SceneViewer.Map && TerrainFacade.Instance != null && TerrainFacade.Instance.IsHeightmapReady()));
			Engine.Tick(0.1f);
			Assert.Equal(new Vector3(2000f, 3200f, -800f), Camera.main.transform.position);
			Assert.Equal(2, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Pylon(Clone)"));
			Assert.Contains(GUI.Controls, c => c.text == "Water Level: 1100m");
		}
	}
}
