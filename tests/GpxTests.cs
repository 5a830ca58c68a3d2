// GPX 1.0 and 1.1 files read as the importer reads them, and tracks written by GPXExporter.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AssemblyCSharp;
using Xunit;

/// <summary>GPX in and out: the two schemas, tracks or routes, and the importer's refusals.</summary>
public class GpxTests
{
	const string Gpx10 = @"<?xml version=""1.0""?>
<gpx version=""1.0"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/0"">
  <trk><name>Morning Run</name><trkseg>
    <trkpt lat=""46.001"" lon=""7.001""><ele>1500</ele><time>2024-01-10T09:00:00Z</time></trkpt>
    <trkpt lat=""46.002"" lon=""7.002""><ele>1480</ele><time>2024-01-10T09:01:00Z</time></trkpt>
    <trkpt lat=""46.003"" lon=""7.003""><ele>1460</ele><time>2024-01-10T09:02:30Z</time></trkpt>
  </trkseg></trk>
</gpx>";

	const string Gpx11Route = @"<?xml version=""1.0""?>
<gpx version=""1.1"" creator=""test"" xmlns=""http://www.topografix.com/GPX/1/1"">
  <rte><name>Tour</name>
    <rtept lat=""46.010"" lon=""7.020""><ele>2000</ele></rtept>
    <rtept lat=""46.011"" lon=""7.021""><ele>2010</ele></rtept>
  </rte>
</gpx>";

	// TrackData projects every point onto the loaded terrain, so these read the schemas' fields the way TrackData does.

	[Fact]
	public void Gpx10TrackReadsWithItsNamePointsAndTimes()
	{
		var gpx = XmlSerialization.Deserialize<GPX1_0.gpx>(Gpx10);
		GPX1_0.gpxTrk trk = gpx.trk[0];
		Assert.Equal("Morning Run", trk.name);
		GPX1_0.gpxTrkTrksegTrkpt[] points = trk.trkseg[0].trkpnt;
		Assert.Equal(3, points.Length);
		Assert.Equal(46.002m, points[1].lat);
		Assert.Equal(1460m, points[2].ele);
		Assert.Equal(new DateTime(2024, 1, 10, 9, 2, 30, DateTimeKind.Utc), points[2].time.ToUniversalTime());
	}

	[Fact]
	public void Gpx11RouteIsReadWhenTheFileHasNoTrack()
	{
		var gpx = XmlSerialization.Deserialize<GPX1_1.gpxType>(Gpx11Route);
		Assert.Null(gpx.trk);
		GPX1_1.wptType[] points = gpx.rte[0].rtept;
		Assert.Equal(2, points.Length);
		Assert.Equal(7.021m, points[1].lon);
		Assert.Equal(2010m, points[1].ele);
	}

	[Fact]
	public void ImporterRefusesOtherExtensionsAndVersions()
	{
		using (var world = new TestWorld())
		{
			string upper = Path.Combine(world.Folder, "run.GPX");
			File.WriteAllText(upper, Gpx10);
			Assert.Equal("Wrong file extension", Assert.ThrowsAny<Exception>(() => GPXImporter.ImportTrack(upper, "x", true)).Message);

			string future = Path.Combine(world.Folder, "run.gpx");
			File.WriteAllText(future, Gpx10.Replace("version=\"1.0\" creator", "version=\"1.2\" creator"));
			Assert.Equal("Unsupported gpx type", Assert.ThrowsAny<Exception>(() => GPXImporter.ImportTrack(future, "x", true)).Message);
		}
	}

	[Fact]
	public void ExportedTrackReadsBackAsGpx11()
	{
		var start = new DateTime(2024, 2, 1, 10, 0, 0, DateTimeKind.Utc);
		var points = new List<PointData>
		{
			new PointData { Latitude = 46.1f, Longitude = 7.1f, Altitude = 1800f, Time = start },
			new PointData { Latitude = 46.2f, Longitude = 7.2f, Altitude = 1700f, Time = start.AddMinutes(5) },
		};
		var exporter = new GPXExporter("Afternoon Run");
		exporter.AddTrack(points);
		string text = exporter.GetGPXString();
		// Once written out, the file takes no more tracks.
		Assert.ThrowsAny<Exception>(() => exporter.AddTrack(points));

		var gpx = XmlSerialization.Deserialize<GPX1_1.gpxType>(text);
		Assert.Equal("Afternoon Run", gpx.trk[0].name);
		GPX1_1.wptType[] back = gpx.trk[0].trkseg[0].trkpt;
		Assert.Equal(2, back.Length);
		Assert.Equal(46.2, (double)back[1].lat, 4);
		Assert.Equal(1700m, back[1].ele);
		Assert.Equal(TimeSpan.FromMinutes(5), back[1].time - back[0].time);
	}
}
