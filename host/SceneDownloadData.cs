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

		/// <summary>
		/// downloadDataScenes[0]: loaded with LoadLevel when the user leaves the map. The area data controller is made
		/// with its first load on a root kept across scene loads, as the map's settings page reads it too.
		/// </summary>
		public static void BuildMain(Options options)
		{
			if (SceneViewer.Is(options)) { SceneViewer.Build(options); return; }
			var root = Make.Go(Scenes.DownloadData);
			if (!AreaDataController.HasInstance)
			{
				var kept = Make.Go("AreaDataController");
				kept.AddComponent<DontDestroy>();
				if (IsSingleArea(options.AppType)) kept.AddComponent<SingleAreaDataController>();
				else kept.AddComponent<ManyFPAreasDataController>();
				Serialized.Fill(kept);
			}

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
			Make.Button(content, "ButtonLogin").onClick.Add(new EventDelegate(signIn, "OnButtonPressLogin"));
			Make.Button(content, "ButtonRegister").onClick.Add(new EventDelegate(signIn, "OnButtonPressRegister"));
			Make.Button(content, "ButtonResetPassword").onClick.Add(new EventDelegate(signIn, "OnButtonPressResetPassword"));

			var progressPage = Make.Menu<SingleAreaDownloadProgressPage>(ui, "AreaDownloadProgress");
			progressPage.labelProgress = Make.Label(Make.Content(progressPage), "LabelProgress");
			progressPage.progressBarProgress = Make.Child<UIProgressBar>(Make.Content(progressPage), "ProgressBar");
			Make.Button(Make.Content(progressPage), "ButtonCancel").onClick.Add(new EventDelegate(progressPage, "OnPressCancel"));
			var downloadPage = SingleAreaDownloadPage(options.AppType, ui);
			downloadPage.downloadProgressPage = progressPage;

			if (IsSingleArea(options.AppType))
			{
				var single = ui.AddComponent<SingleAreaDownloadUIController>();
				single.downloadPage = downloadPage;
				// TordeLor has no sign-in: its controller starts the data scene as soon as the scene is in.
				if (options.AppType == ApplicationType.TordeLor) ui.AddComponent<TordelorDownloadUIController>().downloadProgressPage = progressPage;
				else ui.AddComponent<FPLoginUIController>().firstPage = signIn;
				Serialized.Fill(sceneRoot);
				return;
			}

			var login = ui.AddComponent<FPLoginUIController>();
			login.firstPage = signIn;

			var areaList = Make.Menu<MenuControllerStartupResortSelection>(ui, "AreaSelection");
			content = Make.Content(areaList);
			areaList.listItemsContainerTable = Make.Child<UITable>(content, "Table");
			areaList.listItemsContainerGO = areaList.listItemsContainerTable.gameObject;
			areaList.listItemPrefab = Prefabs.Asset("Host/ListItemResortSelection", ListItemResortSelection);
			areaList.labelStatus = Make.Label(content, "LabelStatus");
			ScenePremium.Button(content);

			var confirmDelete = Make.Menu<MenuControllerConfirmDeleteAreaDataPanel>(ui, "ConfirmDeleteAreaData");
			confirmDelete.labelTitle = Make.Label(Make.Content(confirmDelete), "LabelTitle");
			confirmDelete.labelText = Make.Label(Make.Content(confirmDelete), "LabelText");
			Make.Button(Make.Content(confirmDelete), "ButtonCancel").onClick.Add(new EventDelegate(confirmDelete, "OnButtonPressCancel"));
			Make.Button(Make.Content(confirmDelete), "ButtonConfirm").onClick.Add(new EventDelegate(confirmDelete, "OnButtonPressConfirm"));

			var many = ui.AddComponent<ManyAreasDownloadUIController>();
			many.areaSelectionPage = areaList;
			// The many-areas app downloads an area from its row in the list (the single-area pages ask a SingleAreaDynamicInfo).
			many.areaDetailPage = areaList;
			Serialized.Fill(sceneRoot);
		}

		/// <summary>
		/// The page of the area's download: "download now" (and, for TordeLor, "later" and the wifi spots, buttons calling
		/// the page as NGUI does); Torlelin's shows whether it is a first download or an update and the size to fetch.
		/// </summary>
		static SingleAreaDownloadPage SingleAreaDownloadPage(ApplicationType app, GameObject ui)
		{
			var page = app == ApplicationType.Torlelin ? Make.Menu<TorlelinDownloadPage>(ui, "AreaDownload") : Make.Menu<SingleAreaDownloadPage>(ui, "AreaDownload");
			var content = Make.Content(page);
			Make.Button(content, "ButtonDownloadNow").onClick.Add(new EventDelegate(page, "OnPressDownloadNow"));
			var later = Make.Button(content, "ButtonDownloadLater");
			later.onClick.Add(new EventDelegate(page, "OnPressDownloadLater"));
			if (app == ApplicationType.TordeLor) Make.Button(content, "ButtonWifiSpots").onClick.Add(new EventDelegate(page, "OnPressOpenWifiSpots"));
			var torlelin = page as TorlelinDownloadPage;
			if (torlelin == null) return page;
			torlelin.downloadLaterButton = later.gameObject;
			torlelin.labelDownloadTypeText = Make.Label(content, "LabelDownloadType");
			torlelin.labelDownloadSizeWarning = Make.Label(content, "LabelDownloadSizeWarning");
			return torlelin;
		}

		/// <summary>One row of the area list: a child of bgPattern per map type, as InitMenuItems enables one by name.</summary>
		static GameObject ListItemResortSelection()
		{
			var go = Make.Go("ListItem_ResortSelection");
			go.AddComponent<UIWidget>();
			var item = go.AddComponent<ListItemControllerResortSelectionMenu>();
			item.spriteBg = Make.Button(go, "Background");
			item.spriteBg.onClick.Add(new EventDelegate(item, "HandleListItemClick"));
			item.bgPattern = Make.Go("BgPattern", go).transform;
			foreach (string type in Enum.GetNames(typeof(MapType)))
				Make.Sprite(item.bgPattern.gameObject, type);
			item.spriteType = Make.Sprite(go, "SpriteType");
			item.labelText = Make.Label(go, "LabelText");
			item.labelSubtext = Make.Label(go, "LabelSubtext");
			item.separator = Make.Sprite(go, "Separator");
			item.activities = Make.Child<ActivityListGenerator>(go, "Activities");
			item.activities.iconTemplate = Make.Sprite(item.activities.gameObject, "IconTemplate").gameObject;
			item.buttonDelete = Make.Button(go, "ButtonDelete");
			item.buttonDelete.onClick.Add(new EventDelegate(item, "OnDeleteButtonClick"));
			// The area's picture, with the row's type icon.
			var image = go.AddComponent<AreaImageController>();
			image.spriteType = item.spriteType;
			image.photoArea = Make.Child<UITexture>(go, "PhotoArea");
			Make.Art(image);
			return go;
		}
	}
}
