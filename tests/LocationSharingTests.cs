using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using Host;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>Location sharing: a friend publishes their location over PubNub and their marker moves on my map.</summary>
public class LocationSharingTests
{
	/// <summary>
	/// Anna and Ben in the Parse store, friends, Ben signed in; Ben's map scene with his own GPS marker, the
	/// PubNub client and sharing controller, and the location sharing page with its friend row.
	/// </summary>
	static MenuControllerLocationSharingMenu BensMap(TestWorld world, out ParseUser anna)
	{
		ParseUser ben;
		return BensMap(world, out anna, out ben);
	}

	static MenuControllerLocationSharingMenu BensMap(TestWorld world, out ParseUser anna, out ParseUser ben)
	{
		anna = new ParseUser { Username = "anna", Password = "pw", Email = "anna@example.invalid" };
		anna["DisplayName"] = "Anna";
		anna["loginWfb"] = false;
		anna.SignUpAsync().Wait();
		ben = new ParseUser { Username = "ben", Password = "pw", Email = "ben@example.invalid" };
		ben["DisplayName"] = "Ben";
		ben["loginWfb"] = false;
		ben.SignUpAsync().Wait();
		ben.GetRelation<ParseUser>("friends").Add(anna);
		ben.SaveAsync().Wait();
		UserSettings.LocationBroadcastingEnabled = true;
		UserSettings.LocationReceivingEnabled = true;

		MenuControllerLocationSharingMenu menu = null;
		MapScene.Load(world, () =>
		{
			var managers = new GameObject("Managers");
			managers.AddComponent<FPManager>().cacheObject = new FPCacheObject();
			managers.AddComponent<FPUserManager>();
			managers.AddComponent<DisplayManager>();
			managers.AddComponent<PlatformSettings>();
			managers.AddComponent<AnalyticsController>();
			managers.AddComponent<UIMainController>().chosenArea = new FPArea { Id = "a1", Country = "Sampleland", Name = "SampleValley" };
			Variants.SharedUI();
			Object.FindObjectOfType<PeopleManager>().CreateGPSMarker = true;
			var sharing = new GameObject("LocationSharing");
			var pubnub = sharing.AddComponent<PubnubExampleFM>();
			sharing.AddComponent<PubnubLocationSharingController>().pubnubExampleFM = pubnub;

			menu = Make.Menu<MenuControllerLocationSharingMenu>(null, "LocationSharingMenu");
			menu.friendsContainerGO = Make.Go("Friends", menu.MainMenuPanelGO);
			menu.toggleLocationBroadcasting = Make.Child<UIToggle>(menu.MainMenuPanelGO, "Broadcasting");
			menu.toggleLocationReceiving = Make.Child<UIToggle>(menu.MainMenuPanelGO, "Receiving");
			var prefabs = Make.Go("Prefabs", menu.gameObject);
			prefabs.SetActive(false);
			var row = Make.Child<ListItemControllerLocationSharingMenuExistingFriend>(prefabs, "FriendRow");
			Make.Wire(row, 0);
			menu.friendListItemPrefab = row.gameObject;
			Serialized.Fill(menu.gameObject);
		});
		return menu;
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

	[Fact]
	public void FriendsPublishedLocationMovesTheirMarker()
	{
		using (var world = new TestWorld())
		{
			ParseUser anna;
			var menu = BensMap(world, out anna);
			var people = PeopleManager.instance;
			Assert.True(MapScene.RunUntil(() => people.People != null && people.People.ContainsKey(anna.ObjectId)));

			// Ben turns on receiving from Anna with the eye on her row.
			menu.Show();
			ListItemControllerLocationSharingMenuExistingFriend row = null;
			Assert.True(MapScene.RunUntil(() => (row = menu.friendsContainerGO.GetComponentInChildren<ListItemControllerLocationSharingMenuExistingFriend>()) != null));
			Engine.Run(1.1f, 0.1f);
			row.eyeToggle.value = true;
			Assert.Same(PubnubLocationSharingController.instance.pubnubExampleFM, PubnubExampleFM.instance);

			// Anna's phone publishes where she is, then where she went.
			var annasPhone = new GameObject("AnnasPhone").AddComponent<PubnubExampleFM>();
			annasPhone.InitPubnub(anna.ObjectId);
			var annaInBen = people.People[anna.ObjectId];
			annasPhone.PublishLocation(At(1500f, 1500f));
			Assert.True(MapScene.RunUntil(() => MarkerAt(annaInBen, 1500f, 1500f)));
			Assert.True(annaInBen.personMarker.activeSelf);
			Assert.Equal("Person_Anna", annaInBen.personMarker.name);

			annasPhone.PublishLocation(At(1800f, 1200f));
			Assert.True(MapScene.RunUntil(() => MarkerAt(annaInBen, 1800f, 1200f)));
			Assert.Equal("broadcasting", annaInBen.broadcastingDisplayStatus);
		}
	}

	[Fact]
	public void MyLocationGoesOutEveryFiveSecondsWhileAFriendListensAndPausesWhenNobodyDoes()
	{
		using (var world = new TestWorld())
		{
			ParseUser anna, ben;
			var menu = BensMap(world, out anna, out ben);
			UserSettings.LocationBroadcastingEnabled = false;
			UserSettings.GPSEnabled = true;
			var fix = At(1500f, 1500f);
			Input.location.SetFix(fix.Latitude, fix.Longitude, 2000f, 5f);
			Assert.True(MapScene.RunUntil(() => PeopleManager.instance.People != null && PeopleManager.instance.People.ContainsKey(anna.ObjectId)));

			// Anna's phone listens on Ben's channel.
			var heard = new List<object>();
			var annasPhone = new PubNubMessaging.Core.Pubnub("demo", "demo");
			annasPhone.Subscribe<object>(ben.ObjectId, m => heard.Add(m), null, null);

			// Ben switches broadcasting on: his position goes out at once, then every 5 s.
			menu.Show();
			menu.toggleLocationBroadcasting.value = true;
			var sharing = PubnubLocationSharingController.instance;
			Engine.Run(11f, 0.1f);
			Assert.Equal(3, heard.Count);

			// The check after a minute finds Anna listening; then she leaves, and the next one pauses publishing.
			Engine.Run(50f, 0.25f);
			Assert.True(sharing.IsPublishingRightNow());
			annasPhone.EndPendingRequests();
			Engine.Run(61f, 0.25f);
			Assert.False(sharing.IsPublishingRightNow());
			// A paused broadcast looks again after 90 s.
			annasPhone.Subscribe<object>(ben.ObjectId, m => heard.Add(m), null, null);
			int before = heard.Count;
			Engine.Run(91f, 0.25f);
			Assert.True(sharing.IsPublishingRightNow());
			Assert.True(heard.Count > before);
		}
	}
}
