// The download-data scene of the start-up tests, built from the project's own components, and the local area bucket.
using System;
using System.IO;
using System.Net;
using System.Threading;
using AssemblyCSharp;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// The objects of the start-up screens that the jobs of issue 9 pass through, with the fields a
/// scene would set: the FP managers, the sign-in page, the area list and its row prefab, the data
/// controllers, the model data manager and the shell they call.
/// </summary>
sealed class StartupScene
{
	public const string Bucket = "test-maps";

	public FPManager fpManager;
	public FPUpdateManager updateManager;
	public ModelDataManager models;
	public MenuControllerStartupUserSignIn signIn;
	public MenuControllerStartupResortSelection areaList;
	public ManyAreasDownloadUIController downloadUI;
	public MenuControllerCenterPopup popup;
	public MenuControllerConfirmDeleteAreaDataPanel confirmDelete;

	/// <summary>The ApplicationInfo prefab (Ski, development settings) with the Amazon client pointed at serviceURL.</summary>
	public static void RegisterApplicationInfo(string serviceURL)
	{
		Engine.RegisterPrefab(CurrentApplicationInfo.kName, () =>
		{
			var go = new GameObject(CurrentApplicationInfo.kName);
			var info = go.AddComponent<CurrentApplicationInfo>();
			info.applicationType = ApplicationType.Ski;
			info.applicationVersion2Part = "3.2";
			info.applicationVersion3Part = "3.2.0";
			info.colorScheme = go.AddComponent<FMColorScheme>();
			info.amazonSettings = new TextAsset(
				"<AmazonSettings><AccessKey>test-key</AccessKey><SecretKey>test-secret</SecretKey><Region>EUWest1</Region>" +
				"<Bucket>" + Bucket + "</Bucket><Accelerate>false</Accelerate><ServiceURL>" + serviceURL + "</ServiceURL></AmazonSettings>");
			info.parseSettings = new TextAsset("<ParseSettings><ApplicationId>test</ApplicationId><DotnetKey>test</DotnetKey><AppTypeId>skiAppType</AppTypeId></ParseSettings>");
			info.mixpanelSettings = new TextAsset("<MixpanelSettings><AppToken></AppToken></MixpanelSettings>");
			info.sharedScenes = new[] { new CurrentApplicationInfo.SceneInfo { name = "Startup" } };
			info.downloadDataScenes = new[] { new CurrentApplicationInfo.SceneInfo { name = "Startup" } };
			info.mapScenes = new[] { new CurrentApplicationInfo.SceneInfo { name = "Map" } };
			info.sharedPrefabs = new GameObject[0];
			info.downloadDataPrefabs = new GameObject[0];
			info.mapPrefabs = new GameObject[0];
			return go;
		});
	}

