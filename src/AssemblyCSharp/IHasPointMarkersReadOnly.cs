using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    public interface IHasPointMarkersReadOnly
    {
		/// <summary>
		/// IHasLines declares the same member; a class implementing both can satisfy them with one
		/// Lines property.
		/// </summary>
		IEnumerable<Line> Lines { get; }

        void ShowPointMarkers(bool on);
        /// <param name="linePointMarker">
        /// The returned point marker.
        /// </param>
        /// <param name="threshold">
        /// The threshold.
        /// </param>
        /// <param name="distance">
        /// The closest distance in world units from target to point markers. 
        /// </param>
        bool GetNearestPointMarker(Vector3 groundTarget, out float distance, float threshold, out LinePointMarker linePointMarker);
        void MovePointMarker(LinePointMarker pointMarker, bool updateLine);
    }
}
