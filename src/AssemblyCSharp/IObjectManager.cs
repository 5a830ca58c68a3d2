/*
 * Manages selectable map objects: highlights one by name, picks the closest within a distance
 * threshold, gives an object's folder, and exposes the popup.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public interface IObjectManager
    {
        bool PopUpInfoEnabled { get; }
        IPopUp PopUp { get; }

        void HighlightObject(string name, bool on);
        bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject closestObject);
        string GetFolder(ISelectableObject iSelectableObject);
    }
}
