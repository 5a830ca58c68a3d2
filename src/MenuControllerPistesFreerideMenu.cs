/*
 * Lists the map's off-pistes, one row each, in the chosen sort order; each row has a slider that
 * switches its piste on or off. Show builds the rows only while listBuilt is false, a new sort
 * order rebuilds them, and OnExitMap destroys them. Picking a row marks it, highlights its piste
 * and opens the details menu with a back button.
 */
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Rows are built once per sort order and kept until the map is left.
/// </summary>
public class MenuControllerPistesFreerideMenu : MenuController, SelectableListItem<PisteManagedObject>.SelectableList
{
	/// <summary>
	/// Name is the default, and it is also what GetSortedList falls back to.
	/// </summary>
	public enum SortOrder { Name, Orientation, Difficulty, Lift }

	[Header("PistesFreerideMenu")]
	public GameObject listItemsContainerGO;
	public GameObject listItemPrefab;
	public UITable listItemsContainerTable;
	public UILabel labelNoItems;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;
	public SortOrder sortOrder = SortOrder.Name;

	private List<ListItemControllerPistesFreerideMenu> listItems = new List<ListItemControllerPistesFreerideMenu>();
	/// <summary>
	/// True from the end of InitListItems until ClearListItems. Show rebuilds the rows only while
	/// it is false.
	/// </summary>
	private bool listBuilt;
	/// <summary>
	/// Kept across rebuilds, so a re-sorted list marks the same piste again.
	/// </summary>
	private PisteManagedObject selectedPiste;
	private bool isFirstShowingEver = true;

	protected static MenuControllerPistesFreerideMenu _instance;

	public static MenuControllerPistesFreerideMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerPistesFreerideMenu)GameObject.FindObjectOfType(typeof(MenuControllerPistesFreerideMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerPistesFreerideMenu in the scene.");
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
		if (!listBuilt)
			InitListItems();
	}

	List<PisteManagedObject> GetSortedList()
	{
		PisteManager manager = Terrascope.Instance.PisteManager;
		switch (sortOrder)
		{
		case SortOrder.Orientation: return manager.SortOffPistesByOrientation();
		case SortOrder.Difficulty: return manager.SortOffPistesByDifficulty();
		case SortOrder.Lift: return manager.SortOffPistesByLift();
		default: return manager.SortOffPistesByName();
		}
	}

	void ClearListItems()
	{
		foreach (ListItemControllerPistesFreerideMenu item in listItems)
		{
			// Unity makes destroyed objects compare equal to null, so rows already destroyed with
			// their scene are skipped.
			if (item != null)
				Destroy(item.gameObject);
		}
		listItems.Clear();
		listBuilt = false;
	}

	void InitListItems()
	{
		ClearListItems();
		List<PisteManagedObject> pistes = GetSortedList();
		for (int i = 0; i < pistes.Count; i++)
		{
			GameObject go = NGUITools.AddChild(listItemsContainerGO, listItemPrefab);
			// Names are numbered from 1, so the third row is Control_ListItem_FreeridePage_3.
			go.name = "Control_ListItem_FreeridePage_" + (i + 1);
			ListItemControllerPistesFreerideMenu item = go.GetComponent<ListItemControllerPistesFreerideMenu>();
			item.InitItem(this, pistes[i], pistes[i] == selectedPiste);
			if (item.sliderToggle)
			{
				// Copied to a local so that each lambda captures its own piste. A lambda that read
				// pistes[i] would read the shared loop counter after the loop had ended.
				PisteManagedObject piste = pistes[i];
				EventDelegate.Add(item.sliderToggle.onChange, () => piste.Enabled = item.sliderToggle.value);
			}
			listItems.Add(item);
		}
		listBuilt = true;
		if (labelNoItems)
			labelNoItems.gameObject.SetActive(listItems.Count == 0);
		// Destroy takes effect at the end of the frame, so the table is repositioned one frame
		// later, once the old rows are gone and the new ones are in place.
		StartCoroutine(UpdateLayoutInAFrame());
	}

	IEnumerator UpdateLayoutInAFrame()
	{
		yield return null;
		if (listItemsContainerTable)
			listItemsContainerTable.Reposition();
	}

	public void OnSortByName() { SetSortOrder(SortOrder.Name); }
	public void OnSortByOrientation() { SetSortOrder(SortOrder.Orientation); }
	public void OnSortByDifficulty() { SetSortOrder(SortOrder.Difficulty); }
	public void OnSortByLift() { SetSortOrder(SortOrder.Lift); }

	void SetSortOrder(SortOrder order)
	{
		// Picking the order already shown on a built list does nothing. A new order, or a list
		// that is not built, rebuilds the rows.
		if (order == sortOrder && listBuilt)
			return;
		sortOrder = order;
		InitListItems();
	}

	/// <summary>
	/// A row was picked: it is marked, highlighted on the map, and its details open.
	/// </summary>
	public void SelectListItem(PisteManagedObject piste)
	{
		// Stored even when null, so a null pick clears the mark on every row.
		selectedPiste = piste;
		foreach (ListItemControllerPistesFreerideMenu item in listItems)
		{
			if (item != null)
				item.SetSelected(item.managedObject == piste);
		}
		if (piste == null)
			return;

		// Wrapped in a proxy so the highlight and the details menu get the same interface that the
		// pistes menu passes them.
		IManagedObjectUIProxy proxy = new PisteManagedObjectProxy(piste);
		Terrascope.Instance.HighlightPisteWithoutPopUp(proxy);
		MenuControllerPisteDetailsMenu details = MenuControllerPisteDetailsMenu.instance;
		if (details != null)
		{
			details.SetDetails(proxy, true);
			UIMainController.instance.SwitchToMenu(details);
		}
	}

	/// <summary>
	/// The rows hold the map's routes, so they go with the map.
	/// </summary>
	public void OnExitMap()
	{
		// listBuilt is false after this, so the next Show builds rows for the new map, and no
		// piste is marked.
		ClearListItems();
		selectedPiste = null;
	}
}
