/*
 * Manages an editable line object as three linked stores: the raw `lines` list, a cache of
 * smoothed copies keyed by each line's Uid, and a `Topology2` graph whose arcs and nodes tie line
 * ends together. Point-marker edits change the graph and the raw line, then `UpdateLine` rebuilds
 * the smoothed copy and re-adds it to the line renderer through the subclass's `AddLine`.
 * Highlighting only recolours renderer items by Uid, using `GetColour`. Most methods dereference
 * `lines` and `topology` without null checks, so both must be set before use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AssemblyCSharp.Topology2;
using UnityEngine;

namespace AssemblyCSharp
{
    public abstract class NetworkManagedObject : ISelectableObject, IHasPointMarkers, IEditableObject, IHasPointMarkersReadOnly
    {

        public abstract DalvolixContent DalvolixContent { get; }

        /// <summary>
        /// Smoothing parameter handed to `CreateSmoothLine` each time `RefreshSmoothLine` rebuilds
        /// a cached smooth line.
        /// </summary>
        public const float kSmoothQuality = 0.1f;

        public LineRendererBase LineRenderer { get { return lineRenderer; } }
        public IEnumerable<Line> Lines
        {
            set
            {
                // `ToList` builds a new list, so later changes to the caller's sequence do not
                // change `lines`. The `Line` objects inside it are shared with the caller.
                lines = value.ToList();
            }
            get
            {
                return lines;
            }
        }
        public bool Highlighted { get { return highlighted; } }

        public BoundingBox2D BoundingBox2d
        {
            get { return GetBoundingBox(); }
        }

        public float Distance { get { return distance; } }

        public bool PointMarkersOn { get { return showPointMarkers; } }

        protected LineRendererBase lineRenderer;

        protected List<Line> lines;                     // full definition of line, including segment divisions
        /// <summary>
        /// Entries are created lazily by `GetSmoothLine` and replaced by `RefreshSmoothLine`.
        /// `DeleteLine` removes the entry for a deleted line.
        /// </summary>
        protected Dictionary<Guid, Line> smoothLines = new Dictionary<Guid, Line>();    // smooth version of the lines
        public Topology2.Topology2 topology = null;


        protected bool highlighted = false;
        protected Guid? selectedLineSectionGuid;         // used to keep track of selected section... don't want to highlight all sections, but don't want to loose track of the actual section what is selected (needed for handling point markers)
        public Guid? HighlightedSingleLineGuid = null;          // used to keep track of which single line from multiple instances was picked (needed for deleting single lines)

        protected BoundingBox2D boundingBox2d;
        protected float distance;                       // distance from reference point (i.e. camera)
        private bool showPointMarkers = false;

        public abstract bool IsWithinDistance(Vector3 target, float thresholdDistance, out float distance);
        protected abstract void AddLine(Line smoothLine);
        public abstract string Dump();


        /// <summary>
        /// Turning on recolours only the sequence that contains the selected section and leaves
        /// other lines as they were. Turning off recolours every line through `HighlightAll`.
        /// </summary>
        public virtual void Highlight(bool on)
        {
            highlighted = on;
            if (on)
                HighlightSelectedSequence(selectedLineSectionGuid); // highlight sequence containing selected line section
            else
                HighlightAll(false);
        }
        /// <summary>
        /// When on, each line's markers are rebuilt so its end markers come from the topology
        /// nodes. When off, they are cleared.
        /// </summary>
        public void ShowPointMarkers(bool on)
        {
            showPointMarkers = on;
            foreach (Line line in lines)
            {
                if (on)
                    ReloadLinePointMarkers(line);
                else
                    line.ClearPointMarkers();
            }
        }

        /// <summary>
        /// `distance` starts at the threshold, so a marker wins only if it is strictly closer than
        /// the threshold and closer than every earlier winner. If none qualifies, the method
        /// returns false, `distance` stays equal to the threshold and `linePointMarker` is null.
        /// Lines whose markers are off are skipped, and the per-line point index is discarded.
        /// </summary>
        public bool GetNearestPointMarker(Vector3 groundTarget, out float distance, float threshold, out LinePointMarker linePointMarker)
        {
            bool result = false;
            linePointMarker = null;
            LinePointMarker tmpPointMarker = null;

            distance = threshold;

            int tmpIndex = 0;

            foreach (Line line in lines)
            {
                if (line.PointMarkersOn)
                {
                    float tmpDist = 0;
                    if (line.GetNearestPointMarker(groundTarget, threshold, out tmpDist, out tmpIndex, out tmpPointMarker))
                    {
                        if (tmpDist < distance)
                        {
                            linePointMarker = tmpPointMarker;
                            distance = tmpDist;
                            result = true;
                        }
                    }
                }
            }
            return result;
        }

        public void MovePointMarker(LinePointMarker pointMarker, bool updateLine)
        {
            // A node marker moves the node and the matching end of every connected arc. For an arc
            // with 5 points that ends at the node (`IsInArc`), index 4 moves; otherwise index 0
            // moves. With `updateLine` false, the smooth copies and the renderer keep the old
            // shape until `UpdateLine` runs.
            if (pointMarker.NodeId.HasValue)    // if point belongs to a node, then we need to check all connected lines...
            {
                Node node = topology.GetNode(pointMarker.NodeId.Value);
                node.Move(pointMarker.Position);
                foreach (ArcConn arcConn in node.ArcConnections)
                {
                    Line line = GetLine(arcConn.ArcId);
                    int index = arcConn.IsInArc ? line.Points.Length - 1 : 0;
                    line.MovePoint(index, pointMarker.Position);
                    if (updateLine)
                        UpdateLine(line);
                }
            }
            else
            {
                Line line = GetLine(pointMarker.ArcId);
                line.MovePoint(pointMarker.PointIndex, pointMarker.Position);
                if (updateLine)
                    UpdateLine(line);
            }

            HighlightAll(true);
        }
        public void DeletePointMarker(LinePointMarker pointMarker)
        {
            if (pointMarker.NodeId.HasValue)
            {
                // Deleting a node removes it from the topology and redraws every line that was
                // connected to it. Any other marker is removed from its own line only.
                DeleteNodePointMarker(pointMarker.NodeId.Value);
            }
            else
            {
                Line line = GetLine(pointMarker.ArcId);
                line.DeletePointMarker(pointMarker);
                UpdateLine(line);
            }

            HighlightAll(true);
        }

        public void DeletePointMarkers(List<LinePointMarker> pointMarkers)
        {
            // Walks from the end of the list, so markers later in the list are deleted first.
            for (int i = pointMarkers.Count - 1; i >= 0; i--)
                DeletePointMarker(pointMarkers[i]);
        }

        public void AddPointMarker(LinePointMarker previousPointMarker, Vector3 position)
        {
            // A new point goes after the given marker on that marker's arc, which a node marker
            // does not identify, so the request is refused with a message.
            if (previousPointMarker.NodeId.HasValue)
            {
                ObjectDigitiser.Instance.ErrorMessage("Points can't be added directly after a node. Please select another point.");
            }
            else
            {
                Line line = GetLine(previousPointMarker.ArcId);
                line.AddPointMarker(previousPointMarker.PointIndex, position, this);
                // Redraw happens before markers are recreated, following the order the existing
                // comments describe.
                UpdateLine(line);                       // sets up original line between all points...
                line.RefreshPointMarkers();             // recreates lines markers...
                HighlightAll(true);
            }
        }

        public void AddPointMarker(Vector3 position, float threshold)
        {
            float tmpPointMarkerDist;
            float distance = float.MaxValue;
            Line targetLine = null;
            int tmpPointIndex = 0;
            int targetPointIndex = -1;

            // Picks the single line nearest to `position` among those within `threshold`, together
            // with the point index that line reports. If no line is in range, nothing is added.
            foreach (Line line in Lines)
            {
                if (line.IsWithinDistance(position, threshold, out tmpPointMarkerDist, out tmpPointIndex))
                {
                    if (tmpPointMarkerDist < distance)
                    {
                        distance = tmpPointMarkerDist;
                        targetLine = line;
                        targetPointIndex = tmpPointIndex;
                    }
                }
            }

            if (targetLine != null)
            {
                targetLine.AddPointMarker(targetPointIndex, position, this);
                UpdateLine(targetLine);                       // sets up original line between all points...
                targetLine.RefreshPointMarkers();             // recreates lines markers...
                HighlightAll(true);
            }


        }

        public void RefreshPointMarkers(LinePointMarker pointMarker)
        {

            // Selection state and index are captured first, because reloading clears the line's
            // markers and creates new ones. The new marker at the same index, or the node's
            // marker, is then selected in place of the old one.
            bool keepSelection = pointMarker.IsSelected;
            int pointIndex = pointMarker.PointIndex;

            if (pointMarker.NodeId.HasValue)
            {
                // The node is moved to the marker's position again before the markers of every
                // connected arc are rebuilt.
                Node node = topology.GetNode(pointMarker.NodeId.Value);
                node.Move(pointMarker.Position);
                foreach (ArcConn arcConn in node.ArcConnections)
                {
                    Line line = GetLine(arcConn.ArcId);
                    ReloadLinePointMarkers(line);
                }

                if (keepSelection)
                    node.PointMarker.Select(true);
            }
            else
            {
                Line line = GetLine(pointMarker.ArcId);
                ReloadLinePointMarkers(line);

                if (keepSelection)
                    line.LinePointMarkers[pointIndex].Select(true);
            }
        }

        public void RefreshPointMarkers()
        {
            foreach (Line line in lines)
            {
                ReloadLinePointMarkers(line);
            }
        }

        private void DeleteNodePointMarker(Guid nodeId)
        {
            Node node = topology.GetNode(nodeId);
            // The connections are copied before `DeleteNode` runs, so the loop below does not read
            // the node's own list after deletion. Each formerly connected line is then redrawn.
            List<ArcConn> arcConnections = node.ArcConnections.GetRange(0, node.ArcConnections.Count);  //copy of connections!
            topology.DeleteNode(node.Id);
            foreach (ArcConn arcConn in arcConnections)
            {
                Line line = GetLine(arcConn.ArcId);
                UpdateLine(line);
            }
        }

        private void ReloadLinePointMarkers(Line line)
        {
            line.ClearPointMarkers();
            // End markers are taken from the arc's topology nodes, so lines that meet at a node
            // share the same marker object.
            LinePointMarker startPointMarker = topology.GetArc(line.Uid).StartNode.PointMarker;
            LinePointMarker endPointMarker = topology.GetArc(line.Uid).EndNode.PointMarker;
            line.ShowPointMarkers(startPointMarker, endPointMarker, this);
        }

        /// <summary>
        /// Both points are passed by ref because `SplitArc` receives them by ref and may replace
        /// them.
        /// </summary>
        public void JoinPoints(ref LinePointMarker movePoint, ref LinePointMarker targetPoint)
        {

            bool invokedSplit = false;

            // Two points on the same arc are rejected unless that arc id is `Guid.Empty`.
            if ((movePoint.ArcId == targetPoint.ArcId) && (movePoint.ArcId != Guid.Empty))
            {
                Debug.LogError("Trying to join points of same arc. BAD!");
                return;
            }

            Node movePointNode;
            // A point that is not yet a node gets a node by splitting its arc at that point.
            if (!movePoint.NodeId.HasValue)
            {
                movePointNode = topology.SplitArc(ref movePoint);
                invokedSplit = true;
            }
            else
            {
                movePointNode = topology.GetNode(movePoint.NodeId.Value);
            }

            Node targetPointNode;
            if (!targetPoint.NodeId.HasValue)
            {
                targetPointNode = topology.SplitArc(ref targetPoint);
                invokedSplit = true;
            }
            else
            {
                targetPointNode = topology.GetNode(targetPoint.NodeId.Value);
            }

            // Nodes are combined only when both points were already nodes. If either needed a
            // split, the nodes are left as the split produced them.
            if (!invokedSplit)
                targetPointNode.CombineNodes(ref movePointNode);

            // refresh points after merge!
            RefreshPointMarkers();
            HighlightAll(true);

        }

        /// <summary>
        /// Linear search by Uid. A null id is logged and gives null; an unknown id also gives null.
        /// </summary>
        public Line GetLine(Guid? id)
        {
            if (id.HasValue)
            {
                foreach (Line line in lines)
                {
                    Guid? value = line.Uid;
                    if (id.HasValue && value == id.GetValueOrDefault())
                        return line;
                }
            }
            else
                Debug.Log("GetLine():id is null!!");

            return null;
        }

        public Line GetSelectedLine()
        {
            return GetLine(selectedLineSectionGuid);
        }

        /// <summary>
        /// An id with no matching line is ignored.
        /// </summary>
        public void UpdateLine(Guid id, Vector3[] points)
        {
            Line line = GetLine(id);
            if (line != null)
            {
                line.SetPoints(points);
                UpdateLine(line);
            }
        }

        public void UpdateLine(Line line)
        {
            // The smooth copy must be rebuilt first, because `ShowLine` draws whatever
            // `GetSmoothLine` returns.
            RefreshSmoothLine(line);
            ShowLine(line, true);
        }


        /// <summary>
        /// Clears the renderer item, the list entry, the smooth cache entry and the markers, but
        /// leaves the topology alone; `DeleteSingleLine` handles the arc.
        /// </summary>
        private void DeleteLine(Guid id)
        {
            // remove item from line renderer
            if (LineRenderer.ItemExists(id))
                LineRenderer.RemoveItem(id, true);

            // remove line from lines
            Line line = GetLine(id);
            if (line != null)
            {
                lines.Remove(line);
                smoothLines.Remove(line.Uid);

                // clean up line
                line.ClearPointMarkers();
                line = null;
            }
        }

        public void DeleteSingleLine(Guid id)
        {
            DeleteLine(id);
            topology.DeleteArc(id);
            ShowPointMarkers(false);        // need to remove point markers as lines are not longer correct (May not be such a good idea if using topology's DeleteArc, which can change other lines!)
            HighlightedSingleLineGuid = null;   // clear highlight setting
        }

        // refresh existing lines on screen
        public void Refresh()
        {
            foreach (Line line in lines)
            {
                UpdateLine(line);
            }
        }

        protected void ShowAllLines(bool on)
        {
            foreach (Line line in lines)
            {
                ShowLine(line, on);
            }
        }

        private void ShowLine(Line line, bool on)
        {
            // The renderer item is removed first so that re-adding replaces it rather than
            // duplicating it; with `on` false the line simply stays removed.
            Line smoothLine = GetSmoothLine(line);
            if (LineRenderer.ItemExists(smoothLine.Uid))                // if line already exists (i.e. we're trying to re-show it...) a delete/re-add will remove/update existing line...
                LineRenderer.RemoveItem(smoothLine.Uid, true);

            // if we're turning on
            if (on)
                this.AddLine(smoothLine);
        }

        public void SnapToStandardView()
        {
            CameraController.instance.SnapToStandardView(GetDefaultLine());
        }

        private void HighlightSelectedSequence(Guid? targetId)
        {
            // if no targetId, choose the first defaultStartLineSection...
            targetId = GetSafeSelectedLineId(targetId);

            // highlight all lines in the sequence connected to the target line section
            if (targetId.HasValue)
            {
                // Every line id in the default sequence through the target is recoloured; other
                // lines keep their current colour.
                List<Guid> sequenceIds = topology.GetDefaultLineIds(targetId.Value);
                if (sequenceIds.Count > 0)
                {
                    foreach (Guid id in sequenceIds)
                    {
                        HighlightLine(id, true);
                    }
                }
            }
        }

        /// <summary>
        /// Highlight, based on current select values
        /// </summary>
        /// <param name="on"></param>
        public void HighlightAll(bool on)
        {
            highlighted = on;
            // Switching off also clears the single-line pick.
            if (on == false && HighlightedSingleLineGuid != null)
                HighlightedSingleLineGuid = null;

            foreach (Line line in lines)
            {
                HighlightLine(line.Uid, on);
            }
        }

        public void HighlightSingleLine()
        {

            // Records the selected section as the single picked line and recolours only that
            // renderer item; other lines keep their colours.
            HighlightedSingleLineGuid = selectedLineSectionGuid;

            if (selectedLineSectionGuid != null)
            {
                // check if line exists before we highlight it...
                if (LineRenderer.ItemExists(selectedLineSectionGuid.Value))
                    LineRenderer.UpdateLineColor(selectedLineSectionGuid.Value, GetColour(true));
            }
        }

        /// <summary>
        /// Ids with no renderer item are skipped silently.
        /// </summary>
        public void HighlightLine(Guid id, bool on)
        {
            // check if line exists before we highlight it...
            if (LineRenderer.ItemExists(id))
                LineRenderer.UpdateLineColor(id, GetColour(on));
        }

        /// <summary>
        /// Validation passes whenever `Dump` completes without throwing. Any exception is logged
        /// with its message and the method returns false.
        /// </summary>
        public bool Validate()
        {
            bool valid = false;

            try
            {
                StringBuilder dumpSB = new StringBuilder("Route Object Validation Succeeded: DUMP:");
                dumpSB.AppendLine(Dump());
                Debug.Log(dumpSB.ToString());
                valid = true;
            }
            catch (Exception e)
            {
                Debug.Log(string.Format("Route Object Validation Failed: {0}", e.Message));
            }

            return valid;
        }


        private Guid? GetSafeSelectedLineId(Guid? targetId)
        {
            // Example: if `targetId` is null or has no line in the topology, the default start
            // section id is returned; otherwise `targetId` is returned.
            Guid? result = topology.GetDefaultStartLineSectionId();
            if (targetId != null && topology.GetLine(targetId.Value) != null)
                result = targetId;
            return result;
        }

        /// <summary>
        /// The base class returns white for both states; subclasses override it to give a highlight
        /// colour.
        /// </summary>
        public virtual Color GetColour(bool highlight)
        {
            return Color.white;
        }

        public Color GetColour()
        {
            return GetColour(highlighted);
        }

        /// <summary>
        /// The nodes are passed by ref to `CreateArc`, so any node it assigns is seen by the
        /// caller. The line is added to the list before the arc is created, and it is drawn last.
        /// </summary>
        public void AddLine(Line line, ref Node startNode, ref Node endNode)
        {
            lines.Add(line);
            topology.CreateArc(line, ref startNode, ref endNode);
            ShowLine(line, true);
        }

        /// <summary>
        /// Returns the cached smooth copy, building and caching it on first request.
        /// </summary>
        public Line GetSmoothLine(Line line)
        {
            Line result;
            if (!smoothLines.TryGetValue(line.Uid, out result))
                result = RefreshSmoothLine(line);
            return result;
        }
        public Line RefreshSmoothLine(Line line)
        {
            Line result = line.CreateSmoothLine(kSmoothQuality, false);
            smoothLines[line.Uid] = result;
            return result;
        }

        public virtual string GetName() { return string.Empty; }
        public Line GetDefaultLine() { return topology.GetDefaultLine(selectedLineSectionGuid); }  // use the selectedLineSection by default...
        public virtual IPopUp GetPopUp() { return null; }

        public virtual bool IsDataValid(bool alsoCheckId = false)
        {
            return true;
        }

        public ModelLineData GetModelLineData(bool smoothed = false)
        {
            ModelLineData modelLineData = new ModelLineData();
            // Smoothed data is a new list holding only the smooth copies cached so far. Unsmoothed
            // data is the live `lines` list itself, so changes to it affect this object.
            if (smoothed)
                modelLineData.Lines = (from line in smoothLines.Values select line).ToList();
            else
                modelLineData.Lines = lines;
            modelLineData.Topology = topology;
            return modelLineData;
        }

        public WorldLineData GetWorldLineData()
        {
            WorldLineData worldLineData = new WorldLineData();

            // Builds one `WorldLine` per raw line, in list order; the topology is shared with the
            // result.
            foreach (Line line in lines)
            {
                WorldLine worldLine = new WorldLine(line);
                worldLineData.WorldLines.Add(worldLine);
            }
            worldLineData.Topology = topology;
            return worldLineData;
        }

        /// <summary>
        /// Each edge is the extreme value over all lines' own boxes. For example, lines with `MaxX`
        /// values of 3 and 7 give `MaxX` 7. The box is built on first use and kept, so later edits
        /// do not change it unless `boundingBox2d` is set back to null.
        /// </summary>
        private BoundingBox2D GetBoundingBox()
        {
            // cached, as this is called many times when clicking on the object
            // set boundingBox2d values for minx, miny
            if (boundingBox2d == null)
            {
                boundingBox2d = new BoundingBox2D();

                boundingBox2d.MaxX = lines.MaxBy(x => x.BoundingBox2d.MaxX).BoundingBox2d.MaxX;
                boundingBox2d.MinX = lines.MinBy(x => x.BoundingBox2d.MinX).BoundingBox2d.MinX;
                boundingBox2d.MaxY = lines.MaxBy(x => x.BoundingBox2d.MaxY).BoundingBox2d.MaxY;
                boundingBox2d.MinY = lines.MinBy(x => x.BoundingBox2d.MinY).BoundingBox2d.MinY;
            }
            return boundingBox2d;
        }
    }
}
