using System.Collections.Generic;
using System.Text;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Opened from the settings menu. Getting another map happens in the download scenes, so the
/// button leaves the map.
/// </summary>
public class MenuControllerMoreMaps : MenuController
{
	[Header("MoreMaps")]
	public UILabel labelAreas;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	private bool isFirstShowingEver = true;

	protected static MenuControllerMoreMaps _instance;

	public static MenuControllerMoreMaps instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerMoreMaps)GameObject.FindObjectOfType(typeof(MenuControllerMoreMaps));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerMoreMaps in the scene.");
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

	public override void Show()
	{
		base.Show();
		if (isFirstShowingEver)
		{
			if (buttonCloseMenu)
				buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
			if (buttonBackToPreviousMenu)
				buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
			isFirstShowingEver = false;
		}

		if (labelAreas)
		{
			StringBuilder sb = new StringBuilder();
			foreach (FPArea area in FPManager.Instance.GetNonDownloadedAreas(true))
			{
				if (sb.Length > 0)
					sb.Append('\n');
				sb.Append(string.IsNullOrEmpty(area.DisplayName) ? area.Name : area.DisplayName);
			}
			labelAreas.text = sb.ToString();
		}
	}

	/// <summary>
	/// Leaves this map for the area selection, where other maps are downloaded.
	/// </summary>
	public void OnButtonPressGetMoreMaps()
	{
		Hide();
		FMMapUIController.instance.ExitMap();
	}
}
