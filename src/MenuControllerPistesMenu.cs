using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// The list goes through an IManagerUIProxy, so pistes and routes share one list, one filter row
/// and one row prefab. Picking a row highlights it on the map and opens its details.
/// </summary>
public class MenuControllerPistesMenu : MenuController, SelectableListItem<IManagedObjectUIProxy>.SelectableList
{
	[Header("PistesMenu")]
	public PisteRouteListGenerator listGenerator;
	public PisteFiltersGenerator filtersGenerator;
	public UIInput searchInput;
	public UILabel labelNoItems;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	private IManagerUIProxy manager;
	private IManagedObjectUIProxy selectedItem;
	private string searchTerm;
	private bool isFirstShowingEver = true;

	protected static MenuControllerPistesMenu _instance;

	public static MenuControllerPistesMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerPistesMenu)GameObject.FindObjectOfType(typeof(MenuControllerPistesMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerPistesMenu in the scene.");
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

	/// <summary>
	/// Summer maps that have routes list routes; every other map lists its pistes.
	/// </summary>
	IManagerUIProxy GetManager()
	{
		Terrascope t = Terrascope.Instance;
		if (CurrentApplicationInfo.IsSummer && t.RouteManager != null && t.RouteManager.Items != null && t.RouteManager.Items.Count > 0)
		{
			return new RouteManagerUIProxy(t.RouteManager);
		}
		return new PisteManagerUIProxy(t.PisteManager);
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

		bool managerChanged = manager == null;
		if (managerChanged)
		{
			manager = GetManager();
		}
		if (filtersGenerator)
		{
			filtersGenerator.Generate(manager, managerChanged);
		}
		RefreshList();
	}

	/// <summary>
	/// Rebuilds the list from the saved filters and the search term.
	/// </summary>
	public void RefreshList()
	{
		if (manager == null)
			return;

		List<int> filters = new List<int>();
		foreach (ConfigColor cc in manager.GetConfigColors())
		{
			if (UserSettings.GetFilterEnabled(cc.type))
				filters.Add(cc.type);
		}

		List<IManagedObjectUIProxy> items = manager.FilteredItems(filters, UserSettings.LovedItFilter, UserSettings.DoneItFilter, null, searchTerm);

		// The selection is kept only while its item is still listed.
		if (selectedItem != null && !items.Exists(i => i.Id == selectedItem.Id))
			selectedItem = null;

		listGenerator.owner = this;
		listGenerator.SetManager(manager);
		listGenerator.Generate(items);
		listGenerator.SetSelectedItem(selectedItem);

		if (labelNoItems)
			labelNoItems.gameObject.SetActive(items.Count == 0);
	}

	/// <summary>
	/// onChange handler of every filter button: a grade filter, the loved-it filter or the done-it
	/// filter. The choice is saved and the list rebuilt.
	/// </summary>
	public void OnFilterChanged()
	{
		UIToggle toggle = UIToggle.current;
		if (toggle == null)
			return;

		PisteFilter filter = toggle.GetComponent<PisteFilter>();
		if (filtersGenerator && toggle.gameObject == filtersGenerator.filterDoneIt)
			UserSettings.DoneItFilter = toggle.value;
		else if ((filtersGenerator && toggle.gameObject == filtersGenerator.filterLovedIt) || (filter && filter.isLovedItFilter))
			UserSettings.LovedItFilter = toggle.value;
		else if (filter)
			UserSettings.SetFilterEnabled(filter.type, toggle.value);
		else
			return;

		if (IsShowing())
			RefreshList();
	}

	/// <summary>
	/// onChange handler of the search field; an empty field lists everything.
	/// </summary>
	public void OnSearchChanged()
	{
		string text = searchInput ? searchInput.value : null;
		searchTerm = string.IsNullOrEmpty(text) ? null : text;
		RefreshList();
	}

	/// <summary>
	/// onChange handler of a row's eye switch: shows or hides that item on the map.
	/// </summary>
	public void OnRowEnabledChanged()
	{
		UIToggle toggle = UIToggle.current;
		if (toggle == null)
			return;
		ListItemControllerPistesMenu row = NGUITools.FindInParents<ListItemControllerPistesMenu>(toggle.gameObject);
		if (row != null && row.managedObject != null)
			row.managedObject.Enabled = toggle.value;
	}

	/// <summary>
	/// A row was picked: it is marked, highlighted on the map, and its details open.
	/// </summary>
	public void SelectListItem(IManagedObjectUIProxy item)
	{
		selectedItem = item;
		listGenerator.SetSelectedItem(item);
		if (item == null)
			return;

		Terrascope.Instance.HighlightPisteWithoutPopUp(item);

		MenuControllerPisteDetailsMenu details = MenuControllerPisteDetailsMenu.instance;
		if (details != null)
		{
			details.SetDetails(item, true);
			UIMainController.instance.SwitchToMenu(details);
		}
	}
}
