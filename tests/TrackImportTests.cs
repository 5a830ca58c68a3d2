// GPS tracks on the sample map opened from the start: GPX files imported into TrackManager's store, GPSTrack's points, GPX written back.
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>GPXImporter into TrackManager's tracks and GPSTrack.AddPoint over the map's terrain; GPX written in any culture.</summary>
public class TrackImportTests
{
	/// <summary>
	/// The sample's map opened from the start, run until its map objects are built (the sample area's three labels are
	/// among the last); scene, if given, changes the app before the map opens.
	/// </summary>
	internal static void Map(TestWorld world, Action scene = null)
	{
		MapApp.Start(world);
		if (scene != null) scene();
		if (!MapApp.Open() || !MapApp.RunUntil(() => Terrascope.Instance.LabelManager.ManagedLabels.Count == 3))
			throw new Exception("the map objects were not built");
		Engine.Run(0.5f, 1f / 30f);
	}

	// Points about 1.0 to 1.6 km into the sample area; the GPS heights are off the ground on purpose.
	const string Gpx10 = @"<?xml version=""1.0""?>
<gpx version=""1.0"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/0"">
  <trk><name>Morning Run</name><trkseg>
    <trkpt lat=""46.509"" lon=""8.013""><ele>1500</ele><time>2024-01-10T09:00:00Z</time></trkpt>
    <trkpt lat=""46.511"" lon=""8.016""><ele>1500</ele><time>2024-01-10T09:01:00Z</time></trkpt>
    <trkpt lat=""46.513"" lon=""8.019""><ele>1500</ele><time>2024-01-10T09:02:30Z</time></trkpt>
  </trkseg></trk>
</gpx>";

	const string Gpx11 = @"<?xml version=""1.0""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <trk><trkseg>
    <trkpt lat=""46.514"" lon=""8.020""><ele>0</ele><time>2024-01-10T12:00:00Z</time></trkpt>
    <trkpt lat=""46.512"" lon=""8.015""><ele>0</ele><time>2024-01-10T12:05:00Z</time></trkpt>
  </trkseg></trk>
</gpx>";

	static string Write(TestWorld world, string name, string text)
	{
		string path = Path.Combine(world.Folder, name);
		File.WriteAllText(path, text);
		return path;
	}

	static void AssertOnTheGround(Vector3 point)
	{
		Assert.Equal(TerrainFacade.Instance.GetAltitude(point.x, point.z), point.y, 0);
	}

	[Fact]
	public void ImporterRefusesOtherExtensionsAndVersions()
	{
		using (var world = new TestWorld())
		{
			string upper = Write(world, "run.GPX", Gpx10);
			Assert.Equal("Wrong file extension", Assert.ThrowsAny<Exception>(() => GPXImporter.ImportTrack(upper, "x", true)).Message);
			string future = Write(world, "run.gpx", Gpx10.Replace("version=\"1.0\" creator", "version=\"1.2\" creator"));
			Assert.Equal("Unsupported gpx type", Assert.ThrowsAny<Exception>(() => GPXImporter.ImportTrack(future, "x", true)).Message);
		}
	}

