using System;
using System.Xml.Serialization;

namespace GPX1_1
{
	/// <summary>
	/// The root of a GPX 1.1 document.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = gpxType.kNamespace)]
	[XmlRoot("gpx", Namespace = gpxType.kNamespace, IsNullable = false)]
	public class gpxType
	{
		public const string kNamespace = "http://www.topografix.com/GPX/1/1";

		[XmlElement("rte")]
		public rteType[] rte;

		[XmlElement("trk")]
		public trkType[] trk;

		[XmlAttribute]
		public string version;

		[XmlAttribute]
		public string creator;
	}

	/// <summary>
	/// A track: named segments of points.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = gpxType.kNamespace)]
	public class trkType
	{
		public string name;

		[XmlElement("trkseg")]
		public trksegType[] trkseg;
	}

	/// <summary>
	/// A run of track points without gaps.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = gpxType.kNamespace)]
	public class trksegType
	{
		[XmlElement("trkpt")]
		public wptType[] trkpt;
	}

	/// <summary>
	/// A route: a named list of points.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = gpxType.kNamespace)]
	public class rteType
	{
		public string name;

		[XmlElement("rtept")]
		public wptType[] rtept;
	}

	/// <summary>
	/// A point: position in degrees, elevation in metres, UTC time.
	/// </summary>
	[Serializable]
	[XmlType(Namespace = gpxType.kNamespace)]
	public class wptType
	{
		public decimal ele;

		[XmlIgnore]
		public bool eleSpecified;

		public DateTime time;

		[XmlIgnore]
		public bool timeSpecified;

		public string name;

		[XmlAttribute]
		public decimal lat;

		[XmlAttribute]
		public decimal lon;
	}
}
