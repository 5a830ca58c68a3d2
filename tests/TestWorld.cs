using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine, PlayerPrefs and the local Parse store are process-wide, as in the app: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh world for one test: an empty engine, its own working folder for persistent data, PlayerPrefs and the Parse store.</summary>
public sealed class TestWorld : IDisposable
{
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "assemblycsharp-tests", Guid.NewGuid().ToString("N"));

	public TestWorld()
	{
		Engine.Reset();
		Directory.CreateDirectory(Folder);
		Application.persistentDataPath = Folder;
		Application.temporaryCachePath = Path.Combine(Folder, "cache");
		PlayerPrefs.FilePath = Path.Combine(Folder, "playerprefs.json");
		Parse.ParseClient.StoreFolder = Path.Combine(Folder, "parse");
	}

	public void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(Folder, true); } catch (IOException) { }
	}
}
