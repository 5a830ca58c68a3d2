using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// The point of implementing is to allow editing of the name and highlighting
    /// </summary>
    public interface IEditableObject
    {
        string GetName();
        /// <summary>
        /// Plain float out distance, unlike the float? in IHighlightableObject.IsWithinDistance.
        /// </summary>
        bool IsWithinDistance(Vector3 target, float thresholdDistance, out float distance);
        void Highlight(bool on);
    }
}
