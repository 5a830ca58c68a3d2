/*
 * Lets the user give a lift a two-point line, add point markers, delete markers, and reset the
 * line, and provides the editor that creates, names and types lifts. A lift counts as having no
 * line while AnyObjectEditor.IsTemporaryLine reports its digitised line as temporary. Drawing a
 * line is offered only in that state, while adding points and removing the line need a real line.
 * DragLiftMode routes clicks and frame updates to the four actions. LiftObjectEditor fills the
 * name and type fields for the form and writes them back when editing ends.
 */
using System.Collections.Generic;
using AssemblyCSharp;
using ObjectEditors;
using UnityEngine;

namespace ObjectEditors
{
	
	public class AddLiftLineAction: BaseEditorAction2<LiftManagedObject, Vector3?>
	{
		private Vector3? firstPoint;
		private Vector3? lastPoint;

		public override string Text
		{
			get { return "New line (L)"; }
		}

		public override bool UseButtonToggle { get { return true; } }

		protected override bool CanExecute
		{
			// Only a lift with a temporary line can get a new line; DeleteLiftLineAction puts a
			// lift back into that state.
			get { return this.Input1 != null && AnyObjectEditor.IsTemporaryLine(Input1.DigitisedLine); }
		}

		/// <summary>
		/// Unlike the house action, holding L or having the toggle on is each enough on its own to
		/// count as drawing.
		/// </summary>
		public bool Started { get { return Input.GetKey(KeyCode.L) || this.ButtonToggled; } }


		protected override bool MustExecute
		{
			get
			{
				if (Started)
					return this.Input1 != null && Input2.HasValue;
				else if (this.firstPoint.HasValue && this.lastPoint.HasValue)
					this.SaveAndReset();
				return false;
			}
		}

		protected override void Execute()
		{
			Vector3 point = Input2.Value;
			if (!this.firstPoint.HasValue)
			{
				this.firstPoint = new Vector3(point.x, point.y, point.z);
			}
			else if (!this.lastPoint.HasValue)
			{
				// The second click completes the line at once, so a line made here always has
				// exactly two points.
				this.lastPoint = new Vector3(point.x, point.y, point.z);
				this.SaveAndReset();
			}
		}

		private void SaveAndReset()
		{
			var lift = Input1;
			lift.Highlight(false);
			lift.ShowPointMarkers(false);
			// Orders the line from the lower to the higher point, e.g. clicks at y 1200 then y 900
			// are swapped so the line starts at 900. Both points must hold values before this
			// runs.
			if (this.firstPoint.Value.y > this.lastPoint.Value.y)
			{
				var tmpPoint = this.firstPoint;
				this.firstPoint = this.lastPoint;
				this.lastPoint = tmpPoint;
			}
			Vector3[] newPoints = new Vector3[2] { firstPoint.Value, lastPoint.Value };
			lift.DigitisedLine.SetPoints(newPoints);
			lift.UpdateLine();
			this.firstPoint = null;
			this.lastPoint = null;
			lift.ShowPointMarkers(true);
			lift.Highlight(true);
			// Untoggling here means one two-click line ends the toggled drawing.
			if (this.ButtonToggled)
				this.ButtonToggled = false;
		}
	}

	public class AddLiftPointAction: BaseEditorAction2<LiftManagedObject, Vector3?>
	{
		private const float kAddPointDistanceThreshold = 10f;

		public override string Text
		{
			get { return "New point (N)"; }
		}

		public override bool UseButtonToggle { get { return true; } }

		protected override bool CanExecute
		{
			get
			{
				if (Input.GetKey(KeyCode.N) && ButtonToggled)
				{
					ButtonToggled = false;
					return false;
				}
				// Needs a real, non-temporary line to add markers to.
				return (this.Input1 != null && this.Input1.DigitisedLine != null && 
					AnyObjectEditor.IsTemporaryLine(Input1.DigitisedLine) == false);
			}
		}
		protected override bool MustExecute
		{
			get {
				return (this.Input1 != null && this.Input2.HasValue &&
					(Input.GetKey(KeyCode.N) || this.ButtonToggled));
			}
		}

		protected override void Execute()
		{
			var lift = Input1;
			Vector3 input2 = Input2.Value;
			// Same scaling as for houses, e.g. a point 50 units from the camera gets scale 5.
			var scale = Vector3.Distance(Camera.main.transform.position, input2) / kAddPointDistanceThreshold;
			lift.AddPointMarker(input2, scale);
		}
	}

	public class DeleteLiftLineAction: BaseEditorAction1<LiftManagedObject>
	{
		public override string Text
		{
			get { return "Remove line (R)"; }
		}

		protected override bool CanExecute
		{
			get
			{
				return (this.Input1 != null && this.Input1.Line != null &&
					AnyObjectEditor.IsTemporaryLine(this.Input1.DigitisedLine) == false);
			}
		}

		protected override bool MustExecute
		{
			get {
				// Fires once, in the frame R goes down while either Control key is held.
				return Input.GetKeyDown(KeyCode.R) && (Input.GetKey(KeyCode.LeftControl) ||
					Input.GetKey(KeyCode.RightControl));
			}
		}

		protected override void Execute()
		{
			var lift = Input1;
			lift.ShowPointMarkers(false);
			// Restores the points of a fresh temporary line, so the lift counts as having no line
			// again. AddLiftLineAction then becomes available and IsNew reports the lift as new.
			lift.DigitisedLine.SetPoints(AnyObjectEditor.CreateTemporaryLine().Points);
			lift.UpdateLine();
		}
	}

