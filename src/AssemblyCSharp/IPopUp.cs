/*
 * Info popup formatted from a model point and data object, shown or hidden, and scrolled in or out
 * from the screen top.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public interface IPopUp
    {
        float screenEdgeOffsetX { get; set; }
        float screenEdgeOffsetY { get; set; }

        bool IsActive { get; }

        void Format(Vector3 modelPoint, object dataObject);
        void Show();
        void Hide();
        void ScrollInFromTop(bool resetToOffscreenPosFirst = true);
        void ScrollOutToTop(bool resetToOffscreenPosFirst = true);
        void ScrollInAndShow();
        void Init(object dataObject);
    }
}
