using UnityEngine;

/// <summary>
/// Opened from the key button while the gradient zone is on; the colours are the panel's art.
/// </summary>
public class MenuControllerKeyGradientMenu : MenuController
{
	[Header("KeyGradientMenu")]
	public UIButton buttonCloseMenu;

	protected static MenuControllerKeyGradientMenu _instance;

	public static MenuControllerKeyGradientMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerKeyGradientMenu)GameObject.FindObjectOfType(typeof(MenuControllerKeyGradientMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerKeyGradientMenu in the scene.");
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
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "Hide"));
		}
	}
}
