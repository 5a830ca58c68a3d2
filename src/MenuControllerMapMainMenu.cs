using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Left-hand main menu of the map scene. Each button opens one of the map menus through
/// UIMainController, so this menu becomes the previous menu of the one opened.
/// </summary>
public class MenuControllerMapMainMenu : MenuController
{
	[Header("MapMainMenu")]
	public UIButton buttonCloseMenu;
	public GameObject liveStatusButtonGO;
	/// <summary>
	/// Shown only while the user has premium.
	/// </summary>
	public GameObject[] premiumOnlyGOs;
	/// <summary>
	/// Shown only while the user has no premium (upgrade buttons and the like).
	/// </summary>
	public GameObject[] freeOnlyGOs;

	protected static MenuControllerMapMainMenu _instance;

	public static MenuControllerMapMainMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerMapMainMenu)GameObject.FindObjectOfType(typeof(MenuControllerMapMainMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerMapMainMenu in the scene.");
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

	protected override void Start()
	{
		base.Start();
		if (buttonCloseMenu)
		{
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
		}
	}

	public override void Show()
	{
		base.Show();
		UpdatePremiumFeatures();
	}

	/// <summary>
	/// Shows the premium items or the free ones, after the current user's premium state.
	/// </summary>
	public void UpdatePremiumFeatures()
	{
		FPUser user = FPUserManager.Instance != null ? FPUserManager.Instance.CurrentUser : null;
		bool premium = user != null && user.HasPremium;
		SetAllActive(premiumOnlyGOs, premium);
		SetAllActive(freeOnlyGOs, !premium);
	}

	public void LiveSatusButtonSetVisible(bool isVisible)
	{
		if (liveStatusButtonGO)
		{
			liveStatusButtonGO.SetActive(isVisible);
		}
	}

	static void SetAllActive(GameObject[] gos, bool active)
	{
		if (gos == null)
			return;
		foreach (GameObject go in gos)
		{
			if (go)
				go.SetActive(active);
		}
	}

	public void OnButtonPistes() { OpenMenu(MenuControllerPistesMenu.instance); }
	public void OnButtonFreeride() { OpenMenu(MenuControllerFreerideMenu.instance); }
	public void OnButtonLifts() { OpenMenu(MenuControllerLiftsMenu.instance); }
	public void OnButtonRestaurants() { OpenMenu(MenuControllerRestaurantCafeBarMenu.instance); }
	public void OnButtonTracks() { OpenMenu(MenuControllerTracksMenu.instance); }
	public void OnButtonMapObjects() { OpenMenu(MenuControllerMapObjects.instance); }
	public void OnButtonSettings() { OpenMenu(MenuControllerSettingsMenu.instance); }
	public void OnButtonSOS() { OpenMenu(MenuControllerSOSMenu.instance); }
	public void OnButtonLocationSharing() { OpenMenu(MenuControllerLocationSharingMenu.instance); }

	void OpenMenu(MenuController menu)
	{
		if (menu != null)
		{
			UIMainController.instance.SwitchToMenu(menu);
		}
	}
}
