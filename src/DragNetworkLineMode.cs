/*
 * Extends the generic line-dragging mode for network objects with seven editor actions, which
 * StartEdit creates anew after the base has cleared the action list. Click first offers the ground
 * position to the add-point and add-line actions, and falls back to point selection only when no
 * line was added. Update runs the editing actions only while topology mode is off, and otherwise
 * disables their buttons. The topology and invert actions always run, and the base drag handling
 * runs last.
 */
using AssemblyCSharp;
using ObjectEditors;
using UnityEngine;

public class DragNetworkLineMode : DragLineMode<NetworkManagedObject>
{
    private DeleteNetworkLinePointAction deletePoint;
    private DeleteNetworkLineAction deleteLine;
    private AddNetworkLinePointAction addPoint;
    private AddNetworkLineAction addLine;
    private JoinNetworkLinePointsAction join;
    private NetworkLineTopologyAction topology;
    private InvertRouteLineAction invertLine;

    public DragNetworkLineMode(bool isNew = false)
    {
    }

    /// <summary>
    /// Point dragging in the base Update is suppressed while the topology button is toggled on.
    /// </summary>
    protected override bool CanMove
    {
        get
        {
            return !topology.ButtonToggled;
        }
    }

    public override void StartEdit(NetworkManagedObject selectedObject)
    {
        // The base call clears Actions, so the actions have to be added after it. Added before it,
        // they would be wiped, and calling StartEdit again does not pile up duplicate sets.
        base.StartEdit(selectedObject);

        Actions.Add(addPoint = new AddNetworkLinePointAction());
        Actions.Add(addLine = new AddNetworkLineAction());
        Actions.Add(join = new JoinNetworkLinePointsAction());
        Actions.Add(deletePoint = new DeleteNetworkLinePointAction());
        Actions.Add(deleteLine = new DeleteNetworkLineAction());
        Actions.Add(topology = new NetworkLineTopologyAction());
        Actions.Add(invertLine = new InvertRouteLineAction());
    }

    public override void Click(NetworkManagedObject selectedObject, Vector3 groundPosition, bool sameObjectSelected)
    {
        addPoint.TryExecute(selectedObject, groundPosition);
        var added = addLine.TryExecute(selectedObject, groundPosition);
        if (!added)
        {
            SelectPoint(selectedObject, groundPosition);
        }
    }

    public override void Update(NetworkManagedObject selectedObject)
    {
        // PassAllClicks stays set for as long as a new line is in progress.
        PassAllClicks = addLine.Started;

        if (!topology.ButtonToggled)
        {
            // Update passes no position, so actions that need a ground position only run from
            // Click.
            addPoint.TryExecute(selectedObject, null);
            addLine.TryExecute(selectedObject, null);
            join.TryExecute(this, selectedObject);
            deletePoint.TryExecute(this, selectedObject);
            deleteLine.TryExecute(this, selectedObject);
        }
        else
        {
            // In topology mode every editing button is disabled, so none of them can be clicked.
            addPoint.Button.isEnabled = addLine.Button.isEnabled = join.Button.isEnabled = deletePoint.Button.isEnabled = deleteLine.Button.isEnabled = false;
        }

        topology.TryExecute(selectedObject);
        invertLine.TryExecute(this, selectedObject, topology);

        base.Update(selectedObject);
    }
}
