using System;
using UnityEngine;

/// <summary>
/// A wrapper around LineRendererBase meant for rendering undirected lines, like AT routes, Drier Routes, etc.
/// </summary>
public class GenericLineRenderer : LineRendererBaseT<GenericLineRenderer>
{
    /// <summary>
    /// A cap width of -1 is passed through unchanged to the base AddLine.
    /// </summary>
    public void AddLine(Guid guid, Vector3[] points, Color color, float lineWidth, float lineCapWidth = -1f)
    {
        AddLine(new Line(), guid, points, color, lineWidth, lineCapWidth);
    }
}
