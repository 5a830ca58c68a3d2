using System.Linq;
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
    public class InvertRouteLineAction : BaseEditorAction3<DragLineMode<NetworkManagedObject>, NetworkManagedObject, NetworkLineTopologyAction>
    {
        public override string Text { get { return "Invert line (I)"; } }
        protected override bool CanExecute
        {
            get
            {
                // Requires topology mode to be on and exactly one selected marker that is not on a
                // node.
                return Input1 != null && Input2 != null && Input3 != null && Input3.ButtonToggled && Input1.SelectedPoints.Count() == 1 && !Input1.SelectedPoints.First().NodeId.HasValue;
            }
        }
        protected override bool MustExecute { get { return Input.GetKeyDown(KeyCode.I); } }
        protected override void Execute()
        {
            var nmo = Input2;
            var topology = nmo.topology;
            LinePointMarker point = Input1.SelectedPoints.First();
            var line = nmo.Lines.FirstOrDefault(l => l.Uid == point.ArcId);
            if (line != null)
            {
                Input1.DeselectPointMarkers();
                topology.ClearIndicators();
                nmo.ShowPointMarkers(false);

                // The reversed points are copied into an array, so SetPoints receives a finished
                // sequence rather than a lazy one over the points it replaces.
                var points = Enumerable.Reverse(line.Points).ToArray();
                line.SetPoints(points);

                // Rebuilding replaces the topology whose indicators were cleared above, and the
                // new topology then draws its own indicators.
                nmo.topology = topology = new AssemblyCSharp.Topology2.Topology2(nmo, nmo.DalvolixContent);
                
                nmo.ShowPointMarkers(true);
                topology.CreateIndicators();
            }
            // Validation runs even when no line matched the marker's arc id.
            Input2.Validate();
        }
    }
}
