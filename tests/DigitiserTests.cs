using System.Linq;
using System.Xml.Linq;
using AssemblyCSharp;
using ObjectEditors;
using LitJson;
using UnityEngine;
using Xunit;
using static DigitiserScene;

/// <summary>The digitiser in the host's dev map: map objects loaded from Atlas, edited on the map and saved back to Atlas, to disk and to GPX; the batch publish.</summary>
public class DigitiserTests
{
	static string Piste(int id, string name, int atlasType, params Vector3[] points)
	{
		return "{\"id\":" + id + ",\"name\":\"" + name + "\",\"area\":{\"id\":11},\"piste_type\":" + atlasType + ",\"lifts\":[],\"contributors\":[],\"topology_data\":null,"
			+ kModeration + ",\"geo_data\":{\"type\":\"MultiLineString\",\"coordinates\":[" + Coordinates(points) + "]}}";
	}

	static string Point(Vector3 model)
	{
		string c = Coordinates(model);
		return "{\"type\":\"Point\",\"coordinates\":" + c.Substring(1, c.Length - 2) + "}";
	}

	static string Symbol(int id, string name, SymbolType type, Vector3 at)
	{
		return "{\"id\":" + id + ",\"name\":\"" + name + "\",\"area\":{\"id\":11},\"symbol_type\":" + (int)type
			+ ",\"contributors\":[],\"tags\":[]," + kModeration + ",\"geo_data\":" + Point(at) + "}";
	}

	static string Label(int id, string name, MapLabelType type, string caption, Vector3 at)
	{
		return "{\"id\":" + id + ",\"name\":\"" + name + "\",\"label_type\":" + (int)type + ",\"caption\":\"" + caption
			+ "\",\"display_weight\":2,\"geo_data\":" + Point(at) + "}";
	}

	static string Lift(int id, string name, params Vector3[] points)
	{
		return "{\"id\":" + id + ",\"name\":\"" + name + "\",\"area\":{\"id\":11},\"lift_type\":" + (int)LiftType.Chair + ",\"contributors\":[],"
			+ kModeration + ",\"geo_data\":{\"type\":\"MultiLineString\",\"coordinates\":[" + Coordinates(points) + "]}}";
	}

	static string Route(int id, string name, params Vector3[] points)
	{
		return "{\"id\":" + id + ",\"name\":\"" + name + "\",\"area\":{\"id\":11},\"grade\":100,\"contributors\":[],\"topology_data\":null,"
			+ kModeration + ",\"geo_data\":{\"type\":\"MultiLineString\",\"coordinates\":[" + Coordinates(points) + "]}}";
	}

