/*
 * Resamples a 3D polyline through a spline into a height profile along its horizontal length, then
 * optionally splits it into segments of similar slope. BuildProfile turns points into (cumulative
 * horizontal distance, height, gradient in degrees) and fills the summary properties. With
 * segmentation on, CalculateSegmentsV2 smooths the gradients, finds inflection points and records
 * split points. The smoothing step writes offset and the split loop reads it, so smoothing must
 * run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    [Serializable]
    public class Profile
    {
        public List<Vector3> Points { get; set; } // maps distance to height

        public List<Vector3> Segments;
        /// <summary>
        /// Entries are (index into Points where a segment starts, segment gradient in degrees);
        /// null when segmentation is off.
        /// </summary>
        public List<Vector2> SegmentsV2;
        private List<float> MovingAverageGradient;
        /// <summary>
        /// Per point: (height change to the next point, smoothed-gradient change to the next
        /// point); the last point gets (0, 0).
        /// </summary>
        private List<Vector2> GradientChange;
        /// <summary>
        /// Half the smoothing window in points, reused as the look-ahead when splitting.
        /// </summary>
        private int offset;

        /// rate of climb / distance
        public int MaxGradientIndex { get; set; }
        /// <summary>
        /// Gradients are positive where height falls, since BuildProfile divides previous minus
        /// current height. The indices are only written when a new extreme beyond 0 is found.
        /// </summary>
        public int MinGradientIndex { get; set; }
        public float MeanGradient { get; set; }
        public float MaximumGradient { get; set; }
        public float MinimumGradient { get; set; }
        public float HorizontalLength { get; set; }

		public Profile (Line line) : this(line.Points) { }
        public Profile (Vector3[] points) {
            Points = BuildInterpolatedProfile(points, Terrascope.Instance.ProfileManager.ProfileResolution);

            // Calculate Segments
            if (Terrascope.Instance.ProfileManager.UseSegmentation) {
                CalculateSegmentsV2(); // V2: using inflection points and smoothed gradient
            }
        }
        /// <summary>
        /// Splits where a point's gradient differs by over 12 degrees from the segment's gradient
        /// or the previous point's, skipping the first and last points; entries are (index,
        /// gradient, 0).
        /// </summary>
        private void CalculateSegments () {
            Segments = new List<Vector3>();
            float currentGradient = 0f;
            for (int i = 1; i < Points.Count - 1; i++) { // Ignore start and end of points
                if (i == 1) {
                    currentGradient = Points[1].z;//more negative is steeper
                    Vector3 segment = new Vector3(i-1, currentGradient, 0);
                    Segments.Add(segment);
                }
                else {
                    float diffA = Mathf.Abs(currentGradient - Points[i].z);
                    float diffB = Mathf.Abs(Points[i - 1].z - Points[i].z);

                    if (diffA > 12f) {
                        currentGradient = Points[i].z;
                        Vector3 segment = new Vector3(i, currentGradient, 0);
                        Segments.Add(segment);
                    }else if(diffB > 12f)
                    {
                        currentGradient = Points[i].z;
                        Vector3 segment = new Vector3(i, currentGradient, 0);
                        Segments.Add(segment);
                    }
                    Debug.Log("The current gradient test is = " + currentGradient + " gradient point is " + Points[i].z);

                }
            }
        }

        private void CalculateSegmentsV2 () {
            MovingAverageGradient = CalculateMovingAverageGradient(Terrascope.Instance.ProfileManager.MovingAverageSampleLength);
            GradientChange = new List<Vector2>();
            for (int i = 0; i < Points.Count; i++) {
                if (i == Points.Count - 1) {
                    GradientChange.Add(new Vector2(0f, 0f));
                }
                else {
                    var heightDiff = Points[i + 1].y - Points[i].y;
                    var gradDiff = MovingAverageGradient[i + 1] - MovingAverageGradient[i];
                    GradientChange.Add(new Vector2(heightDiff, gradDiff));
                }
            }
            List<int> inflectionPoints = FindInflectionPoints();

            SegmentsV2 = new List<Vector2>();

            float currentGradient = 0f;
            int lastSplitIndex = 0;
            bool newSegment = true;
            for (int i = 0; i < Points.Count-1; i++) {
                if (newSegment == true) {
                    currentGradient = MovingAverageGradient[i];
                }
                else {
                    // Inside a segment, the gradient is the chord from the last split point to i.
                    float diffH = Points[lastSplitIndex].y - Points[i].y;
                    float diffV = Points[i].x - Points[lastSplitIndex].x;
                    currentGradient = (float)(Math.Atan(diffH/diffV) * (180.0 / Math.PI));
                }

                // Looks offset points ahead in the smoothed series, clamped to the end. Example:
                // offset 2, threshold 5, chord 10 and smoothed 17 at i+2 differ by 7, so i becomes
                // a split.
                var seekIndex = Mathf.Min(Points.Count - 1, i + offset);
                var distToSeek = Mathf.Abs(MovingAverageGradient[seekIndex] - currentGradient);

                if (inflectionPoints.Contains(i) || distToSeek > Terrascope.Instance.ProfileManager.MeanGradientChangeThreshold) {
                    SegmentsV2.Add(new Vector2(i, currentGradient));
                    newSegment = true;
                    lastSplitIndex = i;
                }
                else {
                    newSegment = false;
                }
            }
        }

        /// <summary>
        /// Once the product of height change and gradient change exceeds InflectionPointThreshold
        /// while rising, the first drop records the previous index as a peak. Example: threshold 2
        /// and products 0, 3, 5, 4 record index 2.
        /// </summary>
        List<int> FindInflectionPoints () {
            List<int> inflectionPoints = new List<int>();
            var isPositive = false;
            var previousMultiple = 0f;
            for (int i = 0; i < Points.Count; i++) {
                float multiple = GradientChange[i].x * GradientChange[i].y;
                if (isPositive == true) {
                    if (multiple < previousMultiple) {
                        inflectionPoints.Add(i-1);
                        isPositive = false;
                    }
                }
                else if (multiple > Terrascope.Instance.ProfileManager.InflectionPointThreshold && multiple > previousMultiple) {
                    isPositive = true;
                }
                previousMultiple = multiple;
            }
            return inflectionPoints;
        }

        /// <summary>
        /// The window is sampleLength over InterpolationResolution, truncated and forced odd so it
        /// centres on i, and clamped at the ends. Example: 40 and 10 give 4, then 5, so offset is 2
        /// and point 0 uses points 0 to 2. With offset 0 both ends coincide and 0/0 gives NaN.
        /// </summary>
        List<float> CalculateMovingAverageGradient (float sampleLength) {
            int sample = (int)(sampleLength / Terrascope.Instance.ProfileManager.InterpolationResolution);
            if (sample % 2 == 0) {
                sample += 1;
            }
            offset = sample / 2;
            List<float> movingAverages = new List<float>();
            for (int i = 0; i < Points.Count; i++) {
                var min = Mathf.Max(i - offset, 0);
                var max = Mathf.Min(i + offset, Points.Count - 1);
                float diffH = Points[min].y - Points[max].y;
                float diffV = Points[max].x - Points[min].x;
                movingAverages.Add((float)(Math.Atan(diffH/diffV) * (180.0 / Math.PI)));
            }
            return movingAverages;
        }

        /// <summary>
        /// Sums horizontal XZ distance and takes each step's gradient as the arctangent of height
        /// drop over that distance. Example: 10 across and a drop from 5 to 0 give atan(0.5), about
        /// 26.6 degrees. Max and min start at 0, so a profile that only climbs keeps
        /// MaximumGradient at 0.
        /// </summary>
        List<Vector3> BuildProfile (Vector3[] points) {
            List<Vector3> localisedPoints = new List<Vector3>();
            var maxGrad = 0f;
            var minGrad = 0f;
            var hLen = 0f;
            for (int i = 0; i < points.Length; i++) {
                float localDistance = 0;
                float gradient = 0;
                if (i > 0) {
                    localDistance = (new Vector2(points[i - 1].x, points[i - 1].z) - new Vector2(points[i].x, points[i].z)).magnitude; // local distance
                    float diff = points[i - 1].y - points[i].y;
                    gradient = (float)(Math.Atan(diff/localDistance) * (180.0 / Math.PI));
                    if (gradient > maxGrad) {
                        maxGrad = gradient;
                        MaxGradientIndex = i;
                    }
                    if (gradient < minGrad) {
                        minGrad = gradient;
                        MinGradientIndex = i;
                    }
                }
                hLen = hLen + localDistance;
                Vector3 newPoint = new Vector3(hLen, points[i].y, gradient); // use unused height (z)
                localisedPoints.Add(newPoint);
            }
            // Uses only the end heights over the total length.
            var hDiff = points[0].y - points[points.Length - 1].y;
            MeanGradient = (float)(Math.Atan(hDiff/hLen) * (180.0 / Math.PI));
            MaximumGradient = maxGrad;
            MinimumGradient = minGrad;
            HorizontalLength = hLen;

            return localisedPoints;
        }
            
        /// <summary>
        /// The first BuildProfile call only sets HorizontalLength for the loop; its list is
        /// discarded and its statistics are overwritten by the second call. The last raw point is
        /// appended so the end is kept. Example: length 25 and resolution 10 sample progress 0, 0.4
        /// and 0.8, then the last point.
        /// </summary>
        private List<Vector3> BuildInterpolatedProfile (Vector3[] points, float resolution) {
            BuildProfile(points);
            List<Vector3> interpolatedPoints = new List<Vector3>();

            CRSpline.Interpolator interpolatedSpline = new CRSpline.Interpolator(points);
            for (float i = 0f; i < HorizontalLength; i += resolution) {
                float progress = i / HorizontalLength;
                interpolatedPoints.Add(interpolatedSpline.InterpConstantSpeed(progress, EasingType.CubicEaseInOut, true, true));
            }
            interpolatedPoints.Add(points[points.Length - 1]);
            List<Vector3> localInterpolatedPoints = BuildProfile(interpolatedPoints.ToArray());
            return localInterpolatedPoints;
        }

        private void InterpolateLineOnTerrainSurface (Vector3[] points) {
        }
    }
}
