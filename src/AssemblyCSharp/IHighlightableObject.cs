/*
 * Toggles its highlight and tests distance to a point; distance output is nullable.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public interface IHighlightableObject
    {
        void ToggleHighlight(bool on);

        bool IsWithinDistance(Vector3 target, float thresholdDistance, out float? distance);
    }
}
