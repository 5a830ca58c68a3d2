// Location sharing in the map scenes: the PubNub client and its controller in the map, the sharing page with its rows in the map UI.
using UnityEngine;

namespace Host
{
	public static class SceneSharing
	{
		/// <summary>The map scene's PubNub client and the controller that publishes and subscribes through it.</summary>
		public static GameObject Map()
		{
			var root = Make.Go("LocationSharing");
			var pubnub = root.AddComponent<PubnubExampleFM>();
			root.AddComponent<PubnubLocationSharingController>().pubnubExampleFM = pubnub;
			return root;
		}

		/// <summary>
		/// The location sharing page (switches, user search, friends, received and sent requests, each row a prefab with
		/// its buttons), the dialog that confirms removing a friend, and the main menu's button that opens the page.
		/// Called by SceneMap.BuildUI once the pages are made, before they get their sliding parts.
		/// </summary>
		public static void UI(GameObject ui, FMMapUIController fm)
		{
			var page = Make.Menu<MenuControllerLocationSharingMenu>(ui, "LocationSharingMenu");
			page.inputSearch = Make.Input(Make.Content(page), "InputSearch");
			page.friendListItemPrefab = Row<ListItemControllerLocationSharingMenuExistingFriend>("Friend", "HandleButtonPressDeleteTrashCan");
			page.receivedRequestListItemPrefab = Row<ListItemControllerLocationSharingReceivedFriendRequest>("ReceivedRequest", "HandleButtonPressAccept", "HandlerButtonPressReject");
			page.sentRequestListItemPrefab = Row<ListItemControllerLocationSharingSentFriendRequest>("SentRequest");
			page.searchResultListItemPrefab = Row<ListItemControllerLocationSharingMenuSearchResultPotentialFriend>("SearchResult", "HandleButtonPressSendFriendRequest");
			Make.Wire(page, 0);

			var dialog = Make.Menu<MenuControllerOptionsDialogPopup>(ui, "OptionsDialogPopup");
			Make.Wire(dialog, 0);
			Make.OnClick(dialog.buttonCancel, dialog, "OnButtonPressCancel");
			Make.OnClick(dialog.buttonConfirm, dialog, "OnButtonPressConfirm");

			var main = fm.menuControllerMapMainMenu;
			Make.Button(Make.Content(main), "ButtonLocationSharing").onClick.Add(new EventDelegate(main, "OnButtonLocationSharing"));
		}

		/// <summary>A row prefab: the controller on a widget, its inspector references made as children, a button per handler (named for it).</summary>
		static GameObject Row<T>(string name, params string[] handlers) where T : MonoBehaviour
		{
			return Prefabs.Asset("Host/ListItem_LocationSharing" + name, () =>
			{
				var go = Make.Go("ListItem_LocationSharing" + name);
				go.AddComponent<UIWidget>().SetDimensions(600, 100);
				var row = go.AddComponent<T>();
				Make.Wire(row, 0);
				foreach (string handler in handlers)
					Make.Button(go, handler.Replace("Handler", "").Replace("Handle", "")).onClick.Add(new EventDelegate(row, handler));
				return go;
			});
		}
	}
}
