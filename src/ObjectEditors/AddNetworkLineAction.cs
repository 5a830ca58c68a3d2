/*
 * Adds a finished line to a network object, hiding the highlight and point markers while it is
 * inserted, then showing the markers and highlighting the whole object again.
 */
using AssemblyCSharp;
using AssemblyCSharp.Topology2;

namespace ObjectEditors
{
    public class AddNetworkLineAction : AddLineAction<NetworkManagedObject>
    {
        protected override void AddLine(NetworkManagedObject nmo, Line line)
        {
            nmo.Highlight(false);
            nmo.ShowPointMarkers(false);

            Node start = null;
            Node end = null;

            nmo.AddLine(line, ref start, ref end);

            nmo.ShowPointMarkers(true);
            nmo.HighlightAll(true);
        }
    }
}
