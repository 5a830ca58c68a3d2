// Test scaffolding shared by the premium, activity and SOS tests: the ApplicationInfo prefab, pages, process-wide state.
using System;
using AssemblyCSharp;
using Prime31;
using UnityEngine;

/// <summary>What the scenes of these tests share: the ApplicationInfo prefab, pages, and the process-wide state to reset.</summary>
static class Variants
{
	/// <summary>Registers the ApplicationInfo prefab for this app type, as the app's Resources hold it.</summary>
	public static void RegisterApplicationInfo(ApplicationType type, Action<CurrentApplicationInfo> set = null)
	{
		Engine.RegisterPrefab(CurrentApplicationInfo.kName, () =>
		{
			var go = new GameObject(CurrentApplicationInfo.kName);
			var info = go.AddComponent<CurrentApplicationInfo>();
			info.applicationType = type;
			info.applicationVersion2Part = "1.0";
			info.applicationVersion3Part = "1.0.0";
			info.mixpanelSettings = new TextAsset("<MixpanelSettings />");
			if (set != null) set(info);
			return go;
		});
	}

	/// <summary>The shared scene's UI controller the pages ask about the status bar.</summary>
	public static void SharedUI()
	{
		var shared = new GameObject("SharedUI").AddComponent<FMSharedUIController>();
		shared.statusBar = new GameObject("StatusBar");
		shared.statusBar.transform.SetParent(shared.transform, false);
	}

	public static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	/// <summary>A page as the scenes hold it: the controller, its hidden panel with a Background widget.</summary>
	public static T Menu<T>(string name) where T : MenuControllerBase
	{
		var go = new GameObject(name);
		var panel = Child<UIPanel>(go, "Panel");
		Child<UIWidget>(panel.gameObject, "Background");
		panel.gameObject.SetActive(false);
		var menu = go.AddComponent<T>();
		menu.MainMenuPanelGO = panel.gameObject;
		return menu;
	}
}
