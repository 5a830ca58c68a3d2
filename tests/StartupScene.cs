// The start-up screens of the start-up tests as the host starts them, and the area zips a test puts in the host's bucket.
using System;
using System.IO;
using AssemblyCSharp;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

/// <summary>
/// The host started (host/SceneStartup.cs, SceneShared.cs, SceneDownloadData.cs) over a copy of data/'s settings in the
/// test's folder, whose bucket folder the host's bucket serves and the test fills; the objects of the start-up screens
/// that the jobs pass through, as the host's scenes hold them: the FP managers, the sign-in page, the area list, the
/// data controllers, the model data manager and the shell they call.
/// </summary>
sealed class StartupScene
{
	public const string Bucket = Host.SampleArea.Bucket;

	public FPManager fpManager;
	public FPUpdateManager updateManager;
	public ModelDataManager models;
	public MenuControllerStartupUserSignIn signIn;
	public MenuControllerStartupResortSelection areaList;
	public MenuControllerCenterPopup popup;
	/// <summary>The folder the host's bucket serves (data/bucket of the test's data copy).</summary>
	public string BucketFolder;

	/// <summary>
	/// Starts the host with the test's folder as its working folder (the Parse store there is the test's; without one it
	/// is the sample catalogue); serviceURL, if given, is where the app's Amazon settings point instead of the host's bucket.
	/// </summary>
	public static StartupScene Build(TestWorld world, string serviceURL = null)
	{
		string data = Path.Combine(world.Folder, "data");
		Host.Program.Copy(Path.Combine(MapScene.DataFolder, "Resources"), Path.Combine(data, "Resources"));
		Host.Program.Copy(Path.Combine(MapScene.DataFolder, "parse"), Path.Combine(data, "parse"));
		var s = new StartupScene { BucketFolder = Directory.CreateDirectory(Path.Combine(data, "bucket")).FullName };
		if (serviceURL != null)
		{
			string amazon = Path.Combine(data, "Resources", "AmazonDev.xml");
			File.WriteAllText(amazon, File.ReadAllText(amazon).Replace(Host.SampleArea.ServiceURL, serviceURL));
		}
		Host.Program.Start(new Host.Options { DataFolder = data, WorkFolder = world.Folder });
		if (!RunUntil(() => Find<MenuControllerStartupUserSignIn>() != null && Find<MenuControllerCenterPopup>() != null))
			throw new Exception("the start-up scenes did not load");
		s.fpManager = Find<FPManager>();
		s.updateManager = Find<FPUpdateManager>();
		s.models = Find<ModelDataManager>();
		s.signIn = Find<MenuControllerStartupUserSignIn>();
		s.areaList = Find<MenuControllerStartupResortSelection>();
		s.popup = Find<MenuControllerCenterPopup>();
		return s;
	}

	static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>An area row of the Parse store as the catalogue holds it (the Ski activity, active in every version).</summary>
	public static Parse.ParseObject AreaRow(string country, string name, string displayName)
	{
		var activity = Parse.ParseObject.CreateWithoutData("Activity", Host.SampleArea.ActivityId);
		var row = new Parse.ParseObject("Area");
		row["Name"] = name;
		row["DisplayName"] = displayName;
		row["Country"] = country;
		row["Season"] = "Winter";
		row["Activity"] = activity;
		row["Active"] = "true";
		return row;
	}

	/// <summary>Runs frames of 0.1 s until the condition holds; false when it did not within a minute of real time.</summary>
	public static bool RunUntil(Func<bool> condition)
	{
		return MapScene.RunUntil(condition, 0.1f);
	}

	/// <summary>The file of a bucket key.</summary>
	public string PathOf(string key)
	{
		return Path.Combine(BucketFolder, Bucket, key);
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

	/// <summary>Writes a zip of the files (name|content pairs, or paths of files) and its metadata.</summary>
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
}
