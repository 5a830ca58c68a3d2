// The jobs of the start-up screens: sign-in, the area catalogue, area downloads, update checks and deletes.
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using Parse;
using UnityEngine;
using Xunit;

public class StartupTests
{
	static readonly DateTime Published = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	static void Save(params ParseObject[] rows)
	{
		ParseObject.SaveAllAsync(rows).Wait();
	}

	/// <summary>Sign up, log out, log in again, and a wrong password is refused: the sign-in page over FPUserManager and the Parse store.</summary>
	[Fact]
	public void SignUpLogOutLogInAndAWrongPasswordIsRefused()
	{
		using (var world = new TestWorld())
		{
			ParseUtils.MaxRetries = 0;
			var s = StartupScene.Build(world, "http://127.0.0.1:1");
			Assert.True(StartupScene.RunUntil(() => s.signIn.IsShowing()));

			s.signIn.inputEmail.value = " Ann@Example.com ";
			s.signIn.inputPassword.value = "secret1";
			s.signIn.inputPasswordConfirm.value = "secret1";
			s.signIn.inputName.value = "Ann Lee";
			s.signIn.OnButtonPressRegister();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser != null && s.areaList.IsShowing()));
			Assert.Equal("ann@example.com", ParseUser.CurrentUser.Username);
			Assert.Equal("Ann Lee", FPUserManager.Instance.GetUserDisplayName());

