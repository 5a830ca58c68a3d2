/*
 * Ctrl+R deletes whole lines of a network object, based on the single selected point marker. If
 * the marker sits on a topology node, every line connected to that node is removed; otherwise the
 * marker's own line is removed. The selection is then cleared. An object left with no lines gets a
 * temporary line and a rebuilt topology before it is validated.
 */
using System.Linq;
using AssemblyCSharp;
using AssemblyCSharp.Topology2;
using UnityEngine;

namespace ObjectEditors
{
    public class DeleteNetworkLineAction : BaseEditorAction2<IDragLineMode, NetworkManagedObject>
    {
        public override string Text { get { return "Remove line (R)"; } }
        protected override bool CanExecute
        {
            get
            {
                return Input1 != null && Input2 != null && Input1.SelectedPoints.Count() == 1;
            }
        }
        protected override bool MustExecute { get { return Input.GetKeyDown(KeyCode.R) && (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)); } }
        protected override void Execute()
        {
            var drag = Input1;
            var nmo = Input2;

            var sp = drag.SelectedPoints.First();
            if (sp.NodeId.HasValue)
            {
                var node = nmo.topology.GetNode(sp.NodeId.Value);
                if (node != null)
                {
                    // The arc ids are copied to an array so the loop does not walk the connections
                    // while lines are being deleted. The Any check then skips ids that are no
                    // longer connected by the time they are reached.
                    var arcIds = node.ArcConnections.Select(a => a.ArcId).ToArray();
                    foreach (var arcId in arcIds)
                    {
                        if ((arcId != System.Guid.Empty) && node.ArcConnections.Any(a => a.ArcId == arcId))
                        {
                            nmo.DeleteSingleLine(arcId);
                        }
                    }
                }
            }
            else if (sp.ArcId != System.Guid.Empty)
            {
                nmo.DeleteSingleLine(sp.ArcId);
            }

            nmo.ShowPointMarkers(true);
            drag.DeselectPointMarkers();
            // Keeps the line list from being empty, using the temporary-line state that the
            // add-point action recognises.
            if (!nmo.Lines.Any())
            {
                nmo.Lines = new[] { AnyObjectEditor.CreateTemporaryLine() };
                nmo.topology = new Topology2(nmo, nmo.DalvolixContent);
            }
            nmo.Validate();
        }
    }
}
