/*
 * Tests selectable objects against a target position for picking. Each method reports whether a
 * line lies within a threshold distance and passes the hit distance back through ref and out
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AssemblyCSharp
{
    class SelectableObjectHelper
    {
        /// <summary>
        /// A disabled object reports a distance of 1e6 and no hit. Otherwise the Line test decides,
        /// and thisDistance is overwritten only on a hit.
        /// </summary>
        public static bool IsWithinDistance(bool thisEnabled, Line thisLine, ref float thisDistance, Vector3 target, float thresholdDistance, out float distance)
        {

            if (!thisEnabled)
            {
                distance = 1e6f;
                return false;
            }

            var result = thisLine.IsWithinDistance(target, thresholdDistance, out distance);
            
            if (result) thisDistance = distance;

            return result;
        }
        public static bool IsWithinDistance(string name, bool thisEnabled, IEnumerable<Line> thisLines, ref float thisDistance, ref Guid? selectedLineSectionGuid, Vector3 target, float thresholdDistance, out float distance)
        {

            if (!thisEnabled)
            {
                distance = 1e6f;
                return false;
            }

            // Reset so that a miss leaves no stale section id; distance stays 0 on a miss, unlike
            // the 1e6 reported for a disabled object.
            selectedLineSectionGuid = null;
            distance = 0.0f;
            var minDistance = thresholdDistance;
            var result = false;
            // The target is projected onto the XZ plane, so its height is ignored.
            var targetPoint = new Vector2(target.x, target.z);
            foreach (var currentLine in thisLines)
            {
                if (currentLine.Points.Length == 0)
                {
                    Debug.LogError(string.Format("Object ({0}) contains an empty line", name), null);
                    continue;
                }

                float d;
                if (currentLine.IsWithinDistance(targetPoint, thresholdDistance, out d))
                {
                    // minDistance starts at the threshold and shrinks with each hit, so the
                    // closest line wins, and on equal distances the earlier line keeps the
                    // selection.
                    if (d < minDistance)
                    {
                        minDistance = distance = thisDistance = d;
                        selectedLineSectionGuid = currentLine.Uid;
                        result = true;
                    }
                }
            }
            return result;
        }
    }
}
