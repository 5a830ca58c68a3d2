using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The camera recorder and the snake track: records and tracks saved as JSON under the area's folder and played back.</summary>
public class RecorderTests
{
	/// <summary>
	/// The sample's map opened (again after leaving it, as in the next session): its recorder, and the camera rig it
	/// moves. MapApp.Start came first.
	/// </summary>
	static Recorder Map(out Transform rig)
	{
		if (FMMapUIController.instance != null)
		{
			FMMapUIController.instance.ExitMap();
			Assert.True(MapApp.RunUntil(() => MapApp.AreaRows() != null));
		}
		Assert.True(MapApp.Open());
		rig = CameraController.instance.transform;
		return Recorder.Instance;
	}

	/// <summary>Presses the snake tracker's button of that name (its container's, or the recorder's that opens it).</summary>
	static void Press(string button)
	{
		var root = button == "ButtonSnakeTracker" ? Recorder.Instance.gameObject : SnakeTracker.Instance.ToolsContainer;
		Host.User.Click(root.GetComponentsInChildren<UIButton>(true).First(b => b.name == button).gameObject);
	}

	[Fact]
	public void RecordIsSavedUnderTheAreaAndPlaysBackThroughItsCheckpoints()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Transform rig;
			var recorder = Map(out rig);

			recorder.RecordModeToggle.value = true;
			MapMenuTests.Type("NameInput", "Tour");
			Host.User.Click(recorder.NewRecordButton.gameObject);
			MapMenuTests.Type("DurationInput", "2");
			foreach (var p in new[] { new Vector3(0, 100, 0), new Vector3(100, 100, 0), new Vector3(200, 100, 0) })
			{
				rig.position = p;
				Host.User.Click(recorder.NewButton.gameObject);
			}
			Host.User.Click(recorder.SaveButton.gameObject);
			Assert.True(File.Exists(Path.Combine(AssetManager.Instance.GetSelectedAreaRootPath(), "Records", "Tour.json")));

			// The next session's recorder reads the record back from the area's folder and plays it from the start.
			recorder = Map(out rig);
			recorder.RecordModeToggle.value = true;
			Assert.Equal(new List<string> { "Tour" }, recorder.RecordList.items);
			Assert.Equal(new List<string> { "0", "1", "2" }, recorder.CheckpointList.items);

