using System;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// A GPS point in Unity3D units
    /// </summary>
    public class GPSUnityPoint
    {
        public Vector3 point;

        public GPSUnityPoint(Vector3 point_)
        {
            point = point_;
        }

        /// <summary>
        /// Convert from Unity Vector3 to a GPSWorldPoint
        /// </summary>
        public GPSWorldPoint Convert()
        {
            WorldPoint worldPoint = CoordinateGeometry.ModelToWorld(point);
            // Latitude and longitude are narrowed from double to float, which keeps about 7
            // significant digits.
            return new GPSWorldPoint((float)worldPoint.Latitude, (float)worldPoint.Longitude, worldPoint.Altitude);
        }

    }
}
