// Test scaffolding shared by the premium, activity and SOS tests: the host's ApplicationInfo prefab, shared scene and pages.
using System;
using System.IO;
using AssemblyCSharp;
using UnityEngine;

/// <summary>What the scenes of these tests share, as the host makes it (host/Prefabs.cs, SceneShared.cs, Scenes.cs).</summary>
static class Variants
{
	/// <summary>Registers the host's ApplicationInfo prefab for this app type (its settings from data/Resources unless the test set a folder); set changes it.</summary>
	public static void RegisterApplicationInfo(ApplicationType type, Action<CurrentApplicationInfo> set = null)
	{
		if (Resources.Folder == null) Resources.Folder = Path.Combine(MapScene.DataFolder, "Resources");
		var options = new Host.Options { AppType = type };
		Engine.RegisterPrefab(CurrentApplicationInfo.kName, () =>
		{
			var go = Host.Prefabs.ApplicationInfo(options);
			if (set != null) set(go.GetComponent<CurrentApplicationInfo>());
			return go;
		});
	}

	/// <summary>The host's shared scene: the status bar, blocker, status messages and centre popup the pages use.</summary>
	public static void SharedUI()
	{
		Host.SceneShared.Build(new Host.Options());
	}

	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Host.Make.Child<T>(parent, name);
	}

	/// <summary>A page as the host's scenes hold it: the controller, its hidden panel with a Background widget.</summary>
	public static T Menu<T>(string name) where T : MenuControllerBase
	{
		return Host.Make.Menu<T>(null, name);
	}
}
