/*
 * Deletes the selected point markers of a line when Backspace or Delete is pressed. It runs only
 * when a drag-line mode with at least one selected point and a target object are both set. After
 * deletion the points are deselected, and piste objects are revalidated.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AssemblyCSharp;

namespace ObjectEditors
{
    public class DeletePointAction : BaseEditorAction2<IDragLineMode, IHasPointMarkers>
    {
        public DeletePointAction()
        {
        }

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
                return this.Input1 != null && this.Input2 != null && this.Input1.SelectedPoints.Count() > 0;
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
            // Markers are passed to DeletePointMarkers sorted by ascending PointIndex.
            var selectedPoints = new List<AssemblyCSharp.LinePointMarker>(from lp in this.Input1.SelectedPoints orderby lp.PointIndex select lp);
            this.Input2.DeletePointMarkers(selectedPoints);
            // Deselecting afterwards drops the now-deleted markers from the mode's selection.
            this.Input1.DeselectPointMarkers();

            // Validation runs only when the target is a PisteManagedObject.
            var zonePiste = this.Input2 as PisteManagedObject;
            if (zonePiste != null) {
                zonePiste.Validate();
            }
        }
    }
}
