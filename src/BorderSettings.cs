/*
 * Serializable border data keeps up to two half-plane lines for each tile, each line given as a
 * point and a normal. A point lies inside a tile when its signed distance is zero or more for both
 * lines (convex) or for either line (non-convex). A polygon provides a separate inside test
 * through AreaTest, and the lines and polygon can be drawn as debug lines.
 */
using System;
using System.Collections.Generic;
 
using UnityEngine;
using AssemblyCSharp;

[Serializable]
public class BorderSettings
{
    [Serializable]
    public class BorderLine
    {
        public Vector2 position = Vector2.zero;
        public Vector2 normal = Vector2.zero;

        public BorderLine() { }

        public float Distance(Vector2 p)
        {
            // The distance is signed and positive on the normal's side. It is scaled by the
            // normal's length when the normal is not unit length.
            return Vector2.Dot(normal, p - position);
        }
    }

    [Serializable]
    public class TileBorders
    {
        public int x;
        public int z;
        public BorderLine[] lines = new BorderLine[] { new BorderLine(), new BorderLine() };

        public bool convex = true;

        public TileBorders() { }

        public bool HasBorder()
        {
            // A zero normal marks an unused line, and the default lines have zero normals, so a
            // fresh TileBorders reports no border.
            return lines[0].normal.sqrMagnitude > 0 || lines[1].normal.sqrMagnitude > 0;
        }

        public bool IsInside(Vector3 p)
        {
            return IsInside(p.x, p.z);
        }

        public bool IsInside(float x, float z)
        {
            Vector2 p = new Vector2(x, z);

            // The Vector2 values convert to Vector3 with z = 0, so this is the plain 2D dot
            // product. A zero normal gives 0, which counts as inside.
            float v0 = Vector3.Dot(p - lines[0].position, lines[0].normal);
            float v1 = Vector3.Dot(p - lines[1].position, lines[1].normal);
            // Min requires both half-planes to hold (intersection). Max requires either one
            // (union).
            float v = convex ? Mathf.Min(v0, v1) : Mathf.Max(v0, v1);
            return v >= 0;
        }
    }

    public List<TileBorders> tileBorders = new List<TileBorders>();

    public Color color;

    public float dsmBorder;
    public float shrinkPolygonBorder;
    public float shrinkTextureBorder;
    public float smoothingSurroundingToInside = 0.3f;
    public float smoothingInsideToSurroundingTerrain = 0.1f;

    public List<Vector3> polygon;

    public TileBorders GetTileBorders(int x, int z)
    {
        foreach (TileBorders TB in tileBorders)
        {
            if (TB.x == x && TB.z == z)
                return TB;
        }

        Debug.LogError("Tile " + BigMap.GetFileAddress(x, z) + " not found");
        // Callers get null after the error is logged and must check for it.
        return null;
    }

    public void OnDrawGizmos()
    {
        if (polygon == null)
            return;

        // Segments join consecutive points only, so the last point is not connected back to the
        // first.
        for (int i = 1; i < polygon.Count; ++i)
            Debug.DrawLine(polygon[i - 1], polygon[i]);

        foreach (TileBorders TB in tileBorders)
        {
            Draw(TB.lines[0]);
            Draw(TB.lines[1]);
        }
    }

    static void Draw(BorderLine line)
    {
        // Lines with a zero normal are unused and are skipped.
        if (line.normal.magnitude > 1e-05f)
        {
            Vector3 p = MathUtils.FromVectorXZ(line.position);
            Debug.DrawLine(p, p + MathUtils.FromVectorXZ(line.normal) * 100, Color.red);
        }
    }

    public bool IsInsidePolygonBorder(Vector3 p)
    {
        float d;
        // The distance from the area test is discarded, and only the inside result is returned.
        return AreaTest.IsInsideArea(p, polygon, out d);
    }
}
