using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// When implemented, means that editing of the line can take place
    /// </summary>
    public interface IHasPointMarkers : IHasPointMarkersReadOnly
    {
        /// <summary>
        /// Adds delete, add and refresh to the read-only marker operations it inherits.
        /// </summary>
        void DeletePointMarker(LinePointMarker pointMarker);
        void DeletePointMarkers(List<LinePointMarker> pointMarkers);
        void AddPointMarker(LinePointMarker pointMarker, Vector3 spawnPoint);
        void RefreshPointMarkers(LinePointMarker pointMarker);
    }
}
