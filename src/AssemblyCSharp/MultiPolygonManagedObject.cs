/*
 * Draws each line of a multi-line object through a GenericLineRenderer. It supplies the per-line
 * Show step that the base class's bulk Show, highlighting and point-marker edits call after every
 * change.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    /// <summary>
    /// Generic Ployfon business class implementation
    /// </summary>
    /// <typeparam name="CT">Content type</typeparam>
    public abstract class MultiPolygonManagedObject<CT> : MultiPolygonManagedObjectBase<CT, GenericLineRenderer> where CT : IHasLines, IHasName
    {
        public MultiPolygonManagedObject(GenericLineRenderer lineRenderer, CT content)
            : base(lineRenderer, content)
        {
        }

        public override void Show(Line line, bool on = true)
        {
            // The old item is removed first, so the line is either redrawn once or left hidden.
            if (lineRenderer.ItemExists(line.Uid))
            {
                lineRenderer.RemoveItem(line.Uid, showNonExistWarning: true);
            }

            // Lines with fewer than MinPoints points (4 for polygons, 2 otherwise) or rejected by
            // IsLineVisible stay undrawn. Only the line returned by TransformLine is drawn.
            if (on && line.Points.Length >= MinPoints && IsLineVisible(line))
            {
                line = TransformLine(line);

                lineRenderer.AddLine(line.Uid, line.Points, GetLineColor(line), GetLineWidth(line), -1);
            }
        }
        
    }
}
