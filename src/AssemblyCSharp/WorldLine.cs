using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using AssemblyCSharp.Topology2;

namespace AssemblyCSharp
{
    /// <summary>
    /// A line in world coordinates with the latitude and longitude range it covers.
    /// </summary>
    [Serializable]
    public class WorldLine
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyCSharp.WorldLine"/> class.
        /// </summary>
        public WorldLine()
        {
            // Coverage is not calculated here, so the min/max bounds stay 0 until
            // CalculateCoverage is called.
            Points = new List<WorldPoint>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyCSharp.WorldLine"/> class.
        /// </summary>
        /// <param name="points">Points.</param>
        public WorldLine(List<WorldPoint> points)
        {
            Points = points;
            CalculateCoverage();
        }

        public WorldLine(Line line)
        {
            Points = CoordinateGeometry.ModelToWorld(line.Points);
            this.Id = line.Uid;
            CalculateCoverage();
        }

        public Guid Id { get; set; }

        public List<WorldPoint> Points { get; set;}

        public double MinLatitude { get; set; }

        public double MaxLatitude { get; set; }

        public double MinLongitude { get; set; }

        public double MaxLongitude { get; set; }

        public LineSection LineSection { get; set; }

        public void CalculateCoverage()
        {
            // An empty point list leaves the previous bounds in place instead of throwing in Min
            // or Max.
            if(Points.Count > 0)
            {
                MinLatitude = Points.Min(item => item.Latitude);
                MaxLatitude = Points.Max(item => item.Latitude);
                MinLongitude = Points.Min(item => item.Longitude);
                MaxLongitude = Points.Max(item => item.Longitude);
            }
        }
    }
}