	public static StartupScene Build(TestWorld world, string serviceURL)
	{
		RegisterApplicationInfo(serviceURL);
		AssetManager.Init(false);

		var s = new StartupScene();
		Engine.Build(() =>
		{
			var fp = new GameObject("FPManager");
			s.fpManager = fp.AddComponent<FPManager>();
			s.fpManager.cacheObject = new FPCacheObject();
			fp.AddComponent<FPUserManager>();
			s.updateManager = fp.AddComponent<FPUpdateManager>();
			s.updateManager.GetOnlyActiveAreas = true;
			fp.AddComponent<IAPManager>();
			fp.AddComponent<FPPurchaseManager>();
			fp.AddComponent<SkiManager>();

			var shell = new GameObject("Shell");
			shell.AddComponent<UIMainController>();
			shell.AddComponent<PageSwitcher>();
			shell.AddComponent<AnalyticsController>();
			shell.AddComponent<AdjustController>();
			shell.AddComponent<InternetChecker>();
			shell.AddComponent<SleepTimeoutController>();
			shell.AddComponent<ApplicationController>();
			s.models = shell.AddComponent<ModelDataManager>();
			shell.AddComponent<DownloadableFileCache>();

			var sharedUI = new GameObject("SharedUI");
			sharedUI.SetActive(false);
			sharedUI.AddComponent<FMSharedUIController>().statusBar = Child(sharedUI, "StatusBar");
			sharedUI.SetActive(true);

			var blocker = new GameObject("BlockerPanel").AddComponent<BlockerPanel>();
			blocker.panel = Child(blocker.gameObject, "Panel");
			blocker.activityIndicator = Child(blocker.gameObject, "ActivityIndicator");

			new GameObject("DisplayManager").AddComponent<DisplayManager>();
			var uiRoot = new GameObject("UI Root").AddComponent<UIRoot>();
			var background = Child(uiRoot.gameObject, "Background");
			var bg = background.AddComponent<BackgroundController>();
			bg.mainPanelGO = Child(background, "Panel");
			bg.screenSize = Child(background, "ScreenSize").AddComponent<UIWidget>();
			bg.backgroundTextures = new[] { Child(background, "Texture").AddComponent<UITexture>().transform };
			bg.labelLine1 = Child(background, "Line1").AddComponent<UILabel>();
			bg.labelLine2 = Child(background, "Line2").AddComponent<UILabel>();

			var loader = new GameObject("SceneLoader");
			var loadingScreen = Child(loader, "LoadingScreen").AddComponent<LoadingScreen>();
			loadingScreen.background = Child(loadingScreen.gameObject, "Background").AddComponent<UIPanel>();
			loadingScreen.foreground = Child(loadingScreen.gameObject, "Foreground").AddComponent<UIPanel>();
			loadingScreen.labelStatus = Child(loadingScreen.gameObject, "Status").AddComponent<UILabel>();
			loadingScreen.labelTimer = Child(loadingScreen.gameObject, "Timer").AddComponent<UILabel>();
			var sceneLoader = loader.AddComponent<SceneLoader>();
			sceneLoader.loadingScreen = loadingScreen;

			s.popup = Page<MenuControllerCenterPopup>("CenterPopup");
			s.popup.labelTitle = Child(s.popup.gameObject, "Title").AddComponent<UILabel>();
			s.popup.labelText = Child(s.popup.gameObject, "Text").AddComponent<UILabel>();

			s.confirmDelete = Page<MenuControllerConfirmDeleteAreaDataPanel>("ConfirmDelete");
			s.confirmDelete.labelTitle = Child(s.confirmDelete.gameObject, "Title").AddComponent<UILabel>();
			s.confirmDelete.labelText = Child(s.confirmDelete.gameObject, "Text").AddComponent<UILabel>();

			s.signIn = Page<MenuControllerStartupUserSignIn>("SignIn");
			s.signIn.inputEmail = Input(s.signIn.gameObject, "Email");
			s.signIn.inputPassword = Input(s.signIn.gameObject, "Password");
			s.signIn.inputPasswordConfirm = Input(s.signIn.gameObject, "PasswordConfirm");
			s.signIn.inputName = Input(s.signIn.gameObject, "Name");
			s.signIn.labelMessage = Child(s.signIn.gameObject, "Message").AddComponent<UILabel>();

			s.areaList = Page<MenuControllerStartupResortSelection>("ResortSelection");
			s.areaList.listItemsContainerGO = Child(s.areaList.MainMenuPanelGO, "Items");
			s.areaList.listItemPrefab = ListItemPrefab();
			s.areaList.labelStatus = Child(s.areaList.gameObject, "Status").AddComponent<UILabel>();

			var data = new GameObject("DownloadData");
			data.AddComponent<ManyFPAreasDataController>();
			s.downloadUI = data.AddComponent<ManyAreasDownloadUIController>();
			s.downloadUI.areaSelectionPage = s.areaList;
			s.downloadUI.areaDetailPage = s.areaList;
			data.AddComponent<FPLoginUIController>().firstPage = s.signIn;
		});
		return s;
	}

