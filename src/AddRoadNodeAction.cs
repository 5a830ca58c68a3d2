/*
 * Splits the selected road line at a single selected interior point when C is pressed, turning
 * that point into a node. It needs a drag-line mode with exactly one selected non-endpoint marker
 * and a road object, and it clears the selection afterwards.
 */
using System;
using System.Linq;
using AssemblyCSharp;
using AssemblyCSharp.Topology2;
using ObjectEditors;
using UnityEngine;

public class AddRoadNodeAction : BaseEditorAction2<IDragLineMode, RoadManagedObject>
{
    public override string Text
    {
        get
        {
            return "Create node (C)";
        }
    }
    protected override bool CanExecute
    {
        get
        {
            return Input1 != null && Input2 != null && Input1.SelectedPoints.Count() == 1 && !Input1.SelectedPoints.First().IsEndPoint;
        }
    }

    protected override bool MustExecute
    {
        get
        {
            return Input.GetKeyDown(KeyCode.C);
        }
    }

    protected override void Execute()
    {
        var marker = Input1.SelectedPoints.First();
        Input2.SplitLine(marker);
        Input1.DeselectPointMarkers();
    }
}
