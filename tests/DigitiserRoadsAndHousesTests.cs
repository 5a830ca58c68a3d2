// Tests of the digitiser's road and house editing: lines drawn on the map, joined, thinned and saved to disk.
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using ObjectEditors;
using UnityEngine;
using Xunit;
using static DigitiserScene;

/// <summary>The digitiser's paths (roads) and buildings: drawn on the map, edited and saved with the map objects.</summary>
public class DigitiserRoadsAndHousesTests
{
	static ObjectDigitiser LoadAndLogIn(TestWorld world, AtlasServer atlas)
	{
		var d = DigitiserScene.Load(world, atlas.Address, MapSeason.Summer);
		EditAndLogIn(d);
		Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);
		return d;
	}

	[Fact]
	public void RoadDrawnJoinedAndThinnedOnTheMapIsSavedToDisk()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = LoadAndLogIn(world, atlas);
			// In summer the area's road comes from Atlas, without segments.
			var roads = Terrascope.Instance.RoadManager;
			var road = roads.Items.Single();
			Assert.Empty(road.Content.PathSegments);

			// Two lines drawn into it with "New line".
			Choose(d, "Line", "Path");
			Select(d, road.GetName());
			DrawLine(d, Ground(1500f, 1500f), Ground(1550f, 1450f), Ground(1600f, 1400f));
			DrawLine(d, Ground(1620f, 1380f), Ground(1700f, 1350f), Ground(1800f, 1200f));
			var lines = road.Content.PathSegments.Select(p => p.Line).ToList();
			Assert.Equal(new[] { 3, 3 }, lines.Select(l => l.Points.Length));

			// The first line's end joined onto the second's start: two lines meeting in one point.
			ClickAt(Ground(1600f, 1400f));
			ClickAt(Ground(1620f, 1380f), shift: true);
			Action(d, "Join points (J)");
			Assert.Equal(2, road.Content.PathSegments.Count);
			Assert.Equal(lines[1].Points[0], lines[0].Points[2]);
			Assert.Equal(1620f, lines[0].Points[2].x, 0);

			// The second line's middle point deleted.
			ClickAt(Ground(1700f, 1350f));
			Action(d, "Delete point (Delete)");
			Assert.Equal(new[] { 1620f, 1800f }, lines[1].Points.Select(p => Mathf.Round(p.x)));
			Press(d, "Enter");
			Assert.Null(d.SelectedObject);

			// Saved with the map objects (smoothed) and read back as the map reads its roads.
			Press(d, "SaveToDisk");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Successful!")), LastPopup(d)?.label.text);
			roads.UnloadAll();
			roads.ReadData(AssetManager.Instance);
			roads.BuildObjects();
			var read = roads.Items.Single().Content.PathSegments.Select(p => p.Line.Points).ToList();
			Assert.Equal(2, read.Count);
			Assert.InRange(Vector2.Distance(new Vector2(1500f, 1500f), XZ(read[0][0])), 0f, 0.1f);
			Assert.InRange(Vector3.Distance(read[1][0], read[0][read[0].Length - 1]), 0f, 0.01f);
			Assert.InRange(Vector2.Distance(new Vector2(1800f, 1200f), XZ(read[1][read[1].Length - 1])), 0f, 0.1f);
			Assert.DoesNotContain(read[1], p => Vector2.Distance(new Vector2(1700f, 1350f), XZ(p)) < 20f);
		}
	}

	[Fact]
	public void HouseOutlineDrawnOnTheMapIsSavedClosedToDisk()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = LoadAndLogIn(world, atlas);
			var houses = Terrascope.Instance.HouseManager;
			int before = houses.Items.Count();

			// A new building needs an outline before it is taken.
			Choose(d, "Area", "Buildings");
			Press(d, "New");
			Field("Name", "Valley Barn");
			Press(d, "Enter");
			Assert.True(Popped(d, "Draw house"));
			Vector3[] corners = { Ground(1400f, 1100f), Ground(1430f, 1100f), Ground(1430f, 1120f), Ground(1400f, 1120f) };
			DrawLine(d, corners);
			Press(d, "Enter");
			Assert.Null(d.SelectedObject);

			Press(d, "SaveToDisk");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Successful!")), LastPopup(d)?.label.text);

			// Read back as the house manager reads them (it loads none on a phone).
			var saved = new DataLoaderBinaryMultipleMapObjectFiles<HouseManagedObject, HouseContent>("Houses").Load(AssetManager.Instance);
			Assert.Equal(before + 1, saved.Count);
			var outline = saved.Single(h => h.Name == "Valley Barn").Lines.Single().Points;
			Assert.Equal(5, outline.Length);
			Assert.Equal(outline[0], outline[4]);
			Assert.InRange(Vector2.Distance(XZ(corners[2]), XZ(outline[2])), 0f, 0.1f);
		}
	}

	[Fact]
	public void ShowingARoadLineLogsNoErrorForTheRendererThatNeverHeldIt()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			DigitiserScene.Load(world, atlas.Address);
			var road = Terrascope.Instance.RoadManager.Items.Single();
			var segment = road.Content.PathSegments.First();
			var errors = new List<string>();
			Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error) errors.Add(text); };
			Application.logMessageReceived += log;
			try
			{
				// Shown unselected, hidden, shown again: the selected lines' renderer never held it.
				road.Show(segment, true);
				road.Show(segment, false);
				road.Show(segment, true);
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Empty(errors);
		}
	}
}
