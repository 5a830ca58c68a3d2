// The download-data scenes: the main one (area data controller, background) and the UI one (sign-in, area list, download pages).
using System;
using AssemblyCSharp;
using UnityEngine;

namespace Host
{
	public static class SceneDownloadData
	{
		/// <summary>The single-area apps (their DynamicInfo is a SingleAreaApplicationDynamicInfo) use the single-area controllers.</summary>
		static bool IsSingleArea(ApplicationType app)
		{
			return app == ApplicationType.TordeLor || app == ApplicationType.Torlelin;
		}

		/// <summary>downloadDataScenes[0]: loaded with LoadLevel when the user leaves the map.</summary>
		public static void BuildMain(Options options)
		{
			var root = Make.Go(Scenes.DownloadData);
			if (IsSingleArea(options.AppType)) root.AddComponent<SingleAreaDataController>();
			else root.AddComponent<ManyFPAreasDataController>();

			// The animated background has its own 2D UI root (it stays behind the integrated UI).
			var backgroundRoot = Make.Go("BackgroundUIRoot", root);
			backgroundRoot.AddComponent<UIRoot>();
			backgroundRoot.AddComponent<UIPanel>();
			var background = Make.Child<BackgroundController>(backgroundRoot, "Background");
			background.mainPanelGO = Make.Panel(background.gameObject, "MainPanel").gameObject;
			background.screenSize = Make.Widget(background.mainPanelGO, "ScreenSize");
			background.backgroundTextures = new[] { Make.Child<UITexture>(background.mainPanelGO, "BackgroundTexture").transform };
			background.labelLine1 = Make.Label(background.mainPanelGO, "LabelLine1");
			background.labelLine2 = Make.Label(background.mainPanelGO, "LabelLine2");
			Serialized.Fill(root);
		}

		/// <summary>
		/// downloadDataScenes[1] (integrateUI): "DownloadDataUIRoot" holding the UI object "DownloadDataUI", which
		/// SceneLoader moves under the UI camera; the controllers sit on it, as their pages are in this scene.
		/// </summary>
		public static void BuildUI(Options options)
		{
			var sceneRoot = Make.Go(Scenes.DownloadDataUI + "Root");
			var ui = Make.Go(Scenes.DownloadDataUI, sceneRoot);
			ui.AddComponent<UIWidget>();
			ui.AddComponent<PageSwitcher>();

			var signIn = Make.Menu<MenuControllerStartupUserSignIn>(ui, "SignIn");
			var content = Make.Content(signIn);
			signIn.inputEmail = Make.Input(content, "InputEmail");
			signIn.inputPassword = Make.Input(content, "InputPassword");
			signIn.inputPasswordConfirm = Make.Input(content, "InputPasswordConfirm");
			signIn.inputName = Make.Input(content, "InputName");
			signIn.labelMessage = Make.Label(content, "LabelMessage");

			var progressPage = Make.Menu<SingleAreaDownloadProgressPage>(ui, "AreaDownloadProgress");
			progressPage.labelProgress = Make.Label(Make.Content(progressPage), "LabelProgress");
			progressPage.progressBarProgress = Make.Child<UIProgressBar>(Make.Content(progressPage), "ProgressBar");
			var downloadPage = Make.Menu<SingleAreaDownloadPage>(ui, "AreaDownload");
			downloadPage.downloadProgressPage = progressPage;

			var login = ui.AddComponent<FPLoginUIController>();
			login.firstPage = signIn;

			if (IsSingleArea(options.AppType))
			{
				var single = ui.AddComponent<SingleAreaDownloadUIController>();
				single.downloadPage = downloadPage;
				Serialized.Fill(sceneRoot);
				return;
			}

			var areaList = Make.Menu<MenuControllerStartupResortSelection>(ui, "AreaSelection");
			content = Make.Content(areaList);
			areaList.listItemsContainerTable = Make.Child<UITable>(content, "Table");
			areaList.listItemsContainerGO = areaList.listItemsContainerTable.gameObject;
			areaList.listItemPrefab = Prefabs.Asset("Host/ListItemResortSelection", ListItemResortSelection);
			areaList.labelStatus = Make.Label(content, "LabelStatus");

			var confirmDelete = Make.Menu<MenuControllerConfirmDeleteAreaDataPanel>(ui, "ConfirmDeleteAreaData");
			confirmDelete.labelTitle = Make.Label(Make.Content(confirmDelete), "LabelTitle");
			confirmDelete.labelText = Make.Label(Make.Content(confirmDelete), "LabelText");

			var many = ui.AddComponent<ManyAreasDownloadUIController>();
			many.areaSelectionPage = areaList;
			many.areaDetailPage = downloadPage;
			Serialized.Fill(sceneRoot);
		}

		/// <summary>One row of the area list: a child of bgPattern per map type, as InitMenuItems enables one by name.</summary>
		static GameObject ListItemResortSelection()
		{
			var go = Make.Go("ListItem_ResortSelection");
			go.AddComponent<UIWidget>();
			var item = go.AddComponent<ListItemControllerResortSelectionMenu>();
			item.spriteBg = Make.Button(go, "Background");
			item.bgPattern = Make.Go("BgPattern", go).transform;
			foreach (string type in Enum.GetNames(typeof(MapType)))
				Make.Sprite(item.bgPattern.gameObject, type);
			item.spriteType = Make.Sprite(go, "SpriteType");
			item.labelText = Make.Label(go, "LabelText");
			item.labelSubtext = Make.Label(go, "LabelSubtext");
			item.separator = Make.Sprite(go, "Separator");
			item.activities = Make.Child<ActivityListGenerator>(go, "Activities");
			item.buttonDelete = Make.Button(go, "ButtonDelete");
			return go;
		}
	}
}
