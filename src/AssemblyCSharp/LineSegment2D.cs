/*
 * Holds a 2D segment and answers two proximity questions: a cheap box test that rejects targets
 * clearly far away, and the nearest point on the segment together with its distance.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public class LineSegment2D
    {
        public Vector2 StartPoint { get; set; }
        public Vector2 EndPoint { get; set; }

        public LineSegment2D (Vector2 startPoint, Vector2 endPoint )
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        /// <summary>
        /// True when both end points lie more than range past the target on the same side in x, or
        /// in y. E.g. start (10,0), end (20,5), target (0,0) and range 5 give x differences 10 and
        /// 20, so true. False does not prove the segment is within range.
        /// </summary>
        public bool OutOfRange( Vector2 target, float range )
        {
            bool outOfRange = false;

            float startPointXDifference = StartPoint.x - target.x;
            float endPointXDifference = EndPoint.x - target.x;

            float startPointYDifference = StartPoint.y - target.y;
            float endPointYDifference = EndPoint.y - target.y;

            if ((startPointXDifference > range && endPointXDifference > range) || (startPointXDifference < -range && endPointXDifference < -range ))
            {
                outOfRange = true;
            }
            else if ((startPointYDifference > range && endPointYDifference > range) || (startPointYDifference < -range && endPointYDifference < -range ))
            {
                outOfRange = true;
            }

            return outOfRange;
        }
            
        public float GetClosestPoint (Vector2 target, out Vector2 closestPoint)
        {
            Vector2 v = StartPoint;
            Vector2 w = EndPoint;

            Vector2 p = target;

            float length_squared = (v.x - w.x)*(v.x - w.x) + (v.y - w.y)*(v.y - w.y);

            // t places the target's projection along the line, 0 at the start and 1 at the end:
            // for (0,0)-(10,0) and target (3,4), t is 0.3, giving the point (3,0) at distance 4.
            float t  = ((p.x - v.x) * (w.x - v.x) + (p.y - v.y) * (w.y - v.y))/length_squared;

            Vector2 projected_target = new Vector2( v.x + t * (w.x - v.x), v.y + t * (w.y - v.y));

            closestPoint = v; // default value in case all else fails.
            float closestPointDistance = Vector2.Distance(v, p);

            if (t >= 0 && t <= 1)
            {
                closestPoint = projected_target;
                closestPointDistance = Vector2.Distance(projected_target, p);
            }
            else
            {
                // Outside the segment the nearer end point wins. A zero-length segment gives a
                // non-finite t and also lands here, returning the start point.
                float alternativeTargetDistance = Vector2.Distance (w,p);
                if (alternativeTargetDistance < closestPointDistance)
                {
                    closestPoint = w;
                    closestPointDistance = alternativeTargetDistance;
                }
            }

            return closestPointDistance;
        }
    }
}
