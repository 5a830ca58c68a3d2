/*
 * Drag mode for editing a road. It owns six editor actions, which StartEdit creates, and it drives
 * them from Click and Update. Each frame, Update gives every action a chance to run before the
 * base drag handling. A click first tries to add a point, then a line, and falls back to selecting
 * a point. Changes to the point selection are copied onto the road object as selected lines.
 */
using AssemblyCSharp;
using System.Linq;
using UnityEngine;

namespace ObjectEditors
{
    public class DragRoadMode : DragLineMode<RoadManagedObject>
    {
        /// <summary>
        /// When true, StartEdit switches the add-line button on, so editing begins with line adding
        /// enabled.
        /// </summary>
        private bool isNew;

        private AddRoadLineAction addLine;
        private AddRoadPointAction addPoint;
        private AddRoadNodeAction addNode;
        private DeleteRoadPointAction deletePoint;
        private DeleteRoadLineAction deleteLine;
        private JoinRoadPointsAction join;

        public DragRoadMode(bool isNew = false)
        {
            this.isNew = isNew;
            SelectedPointsChanged += DragRoadMode_SelectedPointsChanged;
        }

        public override bool SelectLinkedPoints { get { return true; } }


        public override void StartEdit(RoadManagedObject selectedObject)
        {
            base.StartEdit(selectedObject);

            Actions.Add(addLine = new AddRoadLineAction());
            Actions.Add(addPoint = new AddRoadPointAction());
            Actions.Add(join = new JoinRoadPointsAction());
            Actions.Add(deletePoint = new DeleteRoadPointAction());
            Actions.Add(deleteLine = new DeleteRoadLineAction());
            Actions.Add(addNode = new AddRoadNodeAction());

            if (isNew)
            {
                addLine.ButtonToggled = true;
            }
        }

        public override void Click(RoadManagedObject selectedObject, Vector3 groundPosition, bool sameObjectSelected)
        {
            // Click and Update use the action fields, so StartEdit must run first; until it does,
            // those fields are null.
            addPoint.TryExecute(selectedObject, groundPosition);
            var addLineActionExecuted = addLine.TryExecute(selectedObject, groundPosition);
            if (false == addLineActionExecuted)
            {
                SelectPoint(selectedObject, groundPosition);
            }
        }

        public override void Update(RoadManagedObject selectedObject)
        {
            this.PassAllClicks = this.addLine.Started;
            addPoint.TryExecute(selectedObject, null);
            addNode.TryExecute(this, selectedObject);
            deletePoint.TryExecute(this, selectedObject);
            deleteLine.TryExecute(this, selectedObject);
            addLine.TryExecute(selectedObject, null);
            join.TryExecute(this, selectedObject);
            base.Update(selectedObject);
        }


        void DragRoadMode_SelectedPointsChanged(IHasPointMarkersReadOnly hasPoints)
        {
            var rmo = (RoadManagedObject)hasPoints;
            // Each selected point contributes the ArcId of its line, so every line that holds a
            // selected point becomes selected.
            var pathSegmentIds = SelectedPoints.Select(s => s.ArcId);
            rmo.SetSelectedLines(pathSegmentIds);
        }
    }
}