	static GameObject Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	static UIInput Input(GameObject parent, string name)
	{
		var input = Child(parent, name).AddComponent<UIInput>();
		input.label = Child(input.gameObject, "Label").AddComponent<UILabel>();
		return input;
	}

	/// <summary>A page whose panel (a hidden child) shows when the page opens.</summary>
	static T Page<T>(string name) where T : MenuController
	{
		var go = new GameObject(name);
		var panel = Child(go, "Panel").AddComponent<UIPanel>();
		panel.gameObject.SetActive(false);
		var page = go.AddComponent<T>();
		page.MainMenuPanelGO = panel.gameObject;
		page.mainPanel = panel;
		return page;
	}

	/// <summary>The row of the area list, as its prefab holds it.</summary>
	static GameObject ListItemPrefab()
	{
		var go = new GameObject("ListItem_ResortSelection");
		var item = go.AddComponent<ListItemControllerResortSelectionMenu>();
		item.spriteBg = Child(go, "Bg").AddComponent<UIButton>();
		item.bgPattern = Child(go, "BgPattern").transform;
		item.spriteType = Child(go, "Type").AddComponent<UISprite>();
		item.labelText = Child(go, "Text").AddComponent<UILabel>();
		item.labelSubtext = Child(go, "Subtext").AddComponent<UILabel>();
		item.separator = Child(go, "Separator").AddComponent<UISprite>();
		item.activities = Child(go, "Activities").AddComponent<ActivityListGenerator>();
		item.activities.iconTemplate = Child(item.activities.gameObject, "Icon");
		item.activities.iconTemplate.AddComponent<UISprite>();
		item.buttonDelete = Child(go, "Delete").AddComponent<UIButton>();
		// Kept under an inactive holder, out of the scene's way, as a prefab asset is.
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		go.transform.SetParent(holder.transform, false);
		return go;
	}

	/// <summary>An area row of the Parse store as the catalogue holds it (the Ski activity, active in every version).</summary>
	public static Parse.ParseObject AreaRow(string country, string name, string displayName)
	{
		var activity = Parse.ParseObject.CreateWithoutData("Activity", "DvYaue9yTC");
		var row = new Parse.ParseObject("Area");
		row["Name"] = name;
		row["DisplayName"] = displayName;
		row["Country"] = country;
		row["Season"] = "Winter";
		row["Activity"] = activity;
		row["Active"] = "true";
		return row;
	}

	/// <summary>
	/// Runs frames of 0.1 s until the condition holds, giving the download threads a moment each
	/// frame; false when it did not within a minute of real time.
	/// </summary>
	public static bool RunUntil(Func<bool> condition)
	{
		var clock = System.Diagnostics.Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > 60)
				return false;
			Engine.Tick(0.1f);
			Thread.Sleep(1);
		}
		return true;
	}
}

/// <summary>
/// The area bucket on 127.0.0.1: serves a folder by path (the first segment is the bucket),
/// ignoring the signature query; GET (with a byte range) and HEAD. Counts the GETs of each file.
/// </summary>
sealed class LocalBucket : IDisposable
{
	public readonly string Root;
	public readonly string URL;
	readonly HttpListener listener = new HttpListener();
	readonly Thread thread;
	/// <summary>The byte offsets that ranged GETs asked for.</summary>
	public readonly System.Collections.Concurrent.ConcurrentBag<int> RangeStarts = new System.Collections.Concurrent.ConcurrentBag<int>();
	public readonly System.Collections.Concurrent.ConcurrentDictionary<string, int> Gets = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();

	public LocalBucket(string root)
	{
		Root = root;
		int port;
		var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		URL = "http://127.0.0.1:" + port;
		listener.Prefixes.Add(URL + "/");
		listener.Start();
		thread = new Thread(Serve) { IsBackground = true };
		thread.Start();
	}

