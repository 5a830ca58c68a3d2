/*
 * Builds a road line renderer with body and cap materials and adds two 64-point wavy lines along
 * z. The second line continues in position and phase where the first ends.
 */
using UnityEngine;
using System;

public class LineTestScript : MonoBehaviour
{
    public Material lineMaterial;
    public Material lineCapMaterial;

    void Start()
    {
        RoadLineRenderer lr = RoadLineRenderer.BuildLineRenderer("LineTestScript", lineMaterial, lineCapMaterial);

        const int LINE_COUNT = 64;
        Vector3[] lineVerts = new Vector3[LINE_COUNT];
        for (int i = 0; i < LINE_COUNT; i++)
        {
            // x = cos(2π·i/32), so one full wave spans 32 points, or 4 units of z. For example, i
            // = 8 gives x = 0 and z = 1.
            lineVerts[i] = new Vector3((float)Math.Cos(i / 32f * Mathf.PI * 2), 0, i / 8f);
        }
        lr.AddLine(new Guid("00000000-0000-0000-0000-000000000000"), lineVerts, Color.red, Color.black, 1000 * 1000, 2000 * 1000, 0.025f, lineMaterial.mainTexture, 0.05f, lineCapMaterial.mainTexture);

        for (int i = LINE_COUNT; i < LINE_COUNT * 2; i++)
        {
            // The array can be reused because AddLine copies the points into the line's own list.
            lineVerts[i - LINE_COUNT] = new Vector3((float) Math.Cos(i / 32f * Mathf.PI * 2), 0, i / 8f);
        }
        lr.AddLine(new Guid("00000000-0000-0000-0000-000000000001"), lineVerts, Color.green, Color.blue, 1000 * 1000, 2000 * 1000, 0.025f, lineMaterial.mainTexture, 0.05f, lineCapMaterial.mainTexture);

    }
}
