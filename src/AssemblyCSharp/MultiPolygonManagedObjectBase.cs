/*
 * Groups the lines held in Content into one selectable, editable object. It provides showing,
 * highlighting, hit testing and point-marker editing across all of them. Subclasses supply
 * IsPolygon and the per-line Show, and may override the colour, width, visibility and transform
 * hooks. Every edit ends by calling Show for the affected line, so its renderer item is rebuilt.
 * isVisible, set by the bulk Show, gates Highlight and sets the visibility of lines added later.
 * Splits add lines to Content and raise LineSplited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// Base class for managed objects which are composed of multiple polygons
    /// </summary>
    /// <typeparam name="CT">ContentType</typeparam>
    /// <typeparam name="TLineRenderer">LineRendererType</typeparam>
    public abstract class MultiPolygonManagedObjectBase<CT, TLineRenderer> : IEditableObject, IHasPointMarkersReadOnly, IHasContent<CT>, IShow
        where CT : IHasLines, IHasName
        where TLineRenderer : LineRendererBase
    {
        /// <summary>
        /// Default colours returned by GetLineColor for normal and highlighted lines.
        /// </summary>
        public static readonly Color KLineColor = Color.blue;
        public static readonly Color kHighlightColor = Color.yellow;

        protected bool isHighlighted = false;
        protected bool isVisible = false;
        protected TLineRenderer lineRenderer;

        /// <summary>
        /// Decides MinPoints and how deleting an endpoint is handled.
        /// </summary>
        public abstract bool IsPolygon { get; }

        public abstract void Show(Line line, bool on = true);

        public MultiPolygonManagedObjectBase(TLineRenderer lineRenderer, CT content)
        {
            this.lineRenderer = lineRenderer;
            this.Content = content;
        }

        public CT Content { get; private set; }

        public bool IsHighlighted { get { return this.isHighlighted; } }

        public bool IsVisible { get { return this.isVisible; } }

        #region Event definitions
        public event Action<MultiPolygonManagedObjectBase<CT, TLineRenderer>, Line, Line> LineSplited;
        #endregion

        protected virtual Color GetLineColor(Line line)
        {
            return this.isHighlighted ? kHighlightColor : KLineColor;
        }

        protected virtual float GetLineWidth(Line line)
        {
            return CurrentApplicationInfo.GetSettings().lineWidth;
            
        }

        protected virtual bool IsLineVisible(Line line)
        {
            return true;
        }

        public virtual Line TransformLine(Line line)
        {
            return line;
        }

        /// <summary>
        /// Iterate over all lines and set visibility
        /// </summary>
        public void Show(bool on = true)
        {
            // The flag is stored before iterating, so Highlight and a later AddLine see the new
            // state.
            this.isVisible = on;

            foreach (Line line in Content.Lines)
            {
                Show(line, on);
            }
        }

        #region Additional Interface Methods

        public string GetName()
        {
            return Content.Name;
        }

        public void Highlight(bool on)
        {
            // While hidden, the call is ignored entirely, so isHighlighted keeps its previous
            // value.
            if (!isVisible)
            {
                return;
            }

            isHighlighted = on;

            foreach (Line line in this.Content.Lines)
            {
                // Only lines that have a renderer item are recoloured. Hidden or undrawn lines are
                // skipped.
                if (this.IsLineVisible(line) && this.lineRenderer.ItemExists(line.Uid))
                {
                    this.lineRenderer.UpdateLineColor(line.Uid, this.GetLineColor(line));
                }
            }

        }

        public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float distance)
        {
            bool withinDistance = false;

            // The test is made in the x–z plane, so height is ignored. distance starts at
            // float.MaxValue and ends as the smallest distance among visible lines within the
            // threshold.
            Vector2 target2D = new Vector2(target.x, target.z);
            distance = float.MaxValue;

            float minimumDistance;
            foreach (Line line in Content.Lines)
            {
                if (this.IsLineVisible(line) && line.IsWithinDistance(target2D, thresholdDistance, out minimumDistance))
                {
                    if (minimumDistance < distance)
                    {
                        distance = minimumDistance;
                        withinDistance = true;
                    }
                }
            }

            return withinDistance;
        }

        #endregion

        #region IManageablePointMarkers members

        /// <summary>
        /// Get all lines for this managed object
        /// </summary>
        public IEnumerable<Line> Lines { get { return this.Content.Lines; } }

        /// <summary>
        /// Show/hide all point markers
        /// </summary>
        /// <param name="on"></param>
        public void ShowPointMarkers(bool on)
        {
            foreach (Line line in this.Content.Lines)
            {
                line.ClearPointMarkers();

                // Markers are cleared on every line but shown again only on visible lines.
                if (on && this.IsLineVisible(line))
                {
                    line.ShowPointMarkers(null, null, this);
                }
            }
        }

        /// <summary>
        ///  Finds the nearest point marker
        ///  <param name="groundTarget">target coords</param>
        ///  <param name="distance">distance between arc point and target coords</param>
        ///  <param name="linePointMarker">found point marker instance</param>
        ///  <param name="threshold">distance threshold</param>
        /// </summary>
        public bool GetNearestPointMarker(Vector3 groundTarget, out float distance, float threshold, out LinePointMarker linePointMarker)
        {
            bool pointMarkerFound = false;

            int pointIndex = 0;
            distance = float.MaxValue;
            linePointMarker = null;

            float minimumDistance;
            LinePointMarker tempLinePointMarker;

            // Keeps the closest marker across all visible lines. If no line reports one, it
            // returns false with distance at float.MaxValue and a null marker.
            foreach (Line line in this.Content.Lines)
            {
                if (this.IsLineVisible(line) &&
                    line.GetNearestPointMarker(groundTarget, threshold, out minimumDistance, out pointIndex, out tempLinePointMarker))
                {
                    if (minimumDistance < distance)
                    {
                        pointMarkerFound = true;
                        distance = minimumDistance;
                        linePointMarker = tempLinePointMarker;
                    }
                }
            }

            return pointMarkerFound;
        }

        /// <summary>
        /// Move a selected point marker
        /// </summary>
        /// <param name="pointMarker">point marker to move</param>
        /// <param name="updateLine">update the line after the point has been moved (refresh contours, etc.)</param>
        public void MovePointMarker(LinePointMarker pointMarker, bool updateLine)
        {
            // The line is found by matching its Uid to the marker's ArcId. First throws when no
            // line matches.
            Line line = this.Lines.First(l => l.Uid == pointMarker.ArcId);
            line.MovePoint(pointMarker.PointIndex, pointMarker.Position);

            if (updateLine)
                this.Show(line, true);
        }

        /// <summary>
        /// Adds a point marker at specified position (if within threshold distance)
        /// </summary>
        /// <param name="position"></param>
        /// <param name="threshold">distance threshold</param>
        public void AddPointMarker(Vector3 position, float threshold)
        {
            float minimumDistance = float.MaxValue;
            float nearestDistance;
            int nearestPointIndex;
            int nearestPointIndexOfLine = -1;

            Line nearestLine = null;

            // Every line is searched, and the marker goes on the closest one within threshold. All
            // lines are then redrawn through Show(true).
            foreach (Line line in this.Content.Lines)
            {
                if (line.IsWithinDistance(position, threshold, out nearestDistance, out nearestPointIndex))
                {
                    if (nearestDistance < minimumDistance)
                    {
                        minimumDistance = nearestDistance;
                        nearestLine = line;
                        nearestPointIndexOfLine = nearestPointIndex;
                    }
                }
            }

            if (nearestLine != null)
            {
                nearestLine.AddPointMarker(nearestPointIndexOfLine, position, this);
                this.Show(true);
                nearestLine.RefreshPointMarkers();
            }
        }

        private void DeletePointMarker(LinePointMarker pointMarker,Line line = null)
        {
            // Looks the line up by ArcId only when the caller did not pass one.
            line = line ?? Lines.First(p => p.Uid == pointMarker.ArcId);

            //polygon start and end point removal
            if (this.IsPolygon && (pointMarker.PointIndex == 0 || pointMarker.PointIndex == line.Points.Length - 1))
            {
                // For a polygon endpoint, the endpoint marker takes the second marker's position
                // and the second marker is deleted instead. For example, five points A, B, C, D, E
                // deleted at index 0 become B, C, D, E, so an endpoint remains at index 0.
                Vector3 targetPosition = line.LinePointMarkers[1].Position;
                pointMarker.MoveTo(targetPosition,false);
                line.DeletePointMarker(line.LinePointMarkers[1]);
            }else
                line.DeletePointMarker(pointMarker);
       }

        /// <summary>
        /// Delete the specified point markers
        /// </summary>
        public void DeletePointMarkers(IEnumerable<LinePointMarker> pointMarkers)
        {
            var updateLines = new List<Line>();

            // Markers are handled in ascending PointIndex order across all lines.
            var orderedPoints = new List<LinePointMarker>(pointMarkers.OrderBy(lp => lp.PointIndex));
            foreach (var pointMarker in orderedPoints)
            {
                var line = this.Lines.First(p => p.Uid == pointMarker.ArcId);
                DeletePointMarker(pointMarker, line);

                // Each affected line is collected once, so it is redrawn only once below.
                if (!updateLines.Contains(line))
                {
                    updateLines.Add(line);
                }
            }


            foreach (var line in updateLines)
            {
                line.ClearPointMarkers();
                // A line left below MinPoints is hidden and removed from Content; the others get
                // fresh markers and a redraw. For example, a polygon line left with 3 points is
                // dropped.
                if (line.Points.Length >= this.MinPoints)
                {
                    line.ShowPointMarkers(null, null, this);
                    this.Show(line, true);
                }
                else
                {
                    this.Show(line, false);
                    this.Content.DeleteLine(line);
                }
            }
        }

        protected int MinPoints
        {
            // A polygon needs at least 4 points and an open line at least 2.
            get { return IsPolygon ? 4 : 2; }
        }

        /// <summary>
        /// Split line at point marker
        /// </summary>
        /// <param name="pointMarker">point marker</param>
        /// <returns></returns>
        public Line SplitLine(LinePointMarker pointMarker)
        {
            int pointIndex = pointMarker.PointIndex;
            Guid arcId = pointMarker.ArcId;

            Line line = this.Lines.First(l => l.Uid == arcId);

            var points = line.Points.ToList();
            // The split point is kept in both halves. For example, points 0 to 5 split at index 2
            // become 0, 1, 2 and 2, 3, 4, 5.
            Vector3[] prePoints = points.GetRange(0, pointIndex + 1).ToArray();
            Vector3[] postPoints = points.GetRange(pointIndex, points.Count - pointIndex).ToArray();

            line.ClearPointMarkers();
            line.SetPoints(prePoints);
            this.Show(line, true);
            line.ShowPointMarkers(null, null, this);

            Line newLine = new Line(postPoints);
            // The new line is added to Content with the original line passed as the second
            // argument.
            Content.AddLine(newLine, line);

            this.Show(newLine, true);
            newLine.ShowPointMarkers(null, null, this);

            // The event fires after both halves are drawn and have markers.
            if (LineSplited != null)
            {
                LineSplited(this, line, newLine);
            }

            return newLine;
        }

        /// <summary>
        /// Joins two points together.
        /// 
        /// If they are both in the same arc and have the same index in this arc we can just delete the point
        /// Otherwise we have to split arcs/delete arcs
        /// </summary>
        /// <param name="movePoint"></param>
        /// <param name="targetPoint"></param>
        public void JoinPoints(LinePointMarker movePoint, LinePointMarker targetPoint)
        {
            //same arc
            if (movePoint.ArcId == targetPoint.ArcId)
            {
                // Adjacent points on the same line (difference 1) are merged by deleting
                // movePoint. Equal indices need nothing.
                int difference = Math.Abs(movePoint.PointIndex - targetPoint.PointIndex);
                if (difference == 0)//nothing to do
                    return;

                if (difference == 1)
                {
                    //same arc, different points with one distance, we can delete one
                    DeletePointMarker(movePoint);
                }
                else//same arc, but with more than one point distance
                {
                    //split arc
                    var lines = new List<Line>() { this.Lines.First(l => l.Uid == movePoint.ArcId) };

                    // Splits at the target unless it is an endpoint, and keeps the resulting line
                    // for the move step below.
                    if (!targetPoint.IsEndPoint)
                    {
                        Line newLine = SplitLine(targetPoint);
                        lines.Add(newLine);
                    }
                    //split arc
                    if (!movePoint.IsEndPoint)
                    {
                        // SplitLine rebuilds the markers, so movePoint is looked up again by
                        // position among the current markers.
                        movePoint = lines.SelectMany(l => l.LinePointMarkers).First(p => p.Position == movePoint.Position);
                        Line newLine = SplitLine(movePoint);
                        lines.Add(newLine);
                    }

                    foreach (var line in lines)
                    {
                        // Every line that has a marker at movePoint's position gets that marker
                        // moved onto the target and is redrawn.
                        var nPoint = line.LinePointMarkers.FirstOrDefault(p => p.Position == movePoint.Position);

                        if (nPoint != null)
                        {
                            nPoint.MoveTo(targetPoint.Position,false);
                            Show(line, true);
                        }
                    }

                }
            }
            else
            {
                //two different arcs
                //splits arcs at positions
                //moves one part to target position
                movePoint.MoveTo(targetPoint.Position, false);
                // For points on different lines, the moved point is placed first. Its line is then
                // split unless the point is an endpoint, in which case the line is only redrawn.
                // The target's line is split after that.
                if (!movePoint.IsEndPoint)
                {
                    SplitLine(movePoint);
                }else
                {
                    var line = this.Lines.First(l => l.Uid == movePoint.ArcId);
                    line.ClearPointMarkers();
                    this.Show(line, true);
                    line.ShowPointMarkers(null, null, this);
                }

                if (!targetPoint.IsEndPoint)
                {
                    SplitLine(targetPoint);
                }
            }
        }

        /// <summary>
        /// Adds an existing line to the managed object
        /// </summary>
        /// <param name="line"></param>
        public void AddLine(Line line)
        {
            // The line is added with no reference line and drawn according to the current
            // isVisible. Markers are created only when the line has none.
            Content.AddLine(line, null);
            Show(line, isVisible);

            if (line.LinePointMarkers == null || line.LinePointMarkers.Count == 0)
            {
                line.ShowPointMarkers(null, null, this);
            }
        }

        #endregion
    }
}
