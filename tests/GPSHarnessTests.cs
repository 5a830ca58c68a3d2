using System;
using System.Collections.Generic;
using System.IO;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>
/// The GPS harness (the host's --harness): tracks stored in and read from SQLite by GPSDatabase (over DBAccess), GPS's
/// recorder and TestController's mouse-drawn tracks; the map's GPS test-mode button and the GPSDevice's failures.
/// </summary>
public class GPSHarnessTests
{
	/// <summary>
	/// The host started with --harness: the downloaded area opens into the harness (GPS with its database, recording from
	/// its start, and TestController); before the harness scene loads, ready (if given) sets the test's device.
	/// </summary>
	static AppVariantTests.HostRun Harness(Action ready = null)
	{
		var run = new AppVariantTests.HostRun(ApplicationType.Ski, null, o => { o.Downloaded = o.Harness = true; o.SignIn = "gps@example.invalid:pw1234"; o.Area = "SmplValley"; });
		if (ready != null) ready();
		Assert.True(run.RunUntil(() => Engine.LoadedSceneName == Host.SceneHarness.Name && TerrainFacade.Instance.IsHeightmapReady()));
		return run;
	}

	static void Press(params string[] buttons)
	{
		foreach (string button in buttons)
		{
			GUI.Press(button);
			Engine.Tick(0.1f);
		}
	}

	static GPSTrack Track(string name, DateTime start, int points)
	{
		var t = new GPSTrack { Name = name, AreaId = "valley", StartTime = start, EndTime = start.AddHours(1) };
		for (int i = 0; i < points; i++)
		{
			t.WorldPoints.Add(new GPSWorldPoint { latitude = 46.5f + i * 0.001f, longitude = 7.25f, altitude = 1500 + i, verticalAccuracy = 3, horizontalAccuracy = 5, time = start.AddMinutes(i), isGPS = true, isGPSAltitude = i % 2 == 0 });
			t.UnityPoints.Add(new GPSUnityPoint(new Vector3(i, 1500 + i, -i)));
		}
		return t;
	}

	/// <summary>
	/// The harness's GPS records from its start: "CheckPoint" takes the device's fix (its time in seconds since 1970) as a
	/// point on the terrain, and "Stop GPS" stops the device and stores the track under the user's name, which "GetTrack" logs.
	/// </summary>
	[Fact]
	public void TheHarnessOpensWithTheAreaAndItsButtonsRecordAndStoreATrack()
	{
		using (Harness())
		{
			Input.location.SetFix(new LocationInfo(46.518f, 8.026f, 1900, 5, 3, 86400));
			Press("CheckPoint");
			Input.location.SetFix(new LocationInfo(46.519f, 8.026f, 1910, 5, 3, 86460));
			Press("CheckPoint", "Stop GPS");

			var gps = UnityEngine.Object.FindObjectOfType<GPS>();
			var track = Assert.Single(gps.dbGPS.GetAllTracks());
			Assert.Equal(gps.user, track.Name);
			Assert.Equal(new DateTime(1970, 1, 2, 0, 1, 0), track.WorldPoints[1].time);
			// 0.001 degrees of latitude is about 111 m north on the map, on the terrain.
			Vector3 a = track.UnityPoints[0].point, b = track.UnityPoints[1].point;
			Assert.InRange(Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z)), 105f, 117f);
			Assert.Equal(TerrainFacade.Instance.GetAltitude(b.x, b.z), b.y, 0);
			Assert.Equal(LocationServiceStatus.Stopped, Input.location.status);

