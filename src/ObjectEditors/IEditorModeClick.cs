/*
 * Editor mode handling ground clicks, flagged when the same object is reselected.
 */
using UnityEngine;
using AssemblyCSharp;

namespace ObjectEditors
{
    public interface IEditorModeClick<EO> where EO : IEditableObject
    {
        void Click(EO selectedObject, Vector3 groundPosition, bool sameObjectSelected);
    }
}
