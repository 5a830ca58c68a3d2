/*
 * Deletes the road line that the single selected point belongs to when Ctrl+R is pressed. Points
 * with an empty ArcId are refused, and so are lines whose path segment comes from OSM. The road's
 * point markers and body are hidden while the line is deleted and shown again afterwards, and then
 * the point selection is cleared.
 */
using AssemblyCSharp;
using AssemblyCSharp.Topology2;
using System.Linq;
using UnityEngine;

namespace ObjectEditors
{

    public class DeleteRoadLineAction : BaseEditorAction2<IDragLineMode, RoadManagedObject>
    {
        public override string Text
        {
            get
            {
                return "Remove line (R)";
            }
        }
        protected override bool CanExecute
        {
            get
            {
                if (Input1 == null || Input2 == null || Input1.SelectedPoints.Count() != 1)
                {
                    return false;
                }
                var point = Input1.SelectedPoints.First();
                // A point whose ArcId is the default Guid names no line to delete, so the action
                // is refused.
                if (point.ArcId == default(System.Guid))
                {
                    return false;
                }
                var path = Input2.Content.GetPathSegment(point.ArcId);
                // Don't allow deletion of OSM roads (and their virtual lines)
                return path.Source != "osm";
            }
        }
        protected override bool MustExecute
        {
            get
            {
                return Input.GetKeyDown(KeyCode.R) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl));
            }
        }
        protected override void Execute()
        {
            var input1 = Input1;
            var input2 = Input2;
            var marker = input1.SelectedPoints.First();
            var line = input2.Content.GetLine(marker.ArcId);

            // hide the non-selected lines from the topology, so other piste markers are not moved (~DragPisteLine PointDragged)
            input2.ShowPointMarkers(false);
            // Visibility comes back in the reverse order it was removed: the object is shown
            // first, then its point markers.
            input2.Show(false);
            input2.Content.DeleteLine(line);
            input2.Show(true);
            input2.ShowPointMarkers(true);

            input1.DeselectPointMarkers();
        }
    }
}
