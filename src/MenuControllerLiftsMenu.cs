/*
 * Shows the resort's lifts sorted by name and remembers the picked lift across showings. Show
 * builds the sorted copy on first use. It has the generator rebuild its rows from that copy and
 * reselects the remembered lift. SelectListItem stores picks reported by the rows, and OnExitMap
 * drops both the copy and the pick.
 */
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// The sorted list is made once per map and dropped when the map is left.
/// </summary>
public class MenuControllerLiftsMenu : MenuController, SelectableListItem<LiftManagedObject>.SelectableList
{
	[Header("LiftsMenu")]
	public LiftListGenerator listGenerator;
	public UILabel labelNoItems;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	/// <summary>
	/// Copy of the lift manager's list sorted by name. It is null until the first Show after
	/// loading or after OnExitMap.
	/// </summary>
	private List<LiftManagedObject> cachedLifts;
	private LiftManagedObject selectedLift;
	/// <summary>
	/// Handlers are wired in the first Show rather than Start, and only once, so clicks do not
	/// stack duplicate callbacks.
	/// </summary>
	private bool isFirstShowingEver = true;

	protected static MenuControllerLiftsMenu _instance;

	public static MenuControllerLiftsMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerLiftsMenu)GameObject.FindObjectOfType(typeof(MenuControllerLiftsMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerLiftsMenu in the scene.");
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

		if (cachedLifts == null)
		{
			cachedLifts = new List<LiftManagedObject>(Terrascope.Instance.LiftManager.Lifts);
			// Ordinal and case-insensitive: for "chair 2" and "Chair 10", the text matches up to
			// '1' against '2', so "Chair 10" sorts first.
			cachedLifts.Sort((a, b) => string.Compare(a.Content.Name, b.Content.Name, System.StringComparison.OrdinalIgnoreCase));
		}

		listGenerator.owner = this;
		listGenerator.Generate(cachedLifts);
		// Reapplies the remembered pick to the freshly generated rows, which would otherwise show
		// no selection.
		listGenerator.SetSelectedItem(selectedLift);
		if (labelNoItems)
			labelNoItems.gameObject.SetActive(cachedLifts.Count == 0);
	}

	/// <summary>
	/// Rows toggle: a second click on the picked row reports null and clears the pick.
	/// </summary>
	public void SelectListItem(LiftManagedObject lift)
	{
		selectedLift = lift;
		listGenerator.SetSelectedItem(lift);
	}

	public void OnExitMap()
	{
		// Clearing the cache forces the next Show to read and sort the new map's lifts.
		cachedLifts = null;
		selectedLift = null;
	}
}
