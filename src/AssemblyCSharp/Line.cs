/*
 * Keeps a polyline of 3D points together with figures derived from it: altitudes, lengths,
 * gradients, total ascent and descent, and a cached 2D bounding box. Every method that replaces
 * Points calls ResetProperties to refresh these figures. An optional list of point markers runs
 * parallel to Points, and the add, delete and move methods edit both lists together. For a closed
 * polygon the first and last points stay equal and share one marker object. Static helpers build
 * new lines by joining lines, draping a line over the terrain, Hermite smoothing and resampling,
 * and the hit tests work either in the XZ plane or in screen space through the main camera.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace AssemblyCSharp
{

    //--------------------------------------------------------------------------------
    [Serializable]
    public class Line
    {
        public const double DegreesToRadians = 0.017453292519943295; // Degrees * this = Radians
        public const double RadiansToDegrees = 57.29577951308232;   // Radians * this = Degrees

        /// <summary>
        /// Identity of the line; the constructors that take only points assign a fresh random Guid,
        /// and smoothing keeps the same value.
        /// </summary>
        public Guid Uid;
        /// <summary>
        /// Ordered vertices, where y is altitude and x and z are the ground plane; the 2D helpers
        /// all project onto x and z.
        /// </summary>
        public Vector3[] Points;
        /// <summary>
        /// These derived fields are only recomputed by ResetProperties, which leaves them unchanged
        /// when the line has fewer than two points.
        /// </summary>
        public float TopAltitude;
        public float BottomAltitude;
        public float ElevationSpan;
        public float Length;
        public float HorizontalLength;
        public float MeanGradient;
        public float MaximumGradient;
        public float MinimumGradient;
        public float CumulativeAscent;
        public float CumulativeDescent;
        public bool StartAtTop;

        public bool IsSmoothed; // if set to true, this represents 
        //a line that has been redigitised using spline methods as opposed to an original
        //user digitised line.
        //Note: currently you cannot save a digitised line before it has been smoothed. This assures
        //that saved digitised lines (and any associated point markers) are always keyed on a line
        //that is smoothed
        //Conversely, in a saved digitised line, IsSmoothed should always be true. It is only kept
        //as an attribute in this class as that class is also used on serialisation of saved digitsed lines
        private BoundingBox2D boundingBox2d;

        /// <summary>
        /// Set only by ShowPointMarkers and cleared by ClearPointMarkers; RefreshPointMarkers does
        /// nothing while it is false.
        /// </summary>
        private bool showPointMarkers;
        /// <summary>
        /// Runs parallel to Points, so marker i belongs to Points[i]; it stays null until
        /// ShowPointMarkers runs, and the marker methods that do not check for null need that call
        /// first.
        /// </summary>
        [DoNotSerialize]
        [XmlIgnore]//for some reason this stops a Deserialise error
        private List<LinePointMarker> linePointMarkers;

        /// <summary>
        /// Leaves Points null and the derived fields at their defaults, so members that read Points
        /// fail until Points is assigned.
        /// </summary>
        public Line()
        {

        }

        /// <summary>
        /// ResetProperties fills the derived fields straight away, provided the array has at least
        /// two points.
        /// </summary>
        public Line(Vector3[] linePoints)
        {
            Uid = Guid.NewGuid();
            Points = linePoints;
            ResetProperties();
        }

        public Line(Guid id, Vector3[] linePoints)
        {
            Uid = id;
            Points = linePoints;
            ResetProperties();
        }

        /// <summary>
        /// The chained constructor sets Uid and Points and runs ResetProperties before IsSmoothed
        /// is assigned.
        /// </summary>
        public Line(Guid id, Vector3[] linePoints, bool smoothed) : this(id, linePoints)
        {
            IsSmoothed = smoothed;
        }

        #region PROPERTIES

        public BoundingBox2D BoundingBox2d
        {
            get
            {
                // Built lazily when nothing is cached; ResetProperties replaces the cache whenever
                // the points change, so the box follows edits.
                if (boundingBox2d == null)
                {
                    boundingBox2d = new BoundingBox2D(Points);
                }
                return boundingBox2d;
            }
        }

        /// <summary>
        /// Uses Unity's Vector3 equality, which tolerates tiny differences; a one-point line counts
        /// as a polygon, and an empty array throws.
        /// </summary>
        public bool IsPolygon
        {
            get { return Points[0] == Points[Points.Length - 1]; }
        }

        public bool PointMarkersOn
        {
            get { return showPointMarkers; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by callers affect this line's marker
        /// bookkeeping.
        /// </summary>
        [DoNotSerialize]
        [XmlIgnore]//prevents Deserialisation exception
        public List<LinePointMarker> LinePointMarkers
        {
            get { return linePointMarkers; }
        }

        [DoNotSerialize]
        [XmlIgnore]//prevents a Deserialisation exception
        public Vector3 StartPoint
        {
            get { return Points[0]; }
        }

        [DoNotSerialize]
        [XmlIgnore]//prevents a Deserialisation exception
        public Vector3 EndPoint
        {
            get { return Points[Points.Length - 1]; }
        }

        #endregion

        #region PUBLIC FUNCTIONS
        /// <summary>
        /// Builds a new marker list with one entry per point, using the markers passed in for the
        /// two ends when they are given and creating them otherwise. Each marker is shown as it is
        /// added.
        /// </summary>
        public void ShowPointMarkers(LinePointMarker startPointMarker, LinePointMarker endPointMarker, IHasPointMarkersReadOnly managedObject)
        {
            showPointMarkers = true;
            linePointMarkers = new List<LinePointMarker>();
            for (int i = 0; i < Points.Length; i++)
            {
                LinePointMarker currentPointMarker;
                if (i == 0)//start point
                {
                    // if passed in marker, this is the case of a node, created by a spanning line
                    if (startPointMarker == null)
                    {
                        //deserialisation hits this some reason...
                        startPointMarker = new LinePointMarker(Uid, true, i, Points[0], managedObject);
                    }
                    currentPointMarker = startPointMarker;
                }
                else if (i == (Points.Length - 1)) //end point
                {
                    // A closed polygon reuses the start marker object at the last index, so
                    // dragging that node moves both copies of the closing point.
                    if (IsPolygon)
                    {
                        currentPointMarker = linePointMarkers[0];
                    }
                    else
                    {
                        // if passed in marker, this is the case of a node
                        if (endPointMarker == null)
                        {
                            //deserialisation hits this some reason...
                            endPointMarker = new LinePointMarker(Uid, true, i, Points[i], managedObject);
                        }
                        currentPointMarker = endPointMarker;
                    }
                }
                else //mid point
                {
                    currentPointMarker = new LinePointMarker(Uid, false, i, Points[i], managedObject);
                }

                linePointMarkers.Add(currentPointMarker);
                currentPointMarker.Show(true);
            }
        }

        /// <summary>
        /// Shows the markers again without rebuilding them, for example after the markers have been
        /// hidden.
        /// </summary>
        public void RefreshPointMarkers()
        {
            if (showPointMarkers)
            {
                foreach (LinePointMarker lpm in linePointMarkers)
                {
                    lpm.Show(true);
                }
            }
        }

        // For when this line is a spanning line, providing existing pms for its 
        // start points or, in cases of polygons, for the connection point
        // of the last and first points.
        // This method may be used where the current line that is using those point markers are
        // to be destroyed (as a temp line), in which case 
        public void ReplaceNodePointMarker(LinePointMarker newPointMarker, bool isStartNode)
        {
            // For a polygon the first and last markers may be the same object (see
            // ShowPointMarkers), so a shared marker is replaced at both ends.
            int pointIndex = isStartNode ? 0 : (linePointMarkers.Count - 1);
            // Needs ShowPointMarkers to have run. The old marker object is destroyed before any
            // replacement, and the index check below compares references.
            LinePointMarker currentMarker = linePointMarkers[pointIndex];
            currentMarker.DestroyMarkerObject();
            int otherIndex = isStartNode ? (linePointMarkers.Count - 1) : 0;
            if (linePointMarkers[otherIndex] == currentMarker)
            {
                linePointMarkers[otherIndex] = newPointMarker;
            }
            currentMarker = null;
            // The MovePoint call that follows snaps the vertex to the new marker; for a polygon it
            // also moves the paired closing point.
            linePointMarkers[pointIndex] = newPointMarker;
            // Update the point marker position
            MovePoint(pointIndex, newPointMarker.Position);
        }

        /// <summary>
        /// Hides every marker before emptying the list. The list object itself is kept, so
        /// LinePointMarkers returns an empty list afterwards rather than null.
        /// </summary>
        public void ClearPointMarkers()
        {
            showPointMarkers = false;
            if (linePointMarkers != null)
            {
                for (int i = 0; i < linePointMarkers.Count; i++)
                {
                    linePointMarkers[i].Show(false);
                }
                linePointMarkers.Clear();
            }
        }

        /// <summary>
        /// Returns the marker whose point lies strictly within threshold of groundTarget, choosing
        /// the closest one. It compares squared distances and reports the true distance only for
        /// the winner, and when nothing is found the out values are null, 0 and 0.
        /// </summary>
        public bool GetNearestPointMarker(Vector3 groundTarget, float threshold, out float distance, out int index, out LinePointMarker pointMarker)
        {
            bool foundPoint = false;
            pointMarker = null;
            distance = 0.0f;
            index = 0;
            if (linePointMarkers != null)
            {
                // Squaring once lets the loop compare against sqrMagnitude and skip a square root
                // for every point; for example, a threshold of 2 becomes 4.
                threshold *= threshold;
                float nearestDistance = threshold;

                if (linePointMarkers.Count > 0)
                {
                    for (int i = 0; i < linePointMarkers.Count; i++)
                    {
                        // Reads Points[i] using the marker index, which relies on the two lists
                        // staying the same length and in the same order.
                        var dist = (Points[i] - groundTarget).sqrMagnitude;
                        if (dist < nearestDistance)
                        {
                            nearestDistance = dist;
                            foundPoint = true;
                            distance = Vector3.Distance(groundTarget, Points[i]);
                            index = i;
                            pointMarker = linePointMarkers[i];
                        }
                    }
                }
            }
            return foundPoint;
        }

        /// <summary>
        /// Destroys the marker's object, then removes its point through the polygon-aware path,
        /// using the point index stored in the marker.
        /// </summary>
        public void DeletePointMarker(LinePointMarker pointMarker)
        {
            pointMarker.DestroyMarkerObject();
            int index = pointMarker.PointIndex; //nb will be the point, not the marker index
            pointMarker = null;
            // An index outside Points is ignored after the marker object has already been
            // destroyed.
            if (index >= 0 && index < Points.Length)
            {
                DeletePointMarkerAtPosition(index);
            }
        }
        /// <summary>
        /// This will delete the point, but should make sure that points (for polygons only) are maintained as connected
        /// </summary>
        /// <param name="index"></param>
        private void DeletePointMarkerAtPosition(int index)
        {
            // When a polygon loses its first or last point, both copies are removed, the last one
            // first so that index 0 still refers to the start. The new first point then closes the
            // polygon again, sharing its marker as in ShowPointMarkers.
            if (IsPolygon && IsFirstOrLastPoint(index))
            {
                // Example: for polygon A,B,C,A, deleting index 0 removes the last A, then the
                // first A, giving B,C; B and B's marker are then appended to give B,C,B. A polygon
                // left with one point is not closed again.
                DeletePoint(Points.Length - 1);
                DeletePoint(0);
                if (linePointMarkers.Count > 1)
                {
                    linePointMarkers.Add(linePointMarkers[0]);
                    AddPoint(Points[0]);
                }
            }
            else
            {
                DeletePoint(index);
            }
        }

        public void DeleteLine()
        {
            // Just delete last point, since the others all get deleted on the way
            for (int i = Points.Length - 1; i > 0; i--)
            {
                // Each call shrinks both lists. DeletePoint ignores indices beyond the marker
                // list, and the loop stops before index 0, so the first point is never passed in.
                DeletePointMarkerAtPosition(i);
            }
        }

        /// <summary>
        /// Adds the marker first and then the point at the same slot previousPointIndex + 1, so
        /// both lists stay aligned. Renumbering afterwards corrects the indices of all markers that
        /// moved along.
        /// </summary>
        public void AddPointMarker(int previousPointIndex, Vector3 position, IHasPointMarkersReadOnly managedObject)
        {
            AddPointMarkerAtPosition(previousPointIndex, position, managedObject);
            AddPointAtPosition(previousPointIndex + 1, position);
            ReIndexPointMarkers();
        }

        /// <summary>
        /// Appends to Points only; the marker list is left alone, so callers that keep markers must
        /// add a matching marker, as DeletePointMarkerAtPosition does.
        /// </summary>
        public void AddPoint(Vector3 newPoint)
        {
            var tempList = new List<Vector3>(Points);
            tempList.Add(newPoint);
            Points = tempList.ToArray();
            ResetProperties();
        }

        /// <summary>
        /// For a polygon, moving either end moves the other one too, so the shape stays closed; the
        /// check runs before the move, while the ends still match.
        /// </summary>
        public void MovePoint(int index, Vector3 position)
        {
            if (IsPolygon)
            {
                if (index == 0)
                {
                    Points[Points.Length - 1] = position;
                }
                if (index == (Points.Length - 1))
                {
                    Points[0] = position;
                }
            }
            Points[index] = position;
            ResetProperties();
        }

        public void AddPointMarkerAtPosition(int previousPointIndex, Vector3 position, IHasPointMarkersReadOnly managedObject)
        {
            // It's assumed that we are splitting the line onto a new point index, since that's the
            // main use of this
            var currentPointMarkerIndex = previousPointIndex + 1;
            // Needs a marker list from ShowPointMarkers; the index stored here is provisional
            // until ReIndexPointMarkers runs.
            linePointMarkers.Insert(currentPointMarkerIndex, new LinePointMarker(Uid, false, currentPointMarkerIndex, position, managedObject));
        }

        /// <summary>
        /// The array is stored by reference, so later changes the caller makes to it, and changes
        /// MovePoint makes here, are shared.
        /// </summary>
        public void SetPoints(Vector3[] points)
        {
            Points = points;
            ResetProperties();
        }

        /// <summary>
        /// Useful when using position logic from point markers, which may be off screen
        /// when zoomed in, and should not use the field of view, nor existing positions, when trying
        /// to determine the new line end position.
        /// </summary>
        /// <returns>The new line end position.</returns>
        /// <param name="position">Position.</param>
        /// <param name="index">Index.</param>
        public Vector3 GetNewLineEndPosition(Vector3 position, int index)
        {
            Vector3 lineStartPositionEstimate = position;
            Vector3 lineEndPositionEstimate;
            if (index == 0)
            {
                lineEndPositionEstimate = Points[1];
            }
            else
            {
                lineEndPositionEstimate = Points[Points.Length - 2];
            }
            // Places the end 20% of the way from position towards its neighbour; for example,
            // position (0,0,0) with neighbour (10,0,0) gives (2,0,0). Index 0 uses Points[1], and
            // any other index uses the second-to-last point.
            Vector3 newPosition = (lineEndPositionEstimate - lineStartPositionEstimate) * 0.2f + lineStartPositionEstimate;
            MovePoint(index, newPosition);
            return newPosition;
        }

        /// <summary>
        /// Copies to a list so the point can be inserted, then rebuilds the array and refreshes the
        /// derived fields; markers are handled by the caller.
        /// </summary>
        private void AddPointAtPosition(int index, Vector3 position)
        {
            var newPoint = new List<Vector3>(Points);
            newPoint.Insert(index, position);
            Points = newPoint.ToArray();
            ResetProperties();
        }

        /// <summary>
        /// Public and unaware of markers, so calling it while markers are shown leaves the marker
        /// list one entry longer than Points.
        /// </summary>
        public void DeletePointAtPosition(int index)
        {
            var pointRemoved = new List<Vector3>(Points);
            pointRemoved.RemoveAt(index);
            Points = pointRemoved.ToArray();
            ResetProperties();
        }
        #endregion

        #region PRIVATE FUNCTIONS

        private bool IsFirstOrLastPoint(int index)
        {
            return index == 0 || index == (Points.Length - 1);
        }

        /// <summary>
        /// Removes the marker and the point at the same index and then renumbers the rest. An index
        /// beyond the marker list is ignored, which also means nothing is removed while the list is
        /// empty.
        /// </summary>
        private void DeletePoint(int index)
        {
            if (index >= 0 && index < linePointMarkers.Count)
            {
                linePointMarkers.RemoveAt(index);
                DeletePointAtPosition(index);
                ReIndexPointMarkers();
            }
        }

        /// <summary>
        /// Sets each marker's stored index to its current list position, which DeletePointMarker
        /// later relies on.
        /// </summary>
        private void ReIndexPointMarkers()
        {
            for (int i = 0; i < linePointMarkers.Count; i++)
            {
                linePointMarkers[i].ReIndex(i);
            }
        }

        /// <summary>
        /// Joins the lines end to end and drops the first point of every line after the first,
        /// because it repeats the previous line's end. For example, [A,B] and [B,C] give [A,B,C];
        /// an empty list gives a line with no points.
        /// </summary>
        public static Line ConcatenateLines(Guid id, List<Line> lines)
        {
            List<Vector3> concatPoints = new List<Vector3>();
            bool isFirstLine = false;
            foreach (var line in lines)
            {
                var isFirstPoint = true;
                foreach (var p in line.Points)
                {
                    if (!isFirstPoint || !isFirstLine)
                    {
                        concatPoints.Add(p);
                    }
                    isFirstPoint = false;
                }
                isFirstLine = true;
            }
            return new Line(id, concatPoints.ToArray());
        }

        /// <summary>
        /// Walks the segments, adding up their lengths until the total reaches targetProportion *
        /// Length, then interpolates back from the end of that segment. For example, with x at 0,
        /// 10 and 20 and a proportion of 0.75, the target is 15, and the second segment gives
        /// (20-15)/10 = 0.5, so the result is (15,0,0).
        /// </summary>
        public Vector3 GetInterpolatedPoint(float targetProportion)
        {
            float lineRunningLength = 0.0f;
            float targetRunningLength = targetProportion * Length;

            for (var i = 1; i < Points.Length; i++)
            {
                float currentSegmentDistance = Vector3.Distance(Points[i], Points[i - 1]);
                // Zero-length segments are skipped, so repeated points cannot cause a division by
                // zero below.
                if (currentSegmentDistance == 0)
                {
                    continue;
                }
                lineRunningLength += currentSegmentDistance;

                if (lineRunningLength >= targetRunningLength)
                {
                    // This fraction is measured back from Points[i], which is why the Lerp runs
                    // from Points[i] towards Points[i-1].
                    float newSegmentProportion = (lineRunningLength - targetRunningLength) / currentSegmentDistance;
                    Vector3 newPoint = Vector3.Lerp(Points[i], Points[i - 1], newSegmentProportion);
                    return newPoint;
                }
            }
            // Reached when the target is never hit, for example when the proportion is above 1 or
            // every segment has zero length.
            return Vector3.zero;
        }

        // used when target is 2D vector
        public bool IsWithinDistance(Vector2 target, float thresholdDistance, out float minimumDistance)
        {
            // Not a perfect solution for perpendicular to edge of bounding box,
            // but it will do as a minimal first option
            bool result = false;
            minimumDistance = 0.0f;
            float minimumDistanceSquared = thresholdDistance;
            // The bounding box test, widened by the threshold, rejects far targets cheaply before
            // any segment is checked. A line with fewer than two points has no segments and
            // returns false.
            if (BoundingBox2d.IsInBox(target, thresholdDistance))
            {
                for (int i = 0; i < Points.Length - 1; i++)
                {
                    var p1 = new Vector2(Points[i].x, Points[i].z);
                    var p2 = new Vector2(Points[i + 1].x, Points[i + 1].z);

                    LineSegment2D ls = new LineSegment2D(p1, p2);
                    if (!ls.OutOfRange(target, thresholdDistance))
                    {
                        Vector2 closestPoint;
                        float distanceFromLine = ls.GetClosestPoint(target, out closestPoint);

                        if (distanceFromLine < minimumDistanceSquared)
                        {
                            result = true;
                            minimumDistanceSquared = distanceFromLine;
                            minimumDistance = distanceFromLine;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Measures how many screen pixels worldThreshold covers at worldPosition by stepping along
        /// the camera's right vector and projecting. For example, if one world unit projects to 40
        /// pixels, a threshold of 1 returns 40. Requires Camera.main.
        /// </summary>
        public static float WorldThresholdToScreenThreshold(Vector3 worldPosition, Vector2 screenPosition, float worldThreshold)
        {
            var rightThresholdWorld = worldPosition + Camera.main.transform.right * worldThreshold;

            var rightThresholdScreen = Camera.main.WorldToScreenPoint(rightThresholdWorld);
            var rightThrSP = new Vector2(rightThresholdScreen.x, rightThresholdScreen.y);

            return Vector2.Distance(screenPosition, rightThrSP);
        }

        /// <summary>
        /// Convenience overload that discards the segment index.
        /// </summary>
        public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float minimumDistance)
        {
            int notUsedIndex;
            return IsWithinDistance(target, thresholdDistance, out minimumDistance, out notUsedIndex);
        }

        /// <summary>
        /// Hit-tests in screen space so the threshold follows the perspective at the target.
        /// Segments are clipped to the view frustum before projection. pointIndex is the start
        /// vertex of the nearest segment, or -1 when nothing is within the threshold.
        /// </summary>
        public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float minimumDistance, out int pointIndex)
        {
            bool result = false;
            minimumDistance = 0.0f;
            pointIndex = -1;
            var cam = Camera.main;


            var t = cam.WorldToScreenPoint(target);
            var targetScreenPoint = new Vector2(t.x, t.y);

            // The threshold is converted to pixels at the target's depth, and every segment is
            // then compared in pixels against that value.
            var thresholdScreen = WorldThresholdToScreenThreshold(target, targetScreenPoint, thresholdDistance);

            // Perpendicular Squared distance
            float minimumDistanceSquared = thresholdDistance / thresholdScreen; // slightly hacky, but allows us to store the squared dist, rather than have extra multiplication in the loop
            float nearestSqDistance = thresholdScreen;

            var planes = GeometryUtility.CalculateFrustumPlanes(cam);

            for (int i = 0; i < Points.Length - 1; i++)
            {
                Vector3 p0 = Points[i];
                Vector3 p1 = Points[i + 1];

                // Clipping first keeps parts outside the view, including parts behind the camera,
                // from being projected, and culled segments are skipped.
                if (GetLineSegmentWithinFrustum(planes, ref p0, ref p1))
                {
                    var p0SP = cam.WorldToScreenPoint(p0);
                    var p1SP = cam.WorldToScreenPoint(p1);

                    var lsp0 = new Vector2(p0SP.x, p0SP.y);
                    var lsp1 = new Vector2(p1SP.x, p1SP.y);

                    LineSegment2D ls = new LineSegment2D(lsp0, lsp1);

                    if (!ls.OutOfRange(targetScreenPoint, thresholdScreen))
                    {
                        Vector2 closestPoint;
                        float distanceSquaredFromLine = ls.GetClosestPoint(targetScreenPoint, out closestPoint);


                        if (distanceSquaredFromLine < nearestSqDistance)
                        {
                            result = true;
                            nearestSqDistance = distanceSquaredFromLine;
                            // Converts back from the pixel scale; for example, a threshold of 2
                            // world units that covers 40 pixels gives a ratio of 0.05, so a value
                            // of 10 from GetClosestPoint becomes 0.5.
                            minimumDistance = distanceSquaredFromLine * minimumDistanceSquared;
                            pointIndex = i;
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Returns a new line with a new Guid in which no horizontal gap is longer than resolution;
        /// the original vertices are kept and the new points come from
        /// CoordinateGeometryBase.PlaneToModel on the terrain.
        /// </summary>
        public Line InterpolateToResolution(float resolution)
        {
            List<Vector3> allPoints = new List<Vector3>();
            for (int i = 0; i < Points.Length; i++)
            {
                allPoints.Add(Points[i]);
                if (i < (Points.Length - 1))
                {
                    var p1 = new Vector2(Points[i].x, Points[i].z);
                    var p2 = new Vector2(Points[i + 1].x, Points[i + 1].z);
                    var distance = Vector2.Distance(p1, p2);
                    if (distance > resolution)
                    {
                        var vector = p2 - p1;
                        // Example: a gap of 5 with a resolution of 2 gives num = 2 and step = 1/3,
                        // so points are inserted at 1/3 and 2/3 of the segment, which leaves three
                        // gaps of about 1.67.
                        int num = (int)Math.Floor(distance / resolution);
                        var step = 1.0f / (num + 1);
                        for (int j = 1; j <= num; j++)
                        {
                            var proportion = (j * step);
                            var newPoint = p1 + (vector * proportion);
                            var newVector3 = CoordinateGeometryBase.PlaneToModel(newPoint, false, GeometryFacade.Terrain);
                            allPoints.Add(newVector3);
                        }
                    }
                }
            }
            return new Line(allPoints.ToArray());
        }

        /// <summary>
        /// Accepts exactly two points and throws ArgumentException otherwise. It samples the
        /// terrain every 2 units along the 3D direction between them and keeps a sample as a vertex
        /// when the gradient test below passes; both input points are kept as the ends.
        /// </summary>
        public static Line InterpolateLineOverTerrainSurface_ORIGINAL(Vector3[] points)
        {
            if (points.Length != 2)
            {
                throw new ArgumentException("Interpolate Line Over Surface Failed: Line must contain exactly 2 vertices");
            }
            var modelDistance = points[1] - points[0];
            var modelDistanceMagnitude = modelDistance.magnitude;
            var delta = modelDistance;
            float interpolIntervalPlaneMetres = 2f; //this confusingly uses same data points as other geo units for calculations, but uses different units for the bespoke purposes of this method
            delta.Normalize();
            delta.Scale(new Vector3(interpolIntervalPlaneMetres, interpolIntervalPlaneMetres, interpolIntervalPlaneMetres));
            var path = new List<Vector3>();

            var runningModelPoint = points[0];
            path.Add(runningModelPoint);
            //init starting gradient ratio for later comparisons, in this case startgradientRatio is 90 degrees
            var lengthOnPlane = Trig.VectorLength2D(modelDistance.x, modelDistance.z);
            var startGradientRatio = (float)Trig.CalculateGradient((Math.Abs(modelDistance.y)), lengthOnPlane);
            var minGradientRatio = startGradientRatio;
            var maxGradientRatio = minGradientRatio;

            var currentStartPoint = runningModelPoint;
            var previousPoint = runningModelPoint;
            int iteration = 0;

            // The first pass only records a sample; comparisons start from the second iteration,
            // when a previous point exists.
            for (float i = 0; i < modelDistanceMagnitude; i += interpolIntervalPlaneMetres)
            {
                var nextPoint = CoordinateGeometryBase.PlaneToModel(runningModelPoint.x, runningModelPoint.z, false, GeometryFacade.Terrain);

                if (iteration > 0)
                {
                    var diff = nextPoint - currentStartPoint;
                    lengthOnPlane = Trig.VectorLength2D(diff.x, diff.z);
                    var gradientRatio = (float)Trig.CalculateGradient(diff.y, lengthOnPlane);
                    // When the gradient from the current start falls strictly between the bounds,
                    // the previous sample becomes a vertex and the bounds reset to the gradient
                    // from that point to the end point; otherwise the upper bound takes the new
                    // gradient.
                    if (gradientRatio > minGradientRatio && gradientRatio < maxGradientRatio)
                    {
                        path.Add(previousPoint);
                        currentStartPoint = nextPoint;
                        var modelDistance2 = points[1] - nextPoint;
                        lengthOnPlane = Trig.VectorLength2D(modelDistance2.x, modelDistance2.z);
                        minGradientRatio = (float)Trig.CalculateGradient(modelDistance2.y, lengthOnPlane);
                        maxGradientRatio = minGradientRatio;
                    }
                    else
                    {
                        maxGradientRatio = gradientRatio;
                    }
                }
                runningModelPoint = runningModelPoint + delta;
                previousPoint = nextPoint;
                iteration++;
            }
            path.Add(points[1]);
            return new Line(path.ToArray());
        }

        /// <summary>
        /// The new line is built with a random Guid, which is then replaced by id.
        /// </summary>
        public static Line InterpolateLineOverTerrainSurface(Guid id, Vector3[] points)
        {
            Line result = InterpolateLineOverTerrainSurface(points);
            result.Uid = id;
            return result;
        }

        /// <summary>
        /// Drapes each consecutive pair of points over the terrain and joins the sections. Input
        /// with fewer than two points yields a line with no points.
        /// </summary>
        public static Line InterpolateLineOverTerrainSurface(Vector3[] points)
        {
            bool isStart = true;
            List<Vector3> path = new List<Vector3>();
            for (int i = 0; i < points.Length - 1; i++)
            {
                List<Vector3> section = InterpolateLineAboveSurface(points[i], points[i + 1]);
                // Every section after the first starts with the previous section's end point, so
                // its index 0 is skipped to avoid a duplicate vertex.
                int ptr = (isStart) ? 0 : 1;
                for (int j = ptr; j < section.Count; j++)
                {
                    path.Add(section[j]);
                }
                isStart = false;
            }

            return new Line(path.ToArray());
        }

        /// <summary>
        /// Received two points, with point altitudes set at GROUND plane, returns a Line ahead of the terrain between the two points 
        /// (first point and last point are the same as argument set)
        /// Notes: The and end points (i.e. those passed in as argument as start and end points) are
        /// assigned an altitude using CoordinateGeometry.PlaneToModel(terrain). Intermediate
        /// points are calculated from the 2D ground references and assigned an altitude by interpolation
        /// of the terrain model
        /// </summary>
        /// <param name="startPoint">Start point.</param>
        /// <param name="endPoint">End point.</param>
        private static List<Vector3> InterpolateLineAboveSurface(Vector3 startPoint, Vector3 endPoint)
        {

            //create first, even distribution pass along ground (convert to 2D coords, interpolate then convert back into 3D coords)
            var start2D = new Vector2(startPoint.x, startPoint.z);
            var end2D = new Vector2(endPoint.x, endPoint.z);
            var difference = end2D - start2D;
            var gap = difference.magnitude;
            var delta = difference;
            float interpolationInterval = 1f;
            delta.Normalize();
            delta.Scale(new Vector2(interpolationInterval, interpolationInterval));

            List<Vector3> points = new List<Vector3>();
            points.Add(startPoint);
            var runningPoint = start2D;
            float gapRunningLength = 0;
            // The first pass samples the terrain every 1 unit along the ground. Because the test
            // runs before the step, the last sample can lie past endPoint; for a gap of 2.5 the
            // samples are at 1, 2 and 3, and endPoint follows.
            while (gapRunningLength < gap)
            {
                runningPoint += delta;
                points.Add(CoordinateGeometryBase.PlaneToModel(runningPoint, true, GeometryFacade.Terrain));
                gapRunningLength += interpolationInterval;
            }
            points.Add(endPoint);

            //eliminate non crucial path points, e.g. start point and points on straight segment that are all of same gradient
            List<Vector3> interpolatedPoints = new List<Vector3>();
            interpolatedPoints.Add(startPoint);
            Vector3 startConnector = startPoint;
            gapRunningLength = 0;
            gap = (end2D - start2D).magnitude;

            var indexOfConnectedPoint = 0;
            bool issue = false;
            // The second pass starts at the current connector, picks the later sample with the
            // highest Trig.GetGradientRatio and makes it the next connector. Samples below that
            // line of sight are dropped, and on ties the earlier sample wins.
            while (!issue)
            {
                var tinyStart = new Vector2(startConnector.x, startConnector.z);
                float gradientSum = 0.0f;
                float nextGradientSum = -1;
                int nextTargetPointIndex = 0;
                for (int i = indexOfConnectedPoint + 1; i < points.Count; i++)
                {
                    var secondPoint = points[i];
                    var secondPoint2D = new Vector2(secondPoint.x, secondPoint.z);
                    var horDist = (secondPoint2D - tinyStart).magnitude;
                    var elevationDif = secondPoint.y - startConnector.y;
                    var gradientRatio = Trig.GetGradientRatio(elevationDif, horDist);

                    // The first candidate is always taken as the starting best, so a point is
                    // chosen even when every ratio is negative.
                    if (i == (indexOfConnectedPoint + 1) || gradientRatio > nextGradientSum)
                    {
                        nextGradientSum = gradientRatio;
                        nextTargetPointIndex = i;
                        gradientSum = horDist;
                    }
                }
                startConnector = points[nextTargetPointIndex];
                interpolatedPoints.Add(startConnector);
                indexOfConnectedPoint = nextTargetPointIndex;

                // Despite its name, gradientSum holds the horizontal distance to the chosen point,
                // so this sum tracks the ground distance covered; the pass ends when it reaches
                // the gap or the last sample is chosen.
                gapRunningLength += gradientSum;
                if (gapRunningLength >= gap || indexOfConnectedPoint == (points.Count - 1))
                {
                    issue = true;
                }
            }
            return interpolatedPoints;
        }
        #endregion

        /// <summary>
        /// Projects onto the ground plane, mapping x to x and z to y.
        /// </summary>
        public Vector2[] Get2DPoints()
        {
            var points = new List<Vector2>();
            for (int i = 0; i < Points.Length; i++)
            {
                points.Add(new Vector2(Points[i].x, Points[i].z));
            }
            return points.ToArray();
        }

        /// <summary>
        /// Reverses the point order and recomputes the derived fields, so StartAtTop and the signs
        /// of the slopes flip; markers are not reordered.
        /// </summary>
        public void Reverse()
        {
            var tmpPoints = new List<Vector3>();
            for (int i = Points.Length - 1; i >= 0; i--)
            {
                tmpPoints.Add(Points[i]);
            }
            Points = tmpPoints.ToArray();
            ResetProperties();
        }

        /// <summary>
        /// Returns a smoothed line that keeps this Uid. An already smoothed line gives a new Line
        /// that shares this Points array, and a line the digitiser marks as temporary returns
        /// itself unchanged. Otherwise it fills in Hermite points and lifts them above the terrain.
        /// </summary>
        public Line CreateSmoothLine(float kSmoothQuality = 0.1f, bool isZone = false)
        {
            if (IsSmoothed)
            {
                return new Line(Uid, Points, true);
            }
            else if (GeometryFacade.Digitiser != null && GeometryFacade.Digitiser.IsTemporaryLine(this, isZone))
            {
                return this;
            }
            else
            {
                var tmpPoints = new List<Vector3>();
                FillSmoothPointList(tmpPoints, Points, kSmoothQuality, isZone, GeometryFacade.Terrain);
                RaisePointsOverMap(tmpPoints, GeometryFacade.Terrain);
                return new Line(Uid, tmpPoints.ToArray(), true);
            }
        }

        /// <summary>
        /// Works in place and does not call ResetProperties. It first sets every vertex to ground
        /// height, then raises both ends of any segment that passes below the terrain.
        /// </summary>
        public void LowerLinePoints(IMapDataInterface mapData)
        {
            var smoothPointsCount = Points.Length;
            var gridSteps = 3;
            //set initialPoints at ground level
            for (int i = 0; i < smoothPointsCount; i++)
            {
                Points[i].y = mapData.GetAltitude(Points[i].x, Points[i].z, true);
            }
            //check for intermediate points that aren't at ground level and correct
            for (int i = 1; i < smoothPointsCount; i++)
            {
                var prevSpacePoint = Points[i - 1];
                var currentSpacePoint = Points[i];

                float maximumExcessHeightFromMap = 0f;
                //go through intermediate grid points
                for (int j = 0; j < gridSteps; j++)
                {
                    // Checks the points at 1/4, 1/2 and 3/4 of the segment; the ends themselves
                    // are left out because they were just set to ground height.
                    var point = Vector3.Lerp(prevSpacePoint, currentSpacePoint, ((float)j + 1) / (gridSteps + 1)); //+1 because this being Lerped to, must be ignored in calculation

                    float relativeAltitudeOfMapAtPosition = mapData.GetAltitude(point.x, point.z, true) - point.y;
                    maximumExcessHeightFromMap = Mathf.Max(maximumExcessHeightFromMap, relativeAltitudeOfMapAtPosition);
                }
                // For example, if the ends sit on ground at 0 and the terrain is 2 at the middle
                // sample, both ends rise by 2. The raised end i is then the start of the next
                // segment, so raises carry forward.
                if (maximumExcessHeightFromMap > 0)
                {
                    var currentPoint = Points[i - 1];
                    currentPoint.y += maximumExcessHeightFromMap;
                    Points[i - 1] = currentPoint;

                    currentPoint = Points[i];
                    currentPoint.y += maximumExcessHeightFromMap;
                    Points[i] = currentPoint;
                }
            }
        }


        //--------------------------------------------------------------------------------
        private static void FillSmoothPointList(List<Vector3> pointList, Vector3[] initialPoints, float kSmoothQuality, bool isZone, IMapDataInterface mapData)
        {
            // Adds the first input point, then for each segment adds the Hermite points between
            // its ends and then the segment's end point. The input vertices are kept exactly as
            // given, and only the added points are set to terrain height.
            Vector3 u, v;
            int total = initialPoints.Length;

            pointList.Add(initialPoints[0]);

            for (int i = 1; i < total; i++)
            {
                var p = initialPoints[i];
                var prev = initialPoints[i - 1];

                Vector3 arrayDif = p - prev;
                var arrayDifMag = arrayDif.magnitude;

                // The cast truncates, and steps - 1 points are added; for example, a length of 50
                // at quality 0.1 gives 5 steps and adds points at f = 0.2, 0.4, 0.6 and 0.8. A
                // segment shorter than 2 / kSmoothQuality adds nothing.
                int steps = (int)(Vector3.Distance(prev, p) * kSmoothQuality);

                for (int s = 1; s < steps; s++)
                {
                    var f = (float)s / (float)steps;

                    if (isZone)
                    {
                        // For a zone the neighbour indices wrap around the closed ring and skip
                        // the repeated closing vertex, so the tangents at the join are built from
                        // the points on either side of it.
                        var prev1 = i == 0 ? total - 2 : i - 1;
                        var prev2 = i >= 2 ? i - 2 : total + i - 3;
                        var next = i + 1 < total ? i + 1 : 1;

                        u = (initialPoints[i] - initialPoints[prev2]).normalized * arrayDifMag;
                        v = (initialPoints[prev1] - initialPoints[next]).normalized * arrayDifMag;
                    }
                    else
                    {
                        // Inner tangents follow the chord between the two neighbours, scaled to
                        // this segment's length, in the manner of a Catmull-Rom spline.
                        u = i > 1 ? (initialPoints[i] - initialPoints[i - 2]).normalized * arrayDifMag : arrayDif;
                        v = i + 1 < initialPoints.Length ? (initialPoints[i - 1] - initialPoints[i + 1]).normalized * arrayDifMag : -arrayDif;

                        if (i <= 1)
                        {
                            // At the open first segment there is no earlier point, so the start
                            // tangent is v reflected across the segment direction; the last
                            // segment mirrors u in the same way.
                            u = v - arrayDif.normalized * Vector3.Dot(arrayDif.normalized, v) * 2;
                        }
                        if (i + 1 >= initialPoints.Length)
                        {
                            v = u - arrayDif.normalized * Vector3.Dot(arrayDif.normalized, u) * 2;
                        }
                    }
                    // Each added point is placed in x and z by the spline and then gets its
                    // altitude from the map, so the curve follows the ground.
                    var np = Geometry.HermiteInterpolate(f, prev, u, -v, p);
                    np.y = mapData.GetAltitude(np.x, np.z, true);
                    pointList.Add(np);
                }

                pointList.Add(p);
            }
        }
        //--------------------------------------------------------------------------------
        private static void RaisePointsOverMap(List<Vector3> pointList, IMapDataInterface mapData)
        {
            // Uses the same three-sample test as LowerLinePoints, but on the new list; both ends
            // of a segment below the terrain are raised, and because each raise is written back,
            // the next segment starts from the raised point.
            for (int i = 1; i < pointList.Count; i++)
            {
                var prev = pointList[i - 1];
                var p = pointList[i];

                //maximumExcessHeightFromMap will report the biggest difference between the target points and the map underneath
                // Ideally, need to use a linear algine test, but testing a couple of steps along will suffice for now
                float maximumExcessHeightFromMap = 0f;
                //go through intermediate grid points
                for (int j = 0; j < 3; j++)
                {
                    var point = Vector3.Lerp(prev, p, ((float)j + 1) / (3 + 1)); //+1 because this being Lerped to, must be ignored in calculation

                    float relativeAltitudeOfMapAtPosition = mapData.GetAltitude(point.x, point.z, true) - point.y;
                    maximumExcessHeightFromMap = Mathf.Max(maximumExcessHeightFromMap, relativeAltitudeOfMapAtPosition);
                }
                if (maximumExcessHeightFromMap > 0)
                {
                    UpdatePoint(pointList, i - 1, maximumExcessHeightFromMap);
                    UpdatePoint(pointList, i, maximumExcessHeightFromMap);
                }
            }
        }

        /// <summary>
        /// Vector3 is a struct, so the list element has to be copied, changed and written back;
        /// changing a copy alone would leave the list as it was.
        /// </summary>
        private static void UpdatePoint(List<Vector3> data, int index, float delta)
        {
            Vector3 point = data[index];
            point.y += delta;
            data[index] = point;
        }

        //--------------------------------------------------------------------------------
        #region Precondition Methods
        private void ResetProperties()
        {
            // With fewer than two points it returns at once, leaving the bounding box and all
            // derived fields at their earlier values.
            if (Points.Length < 2)
            {
                return;
            }
            boundingBox2d = new BoundingBox2D(Points); // this is not very efficient if done often, but using house boundaries here only...

            // Top and bottom come from the end points only, not from the highest or lowest vertex
            // along the way.
            if (Points[0].y > Points[Points.Length - 1].y)
            {
                StartAtTop = true;
                TopAltitude = Points[0].y;
                BottomAltitude = Points[Points.Length - 1].y;
            }
            else
            {
                StartAtTop = false;
                BottomAltitude = Points[0].y;
                TopAltitude = Points[Points.Length - 1].y;
            }
            ElevationSpan = TopAltitude - BottomAltitude;

            HorizontalLength = 0;
            Length = 0;
            CumulativeAscent = 0;
            CumulativeDescent = 0;
            float steepestPositiveSlope = 0;
            float steepestNegativeSlope = 0;

            for (int i = 0; i < Points.Length - 1; i++)
            {
                //horizontal distance
                Vector2 horizontalDiff = new Vector2(Points[i].x, Points[i].z) - new Vector2(Points[i + 1].x, Points[i + 1].z);
                float horizDistance = horizontalDiff.magnitude;

                HorizontalLength += horizDistance;

                Vector3 diff = Points[i] - Points[i + 1];
                float distance = diff.magnitude;

                Length += distance;

                float elevationDiff = (Points[i].y - Points[i + 1].y);

                // The slope sign follows the point order: going down gives a positive value. For
                // example, (0,10,0) to (4,7,0) gives atan(3/4) = 36.87 degrees, adds 5 to Length
                // and 3 to CumulativeDescent.
                float slope = (float)(Math.Atan(elevationDiff / horizDistance) * RadiansToDegrees);
                if (slope > steepestPositiveSlope)
                {
                    steepestPositiveSlope = slope;
                }
                if (slope < steepestNegativeSlope)
                {
                    steepestNegativeSlope = slope;
                }
                // Each segment adds its drop to descent or its rise to ascent, so both totals stay
                // non-negative.
                if (elevationDiff > 0)
                {
                    CumulativeDescent += elevationDiff;
                }
                else
                {
                    CumulativeAscent -= elevationDiff;
                }
            }
            // The mean comes from the span between the end points over the horizontal length, so
            // it is never negative whatever the direction of the line.
            MeanGradient = (float)(Math.Atan(ElevationSpan / HorizontalLength) * RadiansToDegrees);
            MaximumGradient = steepestPositiveSlope;
            MinimumGradient = steepestNegativeSlope;
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="frustum">World-space clipping planes.</param>
        /// <param name="p0">A point on the line segment.</param>
        /// <param name="p1">Other point on the line segment.</param>
        /// <returns></returns>
        private static bool GetLineSegmentWithinFrustum(Plane[] frustum, ref Vector3 p0, ref Vector3 p1)
        {
            // Clips the segment against each plane in turn and moves p0 or p1 onto the plane when
            // the segment crosses it. A positive value means the point lies on the inner side of
            // the plane, and it returns false as soon as both ends are outside any one plane.
            foreach (Plane plane in frustum)
            {
                float d0 = Vector3.Dot(plane.normal, p0) + plane.distance;
                float d1 = Vector3.Dot(plane.normal, p1) + plane.distance;

                // Both ends on or outside the same plane means no part of the segment can be
                // visible.
                if (d0 <= 0 && d1 <= 0)
                {
                    return false; // Culled
                }

                if (d0 >= 0 && d1 >= 0)
                {
                    continue; // Completely inside
                }

                // p0 or p1 is too far
                Vector3 d = p1 - p0;
                if (d0 > 0f)
                {
                    // Example: d0 = 3 and d1 = -1 put the crossing at 3/4 of the way from p0, so
                    // p1 moves there and the part outside is cut off.
                    p1 = p0 + d * (d0 / (d0 - d1));
                }
                else
                {
                    p0 = p1 - d * (d1 / (d1 - d0));
                }
            }
            return true; // Not culled
        }
        #endregion

        /// <summary>
        /// Returns true when point lies in exactly the direction of endPoint from startPoint and no
        /// farther away; a point equal to startPoint normalises to zero, gives a dot product of 0
        /// and returns false.
        /// </summary>
        private static bool PointIsWithinLineSegment(Vector3 point, Vector3 startPoint, Vector3 endPoint)
        {
            bool pointIsOnSegmentLine = false;
            //check that target.positon is on the line
            var vectorOfLine = point - startPoint;
            var vectorOfSegment = endPoint - startPoint;
            var dotProduct = Vector3.Dot(vectorOfLine.normalized, vectorOfSegment.normalized);
            //note a float is not an integer, this will only work if there are no computational rounding errors
            if (dotProduct == 1 && vectorOfLine.magnitude <= vectorOfSegment.magnitude)
            {
                pointIsOnSegmentLine = true;
            }
            return pointIsOnSegmentLine;
        }

        /// <summary>
        /// Finds the closest pair of points on two infinite lines, each given as a point and a
        /// direction. It returns false with both outputs at zero when d is zero, which happens for
        /// parallel directions or a zero-length direction.
        /// </summary>
        private static bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
        {

            closestPointLine1 = Vector3.zero;
            closestPointLine2 = Vector3.zero;

            float a = Vector3.Dot(lineVec1, lineVec1);
            float b = Vector3.Dot(lineVec1, lineVec2);
            float e = Vector3.Dot(lineVec2, lineVec2);

            // d is |lineVec1|²|lineVec2|² minus the square of their dot product, which is zero
            // only when the directions are parallel.
            float d = a * e - b * b;

            //lines are not parallel
            if (d != 0.0f)
            {

                var r = linePoint1 - linePoint2;
                var c = Vector3.Dot(lineVec1, r);
                var f = Vector3.Dot(lineVec2, r);

                // s and t are the line parameters that make the gap between the two points
                // perpendicular to both directions.
                float s = (b * f - c * e) / d;
                float t = (a * f - c * b) / d;

                closestPointLine1 = linePoint1 + lineVec1 * s;
                closestPointLine2 = linePoint2 + lineVec2 * t;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops interior points that lie closer than threshold on the ground plane to the last
        /// kept point; the first and last points are always kept. The array is only replaced when
        /// something is dropped, and an empty line returns at once.
        /// </summary>
        public void SimplifyLine(float threshold, bool polygon)
        {
            if (Points.Length == 0) { return; }//don't even bother simplifying an empty line

            var duplicatePoints = new List<int>();
            int lastPointUsed = 0;
            // Example: with threshold 1 and points at x = 0, 0.5, 2, 2.3 and 5, the points 0.5 and
            // 2.3 are dropped, leaving 0, 2 and 5.
            for (int i = 1; i < Points.Length - 1; i++)
            {
                var thisPointToLastPointVector = (Points[i] - Points[lastPointUsed]).ToVectorXZ();
                var distance = thisPointToLastPointVector.magnitude;
                if (distance < threshold)
                {
                    if (i < Points.Length - 1)
                    {
                        duplicatePoints.Add(i);
                    }
                    else
                    {
                        if (lastPointUsed != 0)
                        {
                            duplicatePoints.Add(lastPointUsed);
                        }
                    }
                }
                else
                {
                    lastPointUsed = i;
                }
            }
            if (duplicatePoints.Count > 0)
            {
                var linePoints = new List<Vector3>();
                for (int i = 0; i < Points.Length; i++)
                {
                    if (!duplicatePoints.Contains(i))
                    {
                        linePoints.Add(Points[i]);
                    }
                }
                Points = linePoints.ToArray();
            }
            // A closed polygon needs at least four points, the first repeated as the last, and a
            // line needs two; fewer only logs an error and the points are kept.
            if (Points.Length < (polygon ? 4 : 2))
            {
                string typeDescriptor = polygon ? "polygon" : "line";
                Debug.LogError("This is not valid " + typeDescriptor + " - it has only " + Points.Length + " points");
            }
        }
    }
}
