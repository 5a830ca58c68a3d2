/*
 * Drives a hotspots menu that starts hidden, connects its close and back buttons when it starts,
 * and turns its main panel on and off in Show and Hide. Going back slides the previous menu in on
 * phones and swaps it in at once on other devices. A static property finds the scene's instance
 * lazily so other code can reach it.
 */
using System;
using UnityEngine;

[Serializable]
public class MenuControllerAvalancheHotspotsMenu : MenuController
{

	public MenuController menuControllerRootParentMenu;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;
	
	
	protected static MenuControllerAvalancheHotspotsMenu _instance;
	
	/// <summary>
	/// Does not call base.Awake, so this only hides the panel at load.
	/// </summary>
	public override void Awake()
	{
		MainMenuPanelGO.SetActive(false);
	}
	
	public void Start()
	{
		// The UnityEngine.Object bool check skips buttons that are unassigned or destroyed.
		if (buttonCloseMenu)
		{
			// NGUI's EventDelegate holds the method by its name string and looks it up on this
			// object when the button fires.
			buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
		}
		
		if (buttonBackToPreviousMenu)
		{
			buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
		}
	}
	
	public override void Show()
    {
        base.Show();
		MainMenuPanelGO.SetActive(true);
		DeselectListItems();
    }


	public override void Hide()
    {
		base.Hide();
        MainMenuPanelGO.SetActive(false);
    }
	
	public void HideRootParent ()
	{
		menuControllerRootParentMenu.Hide();
	}

	/// <summary>
	/// Phones get an animated slide, with the previous menu entering from the left while this one
	/// leaves to the right; other devices switch without animation.
	/// </summary>
	public void GoBackToPreviousMenu()
	{
		if (DisplayManager.instance.Device == DisplayManager.DeviceType.Phone)
        {
            menuControllerPreviousMenu.ScrollInFromLeft(true);
            ScrollOutToRight();
        }
        else
            
            {
                // tablet navigation here
                menuControllerPreviousMenu.Show();
                Hide();
            }
	}

	void DeselectListItems()
	{
	}
	
	
	public static MenuControllerAvalancheHotspotsMenu instance
	{
		get
		{
			// The lookup runs only while the cached reference is null, and it is retried on each
			// access until an instance exists.
			if(_instance == null)
			{
				_instance = (MenuControllerAvalancheHotspotsMenu)GameObject.FindObjectOfType(typeof(MenuControllerAvalancheHotspotsMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerAvalancheHotspotsMenu in the scene.");
				}
			}
			
			return _instance;
		}
	}
}
