// The map scene's menus: record a track and see it listed with its statistics and profile; the zone fills and legends.
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;
using static Host.User;

public class MapMenuTests
{
	/// <summary>A GPS fix at a point of the map (x, z in metres), at the ground's height, timed t seconds after start.</summary>
	static LocationInfo Fix(float x, float z, double t)
	{
		WorldPoint p = CoordinateGeometry.ModelToWorld(new Vector3(x, 0, z));
		return new LocationInfo((float)p.Latitude, (float)p.Longitude, TerrainFacade.Instance.GetAltitude(x, z), 5f, 5f, 1700000000 + t);
	}

	static PointData Point(float x, float z, float accuracy)
	{
		WorldPoint p = CoordinateGeometry.ModelToWorld(new Vector3(x, 0, z));
		return new PointData((float)p.Latitude, (float)p.Longitude, TerrainFacade.Instance.GetAltitude(x, z), DateTime.Now, accuracy, true);
	}

	/// <summary>
	/// Which fixes a recording keeps: the first accurate one, then only those that moved a few metres; a fix worse than
	/// 50 m or outside the map is dropped. A recording saved with fewer than two points is discarded, not saved.
	/// </summary>
	[Fact]
	public void ARecordingKeepsOnlyAccurateFixesThatMovedInsideTheMap()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var tracks = Terrascope.Instance.TrackManager;
			var rec = MenuControllerRecordingMenu.instance;
			Input.location.SetFix(Fix(1300, 1000, 0));
			Terrascope.Instance.GpsDevice.StartReceiving();
			Assert.True(MapApp.RunUntil(() => Terrascope.Instance.GpsDevice.GPSLocation != null, 50));
			// Starting records the present fix.
			Assert.True(tracks.StartRecording());
			Assert.Single(tracks.CurrentTrack.Track.Points);

			Assert.False(tracks.AddPoint(Point(1400, 1100, 80f)));
			Assert.False(tracks.AddPoint(Point(1301, 1001, 10f)));
			Assert.False(tracks.AddPoint(Point(-3000, -3000, 10f)));
			Assert.Single(tracks.CurrentTrack.Track.Points);

			// One point is no track: saving drops the recording.
			Assert.Equal("", rec.SaveRecordingIfNeeded());
			Assert.Null(tracks.CurrentTrack);
			Assert.Empty(tracks.GetAllTracks());

