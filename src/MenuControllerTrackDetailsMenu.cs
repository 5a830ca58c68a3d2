using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Filled by initMenuData before it is shown, from the track pop-up or the tracks list.
/// </summary>
public class MenuControllerTrackDetailsMenu : MenuController
{
	[Header("TrackDetailsMenu")]
	public UILabel labelName;
	public UILabel labelDate;
	public UILabel labelTime;
	public TrackInfoLabels trackInfoLabels;
	public UIToggle toggleShowOnMap;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	private TrackManagedObject managedTrack;
	private bool isFirstShowingEver = true;

	protected static MenuControllerTrackDetailsMenu _instance;

	public static MenuControllerTrackDetailsMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerTrackDetailsMenu)GameObject.FindObjectOfType(typeof(MenuControllerTrackDetailsMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerTrackDetailsMenu in the scene.");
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
	/// Sets the track shown; previousMenu (null from the pop-up) is where the back button goes.
	/// </summary>
	public void initMenuData(TrackManagedObject track, MenuController previousMenu)
	{
		managedTrack = track;
		menuControllerPreviousMenu = previousMenu;
		if (track == null)
			return;

		TrackData data = track.Track;
		if (labelName)
			labelName.text = data.Name.ToUpper();
		if (labelDate)
			labelDate.text = data.Display_StartDate;
		if (labelTime)
			labelTime.text = data.Display_StartTime;
		if (trackInfoLabels && data.Points.Count > 1)
			trackInfoLabels.SetLabels(data);
		if (toggleShowOnMap)
			toggleShowOnMap.value = track.Enabled;
	}

	public void SetButtonBackToPreviousMenuVisible(bool visible)
	{
		if (buttonBackToPreviousMenu)
			buttonBackToPreviousMenu.gameObject.SetActive(visible);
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
		UIMainController.instance.SetCurrentPage(this);
	}

	public void OnToggleShowOnMap()
	{
		if (managedTrack != null && toggleShowOnMap)
			managedTrack.Enabled = toggleShowOnMap.value;
	}

	/// <summary>
	/// Closes the menu and frames the track on the map.
	/// </summary>
	public void OnButtonPressLocation()
	{
		if (managedTrack == null)
			return;
		managedTrack.Enabled = true;
		Hide();
		managedTrack.SnapToStandardView();
	}

	/// <summary>
	/// Closes the menu and shows the track's elevation profile.
	/// </summary>
	public void OnButtonPressProfile()
	{
		if (managedTrack == null)
			return;
		managedTrack.Enabled = true;
		Hide();
		Terrascope.Instance.ProfileManager.DisplayProfile(managedTrack);
	}

	/// <summary>
	/// Deletes a saved track (the one being recorded is discarded from the recording menu).
	/// </summary>
	public void OnButtonPressDelete()
	{
		if (managedTrack == null || managedTrack.Track.Id == 0)
			return;
		Terrascope.Instance.TrackManager.DeleteTrack(managedTrack.Track.Id);
		managedTrack = null;
		GoBackToPreviousMenu();
	}
}
