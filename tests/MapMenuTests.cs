// Issue 8: the map scene's menus: record a track and see it listed with its statistics and profile; the zone legends.
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class MapMenuTests
{
	/// <summary>A GPS fix at a point of the map (x, z in metres), at the ground's height, timed t seconds after start.</summary>
	static LocationInfo Fix(float x, float z, double t)
	{
		WorldPoint p = CoordinateGeometry.ModelToWorld(new Vector3(x, 0, z));
		return new LocationInfo((float)p.Latitude, (float)p.Longitude, TerrainFacade.Instance.GetAltitude(x, z), 5f, 5f, 1700000000 + t);
	}

	/// <summary>A row of the tracks list, as its prefab holds it.</summary>
	static GameObject TrackRow()
	{
		var go = Host.Make.Go("ListItem_Track");
		go.AddComponent<UIWidget>();
		var row = go.AddComponent<ListItemControllerTrackMenu>();
		Host.Make.Wire(row, 0);
		return Host.Prefabs.Asset("Tests/ListItem_Track", () => go);
	}

	/// <summary>
	/// With the GPS on, the record button opens the recording menu; the user starts, walks up the valley (fixes replayed),
	/// pauses, resumes and saves the track under a name: the tracks list shows it with its figures, its details page
	/// fills the statistics, and its profile opens.
	/// </summary>
	[Fact]
	public void ARecordedTrackIsListedWithItsStatisticsAndProfile()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var ui = FMMapUIController.instance;
			var rec = MenuControllerRecordingMenu.instance;
			var tracks = Terrascope.Instance.TrackManager;
			Input.location.ReplayInterval = 1f;
			Input.location.SetFix(Fix(1300, 1000, 0));

			ui.AttemptSwitchToRecordingMenu();
			Assert.True(MapApp.RunUntil(() => rec.IsShowing(), 200));
			rec.OnButtonStartPress();
			Assert.True(tracks.IsRecording);
			Input.location.QueueFixes(Enumerable.Range(1, 30).Select(i => Fix(1300 + i * 25, 1000 + i * 40, i * 10)));
			Assert.True(MapApp.RunUntil(() => tracks.CurrentTrack.Track.Points.Count >= 6, 400));
			rec.OnButtonPausePress();
			Assert.False(tracks.IsRecording);
			Assert.True(rec.buttonResumeGO.activeSelf && !rec.buttonPauseGO.activeSelf);
			rec.OnButtonResumePress();
			Assert.True(MapApp.RunUntil(() => tracks.CurrentTrack.Track.Points.Count >= 10, 400));
			Assert.NotEqual("", rec.trackInfoLabels.labelMMValue.text);

			rec.inputTrackName.value = "Valley climb";
			rec.OnButtonSavePress();
			Assert.False(rec.isRecording);
			var saved = tracks.GetTrackByName("Valley climb");
			Assert.NotNull(saved);
			Assert.True(saved.Track.Points.Count >= 10);

			var list = MenuControllerTracksMenu.instance;
			list.listItemPrefab = TrackRow();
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
			Assert.Equal(saved.Track.GetDisplay_TotalLength(true, true), details.trackInfoLabels.labelRightValue3.text);
			details.OnButtonPressProfile();
			Assert.True(MapApp.RunUntil(() => ui.mapSummary_Profile.IsShowing(), 100));
			Assert.True(MenuControllerProfileWidgetDisplayMenu.instance.profileMeshContainer.GetComponent<MeshFilter>().sharedMesh.vertexCount >= 2 * saved.Track.Points.Count);
			Terrascope.Instance.GpsDevice.StopReceiving();
			Input.location.ClearQueue();
		}
	}

	/// <summary>
	/// Choosing a zone on the map shows the key button; its click opens that zone's legend (a colour legend for moguls,
	/// the altitude bands), switching zones closes the open legend, the aspect legend opens by itself, and no zone
	/// hides the button.
	/// </summary>
	[Fact]
	public void TheKeyButtonShowsTheLegendOfTheChosenZone()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var keys = FMMapUIController.instance.zoneKeyButtonController;
			var zones = Terrascope.Instance.ZoneManager;
			var colorKey = MenuControllerKeyZoneColorMenu.instance;

			zones.ShowZones(ZoneType.Moguls);
			Assert.True(MapApp.RunUntil(() => keys.keyButton.activeSelf, 10));
			keys.HandleKeyButtonClick();
			Assert.True(colorKey.MainMenuPanelGO.activeSelf);
			Assert.Equal(LocalizationUtils.LabelZoneMoguls, colorKey.labelZoneName.text);
			Assert.Equal(CurrentApplicationInfo.GetAppSkin().GetZoneKeyColor(ZoneType.Moguls), colorKey.colorSprite.color);

			zones.ShowZones(ZoneType.Altitude);
			Assert.True(MapApp.RunUntil(() => !colorKey.MainMenuPanelGO.activeSelf, 10));
			Assert.True(keys.keyButton.activeSelf);
			keys.HandleKeyButtonClick();
			Assert.True(MenuControllerKeyAltitudeMenu.instance.MainMenuPanelGO.activeSelf);
			Assert.Equal(LocalizationUtils.MenuKeyAltitudeIntervals, MenuControllerKeyAltitudeMenu.instance.labelTitle.text);

			zones.ShowZones(ZoneType.Aspect);
			Assert.True(MapApp.RunUntil(() => MenuControllerKeyAspectOverlay.instance.MainMenuPanelGO.activeSelf, 10));
			Assert.False(MenuControllerKeyAltitudeMenu.instance.MainMenuPanelGO.activeSelf);

			zones.ShowZones(ZoneType.None);
			Assert.True(MapApp.RunUntil(() => !keys.keyButton.activeSelf && !MenuControllerKeyAspectOverlay.instance.MainMenuPanelGO.activeSelf, 10));
		}
	}
}
