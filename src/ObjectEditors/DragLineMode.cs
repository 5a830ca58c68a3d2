/*
 * A generic editor mode for selecting and dragging the point markers of an object's lines. Click
 * picks the nearest marker within a radius that scales with camera distance, updates the selection
 * and starts a drag. Each Update then moves every selected marker by the mouse's ground offset
 * until the left button is released. The selection list is the state that actions read through
 * SelectedPoints, and SelectedPointsChanged is raised whenever the selection is cleared or
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
    public class DragLineMode<EO> : EditorMode<EO>, IEditorModeClick<EO>, IEditorModeUpdate<EO>, IEditorModeActions, IDragLineMode where EO : IEditableObject
    {
        private const float kClickDistanceThreshold = 50f;

        /// <summary>
        /// Set by a successful pick in SelectPoint; cleared on mouse-up, in EndEdit and in
        /// StartEdit.
        /// </summary>
        private bool drag = false;
        /// <summary>
        /// The ground position from the previous frame; each frame's movement offset is measured
        /// from it.
        /// </summary>
        private Vector3 previousPosition;
        private List<LinePointMarker> selectedPointMarkers = new List<LinePointMarker>();

        public event Action<IHasPointMarkersReadOnly> SelectedPointsChanged;
        /// <summary>
        /// Returns the list itself, not a copy, so an enumeration always reflects the current
        /// selection.
        /// </summary>
        public IEnumerable<LinePointMarker> SelectedPoints { get { return selectedPointMarkers; } }
        /// <summary>
        /// When true, clicking an end point also selects every end point at the same position on
        /// the other lines.
        /// </summary>
        public virtual bool SelectLinkedPoints { get { return false; } }

        private List<IEditorAction> actions = new List<IEditorAction>();
        public List<IEditorAction> Actions { get { return actions; } }

        protected virtual bool CanMove { get { return true; } }

        public override void StartEdit(EO selectedObject)
        {
            drag = false;
            // The first marker is taken before clearing because the event needs its parent line,
            // and the list is empty afterwards.
            var sp = selectedPointMarkers.FirstOrDefault();

            if (sp != null)
            {
                selectedPointMarkers.Clear();
                OnSelectedPointsChanged(sp.ParentLine);
            }

            actions.Clear();
        }

        public override void EndEdit(EO selectedObject, bool saveChanges)
        {
            DeselectPointMarkers();
            drag = false;
        }

        public virtual void Click(EO selectedObject, Vector3 groundPosition, bool sameObjectSelected)
        {
            var hasPointMarkers = selectedObject as IHasPointMarkersReadOnly;
            if (hasPointMarkers != null)
            {
                SelectPoint(hasPointMarkers, groundPosition);
            }
        }

        public virtual void Update(EO selectedObject)
        {
            if (!drag)
            {
                return;
            }

            // On mouse-up the drag stops, but this frame's movement is still applied below.
            if (Input.GetMouseButtonUp(0))
            {
                drag = false;
            }

            Vector3 newPosition;
            // If the mouse is not over the model, neither the markers nor previousPosition change,
            // so movement resumes from the last hit.
            if (CoordinateGeometry.ScreenToModel(Input.mousePosition, true, out newPosition))
            {
                if (CanMove)
                {
                    // For example, moving from (10,0,5) to (12,0,4) moves each selected marker by
                    // (2,0,-1).
                    var offset = newPosition - previousPosition;

                    foreach (var marker in selectedPointMarkers)
                    {
                        marker.MoveBy(offset, true);
                    }
                }

                previousPosition = newPosition;
            }
        }

        public void DeselectPointMarkers()
        {
            // An empty selection returns early, without raising the event.
            var sp = selectedPointMarkers.FirstOrDefault();
            if (sp == null)
            {
                return;
            }

            foreach (var item in selectedPointMarkers)
            {
                item.Select(false);
            }

            selectedPointMarkers.Clear();

            // The event receives the first marker's parent line, not the whole object.
            OnSelectedPointsChanged(sp.ParentLine);
        }

        protected IEnumerable<LinePointMarker> LinkedPointMarkers(IHasPointMarkersReadOnly hasPointMarkers, LinePointMarker pointMarker)
        {
            // A point that is not an end point is yielded alone. An end point yields every end
            // point at the same position on all lines, itself included.
            if (!pointMarker.IsEndPoint)
            {
                yield return pointMarker;
            }
            else
            {
                Vector3 p = pointMarker.Position;
                foreach (var l in hasPointMarkers.Lines)
                {
                    foreach (var pm in l.LinePointMarkers.Where(m => m.IsEndPoint && m.Position == p))
                    {
                        yield return pm;
                    }
                }
            }
        }

        protected void SelectPoint(IHasPointMarkersReadOnly hasPointMarkers, Vector3 groundPosition)
        {
            var distanceFromCamera = Vector3.Distance(Camera.main.transform.position, groundPosition);
            // The pick radius grows with distance. For example, at 500 units from the camera it is
            // 500 / 50 = 10.
            var markerThreshold = distanceFromCamera / kClickDistanceThreshold;

            var lpm = default(LinePointMarker);
            float distance;
            if (hasPointMarkers.GetNearestPointMarker(groundPosition, out distance, markerThreshold, out lpm))
            {
                // Without Shift the old selection is dropped first. With Shift the new markers are
                // added, and a marker that is already selected is toggled off.
                if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                {
                    DeselectPointMarkers();
                }

                // Distinct keeps a marker that is listed twice from being toggled twice.
                IEnumerable<LinePointMarker> newSelection = SelectLinkedPoints ? LinkedPointMarkers(hasPointMarkers, lpm).Distinct() : (new[] { lpm });
                foreach (var marker in newSelection)
                {
                    if (selectedPointMarkers.Contains(marker))
                    {
                        marker.Select(false);
                        selectedPointMarkers.Remove(marker);
                    }
                    else
                    {
                        marker.Select(true);
                        selectedPointMarkers.Add(marker);
                    }
                }

                // With exactly two markers selected, and left Shift plus either Control key held,
                // the markers between them are selected as well.
                if (selectedPointMarkers.Count == 2 && Input.GetKey(KeyCode.LeftShift))
                {
                    if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
                    {
                        SelectBetweenPoints(hasPointMarkers, selectedPointMarkers.First(), selectedPointMarkers.Last());
                    }
                }
                // A drag starts on any successful pick, including one that only deselected a
                // marker.
                previousPosition = groundPosition;
                drag = true;

                OnSelectedPointsChanged(hasPointMarkers);
            }
        }

        private void SelectBetweenPoints(IHasPointMarkersReadOnly hasPointMarkers, LinePointMarker first, LinePointMarker last)
        {
            // Markers on different lines are accepted only when the last one has an empty arc id.
            // The range is always walked on the first marker's line.
            if(first.ArcId != last.ArcId)
            {
                if (last.ArcId != Guid.Empty)
                {
                    return;
                }
            }

            var l = hasPointMarkers.Lines.FirstOrDefault(line => line.Uid == first.ArcId);
            if (l != null)
            {
                var select = false;
                // select flips at each of the two given markers, so only markers strictly between
                // them in line order are added. If the last marker is not on this line, every
                // marker after the first is added.
                foreach (var m in l.LinePointMarkers)
                {
                    if (m == first || m == last)
                    {
                        select = !select;
                        continue;
                    }

                    if ((select) && (!m.IsSelected))
                    {
                        m.Select(true);
                        selectedPointMarkers.Add(m);
                    }
                }
            }
        }

        /// <summary>
        /// The null check covers the case where nothing has subscribed.
        /// </summary>
        private void OnSelectedPointsChanged(IHasPointMarkersReadOnly hasPointMarkers)
        {
            if (SelectedPointsChanged != null)
            {
                SelectedPointsChanged(hasPointMarkers);
            }
        }
    }
}
