/*
 * Lays out the map scene's navigation HUD: the locate-me toggle, the zoom buttons and the
 * directional camera controls. Their placement depends on whether the device is a phone and, on
 * phones, on orientation. Start looks up any unassigned objects by name, enables the HUD, which
 * runs the layout, and applies the on-screen controls and crosshair settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class FMNavigationUIController : MonoBehaviour {
	public GameObject crossHairGO;
	
	public GameObject hudMapSceneContainerGO;
	
	protected static FMNavigationUIController _instance;
	
	public GameObject MenuCamControlsGO;
	
	public Transform camDirectionalControlButtonsContainerTransform;
	public GameObject camControlsDirectionalButtons_centeredOuterContainerForPhoneLandscape;
	public Transform camControlsDirectionalButtons_centerContainerForPhoneLandscapeTransform;
	public GameObject zoomInButtonGO;
	public GameObject zoomOutButtonGO;
	public MenuControllerShowMyLocation menuControllerShowMyLocation;
	public GameObject anchorBottomLeft_withoutBottomBarOffsetGO;
	public UIToggle locateMeToggle;
	public UIAnchor anchorCamControlsMenu;
	public UIAnchor anchorTopLeft;
	public GameObject cameraControlsButtonsContainerGO;

	/// <summary>
	/// Finds the controller in the scene on first use and caches it. If none exists it logs a
	/// warning and returns null.
	/// </summary>
	public static FMNavigationUIController instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType (typeof(FMNavigationUIController)) as FMNavigationUIController;
				if (_instance == null) {
					Debug.Log ("Warning: there should always be an instance of FMNavigationUIController in the scene.");
				}
			}
			return _instance;
		}
	}
	
	public void AdaptUIToScreenSize ()
	{
		// Reparents the locate toggle under the anchor without bottom bar offset at (-48, 30).
		// Toggling it off and on runs its components' OnDisable/OnEnable again under the new
		// parent, and the zoom buttons below are toggled the same way.
		locateMeToggle.transform.parent = anchorBottomLeft_withoutBottomBarOffsetGO.transform;
		locateMeToggle.transform.localPosition = new Vector3 (-48f, 30.0f, locateMeToggle.transform.localPosition.z);
		locateMeToggle.gameObject.SetActive (false);
		locateMeToggle.gameObject.SetActive (true);
		
		// There are three layouts. Non-phones put the zoom buttons under the camera controls
		// anchor. Phones in landscape move them to the top left and centre the directional
		// buttons. Phones in portrait return the directional buttons to their container at y -58.
		if (DisplayManager.instance.Device != DisplayManager.DeviceType.Phone) {
			anchorCamControlsMenu.pixelOffset.y = 0f;
			zoomInButtonGO.transform.parent = anchorCamControlsMenu.transform;
			zoomInButtonGO.SetActive (false);
			zoomInButtonGO.SetActive (true);
			zoomOutButtonGO.transform.parent = anchorCamControlsMenu.transform;
			zoomOutButtonGO.SetActive (false);
			zoomOutButtonGO.SetActive (true);
			zoomInButtonGO.transform.localPosition = new Vector3 (-29.08427f, 111.8665f, 0f);
			zoomOutButtonGO.transform.localPosition = new Vector3 (-28.82912f, 63.38037f, 0f);
		}
		else {
			// Landscape means width strictly greater than height. For example, 1920 by 1080 is
			// landscape, while a square screen gets the portrait layout.
			if (Screen.width > Screen.height) {
				anchorCamControlsMenu.pixelOffset.y = 80f;
				camControlsDirectionalButtons_centeredOuterContainerForPhoneLandscape.SetActive (true);
				camControlsDirectionalButtons_centerContainerForPhoneLandscapeTransform.parent = camControlsDirectionalButtons_centeredOuterContainerForPhoneLandscape.transform;
				camControlsDirectionalButtons_centerContainerForPhoneLandscapeTransform.localPosition = Vector3.zero;
				zoomInButtonGO.transform.parent = anchorTopLeft.transform;
				zoomInButtonGO.SetActive (false);
				zoomInButtonGO.SetActive (true);
				zoomOutButtonGO.transform.parent = anchorTopLeft.transform;
				zoomOutButtonGO.SetActive (false);
				zoomOutButtonGO.SetActive (true);
				zoomInButtonGO.transform.localPosition = new Vector3 (32.9f, -65.7f, 0f);
				zoomOutButtonGO.transform.localPosition = new Vector3 (32.9f, -114.4516f, 0f);

				// In landscape the zoom buttons are toggled once more after they are given their
				// positions.
				zoomInButtonGO.SetActive (false);
				zoomInButtonGO.SetActive (true);
				zoomOutButtonGO.SetActive (false);
				zoomOutButtonGO.SetActive (true);
			}
			else {
				anchorCamControlsMenu.pixelOffset.y = 0f;
				camControlsDirectionalButtons_centerContainerForPhoneLandscapeTransform.parent = camDirectionalControlButtonsContainerTransform;
				camControlsDirectionalButtons_centerContainerForPhoneLandscapeTransform.localPosition = new Vector3 (0f, -58f, 0f);
				camControlsDirectionalButtons_centeredOuterContainerForPhoneLandscape.SetActive (false);
				zoomInButtonGO.transform.parent = anchorCamControlsMenu.transform;
				zoomInButtonGO.SetActive (false);
				zoomInButtonGO.SetActive (true);
				zoomOutButtonGO.transform.parent = anchorCamControlsMenu.transform;
				zoomOutButtonGO.SetActive (false);
				zoomOutButtonGO.SetActive (true);
				zoomInButtonGO.transform.localPosition = new Vector3 (-29.08427f, 111.8665f, 0f);
				zoomOutButtonGO.transform.localPosition = new Vector3 (-28.82912f, 63.38037f, 0f);
			}
		}
		
		anchorCamControlsMenu.gameObject.SetActive (true);
		
		// The camera controls menu is shown only when the on-screen controls setting is on.
		MenuCamControlsGO.SetActive (UserSettings.OnScreenControlsEnabled);
	}
	
	void Start ()
	{
		if (!crossHairGO) {
			crossHairGO = GameObject.Find ("CrossHair");
		}
		
		// Falls back to a lookup by scene name when the field is not assigned, before the layout
		// below uses it. The object must then exist or the layout throws.
		if (!MenuCamControlsGO) {
			MenuCamControlsGO = GameObject.Find ("OverlayMenu_RightEdge_CameraControlButtons");
		}
		EnableHUD (true);
		MenuCamControlsGO.SetActive (UserSettings.OnScreenControlsEnabled);
		locateMeToggle.optionCanBeNone = true;
		
		onOnScreenControlsEnabledStateChanged ();
		onCrosshairEnabledStateChanged ();
	}
	
	public void onOnScreenControlsEnabledStateChanged ()
	{
		// Skipped when the container is not assigned. Otherwise its active state follows the
		// on-screen controls setting.
		if (cameraControlsButtonsContainerGO) {
			bool shouldBeEnabled = UserSettings.OnScreenControlsEnabled;
			cameraControlsButtonsContainerGO.SetActive (shouldBeEnabled);
		}
	}
	
	public void onCrosshairEnabledStateChanged ()
	{
		// Looks the crosshair up by name again on each call while it is missing. If it still
		// cannot be found, the setting is not applied.
		if (!crossHairGO) {
			crossHairGO = GameObject.Find ("CrossHair");
		}
		if (crossHairGO) {
			crossHairGO.SetActive (UserSettings.CrosshairEnabled);
		}
	}
	
	public void EnableHUD (bool enable)
	{
		// The layout is recomputed only when enabling. Disabling just deactivates the container.
		hudMapSceneContainerGO.SetActive (enable);
		if (enable) {
			AdaptUIToScreenSize ();
		}
	}
}
