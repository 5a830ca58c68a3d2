/*
 * Builds a GPX 1.1 document as one growing string. The constructor writes the XML header, the root
 * element and an open track with its name. Each AddTrack call appends one track segment of points.
 * GetGPXString closes the track and root the first time it is called. After that first call the
 * document is sealed: both AddTrack overloads throw, and further calls to GetGPXString return the
 * same text.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using AssemblyCSharp;

/// <summary>
/// Generates a GPX formatted string.
/// </summary>
public class GPXExporter
{
	#region Members

	//GPX data string.
	private string gpxString;
	/// <summary>
	/// Set once by GetGPXString; it stops segments from being appended after the closing tags.
	/// </summary>
	private bool finished = false;

    #endregion

	#region Public Methods

	///<summary>
	///Constructor for GPX output.
	///</summary>
    ///<param name="name">Name of the track</param>
	public GPXExporter(string name)
	{
		gpxString =  "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\" ?>\n";
		gpxString += "<gpx creator=\"DALVOLIX\" version=\"1.1\"\n ";
		gpxString += "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n ";
		gpxString += "xmlns=\"http://www.topografix.com/GPX/1/1\"\n ";
		gpxString += "xsi:schemaLocation=\"http://www.topografix.com/GPX/1/1 http://www.topografix.com/GPX/1/1/gpx.xsd\">\n";
		gpxString += "<trk>\n";
		gpxString += "<name>"+name+"</name>\n";
	}

	///<summary>
	///Output a track.
	///</summary>
	///<param name="points">The points of the track.</param>
	public void AddTrack(IEnumerable<PointData> points)
	{
		if (finished) {
			throw new Exception("Adding track after the gpx is finished");
		}
		gpxString += "<trkseg>\n";
		foreach (PointData point in points) {
			gpxString += "<trkpt lat=\""+point.Latitude.ToString(CultureInfo.InvariantCulture)+"\" lon=\""+point.Longitude.ToString(CultureInfo.InvariantCulture)+"\">\n";
			gpxString += "<ele>"+point.Altitude.ToString(CultureInfo.InvariantCulture)+"</ele>\n";
			// DateTime.MinValue marks a missing time. The second test keeps the DateTimeOffset
			// constructor from throwing for a local time whose UTC equivalent would fall below the
			// DateTimeOffset minimum; in either case that minimum is written instead.
			if (point.Time != DateTime.MinValue && point.Time >= DateTimeOffset.MinValue.LocalDateTime) {
				gpxString += "<time>"+new DateTimeOffset(point.Time).ToString("O")+"</time>\n";
			} else {
				gpxString += "<time>"+DateTimeOffset.MinValue.ToString("O")+"</time>\n";
			}
			gpxString += "</trkpt>\n";
		}
		gpxString += "</trkseg>\n";
	}

	///<summary>
	///Output a track.
	///</summary>
	///<param name="line">The line of the track.</param>
    public void AddTrack(Line line)
    {
        if (finished)
        {
            throw new Exception("Adding track after the gpx is finished");
        }
        gpxString += "<trkseg>\n";
        foreach (var vec in line.Points)
        {
            // Line points are model coordinates, so each one is converted to latitude, longitude
            // and altitude before it is written, and every point of a Line gets the minimum time
            // below.
            WorldPoint point = CoordinateGeometry.ModelToWorld(vec);
            gpxString += "<trkpt lat=\"" + point.Latitude.ToString(CultureInfo.InvariantCulture) + "\" lon=\"" + point.Longitude.ToString(CultureInfo.InvariantCulture) + "\">\n";
            gpxString += "<ele>" + point.Altitude.ToString(CultureInfo.InvariantCulture) + "</ele>\n";
            gpxString += "<time>" + DateTimeOffset.MinValue.ToString("O") + "</time>\n";
            gpxString += "</trkpt>\n";
        }
        gpxString += "</trkseg>\n";
    }

    /// <summary>
    /// Gets the complete GPX string.
    /// </summary>
    /// <returns>GPX string.</returns>
	public string GetGPXString()
	{
		if (!finished) {
			//finish off file .
			gpxString += "</trk>\n";
			gpxString += "</gpx>\n";
			finished = true;
		}
		return gpxString;

	}
    #endregion
}