	[Fact]
	public void GpxFilesOfBothVersionsBecomeStoredTracksOnTheTerrain()
	{
		using (var world = new TestWorld())
		{
			Map(world);
			TrackManager tracks = Terrascope.Instance.TrackManager;
			GPXImporter.ImportTrack(Write(world, "run.gpx", Gpx10), null, false);
			// A track without a name is named after its file; a file with a route and no track gives the route's points.
			GPXImporter.ImportTrack(Write(world, "lunch-loop.gpx", Gpx11), null, false);
			GPXImporter.ImportTrack(Write(world, "tour.gpx", Gpx11.Replace("<trk><trkseg>", "<rte>").Replace("</trkseg></trk>", "</rte>").Replace("trkpt", "rtept")), null, false);
			// A track off the terrain is refused and nothing is stored.
			string far = Write(world, "far.gpx", Gpx10.Replace("lat=\"46.5", "lat=\"47.5"));
			Assert.Equal("Line out of bounds", Assert.ThrowsAny<Exception>(() => GPXImporter.ImportTrack(far, null, false)).Message);

			// Both are in TrackManager's store for the current area, and shown as read back from it.
			var stored = new SimpleSqlDataAccess("SmplValley").GetAllTracks(false);
			Assert.Equal(new[] { "Morning Run", "lunch-loop", "tour" }, stored.Select(t => t.Name));
			Assert.All(stored, t => Assert.Equal("SmplValley", t.AreaId));
			TrackData run = tracks.GetTrackByName("Morning Run").Track;
			TrackData loop = tracks.GetTrackByName("lunch-loop").Track;
			Assert.Equal(3, run.Points.Count);
			Assert.Equal(2, loop.Points.Count);
			Assert.Equal(loop.Points.Select(p => p.Point), tracks.GetTrackByName("tour").Track.Points.Select(p => p.Point));
			Assert.Equal(46.511f, run.Points[1].Latitude, 4);
			Assert.Equal(TimeSpan.FromSeconds(150), run.Duration);
			// The points lie on the loaded terrain, not at the file's heights.
			foreach (PointData p in run.Points.Concat(loop.Points))
				AssertOnTheGround(p.Point);
			// Three points about 320 m apart.
			Assert.InRange(run.Length2D, 620f, 660f);
		}
	}

	[Fact]
	public void GpsTrackPointsAreKeptOnTheGroundAndInItsTrackData()
	{
		using (var world = new TestWorld())
		{
			Map(world);
			var start = new DateTime(2024, 1, 10, 9, 0, 0);
			var track = new GPSTrack { Name = "Walk", StartTime = start, EndTime = start.AddMinutes(2) };
			track.AddPoint(new GPSWorldPoint(46.509f, 8.013f, 1500f) { time = start });
			track.AddPoint(new GPSWorldPoint(46.511f, 8.016f, 1500f) { time = start.AddMinutes(1) });
			track.AddPoint(new GPSWorldPoint(46.513f, 8.019f, 1500f) { time = start.AddMinutes(2) });

			// Each point is kept as a world point, a point on the ground and a point of its TrackData.
			Assert.Equal(3, track.WorldPoints.Count);
			Assert.Equal(track.UnityPoints.Select(p => p.point), track.TrackData.Points.Select(p => p.Point));
			Assert.Equal(new[] { 46.509f, 46.511f, 46.513f }, track.TrackData.Points.Select(p => p.Latitude));
			foreach (GPSUnityPoint p in track.UnityPoints)
				AssertOnTheGround(p.point);
			Assert.Equal(track.Length2D, track.TrackData.Length2D, 1);
		}
	}

	/// <summary>
	/// A track's own GPX (uploaded to Parse) and the exporter's file, written on a comma-decimal culture, read back as
	/// GPX 1.1 with the track's name, points and times; once written, the exporter takes no more tracks.
	/// </summary>
	[Fact]
	public void GpxWrittenOnACommaDecimalCultureReadsBack()
	{
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		try
		{
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			var start = new DateTime(2024, 2, 1, 10, 0, 0, DateTimeKind.Utc);
			var track = new TrackData { Name = "Afternoon Run" };
			track.Points.Add(new PointData { Latitude = 46.5f, Longitude = 8.25f, Altitude = 1800.5f, Time = start });
			track.Points.Add(new PointData { Latitude = 46.2f, Longitude = 7.2f, Altitude = 1700f, Time = start.AddMinutes(5) });
			var exporter = new GPXExporter("Afternoon Run");
			exporter.AddTrack(track.Points);
			string exported = exporter.GetGPXString();
			Assert.ThrowsAny<Exception>(() => exporter.AddTrack(track.Points));

			foreach (string text in new[] { track.GenerateGPX1_1(), exported })
			{
				GPX1_1.trkType trk = XmlSerialization.Deserialize<GPX1_1.gpxType>(text).trk[0];
				Assert.Equal("Afternoon Run", trk.name);
				GPX1_1.wptType[] points = trk.trkseg[0].trkpt;
				Assert.Equal(46.5m, points[0].lat);
				Assert.Equal(8.25m, points[0].lon);
				Assert.Equal(1800.5m, points[0].ele);
				Assert.Equal(TimeSpan.FromMinutes(5), points[1].time - points[0].time);
			}
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}
}
