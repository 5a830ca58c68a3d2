/*
 * Lists TrackManager's tracks as rows made from listItemPrefab, and rebuilds them on every Show.
 * Each row's slider turns its track on or off on the map. Selecting a row opens
 * MenuControllerTrackDetailsMenu, with this menu as the previous menu. The old rows are destroyed
 * and new ones made in one pass, and the table is repositioned one frame later.
 */
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Rows are rebuilt on every Show from TrackManager, so a track saved from the recording menu
/// appears the next time the list opens.
/// </summary>
public class MenuControllerTracksMenu : MenuController
{
	[Header("TracksMenu")]
	public GameObject listItemsContainerGO;
	public GameObject listItemPrefab;
	public UITable listItemsContainerTable;
	public UILabel labelNoItems;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	private List<ListItemControllerTrackMenu> listItems = new List<ListItemControllerTrackMenu>();
	private bool isFirstShowingEver = true;

	protected static MenuControllerTracksMenu _instance;

	public static MenuControllerTracksMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerTracksMenu)GameObject.FindObjectOfType(typeof(MenuControllerTracksMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerTracksMenu in the scene.");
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
		// The close and back handlers are added only on the first Show, since adding them on every
		// Show would stack duplicate delegates on each button.
		if (isFirstShowingEver)
		{
			if (buttonCloseMenu)
				buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
			if (buttonBackToPreviousMenu)
				buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
			isFirstShowingEver = false;
		}
		InitListItems();
	}

	void ClearListItems()
	{
		foreach (ListItemControllerTrackMenu item in listItems)
		{
			if (item != null)
				Destroy(item.gameObject);
		}
		listItems.Clear();
	}

	/// <summary>
	/// The track being recorded comes first, then the saved tracks.
	/// </summary>
	void InitListItems()
	{
		ClearListItems();
		// Without a TrackManager or its tracks, the list stays empty and labelNoItems shows.
		List<TrackManagedObject> tracks = Terrascope.Instance != null && Terrascope.Instance.TrackManager != null && Terrascope.Instance.TrackManager.ManagedTracks != null
			? Terrascope.Instance.TrackManager.GetAllTracks()
			: new List<TrackManagedObject>();

		for (int i = 0; i < tracks.Count; i++)
		{
			TrackManagedObject track = tracks[i];
			// A live track with fewer than two points has no statistics yet.
			if (track.Track.Points.Count < 2)
				continue;

			GameObject go = NGUITools.AddChild(listItemsContainerGO, listItemPrefab);
			go.name = "Control_ListItem_TracksPage_" + (i + 1);
			ListItemControllerTrackMenu item = go.GetComponent<ListItemControllerTrackMenu>();
			// Index and name follow the position in tracks, skipped tracks included: with a
			// one-point live track first and one saved track, the saved row gets index 1 and name
			// suffix 2.
			item.listItemIndex = i;
			item.InitItem(track);
			if (item.sliderToggle)
			{
				// track and item are declared inside the loop, so each lambda captures its own
				// row's values.
				EventDelegate.Add(item.sliderToggle.onChange, () => track.Enabled = item.sliderToggle.value);
			}
			if (item.listItemToggle)
			{
				EventDelegate.Add(item.listItemToggle.onChange, () =>
				{
					// onChange also fires when the toggle turns off, and only a switch to on opens
					// the details.
					if (item.listItemToggle.value)
						OpenTrackDetails(track);
				});
			}
			listItems.Add(item);
		}

		if (labelNoItems)
			labelNoItems.gameObject.SetActive(listItems.Count == 0);

		// Destroy takes effect at the end of the frame, so the layout waits one frame until the
		// old rows are gone.
		StartCoroutine(UpdateLayoutInAFrame());
	}

	IEnumerator UpdateLayoutInAFrame()
	{
		yield return null;
		if (listItemsContainerTable)
			listItemsContainerTable.Reposition();
	}

	/// <summary>
	/// Opens the details of a row's track, with a way back to this list.
	/// </summary>
	public void OpenTrackDetails(TrackManagedObject track)
	{
		MenuControllerTrackDetailsMenu details = MenuControllerTrackDetailsMenu.instance;
		if (details == null)
			return;
		details.initMenuData(track, this);
		UIMainController.instance.SwitchToMenu(details);
		details.SetButtonBackToPreviousMenuVisible(true);
	}
}