	public class DeleteLiftPointAction: DeletePointAction
	{}


	public class DragLiftMode: DragLineMode<LiftManagedObject>
	{
		AddLiftLineAction addLine;
		AddLiftPointAction addPoint;
		DeleteLiftPointAction deletePoint;
		DeleteLiftLineAction deleteLine;

		public DragLiftMode(bool isNew = false)
		{}

		/// <summary>
		/// The action fields are assigned here, so StartEdit must run before Click or Update.
		/// </summary>
		public override void StartEdit(LiftManagedObject selectedObject)
		{
			base.StartEdit(selectedObject);
			this.Actions.Add(addLine = new AddLiftLineAction());
			this.Actions.Add(addPoint = new AddLiftPointAction());
			this.Actions.Add(deletePoint = new DeleteLiftPointAction());
			this.Actions.Add(deleteLine = new DeleteLiftLineAction());
		}

		public override void Click(LiftManagedObject selectedObject, Vector3 groundPosition, bool sameObjectSelected)
		{
			// The point action is tried before the line action. When the line action reports it
			// did not run, the click selects an existing point instead.
			addPoint.TryExecute(selectedObject, groundPosition);
			bool lineAdded = addLine.TryExecute(selectedObject, groundPosition);
			if (!lineAdded)
				SelectPoint(selectedObject, groundPosition);
		}

		public override void Update(LiftManagedObject selectedObject)
		{
			// While drawing is active, the mode asks for all clicks to be passed to it.
			this.PassAllClicks = addLine.Started;
			// These per-frame calls pass no point, so they only let the actions react to keys and
			// toggles.
			addPoint.TryExecute(selectedObject, null);
			addLine.TryExecute(selectedObject, null);
			// The mode itself is passed as the source of the selected points.
			deletePoint.TryExecute(this, selectedObject);
			deleteLine.TryExecute(selectedObject);
			base.Update(selectedObject);
		}
	}

	public class LiftObjectEditor: BaseObjectEditor<LiftManagedObject>
	{
		private LiftManager manager;
		/// <summary>
		/// Both fields hold a DragLiftMode; the base StartEdit uses defaultNewMode for lifts that
		/// IsNew reports as new.
		/// </summary>
		private EditorMode<LiftManagedObject> defaultMode = new DragLiftMode();
		private EditorMode<LiftManagedObject> defaultNewMode = new DragLiftMode(true);

		public LiftObjectEditor(LiftManager manager)
		{
			this.manager = manager;
		}
		private static LiftContent GetContent(LiftManagedObject managedlift)
		{
			return managedlift.Content;
		}

		#region BaseObjectEditor

		public override EditorMode DefaultMode { get { return this.defaultMode; } }

		public override EditorMode DefaultNewMode { get { return this.defaultNewMode; } }

		public override IEnumerable<LiftManagedObject> Items { get { return manager.Lifts; } }

		public override ObjectData.DataFields StartEdit(LiftManagedObject selectedObject)
		{
			base.StartEdit(selectedObject);
			selectedObject.Highlight(true);
			var markers = selectedObject as IHasPointMarkers;
			if (markers != null)
				markers.ShowPointMarkers(true);
			var content = GetContent(selectedObject);
			var res = new ObjectData.DataFields();
			// The name is read from content.Name.Value, and EndEdit writes it back as the EN
			// translation.
			res.Add(new ObjectData.DataFieldText(kName, content.Name.Value));

			// Offers every LiftType name, with the lift's current type preselected.
			var types = new List<string>();
			foreach (var type in System.Enum.GetNames(typeof(LiftType)))
				types.Add(type);

			res.Add(new ObjectData.DataFieldList(kType, types, content.LiftType.ToString()));

			return res;
		}

		public override void EndEdit(LiftManagedObject selectedObject, ObjectData.DataFields data)
		{
			var content = GetContent(selectedObject);
			// When data is null the edits are discarded and the content is left as it was.
			if (data != null)
			{
				content.Name.SetTranslation("EN", data.GetValue<string>(kName));
				content.LiftType = data.GetEnumValue<LiftType>(kType);
				// A new lift without a filename takes its entered name as its filename.
				if (IsNew(selectedObject))
					content.Filename = data.GetValue<string>(kName);
			}
			selectedObject.Highlight(false);
			var markers = selectedObject as IHasPointMarkers;
			if (markers != null)
				markers.ShowPointMarkers(false);
			base.EndEdit(selectedObject, data);
		}
			
		public override void Delete(LiftManagedObject liftManaged)
		{
			this.manager.UnloadLift(liftManaged);
		}

		public override bool IsNew(LiftManagedObject selectedObject)
		{
			var content = GetContent(selectedObject);
			// A lift stays new until it has both a filename and a non-temporary line.
			return string.IsNullOrEmpty(content.Filename) || 
				AnyObjectEditor.IsTemporaryLine(selectedObject.DigitisedLine);
		}

		public override LiftManagedObject New()
		{
			var name = new MultiLangString();
			name.SetTranslation("EN", string.Empty);
			var content = new LiftContent
			{
				Name = name,
				LiftType = LiftType.Carpet
			};
			// The lift starts with a temporary line, so it opens in defaultNewMode and accepts a
			// drawn line.
			var line = AnyObjectEditor.CreateTemporaryLine();
			var mlline = new ModelLineData(line);
			return manager.LoadLift(mlline, content);
		}

		#endregion
	}
}
