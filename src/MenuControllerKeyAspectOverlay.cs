/*
 * Carries the aspect overlay panel, hidden from load and closed by its own button. The instance
 * getter finds it once in the scene, caches it, and logs a warning when it is absent.
 */
using UnityEngine;

/// <summary>
/// Shown and hidden by ZoneKeyButtonController; it only carries the compass art of its panel.
/// </summary>
public class MenuControllerKeyAspectOverlay : MenuController
{
	[Header("KeyAspectOverlay")]
	public UIButton buttonCloseMenu;

	protected static MenuControllerKeyAspectOverlay _instance;

	public static MenuControllerKeyAspectOverlay instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerKeyAspectOverlay)GameObject.FindObjectOfType(typeof(MenuControllerKeyAspectOverlay));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerKeyAspectOverlay in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Deactivates the panel root at startup, so the overlay appears only once something shows it.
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
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "Hide"));
		}
	}
}
