using System;
using System.Xml.Serialization;

namespace GPX1_0
{
	/// <summary>
	/// The root of a GPX 1.0 document.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = gpx.kNamespace)]
	[XmlRoot("gpx", Namespace = gpx.kNamespace, IsNullable = false)]
	public class gpx
	{
		public const string kNamespace = "http://www.topografix.com/GPX/1/0";

		[XmlElement("rte")]
		public gpxRte[] rte;

		[XmlElement("trk")]
		public gpxTrk[] trk;

		[XmlAttribute]
		public string version;

		[XmlAttribute]
		public string creator;
	}

	/// <summary>
	/// A track: named segments of points.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = gpx.kNamespace)]
	public class gpxTrk
	{
		public string name;

		[XmlElement("trkseg")]
		public gpxTrkTrkseg[] trkseg;

		/// <summary>
		/// A run of track points without gaps.
		/// </summary>
		[Serializable]
		[XmlType(AnonymousType = true, Namespace = gpx.kNamespace)]
		public class gpxTrkTrkseg
		{
			[XmlElement("trkpt")]
			public gpxTrkTrksegTrkpt[] trkpnt;
		}
	}

	/// <summary>
	/// A track point: position in degrees, elevation in metres, UTC time.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = gpx.kNamespace)]
	public class gpxTrkTrksegTrkpt
	{
		public decimal ele;

		[XmlIgnore]
		public bool eleSpecified;

		public DateTime time;

		[XmlIgnore]
		public bool timeSpecified;

		public fixType fix;

		[XmlIgnore]
		public bool fixSpecified;

		[XmlAttribute]
		public decimal lat;

		[XmlAttribute]
		public decimal lon;
	}

	/// <summary>
	/// A route: a named list of points.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = gpx.kNamespace)]
	public class gpxRte
	{
		public string name;

		[XmlElement("rtept")]
		public gpxRteRtept[] rtept;
	}

	/// <summary>
	/// A route point.
	/// </summary>
	[Serializable]
	[XmlType(AnonymousType = true, Namespace = gpx.kNamespace)]
	public class gpxRteRtept
	{
		public decimal ele;

		[XmlIgnore]
		public bool eleSpecified;

		public DateTime time;

		[XmlIgnore]
		public bool timeSpecified;

		public fixType fix;

		[XmlIgnore]
		public bool fixSpecified;

		[XmlAttribute]
		public decimal lat;

		[XmlAttribute]
		public decimal lon;
	}
}
