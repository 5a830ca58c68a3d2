// The program's start: plays the Unity player's part (paths, scene and prefab registry, first scene, frame loop).
using System;
using System.Globalization;
using System.IO;
using AssemblyCSharp;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		/// <summary>
		/// Options: --data DIR (settings and sample area; default data/), --work DIR (persistent data; default a temp folder),
		/// --seconds N or --frames N (how long to run; default 10 seconds), --dt SECONDS (time step; default 1/30),
		/// --app TYPE (the ApplicationType to start; default Ski), --area ID (open the map of this area, already
		/// downloaded, at start: the FPArea id the app itself keeps in UserSettings.LastLoadedAreaId),
		/// --make-sample DIR (writes the sample data into DIR and exits).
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
			int frame = 0;
			float elapsed = 0f;
			while (!Engine.QuitRequested && (options.Frames > 0 ? frame < options.Frames : elapsed < options.Seconds))
			{
				Engine.Tick(options.TimeStep);
				frame++;
				elapsed += options.TimeStep;
			}
			Scenes.LogShownPages();
			Console.WriteLine("host: ran " + frame + " frames (" + elapsed.ToString("0.0", CultureInfo.InvariantCulture) + " s of game time)" + (Engine.QuitRequested ? ", the app quit" : ""));
			return 0;
		}

		/// <summary>Sets the engine's paths, registers the scenes and prefabs and loads the first scene.</summary>
		public static void Start(Options options)
		{
			Directory.CreateDirectory(options.WorkFolder);
			Application.dataPath = Path.GetFullPath(options.DataFolder);
			Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
			Application.persistentDataPath = Path.GetFullPath(options.WorkFolder);
			Application.temporaryCachePath = Path.Combine(Application.persistentDataPath, "cache");
			Resources.Folder = Path.Combine(Application.dataPath, "Resources");
			Scenes.Register(options);
			if (options.Area != null) UserSettings.LastLoadedAreaId = options.Area;
			Scenes.Log("app " + options.AppType + ", data " + Application.dataPath + ", work " + Application.persistentDataPath
				+ (options.Area != null ? ", area " + options.Area : ""));
			Application.LoadLevel(Scenes.First);
		}
	}

	public class Options
	{
		public string DataFolder = FindDataFolder();
		public string WorkFolder = Path.Combine(Path.GetTempPath(), "assemblycsharp-host");
		public float Seconds = 10f;
		public int Frames;
		public float TimeStep = 1f / 30f;
		public ApplicationType AppType = ApplicationType.Ski;
		public string Area;
		public string MakeSample;

		public static Options Parse(string[] args)
		{
			var o = new Options();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				string v = args[i + 1];
				switch (args[i])
				{
					case "--data": o.DataFolder = v; break;
					case "--work": o.WorkFolder = v; break;
					case "--seconds": o.Seconds = float.Parse(v, CultureInfo.InvariantCulture); break;
					case "--frames": o.Frames = int.Parse(v, CultureInfo.InvariantCulture); break;
					case "--dt": o.TimeStep = float.Parse(v, CultureInfo.InvariantCulture); break;
					case "--app": o.AppType = (ApplicationType)Enum.Parse(typeof(ApplicationType), v, true); break;
					case "--area": o.Area = v; break;
					case "--make-sample": o.MakeSample = v; break;
					default: throw new ArgumentException("unknown option " + args[i]);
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
