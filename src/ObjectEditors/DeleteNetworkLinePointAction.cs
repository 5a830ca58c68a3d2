/*
 * Narrows the base point-deletion rule for network objects. Deletion is refused if, on any line
 * that has markers, fewer than two markers would remain unselected.
 */
using System.Linq;
using AssemblyCSharp;

namespace ObjectEditors
{
    public class DeleteNetworkLinePointAction : DeletePointAction
    {
        protected override bool CanExecute
        {
            get
            {
                var can = base.CanExecute;
                if (can)
                {
                    foreach (var l in Input2.Lines)
                    {
                        if (l.LinePointMarkers != null)
                        {
                            // For example, a line with three markers and two of them selected
                            // would keep only one, so deletion is blocked.
                            if (l.LinePointMarkers.Count(p => !Input1.SelectedPoints.Contains(p)) < 2)
                            {
                                can = false;
                                break;
                            }
                        }
                    }
                }
                return can;
            }
        }
    }
}
