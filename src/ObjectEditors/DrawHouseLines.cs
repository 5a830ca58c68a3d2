/*
 * Lets the user draw closed house outlines by clicking ground points, add point markers to a
 * house, and delete selected markers. While L is held or the button is toggled, AddHouseLineAction
 * collects outline points and draws them in red through one shared renderer. When drawing stops,
 * it stores them in the house content as a closed line. The point action needs a house that
 * already has a line. Deletion takes the selected points from the drag mode, which is passed in as
 * the first input.
 */
using System;
using UnityEngine;
using System.Linq;
using ObjectEditors;
using AssemblyCSharp;

namespace ObjectEditors
{
	public class AddHouseLineAction: BaseEditorAction2<HouseManagedObject, Vector3?>
	{
		/// <summary>
		/// Built once, when the first outline reaches two points, and shared by every instance of
		/// this action.
		/// </summary>
		private static GenericLineRenderer lineRenderer;
		/// <summary>
		/// Set by the first click of an outline; Started is true while it holds a value.
		/// </summary>
		private Vector3? firstPoint;
		private Line line;

		public override string Text
		{
			get { return "New line (L)"; }
		}

		public override bool UseButtonToggle { get { return true; } }

		public bool Started { get { return this.firstPoint.HasValue; } }

		protected override bool MustExecute
		{
			//                             when toggled			     on/off
			get
			{
				// Drawing is on only when exactly one of the L key and the toggle is active, so
				// holding L while toggled counts as off. In any off state a pending outline is
				// saved, which gives this getter a side effect.
				if (Input.GetKey(KeyCode.L) ^ this.ButtonToggled)
					return Input1 != null && Input2.HasValue;
				else if (this.firstPoint.HasValue)
					this.SaveAndReset();
				return false;
			}
		}

		protected override void Execute()
		{
			Vector3 point = Input2.Value;
			// The first click only remembers the point and the second creates the line, e.g.
			// clicks A then B give line [A, B]; later clicks append to it.
			if (!this.firstPoint.HasValue)
				this.firstPoint = new Vector3(point.x, point.y, point.z);
			else if (this.line == null)
			{
				if (AddHouseLineAction.lineRenderer == null)
					AddHouseLineAction.lineRenderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer(
						"ObjectDigitiser", 
						ObjectDigitiser.Instance.LineMaterial,
						null);
				this.line = new Line(new Vector3[] { this.firstPoint.Value, point });
				this.ShowLine(true);
			}
			else
			{
				this.line.AddPoint(point);
				this.ShowLine(true);
			}
		}

		private void ShowLine(bool on = true)
		{
			if (this.line != null)
			{
				// The old drawing under the same Uid is removed before the full point list is
				// drawn again, so each call shows the current points once.
				if (AddHouseLineAction.lineRenderer.ItemExists(this.line.Uid))
					AddHouseLineAction.lineRenderer.RemoveItem(this.line.Uid, true);
				if (on)
					AddHouseLineAction.lineRenderer.AddLine(this.line.Uid, this.line.Points, Color.red,
						CurrentApplicationInfo.GetSettings().lineWidth, -1f);
			}
		}

		private void SaveAndReset()
		{
			// Cleared first, so a single click that never made a line simply resets here.
			this.firstPoint = null;
			if (this.line != null && this.line.Points.Distinct().Count() < 3)
			{
				// Too few points to form a house, so the outline is dropped.
				this.ShowLine(false);
				this.line = null;
				return;
			}
			if (this.line != null)
			{
				var house = Input1;
				house.Highlight(false);
				// The outline is closed by repeating its first point, e.g. A, B, C becomes A, B,
				// C, A.
				this.line.AddPoint(this.line.Points[0]); //Make the line closed
				var content = house.Content;
				content.Lines.Add(this.line);
				this.line.RefreshPointMarkers();
				// The red drawing is removed now that the line belongs to the house content.
				this.ShowLine(false);
				this.line = null;
				house.Show(true);
				house.ShowPointMarkers(true);
				house.Highlight(true);
			}
		}
	}

	public class AddHousePointAction: BaseEditorAction2<HouseManagedObject, Vector3?>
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
				// Pressing N while the button is toggled switches the toggle off and blocks this
				// call.
				if (Input.GetKey(KeyCode.N) && ButtonToggled)
				{
					ButtonToggled = false;
					return false;
				}
				// Markers can only be added once the house has at least one line.
				return (this.Input1 != null && this.Input1.Content.Lines.Count > 0);
			}
		}

		protected override bool MustExecute
		{
			get {
				return (this.Input1 != null && this.Input2.HasValue &&
					(Input.GetKey(KeyCode.N) || ButtonToggled));
			}
		}

		protected override void Execute()
		{
			var house = Input1;
			Vector3 input2 = Input2.Value;
			// Marker scale grows with camera distance, e.g. a point 250 units from the camera gets
			// scale 25.
			var scale = Vector3.Distance(Camera.main.transform.position, input2) / kAddPointDistanceThreshold;
			house.AddPointMarker(input2, scale);
		}
	}


	public class DeleteHousePointAction: BaseEditorAction2<IDragLineMode, HouseManagedObject>
	{
		public override string Text
		{
			get { return "Delete point (Delete)"; }
		}

		protected override bool CanExecute
		{
			get
			{
				return this.Input1 != null && this.Input2 != null && this.Input1.SelectedPoints.Count() > 0;
			}
		}

		protected override bool MustExecute
		{
			get {
				// GetKeyDown is true only in the frame the key goes down, so one press deletes
				// once.
				return Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete);
			}
		}

		protected override void Execute()
		{
			// The markers are deleted before the selection is cleared, because the selection is
			// what gets passed in.
			Input2.DeletePointMarkers(Input1.SelectedPoints);
			Input1.DeselectPointMarkers();
		}
	}
}
