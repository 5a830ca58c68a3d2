/*
 * Shows one list item's details and lets the user act on it. SetDetails stores the item and fills
 * the header, stars, labels, toggles and speech bubble. The toggle handlers and the location,
 * profile and comments buttons then work on that stored item, and OnExitMap clears it so they do
 * nothing. Show adds the close and back listeners once, on the first showing.
 */
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Opened from the pistes list (with a way back) or from the piste pop-up (without one).
/// </summary>
public class MenuControllerPisteDetailsMenu : MenuController
{
	[Header("PisteDetailsMenu")]
	public HeaderIconController headerIconController;
	public RatingStarsController ratingStarsController;
	public UILabel labelNameValue;
	public UILabel labelTypeValue;
	public UILabel labelProperties;
	public UIToggle toggleLovedIt;
	public UIToggle toggleDoneIt;
	public SocialBarControllerSpeechBubble speechBubble;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	/// <summary>
	/// The item every handler below acts on. It is null before the first SetDetails, after
	/// OnExitMap, and after a SetDetails with a null item.
	/// </summary>
	private IManagedObjectUIProxy managedObject;
	/// <summary>
	/// Set while SetDetails writes the toggles, so their change events are not taken as user
	/// presses.
	/// </summary>
	private bool isSettingDetails;
	private bool isFirstShowingEver = true;

	protected static MenuControllerPisteDetailsMenu _instance;

	public static MenuControllerPisteDetailsMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerPisteDetailsMenu)GameObject.FindObjectOfType(typeof(MenuControllerPisteDetailsMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerPisteDetailsMenu in the scene.");
				}
			}
			return _instance;
		}
	}

	public override void Awake()
	{
		base.Awake();
		MainMenuPanelGO.SetActive(false);
	}

	public void SetDetails(IManagedObjectUIProxy item, bool showBackButton)
	{
		// Stored before the null check, so a null item clears the target while the widgets keep
		// the previous item's values. The back button is set in both cases.
		managedObject = item;
		if (buttonBackToPreviousMenu)
			buttonBackToPreviousMenu.gameObject.SetActive(showBackButton);
		if (item == null)
			return;

		isSettingDetails = true;
		if (headerIconController)
			headerIconController.Init(item);
		// An item with no rating shows zero stars.
		if (ratingStarsController)
			ratingStarsController.Init(item.Rating ?? 0, item.MenuColor);
		if (labelNameValue)
			labelNameValue.text = item.Name.ToUpper();
		if (labelTypeValue)
			labelTypeValue.text = item.GetObjectTypeName();
		if (labelProperties)
			labelProperties.text = item.FullProperties;
		if (toggleLovedIt)
			toggleLovedIt.value = item.LovedIt;
		if (toggleDoneIt)
			toggleDoneIt.value = item.DoneIt;
		if (speechBubble)
			speechBubble.InitItem(item);
		isSettingDetails = false;
	}

	public override void Show()
	{
		base.Show();
		// Listeners are added only once, so showing the menu again does not attach a second
		// delegate that would run the handler twice.
		if (isFirstShowingEver)
		{
			if (buttonCloseMenu)
				buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
			if (buttonBackToPreviousMenu)
				buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
			isFirstShowingEver = false;
		}
	}

	/// <summary>
	/// Leaving the map drops the item, whose lines go with the map.
	/// </summary>
	public void OnExitMap()
	{
		managedObject = null;
	}

	public void OnLovedItToggled()
	{
		if (!isSettingDetails && managedObject != null && toggleLovedIt)
			managedObject.LovedIt = toggleLovedIt.value;
	}

	public void OnDoneItToggled()
	{
		if (!isSettingDetails && managedObject != null && toggleDoneIt)
			managedObject.DoneIt = toggleDoneIt.value;
	}

	public void OnButtonPressLocation()
	{
		if (managedObject == null)
			return;
		// The open menu is closed first; then the view snaps to the item and the item is
		// highlighted without its pop-up.
		UIMainController.instance.CloseOpenMenu(false);
		managedObject.SnapToStandardView();
		Terrascope.Instance.HighlightPisteWithoutPopUp(managedObject);
	}

	public void OnButtonPressProfile()
	{
		if (managedObject == null)
			return;
		UIMainController.instance.CloseOpenMenu(false);
		Terrascope.Instance.ProfileManager.DisplayProfile(managedObject);
	}

	public void OnButtonPressComments()
	{
		if (managedObject == null || MenuControllerCommentsMenu.instance == null)
			return;
		// The comments menu is filled before the switch, so it opens on this item.
		MenuControllerCommentsMenu.instance.InitMenuItems(managedObject);
		UIMainController.instance.SwitchToMenu(MenuControllerCommentsMenu.instance);
	}
}
