/*
 * Batches many polylines into shared meshes in which every vertex sits on a line's centre point.
 * Width goes into uv.x, distance along the line into uv.y, and direction plus position into the
 * normal, leaving the offset to the material's shader. AddLine validates and pads a line and then
 * hands it to the base batching, whose SubMesh keeps a running point count for vertex budgeting.
 * BuildSubMesh puts all body vertices first (two per point) and all cap vertices after them (eight
 * per line). For each distinct material it creates one body triangle submesh and, if caps exist,
 * one cap submesh. Before each render, the camera distance rounded down to a power of two is sent
 * to every material.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class LineRendererBase : BatchedRendererBaseT<LineRendererBase.SubMesh, LineRendererBase.Line>
{
    /// <summary>
    /// linePointCount is the running total of points across this submesh's items. Add, Remove and
    /// Clear keep it in step, and it is used for vertex budgets and as the start of the cap
    /// vertices.
    /// </summary>
    public class SubMesh : BatchedRendererBaseT<LineRendererBase.SubMesh, LineRendererBase.Line>.SubMesh
    {
        public int linePointCount { get; private set; }

        public override void Add(Line item)
        {
            base.Add(item);
            linePointCount += item.points.Count;
        }

        public override void Remove(Line item, MonoBehaviour owner)
        {
            base.Remove(item, owner);

            linePointCount -= item.points.Count;

            // A negative total is only logged and is kept as it is.
            if (linePointCount < 0)
            {
                Debug.LogError("Line with GUID " + item.guid + " subtracted more points than possible", owner);
            }
        }

        public override void Clear()
        {
            base.Clear();
            linePointCount = 0;
        }
    }

    public class Line : BatchedRendererBaseT<LineRendererBase.SubMesh, LineRendererBase.Line>.Item
    {
        public List<Vector3> points;
        public Color color;
        public float lineWidth;    // Width of each line on the sides
        public float lineCapWidth; // Custom cap size or equal to lineWidth

        /// <summary>
        /// Only colour is compared, so lines of the same colour share one material group.
        /// </summary>
        public override bool SameMaterial(Line line)
        {
            return line.color == color;
        }

        public virtual void SetupLineMaterial(Material mat)
        {
            mat.color = color;
        }

        public virtual void SetupLineCapMaterial(Material mat)
        {
            // By default caps use exactly the same material setup as the body.
            SetupLineMaterial(mat);
        }

        public override string ToString()
        {
            return guid + " " + color;
        }
    }


    protected Material lineMaterial;

    protected Material lineCapMaterial;

    float distanceFactor = 1.0f;

    protected LineRendererBase()
    {
    }

    /// <summary>
    /// Caps exist only when a cap material was supplied. This changes the vertex count, the submesh
    /// count and the cap triangle pass.
    /// </summary>
    bool HasLineCaps
    {
        get
        {
            return lineCapMaterial != null;
        }
    }

    void SetDistanceFactor(float value)
    {
        distanceFactor = value;

        foreach (var subMesh in subMeshes)
        {
            foreach (var material in subMesh.materials)
            {
                material.SetFloat("_DistanceFactor", distanceFactor);
            }
        }
    }

    protected override void OnWillRenderObject()
    {
        base.OnWillRenderObject();

		float distance = MonoBehaviourSingleton<CameraDistanceEstimator>.Instance.Estimate(Camera.current.transform, true);
		// Example: an estimated distance of 300 gives log2 of about 8.23, floored to 8, so the
		// factor is 256. Every distance from 256 to 511 maps to 256, so material values change
		// only at power-of-two steps.
		float powerOf2Exponent = Mathf.Floor(Mathf.Log(distance, 2f));
		float powerOf2Distance = Mathf.Pow(2, powerOf2Exponent);

        SetDistanceFactor(powerOf2Distance);
    }

    protected override int GetVertexCount(SubMesh submesh, Line newItem)
    {
        // The new item counts as one more line on top of those already in the submesh.
        return GetVertexCount(submesh.items.Count + 1, submesh.linePointCount + newItem.points.Count);
    }

    /// <summary>
    /// Example: 3 lines with 10 points in total and caps enabled need 20 + 3*8 = 44 vertices;
    /// without caps they need 20.
    /// </summary>
    int GetVertexCount(int lineCount, int totalLinePointCount)
    {
        // 2 verts per outer point of the main quads
        int count = totalLinePointCount * 2;

        if (HasLineCaps)
        {
            // 4 verts on the ends for the cap quads
            count += lineCount * 2 * 4;
        }

        return count;
    }

    protected void AddLine(Line newLine, Guid guid, Vector3[] points, Color color, float lineWidth, float lineCapWidth)
    {
        // A duplicate GUID replaces the existing line and logs an error.
        Line existing = FindItem(guid);
        if (existing != null)
        {
            Debug.LogError("Line with GUID " + guid + " already exists. Removing old one", this);
            RemoveItem(guid, true);
        }

        newLine.guid = guid;
        newLine.points = new List<Vector3>(points);
        newLine.color = color;
        newLine.lineWidth = lineWidth;
        // A cap width of zero or less falls back to the line width, as the -1 passed by
        // LineTestMesh does.
        newLine.lineCapWidth = lineCapWidth > 0f ? lineCapWidth : lineWidth;

        int vertCount = GetVertexCount(1, newLine.points.Count);

        // A line that is too large is emptied. One point is duplicated into a zero-length segment,
        // and zero points become two points at the origin. Every stored line therefore has at
        // least 2 points, which the cap code relies on when it reads points[1] and
        // points[count-2].
        if (newLine.points.Count < 2 || vertCount > kMaxVertexCount)
        {
            if (vertCount > kMaxVertexCount)
            {
                Debug.LogError("Line (" + guid + ") needs more vertices (" + vertCount + ") than we can fit into a mesh (" + kMaxVertexCount + "). Replacing it with an empty line.", this);
                newLine.points.Clear();
            }
            else
            {
                Debug.LogWarning("Line (" + guid + ") has less than 2 points (" + newLine.points.Count + ")", this);
            }

            if (newLine.points.Count == 1)
            {
                newLine.points.Add(newLine.points[0]);
            }
            else
            {
                // Pad out the line to have it at least as a single quad
                newLine.points.Add(Vector3.zero);
                newLine.points.Add(Vector3.zero);
            }
        }

        AddItem(newLine);
    }

    /// <summary>
    /// Colour is also the material grouping key, so the mesh data is invalidated to be rebuilt.
    /// </summary>
    public void UpdateLineColor(Guid guid, Color newColor)
    {
        Line existing = FindItem(guid);
        if (existing == null)
        {
            Debug.LogError("Line with GUID " + guid + " doesn't exist\n\n " + ItemsToString(), this);
            return;
        }

        existing.color = newColor;
        InvalidateMeshData();
    }

    Mesh BuildSubMesh(SubMesh sub)
    {
        var vertices = new Vector3[GetVertexCount(sub.items.Count, sub.linePointCount)];
        var normals = new Vector3[vertices.Length];
        var uv = new Vector2[vertices.Length];

        int offset = 0;

        // First, the thick borders
        {
            foreach (var line in sub.items)
            {
                float totalLength = 0f;

                for (int i = 0; i < line.points.Count; i++)
                {
                    // Neighbour indices are clamped at the ends. The first point uses p1 - p0, the
                    // last uses the final segment, and inner points use next minus previous.
                    Vector3 p1Prev = line.points[Mathf.Max(i - 1, 0)];
                    Vector3 p1 = line.points[i];
                    Vector3 p1Next = line.points[Mathf.Min(i + 1, line.points.Count - 1)];

                    vertices[offset  ] = vertices[offset+1] = p1; // Median line
                    // The normal holds the normalised direction plus the point itself, not a pure
                    // direction. For a zero-length padded line the direction part is zero.
                    normals[offset  ] = (p1Next - p1Prev).normalized + p1;
                    normals[offset+1] = (p1Next - p1Prev).normalized + p1;

                    // uv.x of ±width marks the two sides. uv.y is the length along the line up to
                    // this point; the last step adds 0 because the clamped next point is the point
                    // itself.
                    uv[offset] = new Vector2(-line.lineWidth, totalLength);
                    uv[offset + 1] = new Vector2(line.lineWidth, totalLength);

                    offset += 2;

                    totalLength += (p1Next - p1).magnitude;
                }
            }
        }

        // Next, the caps
        if (HasLineCaps)
        {
            foreach (var line in sub.items)
            {
                var points = line.points;
                int count = points.Count;

                // The start cap faces toward the second point and the end cap toward the
                // second-to-last point. That gives 8 vertices per line in item order, which
                // FillLineCapTriangles depends on.
                AddLineCapVertices(vertices, normals, uv, ref offset, line.lineCapWidth, points[0], points[1]);
                AddLineCapVertices(vertices, normals, uv, ref offset, line.lineCapWidth, points[count - 1], points[count - 2]);
            }
        }

        var mesh = new Mesh();

        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uv;
        return mesh;
    }

    static void AddLineCapVertices(Vector3[] vertices, Vector3[] normals, Vector2[] uv, ref int offset, float lineCapWidth, Vector3 pos, Vector3 pos2)
    {
        vertices[offset    ] = vertices[offset + 1] = vertices[offset + 2] = vertices[offset + 3] = pos;

        normals[offset    ] = normals[offset + 3] = (pos2 - pos).normalized + pos;
        normals[offset + 1] = normals[offset + 2] = (pos2 - pos).normalized + pos;

        // uv.y of -1 and +1 separates the two rows of each cap quad.
        uv[offset    ] = new Vector2(-lineCapWidth, -1f);
        uv[offset + 1] = new Vector2(+lineCapWidth, -1f);
        uv[offset + 2] = new Vector2(-lineCapWidth, +1f);
        uv[offset + 3] = new Vector2(+lineCapWidth, +1f);

        offset += 4;
    }

    /// <summary>
    /// Submesh indices 0..n-1 hold the bodies for the n material groups and n..2n-1 hold their
    /// caps. materialIndices[j] gives item j's group, and differentMaterials[m] supplies the
    /// material settings for group m.
    /// </summary>
    protected override Mesh BuildSubMesh(SubMesh sub, List<Line> differentMaterials, List<int> materialIndices, out Material[] newMaterials)
    {
        Mesh mesh = BuildSubMesh(sub);

        mesh.subMeshCount = differentMaterials.Count * (HasLineCaps ? 2 : 1);
        newMaterials = new Material[mesh.subMeshCount];

        for (int m = 0; m < differentMaterials.Count; m++)
        {
            var item = differentMaterials[m];

            int quadCount = 0;
            int capCount = 0;
            {
                for (int j = 0; j < sub.items.Count; j++)
                {
                    if (materialIndices[j] == m)
                    {
                        int vertexCount = sub.items[j].points.Count;
                        // A line with k points has k - 1 quads. For example, 5 points give 4
                        // quads, or 24 indices.
                        quadCount += vertexCount - 1;
                        capCount += 2; // Each end
                    }
                }
            }

            {
                // A new material copy is made for each group on each build.
                Material mat = Instantiate(lineMaterial);
                item.SetupLineMaterial(mat);
                newMaterials[m] = mat;

                int[] triangles = FillLineTriangles(sub, materialIndices, m, quadCount);
                mesh.SetTriangles(triangles, m);
            }
            
            if (HasLineCaps)
            {
                int mm = differentMaterials.Count + m;

                Material mat = Instantiate(lineCapMaterial);
                item.SetupLineCapMaterial(mat);
                newMaterials[mm] = mat;

                int[] triangles = FillLineCapTriangles(sub, materialIndices, m, capCount);
                mesh.SetTriangles(triangles, mm);
            }
        }

        return mesh;
    }

    /// <summary>
    /// Immediately destroys the shared mesh of this object and of every child MeshFilter, then
    /// clears the references.
    /// </summary>
    void CleanMesh()
    {
        foreach (var filter in this.GetComponentsInChildren<MeshFilter>())
        {
            DestroyImmediate(filter.sharedMesh);
            filter.sharedMesh = null;
        }
    }

    /// <summary>
    /// offset counts the points of all earlier items in every group, so the indices match
    /// BuildSubMesh's body layout. Segment i joins vertices 2i and 2i+1 (point i) to 2i+2 and 2i+3
    /// (point i+1). Example: an item after 5 earlier points starts at vertices 10 to 13.
    /// </summary>
    static int[] FillLineTriangles(SubMesh sub, List<int> materialIndices, int matIndex, int quadCount)
    {
        int[] triangles = new int[quadCount * 6];
        int offset = 0;
        int ti = 0;

        for (int j = 0; j < sub.items.Count; j++)
        {
            if (materialIndices[j] == matIndex)
            {
                for (int i = offset; i < offset + sub.items[j].points.Count - 1; i++)
                {
                    triangles[ti++] = i * 2;
                    triangles[ti++] = i * 2 + 3;
                    triangles[ti++] = i * 2 + 1;
                    triangles[ti++] = i * 2;
                    triangles[ti++] = i * 2 + 2;
                    triangles[ti++] = i * 2 + 3;
                }
            }

            offset += sub.items[j].points.Count;
        }

        return triangles;
    }

    static int[] FillLineCapTriangles(SubMesh sub, List<int> materialIndices, int matIndex, int quadCount)
    {
        int[] triangles = new int[quadCount * 6];

        // Cap vertices begin after all body vertices, at two per point. offset moves 8 for every
        // item, in any group, because each line owns 8 cap vertices.
        int so = sub.linePointCount * 2;
        int offset = 0;
        int ti = 0;

        for (int j = 0; j < sub.items.Count; j++)
        {
            if (materialIndices[j] == matIndex)
            {
                {
                    for (int cap = 0; cap < 2; cap++)
                    {
                        int startOffset = so + offset + cap * 4;

                        triangles[ti++] = startOffset + 0;
                        triangles[ti++] = startOffset + 3;
                        triangles[ti++] = startOffset + 1;
                        triangles[ti++] = startOffset + 0;
                        triangles[ti++] = startOffset + 2;
                        triangles[ti++] = startOffset + 3;
                    }
                }
            }

            offset += 8;
        }

        return triangles;
    }

    public override void PrepareEditorRenderer()
    {
        base.PrepareEditorRenderer();

        // The editor renderer uses a fixed distance factor of 128 instead of a camera estimate.
        SetDistanceFactor(128f);
    }
}
