using UnityEngine;

/// <summary>
/// Opened from the key button while the aspect zone is on; the colours are the panel's art.
/// </summary>
public class MenuControllerKeyAspectMenu : MenuController
{
	[Header("KeyAspectMenu")]
	public UIButton buttonCloseMenu;

	protected static MenuControllerKeyAspectMenu _instance;

	public static MenuControllerKeyAspectMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerKeyAspectMenu)GameObject.FindObjectOfType(typeof(MenuControllerKeyAspectMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerKeyAspectMenu in the scene.");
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
