/*
 * Deletes every selected point marker from the road object when Backspace or Delete is pressed,
 * then clears the selection. It needs a drag-line mode with at least one selected point.
 */
using AssemblyCSharp;
using System.Linq;
using UnityEngine;

namespace ObjectEditors
{
    public class DeleteRoadPointAction : BaseEditorAction2<IDragLineMode, RoadManagedObject>
    {
        public override string Text
        {
            get
            {
                return "Delete point (Delete)";
            }
        }
        protected override bool CanExecute
        {
            get
            {
                return Input1 != null && Input2 != null && Input1.SelectedPoints.Count() > 0;
            }
        }
        protected override bool MustExecute
        {
            get
            {
                return Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete);
            }
        }

        protected override void Execute()
        {
            Input2.DeletePointMarkers(Input1.SelectedPoints);
            // Clearing the selection afterwards leaves no selected markers that refer to deleted
            // points.
            Input1.DeselectPointMarkers();
        }
    }
}
