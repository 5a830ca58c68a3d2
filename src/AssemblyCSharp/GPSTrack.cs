using JsonFx.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace AssemblyCSharp
{
    /// <summary>
    /// Class to store and analyse a track from a GPS source
    /// </summary>
    public class GPSTrack
    {
        public long Id;
        public string Name;
        public string AreaId; // a unique id which can be mapped to a local settings dictionary eg "easthide" and "westhide"
        public DateTime StartTime;
        public DateTime EndTime;
        public TrackData TrackData = new TrackData(); // this can substitute for the above

        public List<GPSWorldPoint> WorldPoints = new List<GPSWorldPoint>(); // WGS84 lat / lon and UTM coordinates, dates and time-stamps, vertical and horizontal accuracies
        public List<GPSUnityPoint> UnityPoints = new List<GPSUnityPoint>(); // Vito coordinates
        private const double RadiansToDegrees = 180.0 / Math.PI; // Used to convert gradient from radians to degrees

        /// <summary>
        /// Distance between the points projected on to the x/z plane (not used for hiking, but useful debug info)
        /// </summary>
        public float Length2D
        {
            get
            {
                return MeasureSegments(seg => new Vector2(seg.x, seg.z).magnitude);
            }
        }

        /// <summary>
        /// Distance between the points in Unity3D world space
        /// </summary>
        public float Length3D
        {
            get
            {
                return MeasureSegments(seg => seg.magnitude);
            }
        }

        /// <summary>
        /// Total Ascent in metres based on analysis of the model (not the GPS which can be wrong)
        /// We could combine the model and the GPS to calculate this too, but don't at the moment
        /// </summary>
        public float TotalAscent
        {
            get
            {
                // Only rises are summed. For example, heights 100, 110, 105 give an ascent of 10
                // and a descent of 5.
                return MeasureSegments(seg => Mathf.Max(0, seg.y));
            }
        }

        /// <summary>
        /// Total Descent in metres based on analysis of the model (not the GPS which can be wrong)
        /// </summary>
        public float TotalDescent
        {
            get
            {
                return MeasureSegments(seg => Mathf.Max(0, -seg.y));
            }
        }

        /// <summary>
        /// The Height change between the first and the last point according to the model
        /// </summary>
        public float HeightChange
        {
            get
            {
                // Returns 0 for fewer than two points. The result is negative when the track ends
                // lower than it starts.
                return (UnityPoints.Count <= 1 ? 0.0f : UnityPoints[UnityPoints.Count - 1].point.y - UnityPoints[0].point.y);
            }
        }

        /// <summary>
        /// The Ascent Length in 3D, not yet used
        /// </summary>
        public float AscentLength3D
        {
            get
            {
                return MeasureSegments(seg => seg.y > 0 ? seg.magnitude : 0);
            }
        }

        /// <summary>
        /// The Descent Length projected in the xz plane in metres, not yet used
        /// </summary>
        public float DescentLength2D
        {
            get
            {
                // Flat segments (y == 0) count as descent here, as in DescentTime, so the averages
                // divide distance and time over the same segments.
                return MeasureSegments(seg => seg.y > 0 ? 0 : new Vector2(seg.x, seg.z).magnitude);
            }
        }

        /// <summary>
        /// The Descent Length in metres using the model in 3D, not yet used
        /// </summary>
        public float DescentLength3D
        {
            get
            {
                return MeasureSegments(seg => seg.y > 0 ? 0 : seg.magnitude);
            }
        }

        /// <summary>
        /// The Ascent time in seconds, not yet used
        /// </summary>
        public TimeSpan AscentTime
        {
            get
            {
                return MeasureSegments((seg, timespan) => seg.y > 0 ? timespan : new TimeSpan(0));
            }
        }

        /// <summary>
        /// The Descent time in seconds, not yet used
        /// </summary>
        public TimeSpan DescentTime
        {
            get
            {
                return MeasureSegments((seg, timespan) => seg.y <= 0 ? timespan : new TimeSpan(0));
            }
        }

        /// <summary>
        /// Total duration of the track in seconds
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                // Depends on StartTime and EndTime being set by the caller; it is not derived from
                // the points.
                return EndTime - StartTime;
            }
        }

        /// <summary>
        /// Maximum speed on the descent in metres per second
        /// </summary>
        public float MaxSpeedDescent
        {
            get
            {
                return GetMaxSpeed();
            }
        }

        /// <summary>
        /// Average speed on the descent in metres per second
        /// </summary>
        public float AverageSpeedDescent
        {
            get
            {
                // With no descent segments the time is zero, and float division gives infinity or
                // NaN rather than throwing.
                return DescentLength3D / (float)DescentTime.TotalSeconds;
            }
        }

        /// <summary>
        /// Average speed on the descent in metres per second
        /// </summary>
        public float AverageSpeedAscent
        {
            get
            {
                return AscentLength3D / (float)AscentTime.TotalSeconds;
            }
        }

        /// <summary>
        /// Maximum gradient on the descent based on the model projected into degrees
        /// </summary>
        public float MaxGradientDescent
        {
            get
            {
                // A drop of 10 over a horizontal 10 gives atan(1) = 45 degrees. A purely vertical
                // segment divides by a zero horizontal length, which gives atan(infinity) = 90
                // degrees.
                return GetMax(seg => seg.y < 0 ? (float)(Math.Atan((double)(Mathf.Abs(seg.y) / new Vector2(seg.x, seg.z).magnitude)) * RadiansToDegrees) : 0);
            }
        }

        /// <summary>
        /// Average gradient on the descent based on the model projected into degrees
        /// </summary>
        public float AverageGradientDescent
        {
            get
            {
                // For example, a total descent of 50 over a horizontal descent length of 500 gives
                // atan(0.1), about 5.7 degrees.
                return (float)(Math.Atan((double)(TotalDescent / DescentLength2D)) * RadiansToDegrees);
            }
        }

        /// <summary>
        /// Maximum point of the GPS Track in the model
        /// </summary>
        public float MaxAltitude
        {
            get
            {
                return GetMaxAltitude();
            }
        }

        /// <summary>
        /// Minmum point of the GPS Track in the model
        /// </summary>
        public float MinAltitude
        {
            get
            {
                return GetMinAltitude();
            }
        }

        /// <summary>
        /// Each segment delegate gets the vector from the previous point to the current one, so a
        /// positive y means the segment climbs.
        /// </summary>
        private delegate float SegmentFunction(Vector3 distance);
        private delegate TimeSpan SegmentTimeFunction(Vector3 distance, TimeSpan elapsedTime);

        /// <summary>
        /// Measure the sum of the projected distances between all segments in the model
        /// </summary>
        private float MeasureSegments(SegmentFunction fun)
        {
            float result = 0;
            // The loop is bounded by WorldPoints but indexes UnityPoints, so the two lists must
            // stay the same length with matching indices; AddPoint keeps this. Fewer than two
            // points gives 0.
            for (int i = 1; i < WorldPoints.Count; i++)
            {
                result += fun(UnityPoints[i].point - UnityPoints[i - 1].point);
            }
            return result;
        }

        /// <summary>
        /// Measure the sum of the times for all segments in the model
        /// </summary>
        private TimeSpan MeasureSegments(SegmentTimeFunction fun)
        {
            TimeSpan result = new TimeSpan(0);
            for (int i = 1; i < WorldPoints.Count; i++)
            {
                // Segment time comes from the world timestamps. A segment with y exactly 0 counts
                // towards DescentTime, not AscentTime.
                result += fun(UnityPoints[i].point - UnityPoints[i - 1].point, WorldPoints[i].time - WorldPoints[i - 1].time);
            }
            return result;
        }

        /// <summary>
        /// Get the maximum of the value around the segments according to a delegate (eg for gradient)
        /// </summary>
        private float GetMax(SegmentFunction func)
        {
            float result = 0;
            for (int i = 1; i < WorldPoints.Count; i++)
            {
                result = Mathf.Max(result, func(UnityPoints[i].point - UnityPoints[i - 1].point));
            }
            return result;
        }

        /// <summary>
        /// Get the maximum speed around the model
        /// </summary>
        private float GetMaxSpeed()
        {
            float maxSpeed = 0;
            for (int i = 1; i < UnityPoints.Count; i++)
            {
                // Speed is the 3D segment length divided by elapsed seconds. Two points with the
                // same timestamp give infinity, or NaN for zero length; NaN fails the comparison
                // below and is skipped.
                float speed = (UnityPoints[i].point - UnityPoints[i - 1].point).magnitude / (float)(WorldPoints[i].time - WorldPoints[i - 1].time).TotalSeconds;
                if (speed > maxSpeed)
                {
                    maxSpeed = speed;
                }
            }
            return maxSpeed;
        }

        /// <summary>
        /// Get the maximum altitude along the track in the model / vito units 
        /// </summary>
        private float GetMaxAltitude()
        {
            // Starting at 0 means the result is never below 0, even when every point lies below 0.
            float maxAltitude = 0;
            for (int i = 0; i < UnityPoints.Count; i++)
            {
                maxAltitude = Mathf.Max(maxAltitude, UnityPoints[i].point.y);
            }
            return maxAltitude;
        }

        /// <summary>
        /// Get the minimum altitude along the track in the model / vito units
        /// </summary>
        private float GetMinAltitude()
        {
            // Reads the first point, so an empty track throws ArgumentOutOfRangeException.
            float minAltitude = UnityPoints[0].point.y;
            for (int i = 0; i < UnityPoints.Count; i++)
            {
                minAltitude = Mathf.Min(minAltitude, UnityPoints[i].point.y);
            }
            return minAltitude;
        }

        /// <summary>
        /// Send an email to analyse the points (Androids)
        /// </summary>
        private void SendEmail(string to, string subject, string body)
        {
            string uri = string.Format("mailto:{0}?subject={1}&body={2}", to, EscapeUrl(subject), EscapeUrl(body));
            Application.OpenURL(uri);
        }

        /// <summary>
        /// Google doesn't like SPACE for mailto
        /// </summary>
        string EscapeUrl(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }

        /// <summary>
        /// Add a raw point to our track data
        /// </summary>
        public void AddTrackDataPoint(GPSWorldPoint gpsPoint)
        {
            PointData newPoint = new PointData();
            newPoint.Latitude = gpsPoint.latitude;
            newPoint.Longitude = gpsPoint.longitude;
            newPoint.Altitude = gpsPoint.altitude;
            newPoint.Time = gpsPoint.time;
            newPoint.HorizontalAccuracy = gpsPoint.horizontalAccuracy;
            newPoint.VerticalAccuracy = gpsPoint.verticalAccuracy;
            // Converts the point again, separately from the conversion in AddPoint.
            GPSUnityPoint unityPoint = gpsPoint.Convert();
            newPoint.x = unityPoint.point.x;
            newPoint.y = unityPoint.point.y;
            newPoint.z = unityPoint.point.z;
            TrackData.Points.Add(newPoint);
        }

        /// <summary>
        /// Add a world point and a unity point
        /// </summary>
        public void AddPoint(GPSWorldPoint gpsPoint)
        {
            // Both lists are appended together so index i refers to the same fix in each, which
            // the segment measures rely on.
            WorldPoints.Add(gpsPoint);
            UnityPoints.Add(gpsPoint.Convert());

            AddTrackDataPoint(gpsPoint);
        }

        /// <summary>
        /// Just return the unity points
        /// </summary>
        public List<Vector3> GetPoints()
        {
            List<Vector3> points = new List<Vector3>();
            foreach (var p in UnityPoints)
            {
                points.Add(p.point);
            }
            return points;
        }

        /// <summary>
        /// Dump the track dump to an email to analyse (used for Android debugging)
        /// </summary>
        public void DumpTrackData()
        {
            Debug.Log("DumpTrackData():");

            // build a dump of the GPSTrack Data then email it
            StringBuilder debug = new StringBuilder();
            debug.AppendLine(string.Format("Name: {0}", Name));
            for (int i = 0; i < UnityPoints.Count; i++)
            {
                // The point index is argument {8} but appears first on each line.
                debug.AppendLine (string.Format("{8} - Lat: {0:F6}, Lon: {1:F6} Alt: {2:F1}, X: {3:F1}, Y: {4:F1}, Z: {5:F1}, Acc: {6}, Time: {7}",
                    WorldPoints[i].latitude,
                    WorldPoints[i].longitude,
                    WorldPoints[i].altitude,
                    UnityPoints[i].point.x,
                    UnityPoints[i].point.z,
                    UnityPoints[i].point.y,
                    WorldPoints[i].horizontalAccuracy, 
                    WorldPoints[i].time.ToString("hh:mm:ss"),
                    i));
            }

            SendEmail("trackdebug@mail.example", "GPS Track Data", debug.ToString());
            Debug.Log("sending to trackdebug@mail.example");
        }
    }
}
