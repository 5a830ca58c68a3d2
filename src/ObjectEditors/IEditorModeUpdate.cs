/*
 * Editor mode receiving Update calls for the selected editable object.
 */
using AssemblyCSharp;

namespace ObjectEditors
{
    public interface IEditorModeUpdate<EO> where EO : IEditableObject
    {
        void Update(EO selectedObject);
    }
}
