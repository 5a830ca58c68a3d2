/*
 * Fills one shared key panel with a zone's name and colour and then shows it. The panel starts
 * hidden and its close button hides it, so every single-colour zone reuses the same panel.
 */
using UnityEngine;

/// <summary>
/// One panel serves every zone drawn in a single colour; ShowWithLabelAndColor fills it.
/// </summary>
public class MenuControllerKeyZoneColorMenu : MenuController
{
	[Header("KeyZoneColorMenu")]
	public UIButton buttonCloseMenu;
	public UILabel labelZoneName;
	public UISprite colorSprite;

	protected static MenuControllerKeyZoneColorMenu _instance;

	public static MenuControllerKeyZoneColorMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerKeyZoneColorMenu)GameObject.FindObjectOfType(typeof(MenuControllerKeyZoneColorMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerKeyZoneColorMenu in the scene.");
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

	/// <summary>
	/// Sets the label and tint before Show, so the panel never opens with the previous zone's text
	/// or colour. A missing label or sprite is skipped, and the panel is still shown.
	/// </summary>
	public void ShowWithLabelAndColor(string label, Color color)
	{
		if (labelZoneName)
			labelZoneName.text = label;
		if (colorSprite)
			colorSprite.color = color;
		Show();
	}
}