			rig.position = new Vector3(0, 500, 0);
			Host.User.Click(recorder.PlayButton.gameObject);
			Engine.Run(1f, 0.1f);
			Assert.InRange(rig.position.x, 10f, 90f);
			Assert.Equal(100f, rig.position.y, 2);
			Engine.Run(1.5f, 0.1f);
			Assert.InRange(rig.position.x, 100f, 190f);
			// Past the last checkpoint's start the playback stops where it was.
			Engine.Run(3f, 0.1f);
			var end = rig.position;
			Engine.Run(1f, 0.1f);
			Assert.Equal(end, rig.position);
		}
	}

	[Fact]
	public void RecorderSkipsAFileThatDoesNotParseAndLoadsTheOthers()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			string folder = Directory.CreateDirectory(Path.Combine(world.Folder, "Data", "Packages", "Sampleland", "SampleValley", "Records")).FullName;
			File.WriteAllText(Path.Combine(folder, "Broken.json"), "{ \"name\": \"Broken\", \"checkpoints\": [ { \"duration\": ");
			File.WriteAllText(Path.Combine(folder, "Good.json"),
				"{\"name\":\"Good\",\"checkpoints\":[{\"duration\":3.0,\"position\":[1.0,2.0,3.0],\"rotation\":[0.0,0.0,0.0,1.0]}]}");
			Transform rig;
			var recorder = Map(out rig);
			recorder.RecordModeToggle.value = true;

			Assert.Equal(new List<string> { "Good" }, recorder.RecordList.items);
			Assert.Equal("Good", recorder.RecordList.value);
			Host.UserPresses.Type(recorder.CheckpointList.gameObject, "0");
			Assert.Equal(new Vector3(1, 2, 3), rig.position);
			Assert.Equal("3.00", recorder.DurationLabel.text);
		}
	}

	/// <summary>
	/// A stored track of the sample area, "Run" (from the map's origin 0.001 degrees north in 10 s), given a checkpoint in
	/// the snake tracker's tools and saved; the next session reads the checkpoint back and plays the track with the
	/// recorder's clock, pausing at the checkpoint.
	/// </summary>
	[Fact]
	public void SnakeTrackIsSavedUnderTheAreaAndPlaysWithTheRecorderPausingAtItsCheckpoint()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Transform rig;
			var recorder = Map(out rig);
			Vector3[] points = SaveRunTrack(new DateTime(2020, 1, 1, 10, 0, 0)).Points.ConvertAll(p => p.Point).ToArray();
			var snake = SnakeTracker.Instance;
			Press("ButtonSnakeTracker");
			Assert.Equal(new List<string> { "Run" }, snake.SnakeTrackList.items);
			Host.UserPresses.Type(snake.SnakeTrackList.gameObject, "Run");
			MapMenuTests.Type("TimestampInput", "1");
			MapMenuTests.Type("PauseDurationInput", "2");
			Press("NewButton");
			Press("ButtonSnakeTracker");
			Assert.True(File.Exists(Path.Combine(AssetManager.Instance.GetSelectedAreaRootPath(), "SnakeTracks", "Run.json")));

			recorder = Map(out rig);
			snake = SnakeTracker.Instance;
			Press("ButtonSnakeTracker");
			Host.UserPresses.Type(snake.SnakeTrackList.gameObject, "Run");
			Assert.Single(snake.SnakeCheckpointList.items);
			Host.User.Click(recorder.PlayButton.gameObject);
			var marker = GameObject.Find("TrackPoint(Clone)").transform;
			Func<float> along = () => Vector3.Distance(new Vector3(points[0].x, 0, points[0].z), new Vector3(marker.position.x, 0, marker.position.z)) / Vector3.Distance(new Vector3(points[0].x, 0, points[0].z), new Vector3(points[1].x, 0, points[1].z));
			Engine.Run(0.5f, 0.1f);
			Assert.InRange(along(), 0.03f, 0.07f);
			// Held at the checkpoint during its pause, then on again.
			Engine.Run(1.5f, 0.1f);
			Assert.Equal(0.1f, along(), 2);
			Engine.Run(2f, 0.1f);
			Assert.InRange(along(), 0.18f, 0.23f);
		}
	}

	/// <summary>A track "Run" of two points 10 s apart going north from the map's origin, saved and shown on the map.</summary>
	static AssemblyCSharp.TrackData SaveRunTrack(DateTime start)
	{
		var tracks = Terrascope.Instance.TrackManager;
		var origin = Terrascope.Instance.TerrainManager.MapMetaData;
		var track = new AssemblyCSharp.TrackData { Name = "Run", AreaId = MapApp.AreaId, StartTime = start };
		for (int i = 0; i < 2; i++)
		{
			var p = new AssemblyCSharp.PointData { Latitude = (float)origin.ProjectionOriginLatitude + 0.001f * i, Longitude = (float)origin.ProjectionOriginLongitude, Time = start.AddSeconds(10 * i) };
			p.CalculateUnityPoint(tracks.UseSurface);
			track.Points.Add(p);
		}
		tracks.LoadTrack(tracks.PersistTrack(track), false);
		return track;
	}

	/// <summary>Three checkpoints 100 m apart along x, 2 s each.</summary>
	static Record Line()
	{
		var record = new Record("Line");
		for (int i = 0; i < 3; i++)
			record.NewCheckpoint(new Vector3(100 * i, 0, 0), Quaternion.identity, 2f);
		record.PreparePlay();
		return record;
	}

	[Fact]
	public void RecordPlaysOnlyBetweenItsFirstAndLastCheckpointStart()
	{
		var record = Line();
		Assert.Equal(new[] { 0f, 2f, 4f }, record.Checkpoints.ConvertAll(c => c.StartTime).ToArray());
		Assert.Null(record.GetTransform(-0.1f));
		Assert.Null(record.GetTransform(4f));
		Assert.Equal(0f, record.GetTransform(0f).Position.x, 2);
		Assert.Equal(100f, record.GetTransform(2f).Position.x, 2);
		float mid = record.GetTransform(3f).Position.x;
		Assert.InRange(mid, 101f, 199f);
	}

	[Fact]
	public void NewCheckpointGoesAfterTheGivenIndexOrAtTheEnd()
	{
		var record = Line();
		var a = record.NewCheckpoint(Vector3.one, Quaternion.identity, 1f, 0);
		Assert.Equal(1, record.Checkpoints.IndexOf(a));
		var b = record.NewCheckpoint(Vector3.one, Quaternion.identity, 1f, 3);
		Assert.Same(b, record.Checkpoints[record.Checkpoints.Count - 1]);
		// The last checkpoint has no distance, so no speed, and setting one changes nothing.
		b.Speed = 10f;
		Assert.Null(b.Speed);
		Assert.Equal(1f, b.Duration);
	}

	[Fact]
	public void SnakeTrackRemovesPausesThatHaveBegunAndScalesTime()
	{
		var track = new SnakeTrack("T") { TimeScale = 1 };
		Assert.Equal(0, track.AddCheckpoint(10, 2));
		float portion;
		Assert.Equal(5f, track.TimeAfterPauses(5, out portion));
		Assert.Equal(0f, portion);
		Assert.Equal(10f, track.TimeAfterPauses(11, out portion));
		Assert.Equal(0.5f, portion, 3);
		Assert.Equal(11f, track.TimeAfterPauses(13, out portion));

		// Checkpoints stay sorted by time; a later one added first ends up second.
		Assert.Equal(0, track.AddCheckpoint(4, 1));
		Assert.Equal(10f, track.TimeAfterPauses(12, out portion));

		track.TimeScale = 2;
		Assert.Equal(8f, track.TimeAfterPauses(5, out portion));
	}

	[Fact]
	public void SnakeTrackJsonKeepsColourScaleAndCheckpointsAndDefaultsAMissingScaleToOne()
	{
		var track = new SnakeTrack("Run") { TimeScale = 1.5f, TrackColor = new Color(1, 0, 0, 1) };
		track.AddCheckpoint(20, 3);
		track.AddCheckpoint(5, 1);
		var read = SnakeTrack.FromJson(track.ToJson());
		Assert.Equal("Run", read.TrackName);
		Assert.Equal(1.5f, read.TimeScale);
		Assert.Equal(track.TrackColor, read.TrackColor);
		Assert.Equal(new[] { 5f, 20f }, read.Checkpoints.ConvertAll(c => c.timestamp).ToArray());
		Assert.Equal(3f, read.Checkpoints[1].pauseDuration);

		var old = SnakeTrack.FromJson("{\"name\":\"Old\",\"color\":\"00FF00\",\"checkpoints\":[]}");
		Assert.Equal(1f, old.TimeScale);
		Assert.Empty(old.Checkpoints);
	}

	/// <summary>The snake tracker's tools closed and opened again go on with the chosen track: a checkpoint given then is saved.</summary>
	[Fact]
	public void ACheckpointGivenAfterTheSnakeToolsOpenAgainIsSaved()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Transform rig;
			Map(out rig);
			SaveRunTrack(DateTime.Now);
			Press("ButtonSnakeTracker");
			Host.UserPresses.Type(SnakeTracker.Instance.SnakeTrackList.gameObject, "Run");
			Press("ButtonSnakeTracker");
			Press("ButtonSnakeTracker");
			Press("NewButton");
			Press("ButtonSnakeTracker");
			string file = Path.Combine(AssetManager.Instance.GetSelectedAreaRootPath(), "SnakeTracks", "Run.json");
			Assert.Single(SnakeTrack.FromJson(File.ReadAllText(file)).Checkpoints);
		}
	}
}
