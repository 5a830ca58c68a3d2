/*
 * Runs the freeride checklist panel. It starts hidden and its close button hides it. Each Show
 * unticks every assigned toggle, so the list opens empty every time whatever was ticked before.
 */
using UnityEngine;

/// <summary>
/// A list of toggles the user ticks; closing clears them for the next showing.
/// </summary>
public class MenuControllerFreerideChecklist : MenuController
{
	[Header("FreerideChecklist")]
	public UIButton buttonCloseMenu;
	public UIToggle[] checklistToggles;

	protected static MenuControllerFreerideChecklist _instance;

	public static MenuControllerFreerideChecklist instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerFreerideChecklist)GameObject.FindObjectOfType(typeof(MenuControllerFreerideChecklist));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerFreerideChecklist in the scene.");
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
	/// Clearing happens on each showing rather than on close, so ticks from an earlier visit never
	/// carry over; unassigned slots in the array are skipped.
	/// </summary>
	public override void Show()
	{
		base.Show();
		if (checklistToggles != null)
		{
			foreach (UIToggle t in checklistToggles)
			{
				if (t)
					t.value = false;
			}
		}
	}
}
