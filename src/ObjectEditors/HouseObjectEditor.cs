/*
 * Edits houses. DragHouseMode routes clicks and frame updates to the house line and point actions.
 * HouseObjectEditor exposes the name field, creates and unloads houses through the HouseManager,
 * and requires a new house to have an outline. A house counts as new while its name is empty,
 * which selects the new-object mode and triggers the outline check in Validate.
 */
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using ObjectEditors;

namespace ObjectEditors
{
	public class DragHouseMode: DragLineMode<HouseManagedObject>
	{
		AddHouseLineAction addLine;
		AddHousePointAction addPoint;
		DeleteHousePointAction deletePoint;

		public DragHouseMode(bool isNew = false)
		{
		}

		/// <summary>
		/// The action fields are assigned here, so StartEdit must run before Click and Update.
		/// </summary>
		public override void StartEdit(HouseManagedObject selectedObject)
		{
			base.StartEdit(selectedObject);
			this.Actions.Add(addLine = new AddHouseLineAction());
			this.Actions.Add(addPoint = new AddHousePointAction());
			this.Actions.Add(deletePoint = new DeleteHousePointAction());
		}

		/// <summary>
		/// A click goes to the point action first, then the line action. Only if the line action
		/// did not run does it select an existing point.
		/// </summary>
		public override void Click(HouseManagedObject selectedObject, Vector3 groundPosition, bool sameObjectSelected)
		{
			addPoint.TryExecute(selectedObject, groundPosition);
			bool lineAdded = addLine.TryExecute(selectedObject, groundPosition);
			if (!lineAdded)
				SelectPoint(selectedObject, groundPosition);
		}

		public override void Update(HouseManagedObject selectedObject)
		{
			// While an outline is being drawn, the mode asks for all clicks.
			this.PassAllClicks = addLine.Started;
			addPoint.TryExecute(selectedObject, null);
			deletePoint.TryExecute(this, selectedObject);			
			// No point is passed, so this call can only let the line action save a pending outline
			// once drawing is switched off.
			addLine.TryExecute(selectedObject, null);
			base.Update(selectedObject);
		}
	}

	public class HouseObjectEditor: BaseObjectEditor<HouseManagedObject>
	{
		private HouseManager manager;
		private EditorMode<HouseManagedObject> defaultMode = new DragHouseMode();
		private EditorMode<HouseManagedObject> defaultNewMode = new DragHouseMode(true);

		public HouseObjectEditor(HouseManager manager)
		{
			this.manager = manager;
		}

		public override EditorMode DefaultMode { get { return this.defaultMode; } }

		public override EditorMode DefaultNewMode { get { return this.defaultNewMode; } }

		public override IEnumerable<HouseManagedObject> Items { get { return manager.Items; } }

		public override ObjectData.DataFields StartEdit(HouseManagedObject houseManaged)
		{
			base.StartEdit(houseManaged);
			houseManaged.ShowPointMarkers(true);
			houseManaged.Highlight(true);
			var content = houseManaged.Content;
			// The name is the only form field for houses.
			return new ObjectData.DataFields
			{
				new ObjectData.DataFieldText(kName, content.Name)
			};
		}

		public override void EndEdit(HouseManagedObject houseManaged, ObjectData.DataFields data)
		{
			var content = houseManaged.Content;
			// Null data means the edits are discarded.
			if (data != null)
				content.Name = data.GetValue<string>(kName);
			houseManaged.Highlight(false);
			houseManaged.ShowPointMarkers(false);
			base.EndEdit(houseManaged, data);
		}

		public override void Delete(HouseManagedObject houseManaged)
		{
			this.manager.Unload(houseManaged);
		}

		public override bool IsNew(HouseManagedObject houseManaged)
		{
			// Uses the house's stored name rather than the form field, so a house stays new until
			// EndEdit stores a name.
			return string.IsNullOrEmpty(houseManaged.GetName());
		}

		public override HouseManagedObject New()
		{
			var content = new HouseContent();
			return this.manager.Load(content);
		}

		public override EditorValidation Validate(HouseManagedObject selectedObject, ObjectData.DataFields dataFields)
		{
			var res = base.Validate(selectedObject, dataFields);
			// Compared by reference with the shared Valid instance.
			if (res != EditorValidation.Valid)
				return res;
			// base.Validate first untoggles the actions and runs an update, so a toggled outline
			// still being drawn can be saved before the lines are counted.
			if (IsNew(selectedObject) && selectedObject.Content.Lines.Count == 0)
				return new EditorValidation("Draw house", "Click on the map several times to draw house boundaries");
			else 
				return EditorValidation.Valid;
		}
	}
}
