/*
 * Drives the map scene's HUD: it shows and hides the bottom navigation bar, moves anchors as that
 * bar scrolls, opens the recording menu once GPS has a location inside the map, and handles
 * entering and leaving the map. Start runs the map-entry path, which enables the HUD two frames
 * later, starts the timescale check on ApplicationController and applies the recording setting to
 * the record toggle. ExitMap reverses this. It saves any recording, stops GPS and location sharing
 * and cancels the timescale check. A coroutine then shows loading screens, unloads the big map,
 * disables the HUD and launches the download-data scenes.
 */
#define DALVOLIX_DEV
using UnityEngine;
using System.Collections;

public class FMMapUIController : MonoBehaviour {
	public UISprite statusBarSpriteFreeride;
	public UISprite statusBarSpriteFreeride2;
	[HideInInspector]
	public bool isLocationSharingAndRecordingEnabled = false;
	public LiftPopUp mapSummary_LiftSymbol;
	public SymbolPopUp mapSummary_MapSymbol;
	public SymbolPopUp mapSummary_MapSymbolWebCam;
	public PersonPositionPopUp mapSummary_PersonMarker;
	public PistePopUp mapSummary_Piste;
	public TrackPopUp mapSummary_Track;
	public ProfilePopUp mapSummary_Profile;
	protected static FMMapUIController _instance;
	public GameObject hudMapSceneContainerGO;
	public GameObject MenuFeaturesGO;
	public GameObject MenuTerrainModeSelectionGO;
	public GameObject MenuTracksGO;
	public GameObject MenuSettingsGO;
	public GameObject MenuSOSGO;
	public GameObject MenuDisablingBg;
	public GameObject MenuToggleGO;
	public MenuControllerMapMainMenu menuControllerMapMainMenu;
	public MenuControllerTracksMenu menuControllerTracksMenu;
	public MenuControllerTrackDetailsMenu menuControllerTrackDetailsMenu;
	public MenuControllerSettingsMenu menuControllerSettingsMenu;
	public MenuControllerPistesMenu menuControllerPistesMenu;
	public MenuControllerPisteDetailsMenu menuControllerPisteDetailsMenu;
	public MenuControllerPistesFreerideMenu menuControllerPistesFreerideMenu;
	public MenuControllerSOSMenu menuControllerSOSMenu;
	public MenuControllerRecordingMenu menuControllerRecordingMenu;
	public UIToggle recordMenuToggle;
	public UIAnchor bottomNavBarMainAnchor;
	public UIAnchor anchorBottomNavButtons;
	public UIAnchor anchorBottom;
	public UIAnchor anchorBottomLeft;
	public UIAnchor anchorBottomRight;
	public GameObject bottomLeftAboveNavBarControlsContainer;
	public GameObject bottomCenterAboveNavBarControlsContainer;
	public GameObject anchorBottomLeft_withoutBottomBarOffsetGO;
	public ZoneKeyButtonController zoneKeyButtonController;
	/// <summary>
	/// Last value passed to OnBottomNavBarScrollUpdate. OnBottomNavBarScrolledOut reads it to
	/// decide whether the nav buttons are hidden.
	/// </summary>
	float navBarCurrentPos = 0;
	/// <summary>
	/// Set in OnApplicationQuit so that EnableMapSceneUI no longer activates the map UI while the
	/// app shuts down.
	/// </summary>
	bool applicationQuitTriggered = false;
	/// <summary>
	/// Set by OnLevelLoaded, which runs from Start. After Start, LaunchMapTriggeredByUser therefore
	/// takes its menu-closing branch whenever it is outside the download-data scene.
	/// </summary>
	bool alreadySwitchedScenes = false;
	bool wasLaunchedFromLaunchScene = false;
	public GameObject mapSceneUIContainerGO;

