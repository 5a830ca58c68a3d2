// The program's start: plays the Unity player's part (paths, scene and prefab registry, first scene, frame loop).
using System;
using System.Globalization;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AssemblyCSharp;
using Parse;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		/// <summary>
		/// Options: --data DIR (settings and sample area; default data/), --work DIR (persistent data, Parse store; kept
		/// between runs; default a fresh temp folder), --seconds N or --frames N (how long to run; default 10 seconds),
		/// --dt SECONDS (time step; default 1/30), --fast (frames as fast as they go; by default they keep pace with
		/// the clock, as the app's file reads and downloads run on other threads), --app TYPE (the
		/// ApplicationType; default Ski), --downloaded (copies data/downloaded into the work folder first: the sample
		/// area is already downloaded), --sign-in EMAIL:PASSWORD (the user signs in on the sign-in page), --area ID (the
		/// user clicks that area's row in the area list, or "download now" in a single-area app), --only-download (the
		/// area tests download the areas without opening their maps), --buy (the user presses the area list's upgrade
		/// button and buys the yearly premium), --press STEPS (repeatable: the user's presses, clicks, typing and taps on
		/// the map, see UserPresses), --gps FILE (the device's location service replays the points of this GPX file),
		/// --link METHOD[:ARG] (the native app sends TordeLor this deep link at start), --harness (the area opens into the
		/// GPS test harness: the map with the legacy GPS recorder and its screens), --digitiser (the dev map's digitiser,
		/// its data folder in WORK), --atlas URL (the Atlas server of the digitiser's batch mode), --publish
		/// EMAIL:PASSWORD (the digitiser's batch publish once the map is open, see Publish), --make-sample DIR (writes
		/// the sample data into DIR and exits). The work folder is the working directory of the run.
		/// </summary>
		public static int Main(string[] args)
		{
			var options = Options.Parse(args);
			if (options.MakeSample != null)
			{
				SampleArea.Make(options.MakeSample);
				return 0;
			}
			Start(options);
			// The player's working directory: what the app writes by relative path (the area tests' results) goes there.
			Directory.SetCurrentDirectory(options.WorkFolder);
			var user = new User(options);
			var clock = Stopwatch.StartNew();
			int frame = 0;
			float elapsed = 0f;
			while (!Engine.QuitRequested && (options.Frames > 0 ? frame < options.Frames : elapsed < options.Seconds))
			{
				Engine.Tick(options.TimeStep);
				user.Act();
				frame++;
				elapsed += options.TimeStep;
				// Files are read and downloaded on other threads: unless --fast, a frame takes at least its time step.
				int ahead = (int)(elapsed * 1000f - clock.ElapsedMilliseconds);
				if (!options.Fast && ahead > 0) Thread.Sleep(ahead);
			}
			Summary.Log(user);
			Scenes.Log("ran " + frame + " frames (" + elapsed.ToString("0.0", CultureInfo.InvariantCulture) + " s of game time, "
				+ (clock.ElapsedMilliseconds / 1000f).ToString("0.0", CultureInfo.InvariantCulture) + " s of real time)" + (Engine.QuitRequested ? ", the app quit" : ""));
			// A fresh temp work folder goes with the run.
			if (options.TempWork)
			{
				try { Directory.Delete(options.WorkFolder, true); }
				catch (Exception) { }
			}
			// The player ends here, with the downloads and retries still running on other threads.
			Environment.Exit(0);
			return 0;
		}

		/// <summary>Sets the engine's paths, registers the scenes and prefabs and loads the first scene.</summary>
		public static void Start(Options options)
		{
			options.DataFolder = Path.GetFullPath(options.DataFolder);
			options.WorkFolder = Path.GetFullPath(options.WorkFolder);
			Directory.CreateDirectory(options.WorkFolder);
			if (options.Downloaded) Copy(Path.Combine(options.DataFolder, "downloaded"), options.WorkFolder);
			// The Parse server's store: the catalogue of data/parse, copied once into the work folder (accounts made there stay).
			string store = Path.Combine(options.WorkFolder, "parse");
			if (!Directory.Exists(store)) Copy(Path.Combine(options.DataFolder, "parse"), store);
			ParseClient.StoreFolder = store;
			Bucket.Start(Path.Combine(options.DataFolder, "bucket"));
			if (options.Publish != null) Publish.Start(options);
			// The billing store lists the app's products with their prices (data/billing); it still answers every purchase unpaid.
			string products = Path.Combine(options.DataFolder, "billing", "products.json");
			if (File.Exists(products)) Prime31.GoogleIAB.Skus = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.List<Prime31.GoogleSkuInfo>>(File.ReadAllText(products));
			Application.dataPath = Path.GetFullPath(options.DataFolder);
			Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
			Application.persistentDataPath = Path.GetFullPath(options.WorkFolder);
			Application.temporaryCachePath = Path.Combine(Application.persistentDataPath, "cache");
			Resources.Folder = Path.Combine(Application.dataPath, "Resources");
			// The area tests' own switch (a stored setting): download the areas only, without opening their maps.
			if (options.AppType == ApplicationType.AreaLoadTests || options.AppType == ApplicationType.AreaRunTests)
				AreaDownloaderBase.onlyDownload = options.OnlyDownload;
			Scenes.Register(options);
			SampleArea.RegisterBundles();
			if (options.Gps != null) UserPresses.Walk(options.Gps);
			Scenes.Log("app " + options.AppType + ", data " + Application.dataPath + ", work " + Application.persistentDataPath
				+ (options.Downloaded ? ", area data already downloaded" : "") + (options.SignIn != null ? ", sign-in " + options.SignIn.Split(':')[0] : "")
				+ (options.Area != null ? ", area " + options.Area : ""));
			// The digitiser's data folder ("DALVOLIX Data", two levels above the editor project's Assets) in the work folder.
			if (options.Digitiser) Application.dataPath = Path.Combine(options.WorkFolder, "project", "Assets");
			Application.LoadLevel(Scenes.First);
		}

		/// <summary>Copies a folder; replace holds pairs of path parts and what they become (the tests' copies of data/).</summary>
		public static void Copy(string from, string to, params string[] replace)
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
	}

	public class Options
	{
		public string DataFolder = FindDataFolder();
		public string WorkFolder = Path.Combine(Path.GetTempPath(), "assemblycsharp-host-" + Guid.NewGuid().ToString("N").Substring(0, 8));
		public float Seconds = 10f;
		public int Frames;
		public float TimeStep = 1f / 30f;
		public ApplicationType AppType = ApplicationType.Ski;
		public bool TempWork;
		public bool Fast;
		public bool Downloaded;
		public bool OnlyDownload;
		public bool Harness;
		public string Gps;
		public bool Buy;
		public string SignIn;
		public string Area;
		public string MakeSample;
		public bool Digitiser;
		public string Atlas;
		public string Publish;
		public System.Collections.Generic.List<string> Press = new System.Collections.Generic.List<string>();
		public string Link;

		public static Options Parse(string[] args)
		{
			var o = new Options { TempWork = true };
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--fast") { o.Fast = true; continue; }
				if (args[i] == "--downloaded") { o.Downloaded = true; continue; }
				if (args[i] == "--only-download") { o.OnlyDownload = true; continue; }
				if (args[i] == "--digitiser") { o.Digitiser = true; continue; }
				if (args[i] == "--harness") { o.Harness = true; continue; }
				if (args[i] == "--buy") { o.Buy = true; continue; }
				if (i + 1 >= args.Length) throw new ArgumentException("no value for " + args[i]);
				string v = args[++i];
				switch (args[i - 1])
				{
					case "--data": o.DataFolder = v; break;
					case "--work": o.WorkFolder = v; o.TempWork = false; break;
					case "--seconds": o.Seconds = float.Parse(v, CultureInfo.InvariantCulture); break;
					case "--frames": o.Frames = int.Parse(v, CultureInfo.InvariantCulture); break;
					case "--dt": o.TimeStep = float.Parse(v, CultureInfo.InvariantCulture); break;
					case "--gps": o.Gps = Path.GetFullPath(v); break;
					case "--app": o.AppType = (ApplicationType)Enum.Parse(typeof(ApplicationType), v, true); break;
					case "--sign-in": o.SignIn = v.Contains(':') ? v : throw new ArgumentException("--sign-in EMAIL:PASSWORD"); break;
					case "--area": o.Area = v; break;
					case "--make-sample": o.MakeSample = v; break;
					case "--atlas": o.Atlas = v; break;
					case "--publish": o.Publish = v.Contains(':') ? v : throw new ArgumentException("--publish EMAIL:PASSWORD"); break;
					case "--press": o.Press.Add(v); break;
					case "--link": o.Link = v; break;
					default: throw new ArgumentException("unknown option " + args[i - 1]);
				}
			}
			return o;
		}

		/// <summary>The repository's data/ folder, looked for upwards from the working directory and the binary.</summary>
		static string FindDataFolder()
		{
			foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					if (File.Exists(Path.Combine(dir.FullName, "AssemblyCSharp.sln")))
						return Path.Combine(dir.FullName, "data");
				}
			}
			return "data";
		}
	}
}
