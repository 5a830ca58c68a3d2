/*
 * Line-dragging mode exposing its selected point markers and clearing them.
 */
using System.Collections.Generic;
using AssemblyCSharp;

namespace ObjectEditors
{
    public interface IDragLineMode
    {
        IEnumerable<LinePointMarker> SelectedPoints { get; }

        void DeselectPointMarkers();
    }
}
