/*
 * Holds one position fix as latitude, longitude and altitude, with its accuracies, a time, and
 * flags for whether the position and the altitude came from a GPS reading. Points come either from
 * raw values, stamped with the current clock, or from Unity's LocationInfo, and Convert projects
 * them into model space through CoordinateGeometry.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
    public class GPSWorldPoint
    {
        public float latitude;
        public float longitude;
        public float altitude;
        public float verticalAccuracy;
        public float horizontalAccuracy;
        public DateTime time;

        public bool isGPS;
        public bool isGPSAltitude;

        /// <summary>
        /// Allow de-serialisation
        /// </summary>
        public GPSWorldPoint()
        {

        }

        /// <summary>
        /// Take values
        /// </summary>
        public GPSWorldPoint(float latitude_, float longitude_, float altitude_)
        {
            latitude = latitude_;
            longitude = longitude_;
            altitude = altitude_;
            // The time is the local clock at construction, not a reading time.
            time = DateTime.Now;
            verticalAccuracy = horizontalAccuracy = 0;
            isGPS = isGPSAltitude = false;
        }

        /// <summary>
        /// Take Unity's value type
        /// </summary>
        public GPSWorldPoint(LocationInfo locationInfo, bool useModelAltitude)
        {
            latitude = locationInfo.latitude;
            longitude = locationInfo.longitude;
            // When useModelAltitude is set, terrain height replaces the GPS altitude, and
            // isGPSAltitude is false.
            altitude = (useModelAltitude ? Terrascope.Instance.TerrainManager.GetAltitudeFromLatLon(latitude, longitude, false) : locationInfo.altitude);
            verticalAccuracy = locationInfo.verticalAccuracy;
            horizontalAccuracy = locationInfo.horizontalAccuracy;
            // LocationInfo.timestamp is in seconds since 1970.
            time = SecToDateTime(locationInfo.timestamp);

            isGPS = true;
            isGPSAltitude = !useModelAltitude;
        }

        /// <summary>
        /// Convert a WorldPoint to a UnityPoint
        /// </summary>
        public GPSUnityPoint Convert()
        {
            // Only latitude and longitude are passed, with surface false, so the altitude field
            // never reaches the model point.
            return new GPSUnityPoint(CoordinateGeometry.WorldToModel(latitude, longitude, false));
        }

        private DateTime SecToDateTime(double seconds)
        {
            // The result has DateTimeKind.Unspecified and no local conversion; for example, 86400
            // seconds gives 2 January 1970 00:00.
            return new DateTime(1970, 1, 1).AddSeconds(seconds);
        }
    }
}