	/// <summary>
	/// Finds the controller in the scene on first use and caches it. If none exists it logs a
	/// warning and returns null, so callers get null until one is present.
	/// </summary>
	public static FMMapUIController instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType (typeof(FMMapUIController)) as FMMapUIController;
				if (_instance == null) {
					Debug.Log ("Warning: there should always be an instance of FMMapUIController in the scene.");
				}
			}
			return _instance;
		}
	}

	[HideInInspector]
	public bool showingBottomNavBar = true;

	public void AdaptUIToScreenSize ()
	{
		// Moves the menu toggle under the anchor that ignores the bottom bar offset and sets its
		// height to 30 while keeping x and z. Deactivating and reactivating it afterwards runs its
		// components' OnDisable/OnEnable again under the new parent.
		MenuToggleGO.transform.parent = anchorBottomLeft_withoutBottomBarOffsetGO.transform;
		MenuToggleGO.transform.localPosition = new Vector3 (MenuToggleGO.transform.localPosition.x, 30.0f, MenuToggleGO.transform.localPosition.z);

		MenuToggleGO.SetActive (false);
		MenuToggleGO.SetActive (true);
	}

	void OnBottomNavBarScrolledIn ()
	{
		anchorBottomNavButtons.gameObject.SetActive (true);
	}

	void OnBottomNavBarScrolledOut ()
	{
		// The buttons are hidden only when the last scroll value is above -5. For example, 0 hides
		// them and -10 leaves them active.
		if (navBarCurrentPos > -5) {
			anchorBottomNavButtons.gameObject.SetActive (false);
		}
		// Re-syncs the record toggle with the stored setting. If a recording is running, the
		// toggle is also checked so it matches that state.
		recordMenuToggle.gameObject.SetActive (UserSettings.RecordingEnabled);

		if (menuControllerRecordingMenu.isRecording) {
			menuControllerRecordingMenu.myToggle.value = true;
		}
	}

	/// <summary>
	/// Shows or hides the record toggle and stores the choice. Start later re-reads this setting
	/// and may force it on.
	/// </summary>
	public void EnableRecButton (bool enabled)
	{
		recordMenuToggle.gameObject.SetActive (enabled);
		UserSettings.RecordingEnabled = enabled;
	}

	public void HideBottomNavBar (bool callComesFromNewMainMenu = false)
	{
		// A call from the main menu itself leaves the main and freeride menus where they are. Any
		// other call scrolls out whichever of them is active.
		if (!callComesFromNewMainMenu) {
			if (MenuControllerMapMainMenu.instance != null && MenuControllerMapMainMenu.instance.MainMenuPanelGO.activeSelf) {
				MenuControllerMapMainMenu.instance.ScrollOutToLeft ();
			}
			if (MenuControllerFreerideMenu.instance != null && MenuControllerFreerideMenu.instance.MainMenuPanelGO.activeSelf) {
				MenuControllerFreerideMenu.instance.ScrollOutToLeft ();
			}
		}

		// Returns touch input to the map, but only in the map scene.
		if (UIMainController.instance.IsInMapScene ()) {
			UIMainController.instance.enableMapInput ();

		}

		showingBottomNavBar = false;

		MenuToggleGO.SetActive (true);

		bottomLeftAboveNavBarControlsContainer.SetActive (true);
		bottomCenterAboveNavBarControlsContainer.SetActive (true);
	}

	public void ShowBottomNavBar ()
	{
		// Only runs when the main menu controller is assigned. An open Terrascope popup is closed
		// before that menu is switched to.
		if (menuControllerMapMainMenu) {

			if (Terrascope.Instance && Terrascope.Instance.isPopupOpen ()) {
				Terrascope.Instance.HidePopUp ();
			}
			UIMainController.instance.SwitchToMenu (menuControllerMapMainMenu);
		}

		showingBottomNavBar = true;
		// Showing the nav bar always closes the recording menu and unchecks its toggle.
		menuControllerRecordingMenu.Hide ();
		menuControllerRecordingMenu.myToggle.value = false;
		anchorBottomNavButtons.gameObject.SetActive (true);
	}

	//OnToggleBottomNavBar handler
	public void ToggleBottomNavBar ()
	{
		// This flip only matters when the main menu does not exist. Otherwise the menu decides: if
		// it is showing, the bar is hidden; if not, the bar is shown.
		showingBottomNavBar = !showingBottomNavBar;

		//only can show new main menu if map is loaded
		if (MenuControllerMapMainMenu.instance != null) {
			if (MenuControllerMapMainMenu.instance.IsShowing ()) {
				showingBottomNavBar = false;
			}
			else {
				showingBottomNavBar = true;
			}
		}

		if (MenuControllerProfileWidgetDisplayMenu.instance) {
			MenuControllerProfileWidgetDisplayMenu.instance.Hide ();
		}

		if (showingBottomNavBar) {
			ShowBottomNavBar ();
		}
		else {
			// Closes the open menu before hiding the bar, so the map is left with no menu over it.
			UIMainController.instance.CloseOpenMenu ();
			HideBottomNavBar ();
		}
	}

	public void showButtonsAboveNavBar ()
	{
		if (UserSettings.OnScreenControlsEnabled) {
		}


		bottomLeftAboveNavBarControlsContainer.SetActive (true);
		bottomCenterAboveNavBarControlsContainer.SetActive (true);
	}
	
	public void OnBottomNavBarScrollUpdate (float newVal)
	{
		// Shifts the nav buttons and the three bottom anchors by the scroll value from fixed
		// bases. For example, newVal -20 gives 33 for the buttons and 107.0693 for the others.
		anchorBottomNavButtons.pixelOffset.y = 53f + newVal;
		anchorBottom.pixelOffset.y = 127.0693f + newVal;
		anchorBottomLeft.pixelOffset.y = 127.0693f + newVal;
		anchorBottomRight.pixelOffset.y = 127.0693f + newVal;

		navBarCurrentPos = newVal;
		
	}

	/// <summary>
	/// Opening the recording menu needs a GPS location, so the work runs as a coroutine that can
	/// wait for GPS to come up.
	/// </summary>
	public void AttemptSwitchToRecordingMenu ()
	{
		StartCoroutine (OpenRecMenuWithGPS ());

	}

	IEnumerator OpenRecMenuWithGPS ()
	{
		// Asks GPS to start, then shows a waiting message if it is not yet running or has no
		// location. The loop below waits frame by frame while GPS is still enabling.
		Terrascope.Instance.GpsDevice.StartReceiving ();
		if (!Terrascope.Instance.GpsDevice.IsRunning || Terrascope.Instance.GpsDevice.Location == null) {
			Debug.LogWarning ("Locate button: GPS is not running");
			MonoBehaviourSingleton<UIStatusMessageController>.Instance.ShowMessage ("gps", LocalizationUtils.GPSWaitingForSignalErrorMessageText, true);
		}
		Debug.Log ("GPSDevice.gpsError: " + GPSDevice.gpsError);
		while (Terrascope.Instance.GpsDevice.enablingGPS) {
			yield return null;
		}
		
		MonoBehaviourSingleton<UIStatusMessageController>.Instance.CloseMessage ("gps");
		// If there is still no location after enabling, one extra frame is given for it to arrive
		// before the check below.
		if (Terrascope.Instance.GpsDevice.Location == null) {
			yield return null;
			Debug.LogWarning ("Waiting one frame to get location");
			
			if (Terrascope.Instance.GpsDevice.Location == null) {
				Debug.LogError ("Location not set yet");
			}
		}
		if (!Terrascope.Instance.GpsDevice.IsRunning || Terrascope.Instance.GpsDevice.Location == null) {
			Debug.Log ("GPSDevice.gpsError: " + GPSDevice.gpsError);

			// Shows the GPS error text when there is one, otherwise a generic "not running"
			// message. In both cases the record toggle is unchecked so it does not stay on without
			// a recording menu.
			if (GPSDevice.gpsError.Length > 0) {
				MenuControllerCenterPopup.instance.ShowWithText (LocalizationUtils.GPSServiceInitializationErrorTitle, GPSDevice.gpsError);
			}
			else {
				MenuControllerCenterPopup.instance.ShowWithText (LocalizationUtils.GPSServiceInitializationErrorTitle, LocalizationUtils.GPSNotRunningErrorMessageText);
			}
			recordMenuToggle.value = false;
			yield break;
		}
		Terrascope.Instance.TestMode = UserSettings.TestModeEnabled;
		Vector3 modelLocation = Terrascope.Instance.GpsDevice.Location.ModelLocation;
		bool inInnerTerrain = Terrascope.Instance.TerrainManager.IsInInnerTerrain (modelLocation.x, modelLocation.z);
		bool inOuterTerrain = Terrascope.Instance.TerrainManager.IsInOuterTerrain (modelLocation.x, modelLocation.z);
		// A location in neither the inner nor the outer terrain rejects recording unless test mode
		// is on. Test mode skips this check.
		if (!inInnerTerrain && !inOuterTerrain && !UserSettings.TestModeEnabled) {
			Debug.LogWarning ("GpsDevice.Location is outside the map area");
			MenuControllerCenterPopup.instance.ShowWithText (LocalizationUtils.LabelOutsideMap, LocalizationUtils.MessageOutsideArea);
			recordMenuToggle.value = false;
			yield break;
		}
		// Closes other menus and frees space above the nav bar before making the recording menu
		// the current page and scrolling it in.
		UIMainController.instance.CloseOpenMenu ();
		hideButtonsAboveNavBarAsNeeded ();	
		UIMainController.instance.SetCurrentPage (menuControllerRecordingMenu);
		
		menuControllerRecordingMenu.ScrollInFromBottom ();
		menuControllerRecordingMenu.OnShowRecordMenuToggled ();
	}

	public void hideButtonsAboveNavBarAsNeeded ()
	{
		// Does nothing while the nav bar is hidden. On devices other than phones nothing changes
		// either.
		if (!showingBottomNavBar) {
			return;
		}
		
		if (DisplayManager.instance.Device == DisplayManager.DeviceType.Phone) {
			// Small, low-density phones hide the bottom-left controls as well. For example, 360 px
			// wide at 160 dpi hides them, while 360 px at 300 dpi keeps them. The bottom-center
			// controls are always hidden on phones.
			bool shouldHide = Screen.width < 400 && Screen.dpi < 200;
			bottomLeftAboveNavBarControlsContainer.SetActive (!shouldHide);
			bottomCenterAboveNavBarControlsContainer.SetActive (false);
		}
	}


	public void OnToggleRecButton ()
	{
		// UIToggle.current is the toggle raising this event. Checking it opens the recording menu
		// through the GPS checks; unchecking it restores the buttons above the nav bar and scrolls
		// the menu out.
		if (UIToggle.current.value) {
			Terrascope.Instance.HidePopUp ();
			UIMainController.instance.CloseOpenMenu ();
			AttemptSwitchToRecordingMenu ();
		}
		else {
			showButtonsAboveNavBar ();
			menuControllerRecordingMenu.ScrollOutToBottom (true);
		}
	}


	void Start ()
	{
		OnLevelLoaded ();
		statusBarSpriteFreeride.gameObject.SetActive (MonoBehaviourSingleton<FMSharedUIController>.Instance.StatusBarEnabled);
		statusBarSpriteFreeride2.gameObject.SetActive (MonoBehaviourSingleton<FMSharedUIController>.Instance.StatusBarEnabled);
		// OnLevelLoaded above has already started a delayed HUD enable through OnEnterMap. Outside
		// the map scene, StopAllCoroutines cancels that delayed enable, so the HUD stays off.
		if (UIMainController.instance.IsInMapScene ()) {
			StartCoroutine (SetMapSceneHudEnabledWithDelay ());
		}
		else {
			StopAllCoroutines ();
			SetMapSceneHudEnabled (false);
		}
		// Falls back to lookups by scene object name when these containers are not assigned in the
		// inspector.
		if (!bottomLeftAboveNavBarControlsContainer) {
			bottomLeftAboveNavBarControlsContainer = GameObject.Find ("AnchorBottomLeft_withBottomBarOffset");
		}
		
		if (!bottomCenterAboveNavBarControlsContainer) {
			bottomCenterAboveNavBarControlsContainer = GameObject.Find ("AnchorBottom_withBottomBarOffset");
		}
		
		// VIP users always get recording turned on, overriding any earlier EnableRecButton(false);
		// an app without sign-in (TordeLor) has no user here.
		if (FPUserManager.Instance.IsLoggedIn() && FPUserManager.Instance.CurrentUser.IsVIP) {
			UserSettings.RecordingEnabled = true;
		}

		recordMenuToggle.gameObject.SetActive (UserSettings.RecordingEnabled);
		recordMenuToggle.optionCanBeNone = true;
		
		// Remembers a launch from the download-data scene for LaunchMapTriggeredByUser.
		if (UIMainController.instance.IsInDownloadDataScene ()) {
			wasLaunchedFromLaunchScene = true;
		}
	}

	public bool IsAnyMenuOrPopupShowing ()
	{
		// Returns true if any of the seven map summary popups is showing. Only when none is does
		// it ask UIMainController about its menus.
		bool result = false;
		if (mapSummary_LiftSymbol.IsShowing ())
			result = true;
		if (mapSummary_MapSymbol.IsShowing ())
			result = true;
		if (mapSummary_MapSymbolWebCam.IsShowing ())
			result = true;
		if (mapSummary_PersonMarker.IsShowing ())
			result = true;
		if (mapSummary_Piste.IsShowing ())
			result = true;
		if (mapSummary_Track.IsShowing ())
			result = true;
		if (mapSummary_Profile.IsShowing ())
			result = true;

		if (!result)
			result = UIMainController.instance.IsAnyMenuShowing ();

		return result;
	}

	public void HideAllKeys ()
	{
		zoneKeyButtonController.HideAllKeys ();
	}
	
	public void OnEnterMap ()
	{
		StartCoroutine (SetMapSceneHudEnabledWithDelay ());
		// The camera and gesture listeners, and the settings menu, are told about entering the map
		// only when the camera control listener exists.
		if (UICamControlInputListener.instance) {
			if (TouchGestureListener.instance != null) {
				TouchGestureListener.instance.OnEnterMap ();
			}
			UICamControlInputListener.instance.OnEnterMap ();
			MenuControllerSettingsMenu.instance.OnEnterMap ();
		}
	}

	public void OnExitMap ()
	{
		SetMapSceneHudEnabled (false);
		ClearLineMenusListCaches ();
	}

	/// <summary>
	/// Tells the lift, piste details and freeride piste menus that the map is gone, so their lists
	/// are rebuilt later. A completed purchase reuses this.
	/// </summary>
	void ClearLineMenusListCaches ()
	{
		MenuControllerLiftsMenu.instance.OnExitMap ();
		MenuControllerPisteDetailsMenu.instance.OnExitMap ();
		MenuControllerPistesFreerideMenu.instance.OnExitMap ();
	}

	public void RefreshListsOnPurchaseCompleted ()
	{
		ClearLineMenusListCaches ();
	}

	/// <summary>
	/// Waits two frames and then enables the HUD.
	/// </summary>
	IEnumerator SetMapSceneHudEnabledWithDelay (bool shouldBe = true)
	{
		yield return null;
		yield return null;
		SetMapSceneHudEnabled (true);
	}
	
	public void SetMapSceneHudEnabled (bool shouldBe = true)
	{
		// Premium features are updated before the container is activated. The layout is adapted
		// after activation, and only when enabling.
		if (shouldBe) {
			menuControllerMapMainMenu.UpdatePremiumFeatures ();
		}
		Debug.Log ("SetMapSceneHudEnabled:" + shouldBe);
		
		hudMapSceneContainerGO.SetActive (shouldBe);
		if (shouldBe) {
			AdaptUIToScreenSize ();
		}
	}
	
	public void SwitchToMenu (MenuController menu)
	{
		UIMainController.instance.SwitchToMenu (menu);
	}
	
	public bool CloseMenu (MenuController menu, bool instant)
	{
		// The track details menu and the profile popup are closed first, even when menu is null.
		if (MenuControllerTrackDetailsMenu.instance.IsShowing ()) {
			MenuControllerTrackDetailsMenu.instance.Hide ();
		}
		
		if (mapSummary_Profile.IsShowing ())
			mapSummary_Profile.HandleClosePopupButtonClick ();
		
		if (menu == null) {
			return false;
		}
		
		// Returns true only for the recording menu or the main menu. The recording menu is closed
		// by unchecking its toggle. The main menu hides at once when instant is set and otherwise
		// scrolls out to the left.
		if (menu == MenuControllerRecordingMenu.instance) {
			MenuControllerRecordingMenu.instance.myToggle.value = false;
			return true;
		}
		
		if (menu == MenuControllerMapMainMenu.instance) {
			if (instant) {
				MenuControllerMapMainMenu.instance.Hide ();
			}
			else {
				MenuControllerMapMainMenu.instance.ScrollOutToLeft ();
			}
			
			return true;
		}
		
		return false;
	}
	


	void OnLevelLoaded ()
	{
		OnEnterMap ();
		// Cancels any earlier repeating call before starting a new one, so repeated entries into
		// the map do not run the timescale check more than once.
		ApplicationController.instance.CancelInvoke ("CheckForUserInputAndAdjustTimescale");
		ApplicationController.instance.InvokeRepeating ("CheckForUserInputAndAdjustTimescale", 0.0f, 0.001f);
		EnableMapSceneUI ();
		MonoBehaviourSingleton<ModelDataManager>.Instance.CheckForUpdatesInMapScene = true;
		alreadySwitchedScenes = true;

	}

	public void LaunchMapTriggeredByUser ()
	{
		Debug.Log ("LaunchMapTriggeredByUser(),Application.loadedLevel:" + Application.loadedLevel + ",wasLaunchedFromLaunchScene:" + wasLaunchedFromLaunchScene);
		// In the download-data scene this only starts the handheld activity indicator.
		if (UIMainController.instance.IsInDownloadDataScene ()) {
			Handheld.StartActivityIndicator ();
		}
		else if (alreadySwitchedScenes || !wasLaunchedFromLaunchScene) {
			UIMainController.instance.CloseOpenMenu ();
		}
	}

	void EnableMapSceneUI ()
	{
		if (applicationQuitTriggered) {
			return;
		}
		if (mapSceneUIContainerGO) {
			mapSceneUIContainerGO.SetActive (true);
		}
	}

	void OnApplicationQuit ()
	{
		applicationQuitTriggered = true;
		// Saves a running recording before the app quits, when the recording menu exists.
		if (MenuControllerRecordingMenu.instance != null) {
			MenuControllerRecordingMenu.instance.SaveRecordingIfNeeded ();
		}
	}

	public void ExitMap ()
	{
		UIMainController.instance.comingFromMap = true;
		MenuControllerFreerideChecklist.instance.Hide ();
		// The recording is saved before GPS is stopped. Location broadcasting and receiving are
		// switched off in the stored settings as well.
		MenuControllerRecordingMenu.instance.SaveRecordingIfNeeded ();

		if (Terrascope.Instance != null) {
			UserSettings.LocationBroadcastingEnabled = false;
			UserSettings.LocationReceivingEnabled = false;
			Terrascope.Instance.GpsDevice.StopReceiving ();		
		}

		// Cancels the repeating check started in OnLevelLoaded and stops model update checks for
		// the map scene.
		ApplicationController.instance.CancelInvoke ("CheckForUserInputAndAdjustTimescale");
		MonoBehaviourSingleton<ModelDataManager>.Instance.CheckForUpdatesInMapScene = false;

		UserSettings.TestModeEnabled = false;
		UIMainController.instance.CloseOpenMenu ();
		PubnubLocationSharingController.instance.OnExitMap ();
		// The coroutine runs until its first wait and then continues over later frames. The area
		// id below is therefore cleared before the map has finished unloading.
		StartCoroutine (DoUnloadCo ());
		UserSettings.LastLoadedAreaId = string.Empty;
	}
	
	IEnumerator DoUnloadCo ()
	{
		// The first loading screen stays for one second and is then replaced by a second one. The
		// coroutine waits until that second screen has finished blending before unloading the big
		// map.
		LoadingScreen.Instance loadingScreen = MonoBehaviourSingleton<SceneLoader>.Instance.ShowLoadingScreen (true, LocalizationUtils.LoadingMessageUnloadingMap, LocalizationUtils.LoadingMessageWaitToFinish);
		yield return new WaitForSeconds (1f);
		MonoBehaviourSingleton<SceneLoader>.Instance.HideLoadingScreen (ref loadingScreen);
		
		loadingScreen = MonoBehaviourSingleton<SceneLoader>.Instance.ShowLoadingScreen (false, LocalizationUtils.LoadingMessageUnloadingMap, LocalizationUtils.LoadingMessageUnloadingBigmap);
		while (MonoBehaviourSingleton<SceneLoader>.Instance.IsLoadingScreenBlending())
			yield return null;
		// Waits for the big map unload to complete. Only then is the HUD disabled, the list caches
		// cleared and the download-data scenes launched, after which the loading screen is hidden.
		yield return StartCoroutine (TerrainFacade.Instance.UnloadBigMapCo ());
		
		OnExitMap ();
		MonoBehaviourSingleton<SceneLoader>.Instance.LaunchDownloadDataScenes ();
		MonoBehaviourSingleton<SceneLoader>.Instance.HideLoadingScreen (ref loadingScreen);	
	}

}
