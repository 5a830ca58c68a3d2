/*
 * Pressing J merges exactly two selected markers of a network object into one. The first marker is
 * moved onto the second marker's position and JoinPoints merges them. The selection is then
 * cleared and the object validated.
 */
using System;
using System.Linq;
using AssemblyCSharp;
using AssemblyCSharp.Topology2;
using UnityEngine;

namespace ObjectEditors
{
    public class JoinNetworkLinePointsAction : BaseEditorAction2<DragLineMode<NetworkManagedObject>, NetworkManagedObject>
    {
        public override string Text { get { return "Join points (J)"; } }
        protected override bool CanExecute
        {
            get
            {
                // Refused unless exactly two markers are selected. Two markers on the same line
                // are refused unless one of them has an empty arc id. Joins that MakesLoop flags
                // are refused too.
                if (Input1 == null || Input2 == null || Input1.SelectedPoints.Count() != 2 || (!Input1.SelectedPoints.Any(p => p.ArcId == Guid.Empty) && Input1.SelectedPoints.First().ArcId == Input1.SelectedPoints.Last().ArcId) || MakesLoop(Input1.SelectedPoints.First(), Input1.SelectedPoints.Last()))
                {
                    return false;
                }
                return true;
            }
        }
        protected override bool MustExecute { get { return Input.GetKeyDown(KeyCode.J); } }

        private bool MakesLoop(LinePointMarker markerA, LinePointMarker markerB)
        {
            // Only node markers are checked for a loop; any other pair passes.
            if (!markerA.NodeId.HasValue || !markerB.NodeId.HasValue)
            {
                return false;
            }

            var nodeA = Input2.topology.GetNode(markerA.NodeId.Value);
            var nodeB = Input2.topology.GetNode(markerB.NodeId.Value);

            // A loop is flagged only when each node connects exactly one arc and both arcs are the
            // same one, so the join would tie that line's two ends together.
            if (nodeA.ArcConnections.Count != 1 || nodeB.ArcConnections.Count != 1)
            {
                return false;
            }

            return nodeA.ArcConnections.First().ArcId == nodeB.ArcConnections.First().ArcId;
        }

        protected override void Execute()
        {
            var selectedPoints = Input1.SelectedPoints;
            var markerKeep = selectedPoints.First();
            var markerRemove = selectedPoints.Last();
            // Selection order decides the result: the first selected marker survives, placed where
            // the second one was.
            markerKeep.MoveTo(markerRemove.Position, true);
            Input2.JoinPoints(ref markerKeep, ref markerRemove);
            Input1.DeselectPointMarkers();

            Input2.Validate();
        }
    }
}
