using System;
using System.Xml.Serialization;
using UnityEngine;

namespace AssemblyCSharp
{
	/// <summary>
	/// Zone polygon definition (moguls, crevasses, out-of-bounds, ...).
	/// </summary>
	[Serializable]
	public class ZonePolygonDef : BasePolygonDef, IContent
	{
		public ZonePolygonDef()
		{
		}

		/// <summary>
		/// A new zone of the given type over the polygon; Clockwise follows the polygon's winding
		/// seen from above.
		/// </summary>
		public ZonePolygonDef(Line polygon, ZoneType zoneType, string name) : base(polygon)
		{
			this.ZoneType = zoneType;
			this.Name = name;
			this.Clockwise = IsClockwise(polygon);
		}

		public string Id { get; set; }

		public string Name { get; set; }

		public string AreaId { get; set; }

		/// <summary>
		/// An inverted zone is a hole: the area outside the polygon is the zone.
		/// </summary>
		public bool Inverted { get; set; }

		public bool Clockwise { get; set; }

		public ZoneType ZoneType { get; set; }

		/// <summary>
		/// Level from 1; the app skin gives each level of a zone type its colour.
		/// </summary>
		public int Level { get; set; }

		/// <summary>
		/// Zero-based index of Level (level 1 is index 0; levels below 1 give 0).
		/// </summary>
		public int GetLevelIndex()
		{
			return Math.Max(0, Level - 1);
		}

		private static bool IsClockwise(Line polygon)
		{
			if (polygon == null || polygon.Points == null || polygon.Points.Length < 3)
			{
				return false;
			}
			// Shoelace sum over x (east) and z (north): negative means clockwise seen from above.
			Vector3[] points = polygon.Points;
			double sum = 0;
			for (int i = 0; i < points.Length; i++)
			{
				Vector3 a = points[i];
				Vector3 b = points[(i + 1) % points.Length];
				sum += (double)a.x * b.z - (double)b.x * a.z;
			}
			return sum < 0;
		}
	}
}