	/// <summary>The folder of a bucket key.</summary>
	public string PathOf(string key)
	{
		return Path.Combine(Root, StartupScene.Bucket, key);
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext c;
			try
			{
				c = listener.GetContext();
			}
			catch (Exception)
			{
				return;
			}
			System.Threading.Tasks.Task.Run(() => Answer(c));
		}
	}

	void Answer(HttpListenerContext c)
	{
		try
		{
			c.Response.KeepAlive = false;
			string path = Path.Combine(Root, Uri.UnescapeDataString(c.Request.Url.AbsolutePath).TrimStart('/'));
			if (!File.Exists(path))
			{
				c.Response.StatusCode = 404;
				c.Response.Close();
				return;
			}
			byte[] bytes = File.ReadAllBytes(path);
			int offset = 0;
			string range = c.Request.Headers["Range"];
			if (range != null && range.StartsWith("bytes="))
			{
				offset = int.Parse(range.Substring(6).Split('-')[0]);
				RangeStarts.Add(offset);
				c.Response.StatusCode = 206;
			}
			c.Response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(path).ToString("R");
			if (c.Request.HttpMethod == "GET")
			{
				Gets.AddOrUpdate(Path.GetFileName(path), 1, (k, n) => n + 1);
				c.Response.ContentLength64 = bytes.Length - offset;
				c.Response.OutputStream.Write(bytes, offset, bytes.Length - offset);
			}
			else
			{
				c.Response.Headers["Content-Length"] = (bytes.Length - offset).ToString();
			}
			c.Response.Close();
		}
		catch (Exception)
		{
			try { c.Response.Abort(); } catch (Exception) { }
		}
	}

	/// <summary>
	/// Puts an area into the bucket: one zip per zip type the winter download asks for (SharpZipLib,
	/// the given entries), its .zipmeta (RemoteFile.MetaData as XML), and an empty image list.
	/// </summary>
	public void PutArea(AssetManager am, Func<BigMapResources.ZipType, string[]> entries, DateTime modified)
	{
		string zips = am.GetSelectedAreaFTPZipsPath() + "/";
		foreach (BigMapResources.ZipType type in Enum.GetValues(typeof(BigMapResources.ZipType)))
		{
			if (!BigMapResources.IsZipUsed(type) || BigMapResources.OnlySummer(type))
				continue;
			string key = zips + (BigMapResources.IsPlatformSpecificZip(type) ? AssetManager.GetPlatformDir() + "/" : "") + type + ".zip";
			PutZip(key, entries(type), modified);
		}
		string images = PathOf(am.GetSelectedAreaFTPImagesPath() + "/ImageList.txt");
		Directory.CreateDirectory(Path.GetDirectoryName(images));
		// One empty line: no images (a body of no bytes is not what S3 sends for an empty list either way).
		File.WriteAllText(images, "\n");
	}

	/// <summary>Writes a zip of the files (name|content pairs, or names of files already in the zip's staging folder) and its metadata.</summary>
	public void PutZip(string key, string[] entries, DateTime modified)
	{
		string path = PathOf(key);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		long unzipped = 0;
		using (var zip = new ZipOutputStream(File.Create(path)))
		{
			foreach (string e in entries)
			{
				string[] parts = e.Split('|');
				byte[] data = parts.Length > 1 ? System.Text.Encoding.UTF8.GetBytes(parts[1]) : File.ReadAllBytes(parts[0]);
				string name = parts.Length > 1 ? parts[0] : Path.GetFileName(parts[0]);
				zip.PutNextEntry(new ZipEntry(name));
				zip.Write(data, 0, data.Length);
				unzipped += data.Length;
			}
		}
		var meta = new RemoteFile.MetaData
		{
			name = Path.GetFileName(path),
			modificationDate = modified,
			size = new FileInfo(path).Length,
			unzippedSize = unzipped,
			dataVersion = CoreAssembly.DataVersion2Part
		};
		AssetManager.SaveAsXml(meta, path + DataDownloader.kZipMetaExtension);
	}

	public void Dispose()
	{
		listener.Stop();
		listener.Close();
	}
}
