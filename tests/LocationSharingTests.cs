using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>
/// Location sharing: a friend invite sent and accepted through the server's functions, the friend seen moving on my map,
/// removed again; my location published while a friend listens.
/// </summary>
public class LocationSharingTests
{
	/// <summary>
	/// Ann opens the sample's map from the start with Ben in the Parse store, Ben's phone having sent her a friend invite
	/// (the server's SendFriendInvite). She opens the location sharing page from the main menu and accepts the invite on
	/// its row (AcceptFriendRequest): Ben gets a friend row on the page and a person on her map.
	/// </summary>
	static MenuControllerLocationSharingMenu AnnsMapWithBen(TestWorld world, out ParseUser ben)
	{
		MapApp.Start(world);
		ben = new ParseUser { Username = "ben", Password = "pw", Email = "ben@example.invalid" };
		ben["DisplayName"] = "Ben";
		ben["loginWfb"] = false;
		ben.SignUpAsync().Wait();
		ParseCloud.CallFunctionAsync<string>("SendFriendInvite", new Dictionary<string, object> { { "userToInvite", "ann@example.com" } }).Wait();
		ParseUser.LogInAsync("ann@example.com", "secret1").Wait();
		UserSettings.LocationBroadcastingEnabled = true;
		UserSettings.LocationReceivingEnabled = true;
		Assert.True(MapApp.Open());

		MapApp.OpenFromMenu("ButtonLocationSharing");
		var page = MenuControllerLocationSharingMenu.instance;
		ListItemControllerLocationSharingReceivedFriendRequest invite = null;
		Assert.True(MapApp.RunUntil(() => (invite = page.receivedRequestsContainerGO.GetComponentInChildren<ListItemControllerLocationSharingReceivedFriendRequest>()) != null));
		Host.User.Click(invite.transform.Find("ButtonPressAccept").gameObject);
		string benId = ben.ObjectId;
		Assert.True(MapApp.RunUntil(() => page.friendsContainerGO.GetComponentInChildren<ListItemControllerLocationSharingMenuExistingFriend>() != null
			&& PeopleManager.instance.People.ContainsKey(benId)));
		return page;
	}

	/// <summary>The e-mails of the user's friends in the store.</summary>
	static string[] Friends(ParseUser user)
	{
		return user.GetRelation<ParseUser>("friends").Query.FindAsync().Result.Select(u => u.Email).ToArray();
	}

	static WorldLocation At(float x, float z)
	{
		var w = CoordinateGeometry.ModelToWorld(new Vector3(x, 0f, z));
		return new WorldLocation((float)w.Latitude, (float)w.Longitude);
	}

	static bool MarkerAt(Person person, float x, float z)
	{
		if (person.personMarker == null) return false;
		Vector3 p = person.personMarker.transform.position;
		return Mathf.Abs(p.x - x) < 2f && Mathf.Abs(p.z - z) < 2f;
	}

	/// <summary>
	/// The friend accepted on the page is a friend of both in the store. Receiving from him switched on with the eye on his
	/// row, what his phone publishes moves his marker on my map. The trash can on his row, confirmed, ends the friendship
	/// on both sides; leaving the map then goes back to the area list.
	/// </summary>
	[Fact]
	public void AnAcceptedFriendIsSeenMovingAndCanBeRemoved()
	{
		using (var world = new TestWorld())
		{
			ParseUser ben;
			var page = AnnsMapWithBen(world, out ben);
			var ann = ParseUser.CurrentUser;
			Assert.Equal(new[] { "ben@example.invalid" }, Friends(ann));
			Assert.Equal(new[] { "ann@example.com" }, Friends(ben));
			Assert.Empty(ann.GetRelation<ParseUser>("recievedInvites").Query.FindAsync().Result);
			var row = page.friendsContainerGO.GetComponentInChildren<ListItemControllerLocationSharingMenuExistingFriend>();
			Assert.Equal("BEN", row.labelUsername.text);

			Engine.Run(1.1f, 0.1f);
			row.eyeToggle.value = true;
			Assert.Same(PubnubLocationSharingController.instance.pubnubExampleFM, PubnubExampleFM.instance);
			var bensPhone = new GameObject("BensPhone").AddComponent<PubnubExampleFM>();
			bensPhone.InitPubnub(ben.ObjectId);
			var benOnMap = PeopleManager.instance.People[ben.ObjectId];
			bensPhone.PublishLocation(At(1500f, 1500f));
			Assert.True(MapApp.RunUntil(() => MarkerAt(benOnMap, 1500f, 1500f)));
			Assert.Equal("Person_Ben", benOnMap.personMarker.name);
			bensPhone.PublishLocation(At(1800f, 1200f));
			Assert.True(MapApp.RunUntil(() => MarkerAt(benOnMap, 1800f, 1200f)));
			Assert.Equal("broadcasting", benOnMap.broadcastingDisplayStatus);

			Host.User.Click(row.transform.Find("ButtonPressDeleteTrashCan").gameObject);
			MenuControllerOptionsDialogPopup.instance.buttonConfirm.SendMessage("OnClick");
			Assert.True(MapApp.RunUntil(() => Friends(ann).Length == 0 && Friends(ben).Length == 0));

			FMMapUIController.instance.ExitMap();
			Assert.True(MapApp.RunUntil(() => Object.FindObjectOfType<MenuControllerStartupResortSelection>() != null
				&& Object.FindObjectOfType<MenuControllerStartupResortSelection>().IsShowing()));
		}
	}

	[Fact]
	public void MyLocationGoesOutEveryFiveSecondsWhileAFriendListensAndPausesWhenNobodyDoes()
	{
		using (var world = new TestWorld())
		{
			ParseUser ben;
			var page = AnnsMapWithBen(world, out ben);
			string annId = ParseUser.CurrentUser.ObjectId;
			page.toggleLocationBroadcasting.value = false;
			UserSettings.GPSEnabled = true;
			var fix = At(1500f, 1500f);
			Input.location.SetFix(fix.Latitude, fix.Longitude, 2000f, 5f);

			// Ben's phone listens on Ann's channel.
			var heard = new List<object>();
			var bensPhone = new PubNubMessaging.Core.Pubnub("demo", "demo");
			bensPhone.Subscribe<object>(annId, m => heard.Add(m), null, null);

			// Ann switches broadcasting on: her position goes out at once, then every 5 s.
			page.toggleLocationBroadcasting.value = true;
			var sharing = PubnubLocationSharingController.instance;
			Engine.Run(11f, 0.1f);
			Assert.Equal(3, heard.Count);

			// The check after a minute finds Ben listening; then he leaves, and the next one pauses publishing.
			Engine.Run(50f, 0.25f);
			Assert.True(sharing.IsPublishingRightNow());
			bensPhone.EndPendingRequests();
			Engine.Run(61f, 0.25f);
			Assert.False(sharing.IsPublishingRightNow());
			// A paused broadcast looks again after 90 s.
			bensPhone.Subscribe<object>(annId, m => heard.Add(m), null, null);
			int before = heard.Count;
			Engine.Run(91f, 0.25f);
			Assert.True(sharing.IsPublishingRightNow());
			Assert.True(heard.Count > before);
		}
	}
}
