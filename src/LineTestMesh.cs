/*
 * Draws the attached mesh as a wireframe. For each triangle it adds the three edges as thin red
 * lines to a new renderer. A per-vertex edge list ensures each shared edge is added only once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LineTestMesh : MonoBehaviour
{
    public Material lineMaterial;

    int lineCount = 0;

    void Start()
    {
        var lr = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("LineTestMesh", lineMaterial);
        var filter = GetComponent<MeshFilter>();

        var mesh = filter.sharedMesh;
        var vertices = mesh.vertices;
        var triangles = mesh.triangles;

        var edges = new Dictionary<int, List<int>>();

        for (int i = 0; i < triangles.Length; i+=3)
        {
            int vi0 = triangles[i];
            int vi1 = triangles[i + 1];
            int vi2 = triangles[i + 2];

            AddEdge(lr, edges, vertices, vi0, vi1);
            AddEdge(lr, edges, vertices, vi0, vi2);
            AddEdge(lr, edges, vertices, vi1, vi2);
        }
    }

    void AddEdge(GenericLineRenderer lr, Dictionary<int, List<int>> edges, Vector3[] vertices, int v0, int v1)
    {
        // Edges are stored with the smaller index first, so (7,3) and (3,7) both go under key 3.
        if (v0 > v1)
        {
            int vTemp = v1;
            v1 = v0;
            v0 = vTemp;
        }

        List<int> edgeList;
        if (edges.TryGetValue(v0, out edgeList))
        {
            if (edgeList.Contains(v1))
            {
                // We already got this edge
                return;
            }
        }
        else
        {
            edgeList = new List<int>();
            edges.Add(v0, edgeList);
        }

        edgeList.Add(v1);

        Guid guid = new Guid("00000000-0000-0000-0000-" + lineCount.ToString("000000000000"));

        // The cap width of -1 makes the renderer use the line width for caps.
        lr.AddLine(guid, new Vector3[] { vertices[v0], vertices[v1] }, Color.red, 0.01f, -1f);

        ++lineCount;
    }
}
