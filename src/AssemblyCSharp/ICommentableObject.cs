/*
 * Map object exposing id, name, menu color and type, highlightable without a popup.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public interface ICommentableObject
    {
        string Id { get; }

        string Name { get; }

        Color MenuColor { get; }
        
        MapObjectType MapObjectType { get; }

        void HighlightWithoutPopUp();
    }
}
