// The map objects saved and reloaded with the managers' loaders, as the managers call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>Pistes, lifts, symbols, routes and roads through their loaders' SaveAll and LoadAll.</summary>
public class MapObjectStoreTests
{
	/// <summary>The sample's map opened from the start, and the store of its area (the managed objects project their points with the area's metadata).</summary>
	internal static AssetManager SampleMap(TestWorld world)
	{
		MapApp.Start(world);
		Assert.True(MapApp.Open());
		return AssetManager.Instance;
	}

	internal static Line Line3(float x)
	{
		return new Line(new[] { new Vector3(x, 100, 0), new Vector3(x + 50, 110, 40), new Vector3(x + 100, 120, 100) });
	}

	static T Named<T>(T content, string id, string name) where T : DalvolixContent
	{
		content.Id = id;
		content.Filename = name;
		content.Name.SetTranslation("EN", name);
		return content;
	}

	/// <summary>A piste as the manager holds it once shown (its lines smoothed: the loader saves the smooth lines).</summary>
	internal static PisteManagedObject Piste(string id, string name, PisteType type)
	{
		var pmo = new PisteManagedObject();
		var content = Named(new PisteContent(), id, name);
		content.PisteType = type;
		pmo.LoadPiste(null, new ModelLineData(Line3(0)), content);
		foreach (Line line in pmo.Lines)
			pmo.GetSmoothLine(line);
		return pmo;
	}

	[Fact]
	public void PistesSavedByTheirLoaderReloadWithLinesAndContent()
	{
		using (var world = new TestWorld())
		{
			var am = SampleMap(world);
			var loader = new PisteDataLoaderBinaryMultipleFiles(false);
			loader.SaveAll(am, new List<PisteManagedObject> { Piste("p1", "Summit: Run", PisteType.Red), Piste("p2", "Valley Way", PisteType.Blue) });

			var back = ((List<PisteData>)loader.LoadAll(am)).OrderBy(p => p.Content.Id).ToList();
			Assert.Equal(2, back.Count);
			// The file name is made safe, and geometry and content pair up by it.
			Assert.Equal("Summit_ Run", back[0].Content.Filename);
			Assert.Equal("Summit: Run", (string)back[0].Content.Name);
			Assert.Equal(PisteType.Red, back[0].Content.PisteType);
			Assert.True(back[0].ModelLineData.Lines[0].Points.Length >= 3);

			// Saving again replaces the folder: a piste left out is gone, and off-piste lines keep their own folder.
			loader.SaveAll(am, new List<PisteManagedObject> { Piste("p2", "Valley Way", PisteType.Blue) });
			new PisteDataLoaderBinaryMultipleFiles(true).SaveAll(am, new List<PisteManagedObject> { Piste("o1", "Couloir", PisteType.OffPiste) });
			Assert.Equal(new[] { "p2" }, ((List<PisteData>)loader.LoadAll(am)).Select(p => p.Content.Id));
			Assert.Equal(new[] { "o1" }, ((List<PisteData>)new PisteDataLoaderBinaryMultipleFiles(true).LoadAll(am)).Select(p => p.Content.Id));
		}
	}

	/// <summary>A chair lift with its lift line and a digitised line.</summary>
	internal static LiftManagedObject Lift()
	{
		var content = Named(new LiftContent(), "l1", "Summit Express");
		content.LiftType = LiftType.Chair;
		var lmo = new LiftManagedObject();
		var mld = new ModelLineData(Line3(0));
		mld.Lines.Add(Line3(500));
		lmo.LoadLift(null, mld, content);
		return lmo;
	}

	[Fact]
	public void LiftsReloadWithTheirDigitisedLine()
	{
		using (var world = new TestWorld())
		{
			var am = SampleMap(world);
			var loader = new LiftDataLoaderBinaryMultipleFiles();
			loader.SaveAll(am, new List<LiftManagedObject> { Lift() });
			LiftData back = Assert.Single((List<LiftData>)loader.LoadAll(am));

			Assert.Equal(LiftType.Chair, back.Content.LiftType);
			Assert.Equal(2, back.ModelLineData.Lines.Count);
			Assert.Equal(500f, back.ModelLineData.Lines[1].Points[0].x);
		}
	}

