// The startup scene: SceneLoader, ApplicationController and the controllers that live for the whole run.
using AssemblyCSharp;
using UnityEngine;

namespace Host
{
	/// <summary>
	/// One root kept across scene loads (DontDestroy) holding ApplicationController (on a child: a second
	/// one destroys its parent), SceneLoader with the UI root, the UI camera and the loading screen, and
	/// the singletons the code finds by type.
	/// </summary>
	public static class SceneStartup
	{
		public static void Build(Options options)
		{
			var root = Make.Go("Startup");
			root.AddComponent<DontDestroy>();

			var appController = Make.Child<ApplicationController>(root, "ApplicationController");
			// TordeLor's gateway to the native app it is embedded in sits on the ApplicationController object.
			if (options.AppType == ApplicationType.TordeLor) appController.gameObject.AddComponent<TordeLorNative>();

			var managers = Make.Go("Managers", root);
			managers.AddComponent<UIMainController>();
			managers.AddComponent<SleepTimeoutController>();
			managers.AddComponent<AnalyticsController>();
			managers.AddComponent<AdjustController>();
			managers.AddComponent<InternetChecker>();
			managers.AddComponent<ModelDataManager>();
			managers.AddComponent<DownloadableFileCache>();
			managers.AddComponent<DeepLinksController>();
			managers.AddComponent<IAPManager>();
			managers.AddComponent<FPManager>();
			// The area list holds only the areas whose "Active" expression holds for this app, version and platform.
			managers.AddComponent<FPUpdateManager>().GetOnlyActiveAreas = true;
			managers.AddComponent<SkiManager>();
			managers.AddComponent<FPUserManager>();
			managers.AddComponent<FPPurchaseManager>();
			managers.AddComponent<SocialManager>();
			managers.AddComponent<DisplayManager>();
			managers.AddComponent<DisplaySize>();
			managers.AddComponent<PlatformSettings>();
			managers.AddComponent<CommentsController>();

			// The UI root: every scene's UI that SceneLoader integrates goes under its camera.
			var uiRoot = Make.Go("UI Root", root);
			uiRoot.layer = 5;
			uiRoot.AddComponent<UIRoot>();
			uiRoot.AddComponent<UIRootFixedPhysicalSizeEnforcer>();
			uiRoot.AddComponent<UIPanel>();
			var cameraGo = Make.Go("Camera", uiRoot);
			cameraGo.layer = 5;
			var camera = cameraGo.AddComponent<Camera>();
			camera.orthographic = true;
			camera.orthographicSize = 1f;
			camera.depth = 1f;
			camera.clearFlags = CameraClearFlags.Depth;
			cameraGo.AddComponent<UICamera>();

			var loadingScreen = Make.Child<LoadingScreen>(cameraGo, "LoadingScreen");
			loadingScreen.background = Make.Panel(loadingScreen.gameObject, "Background");
			Make.Child<UITexture>(loadingScreen.background.gameObject, "Texture");
			loadingScreen.foreground = Make.Panel(loadingScreen.gameObject, "Foreground");
			loadingScreen.labelStatus = Make.Label(loadingScreen.foreground.gameObject, "LabelStatus");
			loadingScreen.labelTimer = Make.Label(loadingScreen.foreground.gameObject, "LabelTimer");

			var sceneLoader = Make.Child<SceneLoader>(root, "SceneLoader");
			sceneLoader.uiRoot = uiRoot.transform;
			sceneLoader.uiCamera = camera;
			sceneLoader.loadingScreen = loadingScreen;

			// The area tests' runner beside the managers it drives (FPManager, FPUpdateManager, ModelDataManager,
			// SleepTimeoutController); it lives for the whole run, as it opens and leaves the map scene of each area.
			if (options.AppType == ApplicationType.AreaLoadTests) Make.Child<AreaDownloader>(root, "AreaTests");
			if (options.AppType == ApplicationType.AreaRunTests) Make.Child<AreaRunner>(root, "AreaTests");
			Serialized.Fill(root);
		}
	}
}
