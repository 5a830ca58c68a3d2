using System;
using System.Collections.Generic;
using System.IO;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>The legacy GPS harness: tracks stored in and read from SQLite by GPSDatabase (over DBAccess), and GPS's recorder.</summary>
public class GPSHarnessTests
{
	/// <summary>The harness object as its scene has it: the database, the GPS recorder and the database test screen.</summary>
	static GPSDatabase BuildHarness(out GPS gps)
	{
		GPSDatabase db = null;
		GPS g = null;
		Engine.Build(() =>
		{
			var go = new GameObject("GPS");
			db = go.AddComponent<GPSDatabase>();
			g = go.AddComponent<GPS>();
			g.dbGPS = db;
			go.AddComponent<DatabaseTest>();
		});
		gps = g;
		return db;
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
	/// The host's --harness: the downloaded area opens into the harness, whose GPS records from its start; "CheckPoint"
	/// takes the device's fix as a point on the terrain and "Stop GPS" stores the track.
	/// </summary>
	[Fact]
	public void TheHarnessOpensWithTheAreaAndItsButtonsRecordAndStoreATrack()
	{
		using (var run = new AppVariantTests.HostRun(ApplicationType.Ski, null, o => { o.Downloaded = o.Harness = true; o.SignIn = "gps@example.invalid:pw1234"; o.Area = "SmplValley"; }))
		{
			Assert.True(run.RunUntil(() => Engine.LoadedSceneName == Host.SceneHarness.Name && TerrainFacade.Instance.IsHeightmapReady()));
			Input.location.SetFix(46.518f, 8.026f, 1900f, 5f);
			foreach (string button in new[] { "CheckPoint", "Stop GPS" })
			{
				GUI.Press(button);
				Engine.Tick(0.1f);
			}
			var point = Assert.Single(Assert.Single(UnityEngine.Object.FindObjectOfType<GPS>().dbGPS.GetAllTracks()).UnityPoints).point;
			Assert.Equal(TerrainFacade.Instance.GetAltitude(point.x, point.z), point.y, 0);
		}
	}

	[Fact]
	public void StoredTrackReadsBackWithItsPointsFromTheDatabaseFile()
	{
		using (var world = new TestWorld())
		{
			GPS gps;
			var db = BuildHarness(out gps);
			var start = new DateTime(2013, 12, 12, 11, 48, 44, 250);
			long id = db.PersistTrack(Track("Morning", start, 3));

			Assert.True(File.Exists(Path.Combine(world.Folder, db.dbFileName)));
			var read = db.GetTrack(id);
			Assert.Equal("Morning", read.Name);
			Assert.Equal("valley", read.AreaId);
			Assert.Equal(start, read.StartTime);
			Assert.Equal(3, read.WorldPoints.Count);
			Assert.Equal(46.502f, read.WorldPoints[2].latitude, 4);
			Assert.Equal(start.AddMinutes(2), read.WorldPoints[2].time);
			Assert.False(read.WorldPoints[1].isGPSAltitude);
			Assert.Equal(new Vector3(2, 1502, -2), read.UnityPoints[2].point);
			Assert.Equal(id, db.GetLastTrackId());
		}
	}

	[Fact]
	public void GPSRecordsFixesOnTheMapAndStoresTheTrackWhenStopped()
	{
		using (var world = new TestWorld())
		{
			GPS gps = null;
			GPSDatabase db = null;
			MapScene.Load(world, () =>
			{
				var go = new GameObject("GPS");
				db = go.AddComponent<GPSDatabase>();
				gps = go.AddComponent<GPS>();
				gps.dbGPS = db;
			});
			var origin = Terrascope.Instance.TerrainManager.MapMetaData;
			float lat = (float)origin.ProjectionOriginLatitude, lon = (float)origin.ProjectionOriginLongitude;
			Input.location.SetFix(new LocationInfo(lat, lon, 1500, 5, 3, 86400));
			Engine.Run(1f, 0.1f);
			gps.AddPoint();
			Input.location.SetFix(new LocationInfo(lat + 0.001f, lon, 1510, 5, 3, 86460));
			gps.AddPoint();
			gps.StopRecording();

			var track = Assert.Single(db.GetAllTracks());
			Assert.Equal(gps.user, track.Name);
			Assert.Equal(2, track.WorldPoints.Count);
			Assert.Equal(new DateTime(1970, 1, 2, 0, 1, 0), track.WorldPoints[1].time);
			// 0.001 degrees of latitude is about 111 m north on the map, on the terrain.
			Vector3 a = track.UnityPoints[0].point, b = track.UnityPoints[1].point;
			Assert.InRange(Vector3.Distance(new Vector3(a.x, 0, a.z), new Vector3(b.x, 0, b.z)), 105f, 117f);
			Assert.Equal(TerrainFacade.Instance.GetAltitude(b.x, b.z), b.y, 1);
			Assert.Equal(LocationServiceStatus.Stopped, Input.location.status);
		}
	}

	[Fact]
	public void TestControllerStoresATrackDrawnWithTheMouseOnTheTerrain()
	{
		using (var world = new TestWorld())
		{
			GPSDatabase db = null;
			MapScene.Load(world, () =>
			{
				var go = new GameObject("TestController");
				db = go.AddComponent<GPSDatabase>();
				go.AddComponent<TestController>();
			});
			Engine.Tick(0.1f);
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

	[Fact]
	public void QueriesFindTracksByQuotedNameAndWhollyInsideADateRange()
	{
		using (var world = new TestWorld())
		{
			GPS gps;
			var db = BuildHarness(out gps);
			var ten = new DateTime(2014, 1, 5, 10, 0, 0);
			db.PersistTrack(Track("O'Brien", ten, 1));
			db.PersistTrack(Track("Other", ten.AddDays(1), 1));

			Assert.True(db.TrackNameExists("O'Brien"));
			Assert.False(db.TrackNameExists("o'brien"));
			Assert.Single(db.GetTracksByName("O'Brien"));
			Assert.Single(db.GetTracksByDateRange(ten.AddHours(-1), ten.AddHours(2)));
			Assert.Empty(db.GetTracksByDateRange(ten.AddMinutes(30), ten.AddHours(2)));
			Assert.Equal(new[] { "O'Brien", "Other" }, db.GetAllTracks().ConvertAll(t => t.Name).ToArray());
		}
	}

	[Fact]
	public void DeletedTrackTakesItsPointsAndAnEmptyDatabaseHasNoLastId()
	{
		using (var world = new TestWorld())
		{
			GPS gps;
			var db = BuildHarness(out gps);
			Assert.Equal(0, db.GetLastTrackId());
			long a = db.PersistTrack(Track("A", DateTime.Now, 2));
			long b = db.PersistTrack(Track("B", DateTime.Now, 2));
			db.DeleteTrack(a);

			Assert.Null(db.GetTrack(a));
			Assert.Equal(2, db.GetTrack(b).WorldPoints.Count);
			// The ids keep counting after a delete.
			Assert.Equal(b + 1, db.PersistTrack(Track("C", DateTime.Now, 0)));
		}
	}

	[Fact]
	public void GPSRecordsNothingWhenTheLocationServiceIsOffOrNeverStarts()
	{
		using (var world = new TestWorld())
		{
			Input.location.isEnabledByUser = false;
			GPS gps;
			var db = BuildHarness(out gps);
			Engine.Run(1f, 0.1f);
			gps.AddPoint();
			gps.StopRecording();
			Assert.Empty(db.GetAllTracks());

			// A service that stays initializing times out after secondsToWaitInit seconds.
			Input.location.isEnabledByUser = true;
			Input.location.InitializingFrames = 100000;
			gps.secondsToWaitInit = 2;
			gps.StartRecording();
			Engine.Run(3f, 0.1f);
			Input.location.SetFix(46.5f, 7.25f, 1500, 5);
			gps.AddPoint();
			gps.StopRecording();
			Assert.Empty(db.GetAllTracks());
		}
	}

	/// <summary>The map's Terrascope with its GPSDevice (its own start needs a loaded map, so it stays off) and the test-mode button.</summary>
	static GPSTestModeButton BuildTestModeButton(bool production, out GPSDevice device)
	{
		Variants.RegisterApplicationInfo(ApplicationType.Ski, i => i.production = production);
		GPSTestModeButton button = null;
		GPSDevice d = null;
		Engine.Build(() =>
		{
			var go = new GameObject("Terrascope");
			d = go.AddComponent<GPSDevice>();
			go.AddComponent<Terrascope>().enabled = false;
			var b = new GameObject("GPSTestModeButton");
			b.AddComponent<UIButton>();
			button = b.AddComponent<GPSTestModeButton>();
		});
		Engine.Tick(0.1f);
		device = d;
		return button;
	}

	[Fact]
	public void TestModeButtonStartsAndStopsTheGPSAndRemembersTheMode()
	{
		using (var world = new TestWorld())
		{
			GPSDevice device;
			var button = BuildTestModeButton(false, out device);
			Assert.False(Terrascope.Instance.TestMode);

			button.gameObject.SendMessage("OnClick");
			Engine.Run(1f, 0.1f);
			Assert.True(Terrascope.Instance.TestMode);
			Assert.True(UserSettings.TestModeEnabled);
			Assert.Equal(LocationServiceStatus.Running, Input.location.status);
			Assert.True(UserSettings.GPSEnabled);
			Assert.Equal(Color.red, button.GetComponent<UIButton>().defaultColor);

			button.gameObject.SendMessage("OnClick");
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
			GPSDevice device;
			var button = BuildTestModeButton(true, out device);
			Assert.True(button == null);
		}
	}

	[Fact]
	public void GPSDeviceReportsAServiceThatFailsOrNeverStartsAndLeavesTheGPSOff()
	{
		using (var world = new TestWorld())
		{
			GPSDevice device;
			BuildTestModeButton(false, out device);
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
}