			// The harness's database screen logs the track whose id is typed into the field beside "GetTrack".
			var log = new List<string>();
			Application.LogCallback keep = (text, stack, type) => log.Add(text);
			Application.logMessageReceived += keep;
			Host.UserPresses.TypeBeside("GetTrack", track.Id.ToString());
			Press("GetTrack");
			Application.logMessageReceived -= keep;
			Assert.Contains("TRACK: " + gps.user, log);
		}
	}

	/// <summary>A track stored by the harness's database reads back with its points; queries find tracks by quoted name and wholly inside a date range; a deleted track takes its points.</summary>
	[Fact]
	public void TheHarnessDatabaseKeepsTracksFindsThemAndDeletesThem()
	{
		using (Harness())
		{
			var db = UnityEngine.Object.FindObjectOfType<GPS>().dbGPS;
			Assert.Equal(0, db.GetLastTrackId());
			var start = new DateTime(2013, 12, 12, 11, 48, 44, 250);
			long id = db.PersistTrack(Track("O'Brien", start, 3));
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, db.dbFileName)));
			var read = db.GetTrack(id);
			Assert.Equal("O'Brien", read.Name);
			Assert.Equal("valley", read.AreaId);
			Assert.Equal(start, read.StartTime);
			Assert.Equal(3, read.WorldPoints.Count);
			Assert.Equal(46.502f, read.WorldPoints[2].latitude, 4);
			Assert.Equal(start.AddMinutes(2), read.WorldPoints[2].time);
			Assert.False(read.WorldPoints[1].isGPSAltitude);
			Assert.Equal(new Vector3(2, 1502, -2), read.UnityPoints[2].point);
			Assert.Equal(id, db.GetLastTrackId());

			long other = db.PersistTrack(Track("Other", start.AddDays(1), 2));
			Assert.True(db.TrackNameExists("O'Brien"));
			Assert.False(db.TrackNameExists("o'brien"));
			Assert.Single(db.GetTracksByName("O'Brien"));
			Assert.Single(db.GetTracksByDateRange(start.AddHours(-1), start.AddHours(2)));
			Assert.Empty(db.GetTracksByDateRange(start.AddMinutes(30), start.AddHours(2)));
			Assert.Equal(new[] { "O'Brien", "Other" }, db.GetAllTracks().ConvertAll(t => t.Name).ToArray());

			db.DeleteTrack(id);
			Assert.Null(db.GetTrack(id));
			Assert.Equal(2, db.GetTrack(other).WorldPoints.Count);
			// The ids keep counting after a delete.
			Assert.Equal(other + 1, db.PersistTrack(Track("C", DateTime.Now, 0)));
		}
	}

	/// <summary>The harness's TestController stores a track drawn with the mouse on the terrain, its points on the ground.</summary>
	[Fact]
	public void TestControllerStoresATrackDrawnWithTheMouseOnTheTerrain()
	{
		using (Harness())
		{
			var db = UnityEngine.Object.FindObjectOfType<TestController>().GetComponent<GPSDatabase>();
			var centre = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
			Input.SetMousePosition(centre);
			Input.SetMouseButton(0, true);
			for (int i = 0; i < 4; i++)
			{
				Engine.Tick(0.1f);
				Input.SetMousePosition(centre + new Vector3(20 * i, 10 * i, 0));
			}
			Input.SetMouseButton(0, false);
			Engine.Tick(0.1f);

			var track = Assert.Single(db.GetAllTracks());
			Assert.Equal(3, track.UnityPoints.Count);
			Assert.Equal(track.UnityPoints.Count, track.WorldPoints.Count);
			Vector3 p = track.UnityPoints[2].point;
			Assert.Equal(TerrainFacade.Instance.GetAltitude(p.x, p.z), p.y, 0);
		}
	}

	/// <summary>The harness's GPS records nothing while the device's location service is off, or when it never starts (it gives up after secondsToWaitInit).</summary>
	[Fact]
	public void GPSRecordsNothingWhenTheLocationServiceIsOffOrNeverStarts()
	{
		using (Harness(() => Input.location.isEnabledByUser = false))
		{
			var gps = UnityEngine.Object.FindObjectOfType<GPS>();
			Engine.Run(1f, 0.1f);
			Press("CheckPoint", "Stop GPS");
			Assert.Empty(gps.dbGPS.GetAllTracks());

			Input.location.isEnabledByUser = true;
			Input.location.InitializingFrames = 100000;
			gps.secondsToWaitInit = 2;
			Press("Start GPS");
			Engine.Run(3f, 0.1f);
			Input.location.SetFix(46.518f, 8.026f, 1900, 5);
			Press("CheckPoint", "Stop GPS");
			Assert.Empty(gps.dbGPS.GetAllTracks());
		}
	}

	/// <summary>The settings page's test-mode controls of the map opened from the start, test mode switched on there (production, if given, says the build's kind).</summary>
	static MenuControllerSettingsMenu TestModeControls(TestWorld world, bool production = false)
	{
		MapApp.Start(world);
		CurrentApplicationInfo.GetGO().production = production;
		Assert.True(MapApp.Open());
		var settings = MenuControllerSettingsMenu.instance;
		MapApp.OpenFromMenu("ButtonSettings");
		Assert.True(MapApp.RunUntil(() => settings.IsShowing()));
		MapApp.RunUntil(() => false, 6);
		MapApp.Press(settings.toggleTestMode.gameObject);
		Assert.True(settings.onlyInTestModeControlsContainer.activeSelf);
		return settings;
	}

	/// <summary>
	/// Among the test-mode controls, the GPS test-mode button starts the GPS with test mode; pressed, it stops it, turns
	/// test mode off and broadcasting with it.
	/// </summary>
	[Fact]
	public void TestModeButtonStartsAndStopsTheGPSAndRemembersTheMode()
	{
		using (var world = new TestWorld())
		{
			var button = TestModeControls(world).onlyInTestModeControlsContainer.GetComponentInChildren<GPSTestModeButton>();
			Engine.Run(1f, 0.1f);
			Assert.True(Terrascope.Instance.TestMode);
			Assert.True(UserSettings.TestModeEnabled);
			Assert.Equal(LocationServiceStatus.Running, Input.location.status);
			Assert.True(UserSettings.GPSEnabled);
			Assert.Equal(Color.red, button.GetComponent<UIButton>().defaultColor);

			MapApp.Press(button.gameObject);
			Assert.False(Terrascope.Instance.TestMode);
			Assert.False(UserSettings.TestModeEnabled);
			Assert.Equal(LocationServiceStatus.Stopped, Input.location.status);
			Assert.False(UserSettings.GPSEnabled);
			Assert.True(UserSettings.GPSBroadcastingOff);
			Assert.False(UserSettings.LocationBroadcastingEnabled);
		}
	}

	[Fact]
	public void TestModeButtonIsRemovedInProduction()
	{
		using (var world = new TestWorld())
		{
			Assert.Null(TestModeControls(world, true).onlyInTestModeControlsContainer.GetComponentInChildren<GPSTestModeButton>(true));
		}
	}

	/// <summary>The map's GPSDevice reports a location service that fails or never starts, and leaves the GPS off.</summary>
	[Fact]
	public void GPSDeviceReportsAServiceThatFailsOrNeverStartsAndLeavesTheGPSOff()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var device = Terrascope.Instance.GpsDevice;
			Input.location.available = false;
			device.StartReceiving();
			Engine.Run(1f, 0.1f);
			Assert.False(UserSettings.GPSEnabled);
			Assert.False(device.enablingGPS);
			Assert.NotEmpty(GPSDevice.gpsError);

			Input.location.available = true;
			Input.location.InitializingFrames = 100000;
			device.InitialiseTimeOut = 2;
			GPSDevice.gpsError = string.Empty;
			device.StartReceiving();
			Engine.Run(3f, 0.1f);
			Assert.False(UserSettings.GPSEnabled);
			Assert.False(device.enablingGPS);
			Assert.NotEmpty(GPSDevice.gpsError);
		}
	}

	/// <summary>"Start GPS" pressed while the harness's GPS records goes on with the same track: its points are all stored.</summary>
	[Fact]
	public void StartGPSWhileRecordingKeepsTheTracksPoints()
	{
		using (Harness())
		{
			Input.location.SetFix(new LocationInfo(46.518f, 8.026f, 1900, 5, 3, 86400));
			Press("CheckPoint", "Start GPS", "CheckPoint", "Stop GPS");
			var track = Assert.Single(UnityEngine.Object.FindObjectOfType<GPS>().dbGPS.GetAllTracks());
			Assert.Equal(2, track.WorldPoints.Count);
		}
	}
}
