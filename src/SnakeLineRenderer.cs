/*
 * Plain-colour line renderer whose lines use one width for both body and caps. SetVisibleLength
 * writes a _VisibleLength value into every current material.
 */
using UnityEngine;

public class SnakeLineRenderer : LineRendererBaseT<SnakeLineRenderer>
{
    public void AddLine(System.Guid guid, Vector3[] points, Color color, float lineWidth)
    {
        AddLine(new LineRendererBase.Line(), guid, points, color, lineWidth, lineWidth);
    }

    public void SetVisibleLength(float value)
    {
        foreach (var subMesh in subMeshes)
        {
            foreach (var material in subMesh.materials)
            {
                material.SetFloat("_VisibleLength", value);
            }
        }
    }
}
