using System;
using UnityEngine;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
    /// <summary>
    /// World point.
    /// </summary>
    [Serializable]
    public class WorldPoint
    {
        public WorldPoint()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyCSharp.WorldPoint"/> class.
        /// </summary>
        /// <param name="lat">Lat.</param>
        /// <param name="lon">Lon.</param>
        /// <param name="altitude">Altitude.</param>
        public WorldPoint(double lat, double lon, float altitude)
        {
            Latitude = lat;
            Longitude = lon;
            Altitude = altitude;
        }

        public WorldPoint(double lat, double lon)
        {
            Latitude = lat;
            Longitude = lon;
            Altitude = 0.0f;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public float Altitude { get; set; }

        public Vector3 GetPosition()
        {
            // The coordinates are cut to float before conversion, which drops the extra precision
            // of the double values.
            return CoordinateGeometry.WorldToModel((float)Latitude, (float)Longitude, false);
        }
    }
}
