/*
 * Hosts the freeride panel, hidden from load, whose buttons lead onward. The routes button
 * switches to the pistes freeride menu through UIMainController. The checklist button opens the
 * checklist with a plain Show on top of this panel.
 */
using UnityEngine;

/// <summary>
/// Freeride counterpart of the main menu; it slides out to the left like the main menu when the
/// bottom bar hides.
/// </summary>
public class MenuControllerFreerideMenu : MenuController
{
	[Header("FreerideMenu")]
	public UIButton buttonCloseMenu;

	protected static MenuControllerFreerideMenu _instance;

	public static MenuControllerFreerideMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerFreerideMenu)GameObject.FindObjectOfType(typeof(MenuControllerFreerideMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerFreerideMenu in the scene.");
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
			// Bound by the method name OnButonPressClose rather than Hide, looked up on this
			// object, so the spelling must match that method exactly.
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
		}
	}

	public void OnButtonFreerideRoutes()
	{
		// Does nothing when that menu is missing from the scene; its instance getter has already
		// logged a warning.
		if (MenuControllerPistesFreerideMenu.instance != null)
		{
			UIMainController.instance.SwitchToMenu(MenuControllerPistesFreerideMenu.instance);
		}
	}

	public void OnButtonChecklist()
	{
		if (MenuControllerFreerideChecklist.instance != null)
		{
			// Opened with Show instead of SwitchToMenu, so it does not go through the main
			// controller's menu switching.
			MenuControllerFreerideChecklist.instance.Show();
		}
	}
}
