/*
 * Runs the location sharing page. Two switches store the broadcasting and receiving settings and
 * start or stop Pubnub work. Lists of friends, received and sent requests, and search results are
 * built from prefabs. Show wires the controls once and syncs the switches without firing their
 * handlers, then RefreshLists asks FPManager for all three server lists. Each reply destroys the
 * old rows and makes new ones. Row buttons call the Trigger and Handle methods, whose callbacks
 * show failures in the centre popup and rebuild the affected list. Every rebuild repositions the
 * tables in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Lists the signed-in user's friends (one row each, with the eye toggle for receiving), the
/// requests received and sent, and the results of a user search. The rows call back here; this page
/// talks to FPManager (Parse), PeopleManager and PubnubLocationSharingController.
/// </summary>
public class MenuControllerLocationSharingMenu : MenuController
{
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	public UIToggle toggleLocationBroadcasting;
	public UIToggle toggleLocationReceiving;

	/// <summary>
	/// Loading, not enabled and no-friends messages.
	/// </summary>
	public UILabel labelStatus;

	public UIInput inputSearch;

	public GameObject friendsContainerGO;
	public GameObject receivedRequestsContainerGO;
	public GameObject sentRequestsContainerGO;
	public GameObject searchResultsContainerGO;

	public GameObject friendListItemPrefab;
	public GameObject receivedRequestListItemPrefab;
	public GameObject sentRequestListItemPrefab;
	public GameObject searchResultListItemPrefab;

	public UITable outerTable;

	/// <summary>
	/// Only friend rows keep their controller, so status updates can find a row by user id; request
	/// and search rows are kept just as objects to destroy.
	/// </summary>
	List<ListItemControllerLocationSharingMenuExistingFriend> friendItems = new List<ListItemControllerLocationSharingMenuExistingFriend>();
	/// <summary>
	/// Holds received and sent request rows together, so one rebuild clears both kinds.
	/// </summary>
	List<GameObject> requestItems = new List<GameObject>();
	List<GameObject> searchResultItems = new List<GameObject>();

	/// <summary>
	/// Listeners are added on the first Show only; adding them on every showing would call each
	/// handler once per extra registration.
	/// </summary>
	bool isFirstShowingEver = true;

	/// <summary>
	/// Set while the switches are put to the stored settings, so their change events are ignored.
	/// </summary>
	bool settingToggles;

	protected static MenuControllerLocationSharingMenu _instance;

	public static MenuControllerLocationSharingMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerLocationSharingMenu)GameObject.FindObjectOfType(typeof(MenuControllerLocationSharingMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerLocationSharingMenu in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Hides the panel root at load; the null check lets the page start without one assigned.
	/// </summary>
	public override void Awake()
	{
		if (MainMenuPanelGO != null)
		{
			MainMenuPanelGO.SetActive(false);
		}
	}

	public override void Show()
	{
		base.Show();

		if (isFirstShowingEver)
		{
			if (buttonCloseMenu)
			{
				buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
			}
			if (buttonBackToPreviousMenu)
			{
				buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
			}
			if (toggleLocationBroadcasting)
			{
				toggleLocationBroadcasting.onChange.Add(new EventDelegate(this, "OnToggleLocationBroadcasting"));
			}
			if (toggleLocationReceiving)
			{
				toggleLocationReceiving.onChange.Add(new EventDelegate(this, "OnToggleLocationReceiving"));
			}
			if (inputSearch)
			{
				inputSearch.onSubmit.Add(new EventDelegate(this, "OnSearchSubmit"));
			}
			isFirstShowingEver = false;
		}

		// Raised around the two assignments because changing a UIToggle value raises onChange,
		// which would write the same setting back and restart Pubnub work.
		settingToggles = true;
		if (toggleLocationBroadcasting)
		{
			toggleLocationBroadcasting.value = UserSettings.LocationBroadcastingEnabled;
		}
		if (toggleLocationReceiving)
		{
			toggleLocationReceiving.value = UserSettings.LocationReceivingEnabled;
		}
		settingToggles = false;

		// Runs on every Show, so all lists are fetched again each time the page opens.
		RefreshLists();
	}

	/// <summary>
	/// Loads friends and requests from the server; the rows follow when each list arrives.
	/// </summary>
	public void RefreshLists()
	{
		// Without location sharing allowed or a signed-in user, only the not-enabled message shows
		// and existing rows are left as they were.
		if (!CurrentApplicationInfo.DynamicInfo.CanDoLocationSharing() || FPUserManager.Instance.CurrentUser == null)
		{
			SetStatus(LocalizationUtils.LocationSharingNotEnabled);
			return;
		}

		SetStatus(LocalizationUtils.LocationSharingLoadFriends);
		FPManager.Instance.GetFriends(OnFriendsListLoaded);
		// Both request lists share one callback that rebuilds received and sent rows together. The
		// rows are built once per reply, each time from whatever FPManager holds then.
		FPManager.Instance.GetReceivedFriendRequests(OnRequestsListLoaded);
		FPManager.Instance.GetSentFriendRequests(OnRequestsListLoaded);
	}

	void SetStatus(string text)
	{
		if (labelStatus)
		{
			labelStatus.text = text;
			// An empty text hides the label, so passing string.Empty clears the status.
			labelStatus.gameObject.SetActive(!string.IsNullOrEmpty(text));
		}
	}

	void OnFriendsListLoaded(bool isSuccessful, string message)
	{
		// On failure, the server message replaces the loading text and the current friend rows
		// stay.
		if (!isSuccessful)
		{
			SetStatus(message);
			return;
		}

		List<FPUser> friends = FPManager.Instance.GetFriendsList();
		if (PeopleManager.instance != null && PeopleManager.instance.People != null)
		{
			// Syncs the people on the map with the fetched friends first, because the rows built
			// next read their status from PeopleManager.
			PeopleManager.instance.BringPeopleListInSyncWithParseFriendsList(friends);
		}

		InitFriendItems(friends);
		// Shows the no-friends message for an empty list; otherwise the empty string hides the
		// status label.
		SetStatus(friends.Count == 0 ? LocalizationUtils.LocationSharingNoFriends : string.Empty);
	}

	void OnRequestsListLoaded(bool isSuccessful, string message)
	{
		// A failed request load changes nothing; the current rows stay.
		if (isSuccessful)
		{
			InitRequestItems();
		}
	}

	void InitFriendItems(List<FPUser> friends)
	{
		// Skips entries whose objects are already destroyed.
		foreach (ListItemControllerLocationSharingMenuExistingFriend item in friendItems)
		{
			if (item != null)
			{
				Destroy(item.gameObject);
			}
		}
		friendItems.Clear();

		// Old rows are already gone by this check, so a missing container or prefab leaves the
		// friends list empty.
		if (friendsContainerGO == null || friendListItemPrefab == null)
		{
			return;
		}

		for (int i = 0; i < friends.Count; i++)
		{
			FPUser friend = friends[i];
			GameObject go = NGUITools.AddChild(friendsContainerGO, friendListItemPrefab);
			// Numbered from 1: the third friend's row is named
			// Control_ListItem_LocationSharingFriend_3.
			go.name = "Control_ListItem_LocationSharingFriend_" + (i + 1);
			ListItemControllerLocationSharingMenuExistingFriend item = go.GetComponent<ListItemControllerLocationSharingMenuExistingFriend>();
			// The last argument is the friend's broadcasting status text, or empty when
			// PeopleManager has no matching person.
			item.InitMenuItems(friend, string.Empty, GetBroadcastInfo(friend));
			friendItems.Add(item);
		}

		StartCoroutine(UpdateLayoutInAFrame());
	}

	void InitRequestItems()
	{
		foreach (GameObject go in requestItems)
		{
			if (go != null)
			{
				Destroy(go);
			}
		}
		requestItems.Clear();

		if (receivedRequestsContainerGO != null && receivedRequestListItemPrefab != null)
		{
			foreach (FPUser user in FPManager.Instance.GetRecievedFriendRequestsList())
			{
				GameObject go = NGUITools.AddChild(receivedRequestsContainerGO, receivedRequestListItemPrefab);
				go.GetComponent<ListItemControllerLocationSharingReceivedFriendRequest>().InitMenuItems(user);
				requestItems.Add(go);
			}
		}

		if (sentRequestsContainerGO != null && sentRequestListItemPrefab != null)
		{
			foreach (FPUser user in FPManager.Instance.GetSentFriendRequestsList())
			{
				GameObject go = NGUITools.AddChild(sentRequestsContainerGO, sentRequestListItemPrefab);
				go.GetComponent<ListItemControllerLocationSharingSentFriendRequest>().InitMenuItems(user, string.Empty);
				requestItems.Add(go);
			}
		}

		StartCoroutine(UpdateLayoutInAFrame());
	}

	void InitSearchResultItems(List<FPUser> users)
	{
		foreach (GameObject go in searchResultItems)
		{
			if (go != null)
			{
				Destroy(go);
			}
		}
		searchResultItems.Clear();

		// A null result still clears the previous search rows.
		if (searchResultsContainerGO == null || searchResultListItemPrefab == null || users == null)
		{
			return;
		}

		FPUser me = FPUserManager.Instance.CurrentUser;
		foreach (FPUser user in users)
		{
			// Leaves the signed-in user out of their own search results, matched by Id.
			if (me != null && user.Id == me.Id)
			{
				continue;
			}
			GameObject go = NGUITools.AddChild(searchResultsContainerGO, searchResultListItemPrefab);
			go.GetComponent<ListItemControllerLocationSharingMenuSearchResultPotentialFriend>().InitMenuItems(user);
			searchResultItems.Add(go);
		}

		StartCoroutine(UpdateLayoutInAFrame());
	}

	IEnumerator UpdateLayoutInAFrame()
	{
		// Rows have no size until they have updated once.
		yield return null;
		yield return null;

		// Each section's table is repositioned before the outer table, so the outer layout uses
		// the sections' new heights.
		foreach (GameObject container in new GameObject[] { friendsContainerGO, receivedRequestsContainerGO, sentRequestsContainerGO, searchResultsContainerGO })
		{
			if (container != null)
			{
				UITable table = container.GetComponent<UITable>();
				if (table != null)
				{
					table.Reposition();
				}
			}
		}
		if (outerTable != null)
		{
			outerTable.Reposition();
		}
	}

	string GetBroadcastInfo(FPUser friend)
	{
		Person person;
		// Status comes from the Person stored under the friend's Id.
		if (PeopleManager.instance != null && PeopleManager.instance.People != null && PeopleManager.instance.People.TryGetValue(friend.Id, out person))
		{
			return person.broadcastingDisplayStatus;
		}
		return string.Empty;
	}

	/// <summary>
	/// A friend's location status changed (a location came in, or the marker faded): their row shows it.
	/// </summary>
	public void UpdateFriendStatusLabelOnLocationStatusUpdate(Person person)
	{
		if (person == null || person.fpUser == null)
		{
			return;
		}
		foreach (ListItemControllerLocationSharingMenuExistingFriend item in friendItems)
		{
			// Every row with a matching user id is updated, not just the first.
			if (item != null && item.fpUser != null && item.fpUser.Id == person.fpUser.Id)
			{
				item.UpdateBroadcastInfoLabel(person);
			}
		}
	}

	#region Switches and search

	public void OnToggleLocationBroadcasting()
	{
		if (settingToggles)
		{
			return;
		}
		// UIToggle.current is the toggle raising the event; when the handler is called some other
		// way, the assigned toggle's own value is read.
		bool on = UIToggle.current != null ? UIToggle.current.value : toggleLocationBroadcasting.value;
		// The setting is stored before the Pubnub step, so it persists even when no sharing
		// controller exists.
		UserSettings.LocationBroadcastingEnabled = on;

		PubnubLocationSharingController sharing = PubnubLocationSharingController.instance;
		if (sharing == null)
		{
			return;
		}
		if (on)
		{
			sharing.PrepPubnubForUser();
			sharing.SetPublishingPaused(false);
			sharing.TriggerCheckIfShouldPauseBroadcastWhenTheTimeComes();
		}
		else
		{
			// Turning off only cancels the listening check here; it does not call
			// SetPublishingPaused.
			sharing.CancelCheckingIfAnyoneListening();
		}
	}

	public void OnToggleLocationReceiving()
	{
		if (settingToggles)
		{
			return;
		}
		bool on = UIToggle.current != null ? UIToggle.current.value : toggleLocationReceiving.value;
		UserSettings.LocationReceivingEnabled = on;

		PubnubLocationSharingController sharing = PubnubLocationSharingController.instance;
		if (sharing == null)
		{
			return;
		}
		if (on)
		{
			sharing.PrepPubnubForUser();
			sharing.SubscribeToFriendsWeEnabledReceivingFor();
		}
		else
		{
			sharing.UnsubscribeReveivingFromAllFriends();
		}
	}

	public void OnSearchSubmit()
	{
		string text = inputSearch != null ? inputSearch.value : string.Empty;
		// Whitespace-only input is ignored; otherwise the trimmed text is sent, so " ski "
		// searches for "ski".
		if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
		{
			return;
		}
		FPManager.Instance.SearchForUser(text.Trim(), OnSearchResults);
	}

	void OnSearchResults(List<FPUser> users, bool isSuccessful, string message)
	{
		if (!isSuccessful)
		{
			// A failed search shows its message in the status label and keeps the earlier result
			// rows.
			SetStatus(message);
			return;
		}
		InitSearchResultItems(users);
	}

	#endregion

	#region Row actions

	/// <summary>
	/// The eye of a friend's row: receive (and show) their location, or stop.
	/// </summary>
	public void HandleEyeTogglePress(bool eyeValue, FPUser fpUser)
	{
		if (fpUser == null)
		{
			return;
		}
		// The marker and the Pubnub subscription both follow the eye value, each skipped when its
		// manager is absent.
		if (PeopleManager.instance != null && PeopleManager.instance.People != null)
		{
			PeopleManager.instance.ShowFriend(fpUser, eyeValue);
		}
		if (PubnubLocationSharingController.instance != null)
		{
			PubnubLocationSharingController.instance.SubscribeToFriend(fpUser, eyeValue);
		}
	}

	public void TriggerSendFriendRequest(FPUser fpUser)
	{
		FPManager.Instance.SendFriendRequest(fpUser, OnFriendRequestSent);
	}

	void OnFriendRequestSent(bool isSuccessful, string message)
	{
		if (!isSuccessful)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.LocationSharingTitle, message);
		}
		// The request rows are rebuilt even after a failure, from whatever FPManager currently
		// holds.
		InitRequestItems();
	}

	public void TriggerAcceptFriendRequest(FPUser fpUser)
	{
		FPManager.Instance.AcceptFriendRequest(fpUser.Id, OnFriendRequestAccepted);
	}

	void OnFriendRequestAccepted(bool isSuccessful, string message)
	{
		if (!isSuccessful)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.LocationSharingTitle, message);
		}
		// Accepting changes both the friends and the requests, so a full refresh runs instead of
		// only the request rebuild.
		RefreshLists();
	}

	public void TriggerRejectFriendRequest(FPUser fpUser)
	{
		FPManager.Instance.RejectFriendRequest(fpUser.Id, OnFriendRequestRejected);
	}

	void OnFriendRequestRejected(bool isSuccessful, string message)
	{
		if (!isSuccessful)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.LocationSharingTitle, message);
		}
		InitRequestItems();
	}

	/// <summary>
	/// Stops receiving from the friend, hides their marker and removes the friendship on the server.
	/// </summary>
	public void TriggerRemoveFriend(FPUser fpUser)
	{
		if (PubnubLocationSharingController.instance != null)
		{
			// Unsubscribing and removing the marker happen locally before the server call, so they
			// take effect even when the server removal fails.
			PubnubLocationSharingController.instance.SubscribeToFriend(fpUser, false);
		}
		if (PeopleManager.instance != null && PeopleManager.instance.People != null)
		{
			PeopleManager.instance.RemoveFriend(fpUser);
		}
		FPManager.Instance.RemoveFriend(fpUser.Id, OnFriendRemoved);
	}

	void OnFriendRemoved(bool isSuccessful, string message)
	{
		if (!isSuccessful)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.LocationSharingTitle, message);
		}
		// Friend rows are rebuilt from FPManager's current list without a new fetch, whether or
		// not the removal succeeded.
		InitFriendItems(FPManager.Instance.GetFriendsList());
	}

	#endregion
}
