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

	/// <summary>AssetManager keeps its instance in a static: point it at this test's folder.</summary>
	public static void ResetAssetManager(TestWorld world)
	{
		if (AssetManager.HasInstance()) AssetManager.OverridePersistenDataPath(world.Folder);
		else AssetManager.Init(false);
	}

	/// <summary>
	/// The billing stand-in keeps its products, approvals and owned items in statics: use up any approval
	/// left for these products, consume them and empty the product list (after the world is gone, so no
	/// manager hears it).
	/// </summary>
	public static void ResetBilling(params string[] skus)
	{
		foreach (var sku in skus)
		{
			GoogleIAB.purchaseProduct(sku);
			GoogleIAB.consumeProduct(sku);
		}
		GoogleIAB.TestSkus = new System.Collections.Generic.List<GoogleSkuInfo>();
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