			// The session is ended as FPErrorHandler schedules it (an invalid session): the sign-in page opens again.
			UserSettings.LogoutScheduled = true;
			FPLoginUIController.Instance.StartCoroutine(FPLoginUIController.Instance.OpenInitialPage());
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser == null && s.signIn.IsShowing()));

			s.signIn.inputEmail.value = "ann@example.com";
			s.signIn.inputPassword.value = "wrong";
			s.signIn.OnButtonPressLogin();
			Assert.True(StartupScene.RunUntil(() => s.signIn.labelMessage.text == LocalizationUtils.ErrorMessageLoginFailed));
			Assert.Null(ParseUser.CurrentUser);

			s.signIn.inputPassword.value = "secret1";
			s.signIn.OnButtonPressLogin();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser != null && s.areaList.IsShowing()));
			Assert.Equal(LocalizationUtils.MessageLoginSuccess, s.signIn.labelMessage.text);
		}
	}

	/// <summary>
	/// A stored session skips the sign-in page; the area list fills from the catalogue in Parse with the app's activity's
	/// areas whose "Active" expression holds or that have none (not one for an older version or of another activity),
	/// coming-soon last. Picking an area that is not downloaded (its data checked first) asks a user without premium to
	/// upgrade and starts no download. A single area's filter keeps only that area when the catalogue is read again.
	/// </summary>
	[Fact]
	public void TheCatalogueListsTheActiveAreasAndPickingOneWithoutPremiumAsksForAnUpgrade()
	{
		using (var world = new TestWorld())
		{
			ParseUtils.MaxRetries = 0;
			MapApp.SignUp();
			var update = new ParseObject("TableUpdate");
			update["Name"] = "Area";
			update["LastUpdated"] = Published;
			var soon = StartupScene.AreaRow("Sampleland", "Hill", "Hill");
			soon["PreviewText"] = "Next winter";
			var old = StartupScene.AreaRow("Sampleland", "Old", "Old");
			old["Active"] = "Version < 1.0";
			var summer = StartupScene.AreaRow("Sampleland", "Summer", "Summer");
			summer["Activity"] = ParseObject.CreateWithoutData("Activity", "hikeActvty");
			var draft = StartupScene.AreaRow("Sampleland", "Draft", "Draft");
			draft.Remove("Active");
			Save(update, StartupScene.AreaRow("Sampleland", "Valley", "Valley"), StartupScene.AreaRow("Sampleland", "Alp", "Alp"), soon, old, summer, draft);

			var s = StartupScene.Build(world);
			Func<ListItemControllerResortSelectionMenu[]> rows = () => s.areaList.listItemsContainerGO.GetComponentsInChildren<ListItemControllerResortSelectionMenu>();
			Assert.True(StartupScene.RunUntil(() => s.areaList.IsShowing() && rows().Length == 4));
			Assert.False(s.signIn.IsShowing());
			Assert.Equal(new[] { "ALP", "DRAFT", "VALLEY", "HILL" }, rows().Select(r => r.labelText.text));

			rows()[0].HandleListItemClick();
			Assert.True(StartupScene.RunUntil(() => s.popup.IsShowing()));
			Assert.Equal(LocalizationUtils.MessageUpgradePremium, s.popup.labelTitle.text);
			Assert.Same(rows()[0].area, UIMainController.instance.chosenArea);
			Assert.Equal(ModelDataManager.DownloadStatus.ReadyToDownload, rows()[0].area.DownloadStatus);
			Assert.False(Directory.Exists(Path.Combine(world.Folder, "Data", "Packages")));

			FPManager.Instance.SetAreaFilter(new CountryArea("Sampleland", "Valley"));
			FPManager.Instance.cacheObject = new FPCacheObject();
			bool done = false;
			s.updateManager.StartCoroutine(Then(s.updateManager.GetAreasFromParse(new CoroutineResult<bool>()), () => done = true));
			Assert.True(StartupScene.RunUntil(() => done));
			Assert.Equal(new[] { "Valley" }, FPManager.Instance.cacheObject.AreaList.Select(a => a.Name));
		}
	}

	static System.Collections.IEnumerator Then(System.Collections.IEnumerator inner, Action done)
	{
		yield return inner;
		done();
	}

	/// <summary>
	/// A signed-in user, the scene and a bucket holding the area Sampleland/Valley (a heightmap
	/// written with HeightmapData in Heightmaps.zip, one small file in each other zip); the area is
	/// in FPManager's list. Downloads are asked of ModelDataManager, below the menu's premium check.
	/// </summary>
	sealed class AreaWorld : IDisposable
	{
		public readonly TestWorld World = new TestWorld();
		public readonly StartupScene Scene;
		public readonly FPArea Area = new FPArea { Id = "valley", Name = "Valley", DisplayName = "Valley", Country = "Sampleland", Season = MapSeason.Winter };
		public readonly AssetManager Paths;

		public AreaWorld()
		{
			ParseUtils.MaxRetries = 0;
			MapApp.SignUp();
			Scene = StartupScene.Build(World);
			Engine.Tick(0.1f);
			Scene.fpManager.cacheObject.AreaList.Add(Area);
			Paths = new AssetManager();
			Paths.SetArea(Area.Country, Area.Name);

			string heightmap = Path.Combine(World.Folder, "A1.bytes");
			var hd = new HeightmapData(3);
			hd.SetBounds(new Bounds(new Vector3(50, 100, 50), new Vector3(100, 200, 100)));
			hd.SetHeight(1, 1, 150f);
			hd.WriteBinary(heightmap);
			Scene.PutArea(Paths, t => t == BigMapResources.ZipType.Heightmaps ? new[] { heightmap } : new[] { t + ".txt|" + t }, Published);
		}

		/// <summary>Where a zip type unpacks on the device.</summary>
		public string Unpacked(BigMapResources.ZipType type)
		{
			return Paths.GetSelectedAreaPersistentPath() + "/" + (BigMapResources.IsPlatformSpecificZip(type) ? AssetManager.GetPlatformDir() + "/" : "") + type;
		}

		public bool Download()
		{
			ModelDataManager.ITask task;
			Assert.True(Scene.models.TryStartDownload(Area, out task));
			Assert.True(StartupScene.RunUntil(() => !task.WaitToComplete().MoveNext()));
			return task.IsSuccessful;
		}

		public void CheckForUpdates()
		{
			checkDone = false;
			Scene.models.StartCoroutine(Check());
			Assert.True(StartupScene.RunUntil(() => checkDone));
		}

		bool checkDone;

		System.Collections.IEnumerator Check()
		{
			yield return Scene.models.StartCoroutine(Scene.models.CheckAreaDataForUpdates(Area, true));
			checkDone = true;
		}

		public void Dispose()
		{
			Engine.Reset();
			World.Dispose();
		}
	}

	/// <summary>
	/// The first download checks the size, then fetches every zip, unpacks it beside its
	/// .timestamp and drops the zip; the area is complete at progress 1 and the heightmap reads back.
	/// </summary>
	[Fact]
	public void DownloadingAnAreaUnpacksItsZipsAndWritesTheirTimestamps()
	{
		using (var w = new AreaWorld())
		{
			Assert.True(w.Download());

			long zipBytes = Directory.GetFiles(w.Scene.PathOf(w.Paths.GetSelectedAreaFTPZipsPath()), "*.zip", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
			Assert.Equal(zipBytes, w.Area.ActiveDownloadInfo.RemainingDownloadSize);
			Assert.Equal(ModelDataManager.DownloadStatus.Complete, w.Area.DownloadStatus);
			Assert.Equal(1f, w.Area.Progress);
			foreach (BigMapResources.ZipType type in new[] { BigMapResources.ZipType.Configs, BigMapResources.ZipType.Zones })
			{
				Assert.Equal(type.ToString(), File.ReadAllText(w.Unpacked(type) + "/" + type + ".txt"));
				string[] stamp = File.ReadAllLines(w.Unpacked(type) + ".timestamp");
				Assert.Equal(Published, DateTime.Parse(stamp[1]).ToUniversalTime());
				Assert.Equal("True", stamp[4]);
			}
			var hd = new HeightmapData();
			hd.ReadBinary(w.Unpacked(BigMapResources.ZipType.Heightmaps) + "/A1.bytes", new HeightmapData.Buffer());
			Assert.Equal(150f, hd.GetHeightI(1, 1));
			Assert.Empty(Directory.GetFiles(w.Paths.GetSelectedAreaTempZipsPath(), "*.zip", SearchOption.AllDirectories));
		}
	}

	/// <summary>
	/// A check after the download finds nothing new; when one zip changes on the server the check
	/// reports new data of its size, and the next download fetches that zip alone.
	/// </summary>
	[Fact]
	public void AnUpdateCheckFindsAChangedZipAndTheDownloadSkipsTheOthers()
	{
		using (var w = new AreaWorld())
		{
			Assert.True(w.Download());
			w.CheckForUpdates();
			Assert.Equal(ModelDataManager.DownloadStatus.Complete, w.Area.DownloadStatus);
			Assert.Equal(0, w.Area.ActiveDownloadInfo.RemainingDownloadSize);

			string key = w.Paths.GetSelectedAreaFTPZipsPath() + "/Content.zip";
			w.Scene.PutZip(key, new[] { "Content.txt|Content v2" }, Published.AddDays(1));
			w.CheckForUpdates();
			Assert.Equal(ModelDataManager.DownloadStatus.NewDataAvailable, w.Area.DownloadStatus);
			Assert.Equal(new FileInfo(w.Scene.PathOf(key)).Length, w.Area.ActiveDownloadInfo.RemainingDownloadSize);

			// A zip fetched again is unpacked beside a new timestamp; the others keep theirs.
			var before = DateTime.UtcNow;
			Assert.True(w.Download());
			Assert.Equal(ModelDataManager.DownloadStatus.Complete, w.Area.DownloadStatus);
			Assert.Equal("Content v2", File.ReadAllText(w.Unpacked(BigMapResources.ZipType.Content) + "/Content.txt"));
			Assert.Equal(new[] { "Content.timestamp" }, Directory.GetFiles(w.Paths.GetSelectedAreaPersistentPath(), "*.timestamp", SearchOption.AllDirectories)
				.Where(f => File.GetLastWriteTimeUtc(f) >= before).Select(Path.GetFileName));
		}
	}

	/// <summary>
	/// A zip left half-fetched by an interrupted download (its timestamp not marked complete) is
	/// resumed from where it stopped, and unpacks whole: the bucket's copy of the first half no longer
	/// matches, so only the rest asked from the partial file's end makes the zip.
	/// </summary>
	[Fact]
	public void AnInterruptedZipDownloadResumesFromItsPartialFile()
	{
		using (var w = new AreaWorld())
		{
			string key = w.Paths.GetSelectedAreaFTPZipsPath() + "/Configs.zip";
			string text = string.Concat(Enumerable.Range(0, 60).Select(i => Guid.NewGuid().ToString("N")));
			w.Scene.PutZip(key, new[] { "Configs.txt|" + text }, Published);
			byte[] zip = File.ReadAllBytes(w.Scene.PathOf(key));
			string partial = w.Paths.GetSelectedAreaTempZipsPath() + "Configs.zip";
			Directory.CreateDirectory(Path.GetDirectoryName(partial));
			File.WriteAllBytes(partial, zip.Take(zip.Length / 2).ToArray());
			new RemoteFile.DownloadableZipPolicy(w.Unpacked(BigMapResources.ZipType.Configs) + ".timestamp")
				.SaveFileInfo(partial, zip.Length, AssetManager.LoadXmlSerializedAsset<RemoteFile.MetaData>(w.Scene.PathOf(key) + DataDownloader.kZipMetaExtension, LogLevel.Exception).modificationDate, null, false);
			File.WriteAllBytes(w.Scene.PathOf(key), new byte[zip.Length / 2].Concat(zip.Skip(zip.Length / 2)).ToArray());

			Assert.True(w.Download());
			Assert.Equal(text, File.ReadAllText(w.Unpacked(BigMapResources.ZipType.Configs) + "/Configs.txt"));
			Assert.Equal(ModelDataManager.DownloadStatus.Complete, w.Area.DownloadStatus);
		}
	}
}
