/*
 * Lists every place whose symbol type SymbolPopUp reports as having listed places, sorted by name,
 * and rebuilds the rows on each Show. HandleRestaurantMenuItemToggleOnPress turns the other rows'
 * toggles off, highlights the chosen place and opens the detail menu for it.
 */
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// One row per listed place, by name. A row's toggle switching on opens that place's details.
/// </summary>
public class MenuControllerRestaurantCafeBarMenu : MenuController
{
	[Header("RestaurantCafeBarMenu")]
	public GameObject listItemsContainerGO;
	public GameObject listItemPrefab;
	public UITable listItemsContainerTable;
	public UILabel labelNoItems;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	/// <summary>
	/// Rows of the last build. All of them are destroyed and replaced on every Show.
	/// </summary>
	private List<ListItemControllerRestaurantCafeBarMenu> listItems = new List<ListItemControllerRestaurantCafeBarMenu>();
	private bool isFirstShowingEver = true;

	protected static MenuControllerRestaurantCafeBarMenu _instance;

	public static MenuControllerRestaurantCafeBarMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerRestaurantCafeBarMenu)GameObject.FindObjectOfType(typeof(MenuControllerRestaurantCafeBarMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerRestaurantCafeBarMenu in the scene.");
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
		// Rebuilt on every showing, so the list follows the symbols the map holds at that moment.
		InitListItems();
	}

	void InitListItems()
	{
		foreach (ListItemControllerRestaurantCafeBarMenu item in listItems)
		{
			if (item != null)
				Destroy(item.gameObject);
		}
		listItems.Clear();

		List<SymbolType> types = new List<SymbolType>();
		// Each SymbolType value is checked, and types without listed places are left out of the
		// query.
		foreach (SymbolType type in System.Enum.GetValues(typeof(SymbolType)))
		{
			if (SymbolPopUp.HasListedPlaces(type))
				types.Add(type);
		}
		List<SymbolManagedObject> places = Terrascope.Instance.SymbolManager.GetAllSymbolsOfTypes(types);
		// Case-insensitive ordinal order: bistro, Alm and Café come out as Alm, bistro, Café.
		// Names that differ only in case may come in either order, since List.Sort is not stable.
		places.Sort((a, b) => string.Compare(a.Content.Name, b.Content.Name, System.StringComparison.OrdinalIgnoreCase));

		for (int i = 0; i < places.Count; i++)
		{
			GameObject go = NGUITools.AddChild(listItemsContainerGO, listItemPrefab);
			go.name = "Control_ListItem_RestaurantsPage_" + (i + 1);
			ListItemControllerRestaurantCafeBarMenu item = go.GetComponent<ListItemControllerRestaurantCafeBarMenu>();
			// listItemIndex is the 0-based position in the sorted list, while the object name
			// counts from 1.
			item.listItemIndex = i;
			item.InitItem(places[i]);
			listItems.Add(item);
		}

		if (labelNoItems)
			labelNoItems.gameObject.SetActive(listItems.Count == 0);
		// Repositioned a frame later, after Destroy has removed the old rows.
		StartCoroutine(UpdateLayoutInAFrame());
	}

	IEnumerator UpdateLayoutInAFrame()
	{
		yield return null;
		if (listItemsContainerTable)
			listItemsContainerTable.Reposition();
	}

	/// <summary>
	/// A row switched on: its place is highlighted and its details open, with a way back here.
	/// </summary>
	public void HandleRestaurantMenuItemToggleOnPress(ListItemControllerRestaurantCafeBarMenu item)
	{
		if (item == null || item.myManagedObject == null)
			return;
		foreach (ListItemControllerRestaurantCafeBarMenu other in listItems)
		{
			// Only the pressed row keeps its toggle, so no other row shows as chosen.
			if (other != null && other != item)
				other.listItemToggle.value = false;
		}

		Terrascope.Instance.HighlightSymbolWithoutPopUp(item.myManagedObject);

		MenuControllerRestaurantDetailMenu details = MenuControllerRestaurantDetailMenu.instance;
		if (details == null)
			return;
		details.initMenuData(item.myManagedObject);
		UIMainController.instance.SwitchToMenu(details);
		// The back button is shown because the detail menu was reached from this list.
		details.SetButtonBackToPreviousMenuVisible(true);
	}
}
