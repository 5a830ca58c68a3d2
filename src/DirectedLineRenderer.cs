/*
 * Renders lines given a colour, a start colour, an end colour and a width. Each line is kept in
 * its own material group, and its colours and total length are passed to that material as shader
 * properties.
 */
using System;
using UnityEngine;

using System.Linq;

/// <summary>
/// A wrapper around LineRendererBase meant for rendering directed lines, coloured from their start to their end.
/// </summary>
public class DirectedLineRenderer : LineRendererBaseT<DirectedLineRenderer>
{
    class DirectedLine : Line
    {
        public bool Inverted;
        public Color StartColor;
        public Color EndColor;
        public float Length;
        public Material Material;

        /// <summary>
        /// Comparing GUIDs keeps every line in its own material group, so per-line shader values
        /// are never shared between lines.
        /// </summary>
        public override bool SameMaterial(Line line)
        {
            return guid == line.guid;
        }

        public override void SetupLineMaterial(Material mat)
        {
            base.SetupLineMaterial(mat);
            Material = mat;
            Material.SetColor("_Color", color);
            Material.SetColor("_StartColor", StartColor);
            Material.SetColor("_EndColor", EndColor);
            Material.SetFloat("_LineLength", Length);
        }
    }

    const float kEndLengthDistance = 400;
    const float kEndLengthPercent = 0.2f;

    public void AddLine(Guid guid, Vector3[] points, Color color, float lineWidth, bool inverted = false, Color? startColor = null, Color? endColor = null)
    {
        var line = new DirectedLine();
        line.Inverted = inverted;
        line.StartColor = startColor ?? color;
        line.EndColor = endColor ?? color;

        // For an inverted line the points are reversed before storing, so the stored line begins
        // at the last input point.
        AddLine(line, guid, inverted ? points.Reverse().ToArray() : points, color, lineWidth, lineWidth);

        // Sums segment lengths over line.points after the base AddLine has filled them; the last
        // index pairs with itself and adds 0. Example: (0,0,0), (3,4,0), (3,4,10) gives 5 + 10 =
        // 15.
        for (int i = 0; i < line.points.Count; ++i)
        {

            var p1 = line.points[i];
            var p2 = line.points[Mathf.Min(i + 1, line.points.Count - 1)];

            line.Length += (p2 - p1).magnitude;
        }
    }
}
