using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The camera recorder and the snake track: records and tracks saved as JSON under the area's folder and played back.</summary>
public class RecorderTests
{
	/// <summary>The shared AssetManager on the test's folder with an area selected, in a Ski app.</summary>
	internal static AssetManager FreshAssetManager(TestWorld world, string country, string area)
	{
		Variants.RegisterApplicationInfo(AssemblyCSharp.ApplicationType.Ski);
		AssetManager.Init(false);
		AssetManager.Instance.SetArea(country, area);
		return AssetManager.Instance;
	}

	/// <summary>Fills every empty inspector slot as a scene file would: a child object, or a child carrying the component.</summary>
	internal static void Wire(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.GetValue(c) as UnityEngine.Object != null) continue;
			var child = new GameObject(f.Name);
			child.transform.SetParent(c.transform, false);
			if (f.FieldType == typeof(GameObject)) f.SetValue(c, child);
			else if (f.FieldType == typeof(Transform)) f.SetValue(c, child.transform);
			else if (f.FieldType == typeof(Material)) { f.SetValue(c, new Material(Shader.Find("Unlit/Texture"))); UnityEngine.Object.DestroyImmediate(child); }
			else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) f.SetValue(c, child.AddComponent(f.FieldType));
			else UnityEngine.Object.DestroyImmediate(child);
		}
	}

	/// <summary>The recorder's part of the map scene: the camera rig with the main camera, the Recorder and the SnakeTracker it drives.</summary>
	static Recorder BuildScene(out Transform rig)
	{
		Recorder recorder = null;
		Transform r = null;
		Engine.Build(() =>
		{
			r = new GameObject("CameraRig").transform;
			var cam = new GameObject("Main Camera");
			cam.tag = "MainCamera";
			cam.AddComponent<Camera>();
			cam.transform.SetParent(r, false);

			var snake = new GameObject("SnakeTracker").AddComponent<SnakeTracker>();
			snake.TrackPointPrefab = new GameObject("TrackPoint");
			snake.TrackPointPrefab.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
			snake.TrackPointPrefab.AddComponent<ScaleRelativeToCamera>();
			Wire(snake);

			recorder = new GameObject("Recorder").AddComponent<Recorder>();
			Wire(recorder);
		});
		Engine.Tick(0.1f);
		rig = r;
		return recorder;
	}

	static void Click(UIButton button)
	{
		button.gameObject.SendMessage("OnClick");
	}

	[Fact]
	public void RecordIsSavedUnderTheAreaAndPlaysBackThroughItsCheckpoints()
	{
		using (var world = new TestWorld())
		{
			var assets = FreshAssetManager(world, "Testland", "TestValley");
			Transform rig;
			var recorder = BuildScene(out rig);

			recorder.RecordModeToggle.value = true;
			recorder.NameLabel.text = "Tour";
			Click(recorder.NewRecordButton);
			recorder.DurationLabel.text = "2";
			foreach (var p in new[] { new Vector3(0, 100, 0), new Vector3(100, 100, 0), new Vector3(200, 100, 0) })
			{
				rig.position = p;
				Click(recorder.NewButton);
			}
			Click(recorder.SaveButton);

			string file = Path.Combine(assets.GetSelectedAreaRootPath(), "Records", "Tour.json");
			Assert.True(File.Exists(file));

			// The next session's recorder reads the record back from the area's folder and plays it from the start.
			Engine.Reset();
			recorder = BuildScene(out rig);
			recorder.RecordModeToggle.value = true;
			Assert.Equal(new List<string> { "Tour" }, recorder.RecordList.items);
			Assert.Equal(new List<string> { "0", "1", "2" }, recorder.CheckpointList.items);

			rig.position = new Vector3(0, 500, 0);
			Click(recorder.PlayButton);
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
			var assets = FreshAssetManager(world, "Testland", "TestValley");
			string folder = Path.Combine(assets.GetSelectedAreaRootPath(), "Records");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "Broken.json"), "{ \"name\": \"Broken\", \"checkpoints\": [ { \"duration\": ");
			File.WriteAllText(Path.Combine(folder, "Good.json"),
				"{\"name\":\"Good\",\"checkpoints\":[{\"duration\":3.0,\"position\":[1.0,2.0,3.0],\"rotation\":[0.0,0.0,0.0,1.0]}]}");
			Transform rig;
			var recorder = BuildScene(out rig);

			recorder.RecordModeToggle.value = true;

			Assert.Equal(new List<string> { "Good" }, recorder.RecordList.items);
			Assert.Equal("Good", recorder.RecordList.value);
			recorder.CheckpointList.value = "0";
			Assert.Equal(new Vector3(1, 2, 3), rig.position);
			Assert.Equal("3.00", recorder.DurationLabel.text);
		}
	}

	/// <summary>
	/// The map scene (the sample area) with its recorder and snake tracker, and one stored track, "Run", loaded by
	/// TrackManager: from the map's origin 0.001 degrees north in 10 s.
	/// </summary>
	static SnakeTracker BuildMapWithTrack(TestWorld world, out Recorder recorder, out Vector3[] points)
	{
		// The area chosen in the start-up scene: TrackManager keeps that area's tracks.
		MapScene.Load(world, () => new GameObject("Managers").AddComponent<FPManager>().gameObject.AddComponent<UIMainController>().chosenArea = new AssemblyCSharp.FPArea { Id = "SampleValley" });
		recorder = Recorder.Instance;
		var tracks = Terrascope.Instance.TrackManager;
		var origin = Terrascope.Instance.TerrainManager.MapMetaData;
		var start = new DateTime(2020, 1, 1, 10, 0, 0);
		var track = new AssemblyCSharp.TrackData { Name = "Run", AreaId = "SampleValley", StartTime = start };
		for (int i = 0; i < 2; i++)
		{
			var p = new AssemblyCSharp.PointData { Latitude = (float)origin.ProjectionOriginLatitude + 0.001f * i, Longitude = (float)origin.ProjectionOriginLongitude, Time = start.AddSeconds(10 * i) };
			p.CalculateUnityPoint(tracks.UseSurface);
			track.Points.Add(p);
		}
		points = track.Points.ConvertAll(p => p.Point).ToArray();
		tracks.LoadTrack(tracks.PersistTrack(track), false);
		Engine.Tick(0.1f);
		return SnakeTracker.Instance;
	}

	[Fact]
	public void SnakeTrackIsSavedUnderTheAreaAndPlaysWithTheRecorderPausingAtItsCheckpoint()
	{
		using (var world = new TestWorld())
		{
			Recorder recorder;
			Vector3[] points;
			var snake = BuildMapWithTrack(world, out recorder, out points);
			snake.ToggleContainer();
			Assert.Equal(new List<string> { "Run" }, snake.SnakeTrackList.items);
			snake.SnakeTrackList.value = "Run";
			snake.TimestampLabel.text = "1";
			snake.DurationLabel.text = "2";
			snake.OnNewButtonClick();
			snake.ToggleContainer();
			Assert.True(File.Exists(Path.Combine(AssetManager.Instance.GetSelectedAreaRootPath(), "SnakeTracks", "Run.json")));

			// The next session reads the checkpoint back and plays the track with the recorder's clock.
			Engine.Reset();
			snake = BuildMapWithTrack(world, out recorder, out points);
			snake.ToggleContainer();
			snake.SnakeTrackList.value = "Run";
			Assert.Single(snake.SnakeCheckpointList.items);
			Click(recorder.PlayButton);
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
}
