#define DALVOLIX_DEV

using SimpleSQL;
using System;
using System.Linq;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// Row type stored through SimpleSQL. The parameterless constructor and public setters are what
    /// allow rows to be read back.
    /// </summary>
    public class PointData
    {
        /// <summary>
        /// Allow deserialisation
        /// </summary>
        public PointData()
        {
        }

        /// <summary>
        /// Create with useModelAltitude using altitude
        /// </summary>
        public PointData(float altitude, float horizontalAccuracy, float latitude, float longitude, double timestamp, 
                         bool useModelAltitude, bool surface)
        {
            Latitude = latitude;
            Longitude = longitude;
            // The same surface flag is passed to the terrain altitude lookup and to
            // CalculateUnityPoint.
            Altitude = (useModelAltitude ? Terrascope.Instance.TerrainManager.GetAltitudeFromLatLon(Latitude, Longitude, surface) : altitude);
            // This timestamp is in milliseconds, unlike the LocationInfo constructor, which takes
            // seconds.
            Time = MilliSecToDateTime(timestamp);
			// Vertical accuracy is fixed at 10 whatever the source reports.
			VerticalAccuracy = 10f;
            HorizontalAccuracy = horizontalAccuracy;
            IsGPS = true;
            IsGPSAltitude = !useModelAltitude;

            // x, y and z are derived from latitude and longitude only at construction. If Latitude
            // or Longitude change later, call CalculateUnityPoint again; IsValidUnityPoint detects
            // a mismatch.
            CalculateUnityPoint(surface);
        }

        /// <summary>
        /// Create without an accuracy value, to be refined, eg used when reading from a file without accuracies 
        /// </summary>
        public PointData(float latitude, float longitude, float altitude, DateTime time, bool surface)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Time = time;
            VerticalAccuracy = HorizontalAccuracy = 0;
            IsGPS = IsGPSAltitude = false;

            CalculateUnityPoint(surface);
        }

        /// <summary>
        /// Create with a horizontal accuracy value, eg used when reading from a file 
        /// </summary>
        public PointData(float latitude, float longitude, float altitude, DateTime time, float horizontalAccuracy, bool surface)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
            Time = time;
            VerticalAccuracy = 0;
            HorizontalAccuracy = horizontalAccuracy;
            IsGPS = IsGPSAltitude = false;

            CalculateUnityPoint(surface);
        }

        /// <summary>
        /// Create with useModelAltitude from LocationInfo GPS struct
        /// </summary>
        public PointData(LocationInfo locationInfo, bool useModelAltitude, bool surface)
        {
            Latitude = locationInfo.latitude;
            Longitude = locationInfo.longitude;
            Altitude = (useModelAltitude ? Terrascope.Instance.TerrainManager.GetAltitudeFromLatLon(Latitude, Longitude, surface) : locationInfo.altitude);
            VerticalAccuracy = locationInfo.verticalAccuracy;
            HorizontalAccuracy = locationInfo.horizontalAccuracy;
            Time = SecToDateTime(locationInfo.timestamp);
            IsGPS = true;
            IsGPSAltitude = !useModelAltitude;

            CalculateUnityPoint(surface);
        }

        /// <summary>
        /// Unique identity
        /// </summary>
        [PrimaryKey]
        public long Id
        {
            get;
            set;
        }

        /// <summary>
        /// Latitude
        /// </summary>
        public float Latitude
        {
            get;
            set;
        }

        /// <summary>
        /// Longitude
        /// </summary>
        public float Longitude
        {
            get;
            set;
        }

        /// <summary>
        /// Altitude
        /// </summary>
        public float Altitude
        {
            get;
            set;
        }

        /// <summary>
        /// Vertical accuracy if from GPS
        /// </summary>
        public float VerticalAccuracy
        {
            get;
            set;
        }

        /// <summary>
        /// Horizontal accuracy if from GPS
        /// </summary>
        public float HorizontalAccuracy
        {
            get;
            set;
        }

        /// <summary>
        /// Time of the point
        /// </summary>
        public DateTime Time
        {
            get;
            set;
        }

        /// <summary>
        /// Whether it was created from a GPS 
        /// </summary>
        public bool IsGPS
        {
            get;
            set;
        }

        /// <summary>
        /// Specifically if the altitude was from a GPS (could be false, but true for the Lat / Lon values).
        /// </summary>
        public bool IsGPSAltitude
        {
            get;
            set;
        }

        /// <summary>
        /// Unity x point is west to east 
        /// </summary>
        public float x
        {
            get;
            set;
        }

        /// <summary>
        /// Unity y point is vertical (this is the Altitude with metres centred over ocean level)
        /// </summary>
        public float y
        {
            get;
            set;
        }

        /// <summary>
        /// Unity z point is north to south
        /// </summary>
        public float z
        {
            get;
            set;
        }

        public Vector3 Point
        {
            get
            {
                return new Vector3(x, y, z);
            }
        }

        /// <summary>
        /// Check if the x, y and z values are consistent with the lat / lon
        /// </summary>
        public bool IsValidUnityPoint(bool surface, float epsilonXZ = 0.0001f, float epsilonY = 1.0f)
        {
            // build a x, y, z from the lat / lon and compare it with the stored values
            Vector3 vec = CoordinateGeometry.WorldToModel(Latitude, Longitude, surface);
            // Height uses a looser default tolerance (1.0) than x and z (0.0001).
            return (MathUtils.Approximately(vec.x, x, epsilonXZ) &&
                   MathUtils.Approximately(vec.y, y, epsilonY) &&
                   MathUtils.Approximately(vec.z, z, epsilonXZ));
        }

        /// <summary>
        /// Calculates the UnityPoint using the latitude and longitude
        /// </summary>
        public void CalculateUnityPoint(bool surface)
        {
            // build an x, y, z from the lat / lon and store it as the UnityPoint
            Vector3 vec = CoordinateGeometry.WorldToModel(Latitude, Longitude, surface);
            x = vec.x;
            y = vec.y;
            z = vec.z;
        }

        private DateTime MilliSecToDateTime(double milliSeconds)
        {
            // Treats the input as UTC milliseconds since 1970 and returns local time, so the
            // result has DateTimeKind.Local.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliSeconds).ToLocalTime();
        }

        private DateTime SecToDateTime(double seconds)
        {
            // Same as above but in seconds, which matches LocationInfo.timestamp.
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }
    }
}
