/*
 * Joins two selected road points when J is pressed, moving the first selected position onto the
 * second. The selection is reduced to distinct positions, so linked points at one spot count once.
 * The action is refused when both positions already belong to the same line. Execution joins every
 * selected marker at the first position to the target and looks the target up again after each
 * join.
 */
using AssemblyCSharp;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ObjectEditors
{

    public class JoinRoadPointsAction : BaseEditorAction2<DragLineMode<RoadManagedObject>, RoadManagedObject>
    {
        public JoinRoadPointsAction() : base()
        {
        }

        public override string Text
        {
            get
            {
                return "Join points (J)";
            }
        }
        protected override bool CanExecute
        {
            get
            {
                if (Input1 == null || Input2 == null)
                {
                    return false;
                }
                var selected = UniqueSelected;
                if (selected.Count() != 2)
                {
                    return false;
                }
                var first = selected.First();
                var last = selected.Last();

                // For an interior point and an endpoint, refuse the join if the endpoint sits at
                // either end of the interior point's line.
                if (!first.IsEndPoint && last.IsEndPoint)
                {
                    var line = Input2.Lines.First(l => l.Uid == first.ArcId);
                    if (line.StartPoint == last.Position || line.EndPoint == last.Position)
                    {
                        return false;
                    }
                }
                else if (first.IsEndPoint && !last.IsEndPoint)
                {
                    var line = Input2.Lines.First(l => l.Uid == last.ArcId);
                    if (line.StartPoint == first.Position || line.EndPoint == first.Position)
                    {
                        return false;
                    }
                }
                else if (first.IsEndPoint && last.IsEndPoint)
                {
                    // For two endpoints, collect the ArcIds of all selected markers at each
                    // position. A shared ArcId means one line already reaches both positions, as
                    // happens with the two ends of a single line.
                    var firstPositions = Input1.SelectedPoints.Where(s => s.Position == first.Position).Select(s => s.ArcId);
                    var lastPositions = Input1.SelectedPoints.Where(s => s.Position == last.Position).Select(s => s.ArcId);

                    if (firstPositions.Any(p => lastPositions.Contains(p)))
                    {
                        return false;
                    }
                }

                // The last check refuses two representatives on the same line, which also covers
                // two interior points of one line.
                return first.ArcId != last.ArcId;
            }
        }
        protected override bool MustExecute
        {
            get
            {
                return Input.GetKeyDown(KeyCode.J);
            }
        }

        protected override void Execute()
        {
            var selected = UniqueSelected;
            var movePoint = selected.First();
            // Every selected marker at the moving position is collected, so each line meeting
            // there gets joined, not just the first one.
            var movePointReferences = Input1.SelectedPoints.Where(s => s.Position == movePoint.Position).ToArray();

            var targetPoint = selected.Last();
            var targetLine = Input2.Lines.First(l => l.Uid == targetPoint.ArcId);

            foreach (var reference in movePointReferences)
            {
                Input2.JoinPoints(reference, targetPoint);
                //Find the target point again
                targetPoint = targetLine.LinePointMarkers.First(p => p.Position == targetPoint.Position);
            }

            Input1.DeselectPointMarkers();
        }

        private IEnumerable<LinePointMarker> UniqueSelected
        {
            get
            {
                // Distinct keeps the first marker seen for each position, so First and Last follow
                // the order of SelectedPoints.
                return Input1.SelectedPoints.Distinct(comparer);
            }
        }

        UniqueComparer comparer = new UniqueComparer();

        class UniqueComparer : IEqualityComparer<LinePointMarker>
        {
            public bool Equals(LinePointMarker x, LinePointMarker y)
            {
                return x.Position == y.Position;
            }

            public int GetHashCode(LinePointMarker obj)
            {
                return obj.Position.GetHashCode();
            }
        }

    }
}
