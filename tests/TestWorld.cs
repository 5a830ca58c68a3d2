using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine, PlayerPrefs and the local Parse store are process-wide, as in the app: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A fresh world for one test: an empty engine with no scene or prefab registered (so no ApplicationInfo of an
/// earlier test), its own working folder for persistent data, PlayerPrefs and the Parse store, and the app's
/// process-wide state back at its start: no AssetManager (Init makes one on this folder), no terrain behind
/// GeometryFacade, the GPS off, nothing listed, approved or owned in the billing stand-in.
/// </summary>
public sealed class TestWorld : IDisposable
{
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "assemblycsharp-tests", Guid.NewGuid().ToString("N"));

	public TestWorld()
	{
		Fresh();
		Directory.CreateDirectory(Folder);
		Application.persistentDataPath = Folder;
		Application.temporaryCachePath = Path.Combine(Folder, "cache");
		PlayerPrefs.FilePath = Path.Combine(Folder, "playerprefs.json");
		Parse.ParseClient.StoreFolder = Path.Combine(Folder, "parse");
		Resources.Folder = null;
		// The host's bucket takes a free port: the tests use no fixed one.
		Host.Bucket.Preferred = null;
	}

	public void Dispose()
	{
		Fresh();
		try { Directory.Delete(Folder, true); } catch (IOException) { }
	}

	static void Fresh()
	{
		Engine.Reset();
		Engine.ClearRegistry();
		AppState.Reset();
		GeometryFacade.Terrain = null;
		// The GPS switch is kept in memory only, and the device's last error in a static.
		UserSettings.GPSEnabled = false;
		GPSDevice.gpsError = string.Empty;
		Prime31.GoogleIAB.TestReset();
		Application.isEditor = Application.isBatchMode = false;
		// The language table is read again, from the Resources folder of the test's run.
		Localization.dictionary = null;
	}

	/// <summary>AssetManager keeps its instance and a path override in statics: none, so the next one follows Application.persistentDataPath.</summary>
	sealed class AppState : AssetManager
	{
		public static void Reset()
		{
			instance = null;
			OverridePersistenDataPath(null);
		}
	}
}