	[Fact]
	public void PisteDrawnOnTheMapIsSavedToAtlas()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address);
			atlas.Lists["pistes"] = "[" + Piste(21, "Summit Run", 3, Ground(2100f, 2300f), Ground(1700f, 1700f), Ground(1300f, 1000f)) + "]";
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);
			var pistes = Terrascope.Instance.PisteManager;
			Assert.Equal(new[] { "Summit Run" }, pistes.Pistes.Select(p => p.GetName()));

			// A new piste: two lines drawn with "New line", the end of the first joined to the start of the second.
			Choose(d, "Line", "Piste");
			Press(d, "New");
			DrawLine(d, Ground(1500f, 1500f), Ground(1550f, 1450f), Ground(1600f, 1400f));
			DrawLine(d, Ground(1620f, 1380f), Ground(1700f, 1300f), Ground(1800f, 1200f));
			var piste = (PisteManagedObject)d.SelectedObject;
			Assert.Equal(new[] { 3, 3 }, piste.Lines.Where(l => !AnyObjectEditor.IsTemporaryLine(l)).Select(l => l.Points.Length));

			// Joined, the first line's end and the second's start are one point of a single line.
			ClickAt(Ground(1600f, 1400f));
			ClickAt(Ground(1620f, 1380f), shift: true);
			Action(d, "Join points (J)");
			var line = piste.Lines.Single(l => !AnyObjectEditor.IsTemporaryLine(l));
			Assert.Equal(5, line.Points.Length);
			Assert.Equal(1620f, line.Points[2].x, 0);

			// A point dragged aside, another deleted.
			DragFrom(Ground(1550f, 1450f));
			DragTo(Ground(1530f, 1480f));
			Release();
			Assert.Equal(1530f, line.Points[1].x, 0);
			Assert.Equal(1480f, line.Points[1].z, 0);
			ClickAt(Ground(1700f, 1300f));
			Action(d, "Delete point (Delete)");
			Assert.Equal(new[] { 1500f, 1530f, 1620f, 1800f }, line.Points.Select(p => Mathf.Round(p.x)));

			Field("Name", "Forest Glade");
			Press(d, "Enter");
			Assert.Null(d.SelectedObject);
			Assert.Equal("Forest Glade", piste.GetName());

			Press(d, "SaveToAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Save completed")), LastPopup(d)?.label.text);
			// Only the edited piste went to Atlas: new, so posted in the map's area with both lines joined.
			var posted = atlas.Bodies("POST /api/v1/pistes").Select(JsonMapper.ToObject).Single();
			Assert.Empty(atlas.Bodies("PUT /api/v1/pistes/21"));
			Assert.Equal("Forest Glade", (string)posted["name"]);
			Assert.Equal(11, (int)posted["area_id"]);
			var coordinates = posted["geo_data"]["coordinates"];
			Assert.Equal(1, coordinates.Count);
			Assert.Equal(4, coordinates[0].Count);
			Assert.Equal(CoordinateGeometry.ModelToWorld(line.Points[1]).Longitude, (double)coordinates[0][1][0], 9);
			Assert.Equal("500", piste.Content.Id);
		}
	}

	[Fact]
	public void TopologyTapsChooseTheStartAndAJunctionsInArcAndAreSavedToAtlas()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address);
			// A piste of three lines: west (0) and east (1) from their own starts meet at a junction, down (2) goes on from it.
			Vector3 junction = Ground(1600f, 1400f);
			Vector3[] west = { Ground(1500f, 1300f), Ground(1550f, 1350f), junction }, east = { Ground(1700f, 1300f), Ground(1650f, 1350f), junction };
			Vector3[] down = { junction, Ground(1600f, 1500f), Ground(1600f, 1600f) };
			atlas.Lists["pistes"] = "[" + Piste(21, "Twin Cols", 3, west).Replace(Coordinates(west), Coordinates(west) + "," + Coordinates(east) + "," + Coordinates(down)) + "]";
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);
			Choose(d, "Line", "Piste");
			Select(d, "Twin Cols");

			// In the topology view, a tap on the east start's marker makes it the default start (the west one was), and a tap on
			// the east line's indicator a few metres from the junction makes it the junction's in-arc choice.
			Action(d, "Topology (T)");
			ClickAt(east[0]);
			ClickAt(junction + (east[1] - junction).normalized * 6f);
			Press(d, "Enter");
			Press(d, "SaveToAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Save completed")), LastPopup(d)?.label.text);
			var topology = atlas.Bodies("PUT /api/v1/pistes/21").Select(JsonMapper.ToObject).Single()["topology_data"];
			Assert.Equal(1, (int)topology["start_line"]);
			Assert.Equal(1, (int)topology["line_overrides"][2]["in"]);
		}
	}

	[Fact]
	public void SymbolsAndLabelsPlacedOnTheMapAreSavedToDiskAndReadBack()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			// In summer Atlas gives the roads and routes too: everything saved comes from it.
			var d = DigitiserScene.Load(world, atlas.Address, MapSeason.Summer);
			atlas.Lists["points_of_interest"] = "[" + Symbol(41, "Valley Cafe", SymbolType.Cafe, Ground(1250f, 900f)) + "]";
			atlas.Lists["labels"] = "[" + Label(51, "Sample Peak", MapLabelType.Summit, "Sample Peak", Ground(2100f, 2300f)) + "]";
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);
			var symbols = Terrascope.Instance.SymbolManager;
			var labels = Terrascope.Instance.LabelManager;

			// A new cafe needs a place before it is taken (and, not yet moderated in Atlas, is saved as new).
			Choose(d, "Point", "Cafe");
			Press(d, "New");
			Field("Name", "Alpine Cafe");
			Press(d, "Enter");
			Assert.True(Popped(d, "Set symbol position"));
			ClickAt(Ground(1900f, 1700f));
			Press(d, "Enter");
			Assert.Null(d.SelectedObject);

			// The old cafe dragged to the car park; a new label placed, the peak's caption given its height.
			Select(d, "Valley Cafe");
			DragFrom(Ground(1250f, 900f));
			DragTo(Ground(1300f, 950f));
			Release();
			Press(d, "Enter");
			Choose(d, "Point", "Map label");
			Press(d, "New");
			Field("Name", "North Col");
			Field("Caption", "North Col 2890 m");
			ClickAt(Ground(1600f, 2600f));
			Press(d, "Enter");
			Select(d, "Sample Peak");
			Field("Caption", "Sample Peak 3012 m");
			Press(d, "Enter");
			Assert.Equal(new[] { "North Col", "Sample Peak" }, labels.ManagedLabels.Keys.OrderBy(n => n));

			// To Atlas, where the new ones are moderated, back from it, and all saved to disk and web.
			Press(d, "SaveToAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Save completed")), LastPopup(d)?.label.text);
			Press(d, "LoadFromAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);
			Press(d, "SaveToDisk");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Successful!")), LastPopup(d)?.label.text);

			// Read back as the map reads its objects.
			symbols.UnloadAll();
			labels.UnloadAll();
			symbols.ReadData(AssetManager.Instance);
			symbols.BuildObjects();
			labels.ReadData(AssetManager.Instance);
			labels.BuildObjects();
			var cafes = symbols.Items.ToDictionary(s => s.GetName());
			Assert.Equal(new[] { "Alpine Cafe", "Valley Cafe" }, cafes.Keys.OrderBy(n => n));
			// Placed, and dragged about 70 m to within a few metres (the drag keeps the screen offset of the grab).
			Assert.InRange(Vector2.Distance(new Vector2(1900f, 1700f), XZ(cafes["Alpine Cafe"].Location)), 0f, 2f);
			Assert.InRange(Vector2.Distance(new Vector2(1300f, 950f), XZ(cafes["Valley Cafe"].Location)), 0f, 5f);
			Assert.Equal("North Col 2890 m", labels.ManagedLabels["North Col"].Content.Caption);
			Assert.Equal("Sample Peak 3012 m", labels.ManagedLabels["Sample Peak"].Content.Caption);

			// And as the web reads them.
			string web = AssetManager.Instance.GetSourceWebContentPath();
			var webSymbols = JsonMapper.ToObject(System.IO.File.ReadAllText(System.IO.Path.Combine(web, "symbols.json")));
			Assert.Equal(new[] { "Alpine Cafe", "Valley Cafe" }, Enumerable.Range(0, webSymbols.Count).Select(i => (string)webSymbols[i]["name"]).OrderBy(n => n));
			var webLabels = JsonMapper.ToObject(System.IO.File.ReadAllText(System.IO.Path.Combine(web, "labels.json")));
			Assert.Equal(new[] { "North Col 2890 m", "Sample Peak 3012 m" }, Enumerable.Range(0, webLabels.Count).Select(i => (string)webLabels[i]["caption"]).OrderBy(n => n));
		}
	}

	[Fact]
	public void PistesAndLiftsAreExportedAsGpxTracks()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address);
			Vector3[] run = { Ground(2100f, 2300f), Ground(1700f, 1700f), Ground(1300f, 1000f) };
			atlas.Lists["pistes"] = "[" + Piste(21, "Summit Run", 3, run) + "]";
			atlas.Lists["lifts"] = "[" + Lift(31, "Summit Express", Ground(1300f, 950f), Ground(2080f, 2260f)) + "]";
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);

			Press(d, "ExportGPX");
			Assert.True(Popped(d, "Export complete!"));
			string folder = AssetManager.Instance.GetSelectedAreaLocalGPXPath();
			XNamespace gpx = "http://www.topografix.com/GPX/1/1";
			var piste = XDocument.Load(System.IO.Path.Combine(folder, "Pistes", "Summit Run.gpx"));
			var points = piste.Descendants(gpx + "trkpt").ToList();
			Assert.Equal(3, points.Count);
			var start = CoordinateGeometry.ModelToWorld(run[0]);
			Assert.Equal(start.Latitude, (double)points[0].Attribute("lat"), 5);
			Assert.Equal(start.Longitude, (double)points[0].Attribute("lon"), 5);
			var lift = XDocument.Load(System.IO.Path.Combine(folder, "Lifts", "Summit Express.gpx"));
			Assert.Equal("Summit Express", (string)lift.Descendants(gpx + "name").First());
			Assert.True(lift.Descendants(gpx + "trkpt").Count() >= 2);
		}
	}

	[Fact]
	public void AtlasRefusalsAreShownAndARefusedSaveIsSentAgainAfterLoggingInAgain()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address);
			atlas.Lists["pistes"] = "[" + Piste(21, "Summit Run", 3, Ground(2100f, 2300f), Ground(1700f, 1700f), Ground(1300f, 1000f)) + "]";
			// A list Atlas fails to give stops the load.
			atlas.Refuse = line => line == "GET /api/v1/maps/7/lifts" ? 500 : 0;
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Unable to load lifts from Atlas")), LastPopup(d)?.label.text);
			atlas.Refuse = line => 0;
			Press(d, "LoadFromAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);

			Choose(d, "Line", "Piste");
			Select(d, "Summit Run");
			Field("Name", "Summit Run Top");
			Press(d, "Enter");

			// Atlas no longer knows the session: the save fails and the key is forgotten.
			atlas.Refuse = line => line.StartsWith("PUT ") ? 401 : 0;
			Press(d, "SaveToAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Unable to save pistes to Altas")), LastPopup(d)?.label.text);
			Assert.False(d.loginDialog.HasValues);

			// The next save asks for the login and sends the same edit.
			atlas.Refuse = line => 0;
			Press(d, "SaveToAtlas");
			LogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Save completed")), LastPopup(d)?.label.text);
			var puts = atlas.Bodies("PUT /api/v1/pistes/21").Select(JsonMapper.ToObject).ToList();
			Assert.Equal(2, puts.Count);
			Assert.Equal("Summit Run Top", (string)puts[1]["name"]);
			Assert.Equal(2, atlas.Bodies("POST /api/v1/sessions").Count);
		}
	}

	/// <summary>In summer a refused bike route is reported though the hike routes after it save, and its edit is sent again.</summary>
	[Fact]
	public void ARefusedBikeRouteSaveIsShownAndSentAgain()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address, MapSeason.Summer);
			atlas.Lists["bikes"] = "[" + Route(31, "Ridge Ride", Ground(1500f, 1500f), Ground(1600f, 1400f)) + "]";
			atlas.Lists["hikes"] = "[" + Route(32, "Lake Walk", Ground(1500f, 1300f), Ground(1600f, 1200f)) + "]";
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);
			foreach (var route in new[] { new[] { "Bike Route", "Ridge Ride" }, new[] { "Hike Route", "Lake Walk" } })
			{
				Choose(d, "Line", route[0]);
				Select(d, route[1]);
				Field("Name", route[1] + " Loop");
				Press(d, "Enter");
			}

			atlas.Refuse = line => line == "PUT /api/v1/bikes/31" ? 500 : 0;
			Press(d, "SaveToAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Unable to save bikes to Altas")), LastPopup(d)?.label.text);
			atlas.Refuse = line => 0;
			Press(d, "SaveToAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Save completed")), LastPopup(d)?.label.text);
			Assert.Equal("Ridge Ride Loop", (string)atlas.Bodies("PUT /api/v1/bikes/31").Select(JsonMapper.ToObject).Last()["name"]);
		}
	}

	[Fact]
	public void ZoneDrawnOnTheMapIsSavedToAtlasAsAClosedPolygon()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address);
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);

			Choose(d, "Area", "Moguls");
			Press(d, "New");
			Field("Name", "North Bumps");
			Press(d, "Enter");
			Assert.True(Popped(d, "Draw zone"));
			Vector3[] corners = { Ground(1700f, 1800f), Ground(1900f, 1800f), Ground(1900f, 2000f), Ground(1700f, 2000f) };
			DrawLine(d, corners);
			Press(d, "Enter");
			Assert.Null(d.SelectedObject);
			var zone = Terrascope.Instance.ZoneManager.ManagedZones["North Bumps"];
			Assert.Equal(5, zone.Content.ModelPolygon.Points.Length);

			Press(d, "SaveToAtlas");
			Assert.True(MapScene.RunUntil(() => Popped(d, "Save completed")), LastPopup(d)?.label.text);
			var posted = atlas.Bodies("POST /api/v1/zones").Select(JsonMapper.ToObject).Single();
			Assert.Equal("North Bumps", (string)posted["name"]);
			Assert.Equal((int)ZoneType.Moguls, (int)posted["zone_type"]);
			Assert.Equal(11, (int)posted["area_id"]);
			var ring = posted["geo_data"]["coordinates"][0];
			Assert.Equal(5, ring.Count);
			Assert.Equal(ring[0].ToJson(), ring[4].ToJson());
			Assert.Equal(CoordinateGeometry.ModelToWorld(corners[2]).Latitude, (double)ring[2][1], 5);
			Assert.Equal("500", zone.Content.Id);
		}
	}

	[Fact]
	public void BatchPublishSavesTheWinterSampleToDiskAndUploadsItsZipsToTheBucket()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			atlas.Lists["weather"] = "<p>Sunny</p>";
			atlas.Lists["info"] = "<p>Open</p>";
			MapApp.Start(world, new Host.Options { Downloaded = true, Atlas = atlas.Address, Publish = "editor@example.org:secret" });
			Assert.True(MapApp.Open());
			Assert.True(MapApp.RunUntil(() => Engine.QuitRequested));

			// In winter Atlas gives no routes: the sample's own route is kept, and published as its moderation allows.
			var am = AssetManager.Instance;
			string source = am.GetSelectedAreaFTPSourcePath() + "/";
			Assert.Equal(new[] { "Content.zip", "MapObjects.zip", "OSM.zip", "WebContent.zip" },
				Host.Publish.Uploaded.Select(u => u.Substring(source.Length, u.IndexOf(' ') - source.Length)).OrderBy(k => k));
			using (var zip = new ICSharpCode.SharpZipLib.Zip.ZipFile(am.GetSelectedAreaSourceZipPath(BigMapResources.ZipType.Content) + ".zip"))
			{
				Assert.NotNull(zip.GetEntry("Routes/Panorama Trail.bytes"));
				Assert.NotNull(zip.GetEntry("Info/weather.html"));
			}
		}
	}

	[Fact]
	public void NewStartsAnObjectWhenAtlasGaveNoMap()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address);
			atlas.Refuse = line => line == "GET /api/v1/maps" ? 500 : 0;
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Failed to load list of maps")), LastPopup(d)?.label.text);
			Choose(d, "Point", "Cafe");
			Press(d, "New");
			Assert.NotNull(d.SelectedObject);
		}
	}

	[Fact]
	public void AJunctionsInArcFromAtlasIsKeptBesideALineDroppedOnLoad()
	{
		using (var world = new TestWorld())
		using (var atlas = new AtlasServer())
		{
			var d = DigitiserScene.Load(world, atlas.Address);
			// A line of one repeated point (dropped on load), then west and east meeting at a junction and down from it, whose in-arc is east.
			Vector3 junction = Ground(1600f, 1400f);
			Vector3[] west = { Ground(1500f, 1300f), junction }, east = { Ground(1700f, 1300f), junction }, down = { junction, Ground(1600f, 1600f) };
			string lines = Coordinates(west[0], west[0]) + "," + Coordinates(west) + "," + Coordinates(east) + "," + Coordinates(down);
			string topology = "\"topology_data\":{\"start_line\":-1,\"line_overrides\":[{},{},{},{\"in\":2}]}";
			atlas.Lists["pistes"] = "[" + Piste(21, "Twin Cols", 3, west).Replace(Coordinates(west), lines).Replace("\"topology_data\":null", topology) + "]";
			EditAndLogIn(d);
			Assert.True(MapScene.RunUntil(() => Popped(d, "Load completed")), LastPopup(d)?.label.text);
			var piste = Terrascope.Instance.PisteManager.Pistes.Single();
			Assert.Equal(piste.Lines.ElementAt(1).Uid, piste.topology.Nodes.Single(n => n.IsMergeNode).inArcOverride);
		}
	}
}