	[Fact]
	public void SymbolsAreKeptInTheirTypesFolderAndReloadAtTheirPlace()
	{
		using (var world = new TestWorld())
		{
			var am = SampleMap(world);
			var smo = Terrascope.Instance.SymbolManager.GetAllSymbolsOfTypes(new List<SymbolType> { SymbolType.Restaurant }).Single();
			smo.Content.Services = new List<ServiceType> { ServiceType.SelfService };
			var loader = new SymbolDataLoaderBinaryMultipleFiles();
			loader.SaveAll(am, new List<SymbolManagedObject> { smo });
			Assert.True(File.Exists(am.GetSelectedAreaMapObjectsPath() + "/Symbols/Restaurant/" + smo.Content.Filename + ".bytes"));

			SymbolData back = Assert.Single((List<SymbolData>)loader.LoadAll(am));
			Assert.Equal(SymbolType.Restaurant, back.Content.SymbolType);
			Assert.Equal(new[] { ServiceType.SelfService }, back.Content.Services);
			Assert.Equal(smo.Location, back.ModelPointData.Point);
		}
	}

	[Fact]
	public void RoutesReloadAsTheirKindAndAnOtherKindIsRefused()
	{
		using (var world = new TestWorld())
		{
			var am = SampleMap(world);
			var rmo = new RouteManagedObject();
			rmo.LoadRoute(null, new ModelLineData(Line3(0)), Named(new HikeRoute(), "r1", "Panorama Trail"));
			foreach (Line line in rmo.Lines)
				rmo.GetSmoothLine(line);

			var loader = new RouteDataLoaderBinaryMultipleFiles();
			loader.SaveAll(am, new List<RouteManagedObject> { rmo });
			RouteData back = Assert.Single((List<RouteData>)loader.LoadAll(am));
			Assert.IsType<HikeRoute>(back.Content);
			Assert.Equal("Panorama Trail", (string)back.Content.Name);
			Assert.NotEmpty(back.ModelLineData.Lines);

			var plain = new RouteManagedObject();
			plain.LoadRoute(null, new ModelLineData(Line3(0)), Named(new RouteContent(), "r2", "Plain"));
			Assert.ThrowsAny<Exception>(() => loader.SaveAll(am, new List<RouteManagedObject> { plain }));
		}
	}

	[Fact]
	public void RoadsSplitByTheirSourceAndReloadAsOneNetwork()
	{
		using (var world = new TestWorld())
		{
			var am = SampleMap(world);
			var roads = new RoadContent { Name = RoadContent.kDefaultName, PathSegments = new List<PathSegment>() };
			roads.PathSegments.Add(new PathSegment(Line3(0)) { Id = "osm1", PathType = PathType.Track, Source = RoadContent.kOsmSource });
			roads.PathSegments.Add(new PathSegment(Line3(300)) { Id = "dig1", PathType = PathType.MinorRoad, Source = RoadContent.kDigitiserSource });

			var loader = new RoadDataLoaderBinaryMultipleFiles(RoadManager.kName);
			loader.SaveAll(am, new List<RoadManagedObject> { new RoadManagedObject(null, null, roads) });
			Assert.Equal(2, roads.PathSegments.Count);

			RoadContent back = Assert.Single((List<RoadContent>)loader.LoadAll(am));
			// The digitiser's folder is read first, and each segment gets its folder's source.
			Assert.Equal(new[] { "dig1", "osm1" }, back.PathSegments.Select(p => p.Id));
			Assert.Equal(new[] { RoadContent.kDigitiserSource, RoadContent.kOsmSource }, back.PathSegments.Select(p => p.Source));
			Assert.Equal(PathType.MinorRoad, back.PathSegments[0].PathType);
		}
	}
}
