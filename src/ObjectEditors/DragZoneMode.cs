/*
 * Edit mode for zones. It registers the actions for adding a line, adding a point and deleting a
 * point in StartEdit, then sends clicks and per-frame polls to them. StartEdit must run before
 * Click or Update, because the action fields stay null until then.
 */
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
	public class DragZoneMode : DragLineMode<ZoneManagedObject>
	{
		private AddZoneLineAction addZoneLineAction;
		private AddZonePointAction addZonePointAction;
		private DeleteZonePointAction deleteZonePointAction;

		public DragZoneMode(bool isNew = false) { }

		public override void StartEdit(ZoneManagedObject selectedObject)
		{
			base.StartEdit(selectedObject);

			Actions.Add(addZoneLineAction = new AddZoneLineAction());
			Actions.Add(addZonePointAction = new AddZonePointAction());
			Actions.Add(deleteZonePointAction = new DeleteZonePointAction());
		}

		public override void Click(ZoneManagedObject selectedObject, Vector3 groundPosition, bool sameObjectSelected)
		{
			addZonePointAction.TryExecute(selectedObject, groundPosition);
			// A click used by line drawing is not also handled as point selection.
			bool addLine = addZoneLineAction.TryExecute(selectedObject, groundPosition);
			if (!addLine)
			{
				SelectPoint(selectedObject, groundPosition);
			}
		}

		public override void Update(ZoneManagedObject selectedObject)
		{
			// While a line is being drawn, every click goes straight to it.
			PassAllClicks = addZoneLineAction.Started;
			addZonePointAction.TryExecute(selectedObject, null);
			deleteZonePointAction.TryExecute(this, selectedObject);
			addZoneLineAction.TryExecute(selectedObject, null);

			base.Update(selectedObject);
		}
	}
}