			Assert.True(tracks.StartRecording());
			Assert.True(tracks.AddPoint(Point(1340, 1060, 10f)));
			string name = rec.SaveRecordingIfNeeded();
			Assert.NotEqual("", name);
			Assert.Equal(2, tracks.GetTrackByName(name).Track.Points.Count);
			Terrascope.Instance.GpsDevice.StopReceiving();
			Input.location.ClearQueue();
		}
	}

	/// <summary>
	/// With the GPS on (--gps: the device walks data/tracks/valley-walk.gpx, a fix every 30 s of its times), the record
	/// toggle opens the recording menu; the user presses start, walks up the valley, pauses, resumes and saves the track
	/// under a name, which closes the menu: the track lasts from its start to its last fix (the fixes come at the clock's
	/// time), the tracks list shows it with its figures, its details page fills the statistics, its pop-up on the map
	/// opens the details again, and its profile opens.
	/// </summary>
	[Fact]
	public void ARecordedTrackIsListedWithItsStatisticsAndProfile()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world, new Host.Options { Downloaded = true, Gps = System.IO.Path.Combine(MapScene.DataFolder, "tracks", "valley-walk.gpx") });
			Assert.True(MapApp.Open());
			var ui = FMMapUIController.instance;
			var rec = MenuControllerRecordingMenu.instance;
			var tracks = Terrascope.Instance.TrackManager;

			Click(ui.recordMenuToggle.gameObject);
			Assert.True(MapApp.RunUntil(() => rec.IsShowing(), 200));
			Click(rec.buttonStartGO);
			Assert.True(tracks.IsRecording);
			Assert.True(MapScene.RunUntil(() => tracks.CurrentTrack.Track.Points.Count >= 6, 1f, 400));
			Click(rec.buttonPauseGO);
			Assert.False(tracks.IsRecording);
			Assert.True(rec.buttonResumeGO.activeSelf && !rec.buttonPauseGO.activeSelf);
			Click(rec.buttonResumeGO);
			Assert.True(MapScene.RunUntil(() => tracks.CurrentTrack.Track.Points.Count >= 10, 1f, 400));
			Assert.NotEqual("", rec.trackInfoLabels.labelMMValue.text);

			Host.UserPresses.Type(rec.inputTrackName.gameObject, "Valley climb");
			Click(rec.buttonSaveGO);
			Assert.False(rec.isRecording);
			Assert.False(ui.recordMenuToggle.value);
			Assert.True(MapApp.RunUntil(() => !rec.IsShowing() && !rec.MainMenuPanelGO.activeSelf, 100));
			var saved = tracks.GetTrackByName("Valley climb");
			Assert.NotNull(saved);
			Assert.True(saved.Track.Points.Count >= 10);
			var points = saved.Track.Points;
			Assert.InRange(saved.Track.Duration, TimeSpan.Zero, points[points.Count - 1].Time - points[0].Time);

			var list = MenuControllerTracksMenu.instance;
			UIMainController.instance.SwitchToMenu(list);
			Assert.True(MapApp.RunUntil(() => list.IsShowing()));
			var row = list.listItemsContainerGO.GetComponentsInChildren<ListItemControllerTrackMenu>().Single();
			Assert.Equal("VALLEY CLIMB", row.labelName.text);
			Assert.Equal(saved.Track.GetDisplay_VerticalDescent(true, true), row.labelDistanceVertical.text);

			row.listItemToggle.value = true;
			var details = MenuControllerTrackDetailsMenu.instance;
			Assert.True(MapApp.RunUntil(() => details.IsShowing()));
			Assert.Equal("VALLEY CLIMB", details.labelName.text);
			Assert.Equal(saved.Track.GetDisplay_VerticalAscent(true, true), details.trackInfoLabels.labelTRValue2.text);
			Assert.Equal(saved.Track.Display_Duration, details.trackInfoLabels.labelMMValue.text);
			Assert.Equal(saved.Track.GetDisplay_TotalLength(true, true), details.trackInfoLabels.labelRightValue3.text);

			// The saved track is shown on the map: a tap on it opens its pop-up (closing the details), whose info button
			// opens its details.
			Assert.True(MapPagesTests.Tap(1626, 1514, () => ui.mapSummary_Track.IsShowing() && !details.IsShowing()));
			MapApp.Press(ui.mapSummary_Track, "ButtonPressInfo");
			Assert.True(MapApp.RunUntil(() => details.IsShowing() && !ui.mapSummary_Track.IsShowing()));
			Assert.Equal("VALLEY CLIMB", details.labelName.text);
			MapApp.Press(details, "ButtonPressProfile");
			Assert.True(MapApp.RunUntil(() => ui.mapSummary_Profile.IsShowing(), 100));
			Assert.True(MenuControllerProfileWidgetDisplayMenu.instance.profileMeshContainer.GetComponent<MeshFilter>().sharedMesh.vertexCount >= 2 * saved.Track.Points.Count);
			Terrascope.Instance.GpsDevice.StopReceiving();
			Input.location.ClearQueue();
		}
	}

	/// <summary>The locate-me button starts the GPS and flies the camera to look at my position from 2 km away.</summary>
	[Fact]
	public void TheLocateButtonFliesTheCameraToMyPosition()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			Input.location.SetFix(Fix(1800, 1500, 0));
			Click(GameObject.Find("LocateMe"));
			var rig = CameraController.instance.transform;
			var me = new Vector3(1800, TerrainFacade.Instance.GetAltitude(1800, 1500), 1500);
			Assert.True(MapApp.RunUntil(() => Mathf.Abs(Vector3.Distance(rig.position, me) - 2000f) < 20f && Vector3.Angle(rig.forward, me - rig.position) < 1f, 200));
			Terrascope.Instance.GpsDevice.StopReceiving();
		}
	}

	internal static void Type(string input, string text)
	{
		Host.UserPresses.Type(GameObject.Find(input), text);
	}

	/// <summary>
	/// The GPX page imports a file as an off-piste line; with its toggle switched it imports it as a track of the area,
	/// under the name typed. Each import closes the page.
	/// </summary>
	[Fact]
	public void AGpxFileIsImportedFromItsPageAsAnOffPisteLineOrATrack()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			string gpx = System.IO.Path.Combine(MapScene.DataFolder, "tracks", "valley-walk.gpx");
			Click(GameObject.Find("ButtonImportGPX"));
			Type("InputPath", gpx);
			Click(GameObject.Find("ButtonImport"));
			Assert.Null(GameObject.Find("GPXImportPage"));
			Assert.Equal("Valley Walk", Terrascope.Instance.PisteManager.OffPistes.Single().Content.Name.ToString());

			Click(GameObject.Find("ButtonImportGPX"));
			Engine.Tick(0.05f);
			Type("InputPath", gpx);
			Type("InputName", "Walk home");
			Click(GameObject.Find("ToggleOffPiste"));
			Click(GameObject.Find("ButtonImport"));
			var track = Terrascope.Instance.TrackManager.GetTrackByName("Walk home").Track;
			Assert.Equal(16, track.Points.Count);
			Assert.Equal(MapApp.AreaId, track.AreaId);
			Assert.Single(Terrascope.Instance.PisteManager.OffPistes);
		}
	}

	/// <summary>
	/// While a track records, the app goes to the background and back; the points the native service logged meanwhile
	/// ("lat|lon|accuracy|speed|time", '$' between points) join the track where they were taken.
	/// </summary>
	[Fact]
	public void PointsLoggedInTheBackgroundJoinTheTrack()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var tracks = Terrascope.Instance.TrackManager;
			Input.location.SetFix(Fix(1300, 1000, 0));
			Terrascope.Instance.GpsDevice.StartReceiving();
			Assert.True(MapApp.RunUntil(() => Terrascope.Instance.GpsDevice.GPSLocation != null, 50));
			Assert.True(tracks.StartRecording());
			// The app goes to the background and comes back.
			ApplicationController.instance.SendMessage("OnApplicationPause", true);
			ApplicationController.instance.SendMessage("OnApplicationPause", false);
			var logged = new[] { new Vector2(1400, 1150), new Vector2(1500, 1300) };
			ApplicationController.instance.SendMessage("OnNativeLocationListPassedIn", string.Join("$", logged.Select(p =>
			{
				WorldPoint w = CoordinateGeometry.ModelToWorld(new Vector3(p.x, 0, p.y));
				return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}|{1}|5|2|1700000000000", w.Latitude, w.Longitude);
			})));
			var points = tracks.CurrentTrack.Track.Points;
			Assert.Equal(3, points.Count);
			Assert.Equal(3, tracks.CurrentTrack.Track.UnityPoints.Count);
			Assert.Equal(1500f, points[2].Point.x, 0);
			Assert.Equal(1300f, points[2].Point.z, 0);
			Terrascope.Instance.GpsDevice.StopReceiving();
		}
	}

	/// <summary>The map lists and uploads only its own area's tracks: a stored track of another area stays out.</summary>
	[Fact]
	public void TheMapListsAndUploadsOnlyItsAreasTracks()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			var store = new SimpleSqlDataAccess("OtherArea");
			foreach (var area in new[] { "OtherArea", MapApp.AreaId })
			{
				var track = new TrackData { Name = "Walk in " + area, AreaId = area, StartTime = DateTime.Now };
				track.Points.Add(new PointData { Latitude = 46.509f, Longitude = 8.017f, Time = DateTime.Now });
				track.Points.Add(new PointData { Latitude = 46.512f, Longitude = 8.020f, Time = DateTime.Now });
				store.PersistTrack(track);
			}
			Assert.True(MapApp.Open());
			var uploaded = Parse.ParseObject.GetQuery("UserTrack");
			Assert.True(MapApp.RunUntil(() => uploaded.CountAsync().Result > 0));
			Assert.Equal(new[] { "Walk in " + MapApp.AreaId }, uploaded.FindAsync().Result.Select(t => t.Get<string>("Name")));
			Assert.Equal(new[] { "Walk in " + MapApp.AreaId }, Terrascope.Instance.TrackManager.GetAllTracks().Select(t => t.Track.Name));
		}
	}

	/// <summary>
	/// Choosing a zone on the map fills it and shows the key button: the moguls overlay fills the sample's moguls bowl on
	/// the terrain (the bowl's outline bounds the fill; the cliffs are outlined, there is no out-of-bounds zone), the key
	/// button's click opens that zone's legend (a colour legend for moguls, the altitude bands), switching zones turns
	/// the fill off and closes the open legend, the aspect legend opens by itself, and no zone hides the button. A new
	/// beginners' zone (as the digitiser makes one) draws its outline.
	/// </summary>
	[Fact]
	public void ChosenZonesFillAndTheKeyButtonShowsTheirLegend()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var keys = FMMapUIController.instance.zoneKeyButtonController;
			var zones = Terrascope.Instance.ZoneManager;
			var colorKey = MenuControllerKeyZoneColorMenu.instance;
			GameObject moguls = zones.terrainZones.GetComponentsInChildren<Transform>(true).Single(t => t.name == "Moguls").gameObject;
			Assert.True(zones.HasData(ZoneType.Moguls) && zones.HasData(ZoneType.Cliffs));
			Assert.False(zones.HasData(ZoneType.OutOfBounds));

			zones.ShowZones(ZoneType.Moguls);
			Assert.True(moguls.activeSelf);
			Assert.True(zones.terrainZones.IsInsideZone(new Vector3(1850, 0, 1950), 0));
			Assert.False(zones.terrainZones.IsInsideZone(new Vector3(2500, 0, 2700), 0));
			Assert.True(MapApp.RunUntil(() => keys.keyButton.activeSelf, 10));
			MapApp.Press(keys.keyButton);
			Assert.True(colorKey.MainMenuPanelGO.activeSelf);
			Assert.Equal(LocalizationUtils.LabelZoneMoguls, colorKey.labelZoneName.text);
			Assert.Equal(CurrentApplicationInfo.GetAppSkin().GetZoneKeyColor(ZoneType.Moguls), colorKey.colorSprite.color);

			zones.ShowZones(ZoneType.Altitude);
			Assert.False(moguls.activeSelf);
			Assert.True(MapApp.RunUntil(() => !colorKey.MainMenuPanelGO.activeSelf, 10));
			Assert.True(keys.keyButton.activeSelf);
			MapApp.Press(keys.keyButton);
			Assert.True(MenuControllerKeyAltitudeMenu.instance.MainMenuPanelGO.activeSelf);
			Assert.Equal(LocalizationUtils.MenuKeyAltitudeIntervals, MenuControllerKeyAltitudeMenu.instance.labelTitle.text);

			zones.ShowZones(ZoneType.Aspect);
			Assert.True(MapApp.RunUntil(() => MenuControllerKeyAspectOverlay.instance.MainMenuPanelGO.activeSelf, 10));
			Assert.False(MenuControllerKeyAltitudeMenu.instance.MainMenuPanelGO.activeSelf);

			zones.ShowZones(ZoneType.None);
			Assert.True(MapApp.RunUntil(() => !keys.keyButton.activeSelf && !MenuControllerKeyAspectOverlay.instance.MainMenuPanelGO.activeSelf, 10));

			var points = new[] { new Vector3(1000, 0, 1000), new Vector3(1200, 0, 1000), new Vector3(1200, 0, 1200), new Vector3(1000, 0, 1000) };
			var nursery = zones.LoadZonePolygon(new ZonePolygonDef { Name = "Nursery", ZoneType = ZoneType.Beginners, ModelPolygon = new Line(Guid.NewGuid(), points) });
			nursery.Show(true);
			Assert.Same(nursery, zones.GetZoneByName("Nursery"));
		}
	}

	/// <summary>The lifts list from the main menu shows the sample's two lifts by name with their type.</summary>
	[Fact]
	public void TheLiftsListShowsTheAreasLifts()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var menu = MenuControllerLiftsMenu.instance;
			MapApp.OpenFromMenu("ButtonLifts");
			Func<ListItemControllerLiftsMenu[]> rows = () => menu.listGenerator.GetComponentsInChildren<ListItemControllerLiftsMenu>();
			Assert.True(MapApp.RunUntil(() => menu.IsShowing() && rows().Length == 2));
			Assert.Equal(new[] { "SUMMIT EXPRESS", "VALLEY DRAG" }, rows().Select(r => r.labelNameValue.text.ToUpperInvariant()).OrderBy(n => n).ToArray());
			Assert.All(rows(), r => Assert.NotEqual("", r.typeValue.text));
		}
	}

	/// <summary>
	/// The restaurants list from the main menu shows the sample's restaurant and cafe (not the car park); a row opens the
	/// place's details, its stars lit to its rating. Its comments page lists what others wrote (newest first) from the
	/// Parse store, and the user's own comment is posted there and shown on top; an empty one is not posted. Back goes
	/// to the details, then the list.
	/// </summary>
	[Fact]
	public void APlacesDetailsAndCommentsOpenFromTheRestaurantsList()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var hut = Terrascope.Instance.SymbolManager.GetAllSymbolsOfTypes(new List<SymbolType> { SymbolType.Restaurant }).Single().Content;
			hut.Rating = 2;
			foreach (var text in new[] { "Great soup", "Busy at noon" })
			{
				var c = new Parse.ParseObject("Comment");
				c["User"] = Parse.ParseUser.CurrentUser;
				c["DisplayName"] = "Bob";
				c["Comment"] = text;
				c["ObjectType"] = MapObjectType.Restaurant.ToString();
				c["ObjectId"] = hut.Id;
				c.SaveAsync().Wait();
				System.Threading.Thread.Sleep(20);
			}

			var list = MenuControllerRestaurantCafeBarMenu.instance;
			MapApp.OpenFromMenu("ButtonRestaurants");
			Assert.True(MapApp.RunUntil(() => list.IsShowing()));
			var rows = list.listItemsContainerGO.GetComponentsInChildren<ListItemControllerRestaurantCafeBarMenu>();
			Assert.Equal(new[] { "Summit Hut", "Valley Cafe" }, rows.Select(r => r.myManagedObject.Content.Name.ToString()));
			MapApp.Press(rows[0].listItemToggle.gameObject);
			var details = MenuControllerRestaurantDetailMenu.instance;
			Assert.True(MapApp.RunUntil(() => details.IsShowing() && !list.IsShowing()));
			Assert.Equal("Summit Hut", details.labelNameValue.text, true);
			Assert.Equal(new[] { true, true, false, false, false }, details.ratingStarsController.stars.Select(s => s.color.a > 0.5f));

			var comments = MenuControllerCommentsMenu.instance;
			MapApp.Press(details, "ButtonPressComments");
			Func<string[]> shown = () => comments.listItemsContainerGO.GetComponentsInChildren<UILabel>().Where(l => l.name == "Text").Select(l => l.text).ToArray();
			Assert.True(MapApp.RunUntil(() => comments.IsShowing() && shown().Length == 2));
			Assert.Equal(new[] { "Busy at noon", "Great soup" }, shown());
			foreach (string typed in new[] { "   ", " Lovely view " })
			{
				comments.inputComment.value = typed;
				MapApp.Press(comments, "ButtonPressPost");
			}
			Assert.True(MapApp.RunUntil(() => shown().Length == 3));
			Assert.Equal("Lovely view", shown()[0]);
			Assert.Equal("", comments.inputComment.value);
			Assert.Equal(3, Parse.ParseObject.GetQuery("Comment").WhereEqualTo("ObjectId", hut.Id).CountAsync().Result);

			comments.GoBackToPreviousMenu();
			Assert.True(MapApp.RunUntil(() => details.IsShowing() && !comments.IsShowing()));
			details.GoBackToPreviousMenu();
			Assert.True(MapApp.RunUntil(() => list.IsShowing() && !details.IsShowing()));
		}
	}

	static string[] Listed(MenuControllerPistesMenu menu)
	{
		return menu.listGenerator.GetComponentsInChildren<ListItemControllerPistesMenu>().OrderBy(r => r.transform.localPosition.y > 0 ? 0 : -r.transform.localPosition.y)
			.Select(r => r.labelNameValue.text).ToArray();
	}

	/// <summary>
	/// The pistes list from the main menu shows the sample's three pistes with a filter per piste colour; switching a
	/// colour off hides its pistes, a search narrows the list by name, and a row opens the piste's details (its stars lit
	/// to its rating), where the piste is marked loved. Back on the list, the loved filter keeps it; the done filter keeps
	/// none, as no piste is done.
	/// </summary>
	[Fact]
	public void PistesAreListedFilteredSearchedAndOpened()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			Terrascope.Instance.PisteManager.GetPisteById("13", false).Content.Rating = 3;
			var menu = MenuControllerPistesMenu.instance;
			MapApp.OpenFromMenu("ButtonPistes");
			Assert.True(MapApp.RunUntil(() => menu.IsShowing() && Listed(menu).Length == 3));
			Assert.Equal(new[] { "RIDGE LINE", "SUMMIT RUN", "VALLEY WAY" }, Listed(menu).OrderBy(n => n).ToArray());
			var filters = menu.filtersGenerator.GetComponentsInChildren<PisteFilter>().Where(f => !f.isLovedItFilter).ToArray();
			Assert.Equal(Terrascope.Instance.TerrainManager.GetPisteColors().GetUsedColors(false).Count, filters.Length);

			// The red filter off: the red piste leaves the list (and the choice is kept).
			MapApp.Press(filters.Single(f => f.type == (int)PisteType.Red).gameObject);
			Assert.True(MapApp.RunUntil(() => Listed(menu).Length == 2, 20));
			Assert.DoesNotContain("SUMMIT RUN", Listed(menu));
			Assert.False(UserSettings.GetFilterEnabled((int)PisteType.Red));

			menu.searchInput.value = "ridge";
			Assert.True(MapApp.RunUntil(() => Listed(menu).SequenceEqual(new[] { "RIDGE LINE" }), 20));

			var row = menu.listGenerator.GetComponentsInChildren<ListItemControllerPistesMenu>().Single(r => r.labelNameValue.text == "RIDGE LINE");
			MapApp.Press(row.background.gameObject);
			var details = MenuControllerPisteDetailsMenu.instance;
			Assert.True(MapApp.RunUntil(() => details.IsShowing() && !menu.IsShowing()));
			Assert.Equal("Ridge Line", details.labelNameValue.text, true);
			Assert.Equal(new[] { true, true, true, false, false }, details.ratingStarsController.stars.Select(s => s.color.a > 0.5f));
			MapApp.Press(details.toggleLovedIt.gameObject);
			Assert.True(Terrascope.Instance.PisteManager.GetPisteById("13", false).LovedIt);

			details.GoBackToPreviousMenu();
			Assert.True(MapApp.RunUntil(() => menu.IsShowing()));
			MapApp.Press(menu.filtersGenerator.filterLovedIt);
			Assert.True(UserSettings.LovedItFilter);
			Assert.Equal(new[] { "RIDGE LINE" }, Listed(menu));
			MapApp.Press(menu.filtersGenerator.filterDoneIt);
			Assert.Empty(Listed(menu));
			UserSettings.SetFilterEnabled((int)PisteType.Red, true);
		}
	}

	/// <summary>Points the native service logged in the background 5 s apart join the track 5 s apart.</summary>
	[Fact]
	public void PointsLoggedInTheBackgroundKeepTheirTimes()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			Input.location.SetFix(Fix(1300, 1000, 0));
			Terrascope.Instance.GpsDevice.StartReceiving();
			Assert.True(MapApp.RunUntil(() => Terrascope.Instance.GpsDevice.GPSLocation != null, 50));
			Assert.True(Terrascope.Instance.TrackManager.StartRecording());
			WorldPoint a = CoordinateGeometry.ModelToWorld(new Vector3(1400, 0, 1150)), b = CoordinateGeometry.ModelToWorld(new Vector3(1500, 0, 1300));
			ApplicationController.instance.SendMessage("OnNativeLocationListPassedIn", string.Format(System.Globalization.CultureInfo.InvariantCulture,
				"{0}|{1}|5|2|1700000000000${2}|{3}|5|2|1700000005000", a.Latitude, a.Longitude, b.Latitude, b.Longitude));
			var points = Terrascope.Instance.TrackManager.CurrentTrack.Track.Points;
			Assert.Equal(3, points.Count);
			Assert.Equal(TimeSpan.FromSeconds(5), points[2].Time - points[1].Time);
			Terrascope.Instance.GpsDevice.StopReceiving();
		}
	}

	/// <summary>Without a GPS fix the record toggle shows the GPS error and turns itself off again (recording never started).</summary>
	[Fact]
	public void TheRecordToggleTurnsOffWhenTheGpsHasNoFix()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var ui = FMMapUIController.instance;
			Click(ui.recordMenuToggle.gameObject);
			Assert.True(MapApp.RunUntil(() => MenuControllerCenterPopup.instance.IsShowing(), 200));
			Assert.Equal(LocalizationUtils.GPSServiceInitializationErrorTitle, MenuControllerCenterPopup.instance.labelTitle.text);
			Assert.False(ui.recordMenuToggle.value);
			Assert.False(MenuControllerRecordingMenu.instance.IsShowing());
		}
	}
}
