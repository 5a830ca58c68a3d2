/*
 * Keeps the crevasses key panel hidden from load and closes it from its own button. Other code
 * reaches it through Instance, which finds it in the scene once, caches it, and logs a warning
 * when it is absent.
 */
using UnityEngine;

/// <summary>
/// Opened from the key button while the crevasses zone is on.
/// </summary>
public class MenuControllerCrevassesMenu : MenuController
{
	[Header("CrevassesMenu")]
	public UIButton buttonCloseMenu;

	protected static MenuControllerCrevassesMenu _instance;

	public static MenuControllerCrevassesMenu Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerCrevassesMenu)GameObject.FindObjectOfType(typeof(MenuControllerCrevassesMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerCrevassesMenu in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Deactivates the panel root at startup, so the menu stays closed until something shows it.
	/// </summary>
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
			// Hide is bound by its name as a string, so that method name must resolve on this
			// object for the click to do anything.
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "Hide"));
		}
	}
}
