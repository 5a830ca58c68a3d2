/*
 * Lets the user draw a new boundary for a zone whose boundary is still the temporary placeholder,
 * one click per point, while L is held or the toolbar button is toggled. Each click goes through
 * Execute into a Line. While drawing, each poll of CanExecute reads the cursor and calls ShowLine,
 * which redraws a smoothed red preview that stretches to the mouse. Once L is released and the
 * toggle is off, MustExecute calls SaveAndReset. That method writes the points into the zone
 * polygon if there are at least three distinct ones, and otherwise discards them. One line
 * renderer is shared by all instances.
 */
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
	public class AddZoneLineAction : BaseEditorAction2<ZoneManagedObject, Vector3?>
	{
		/// <summary>
		/// The cursor joins the preview only when it is farther than this from the last clicked
		/// point, so the preview does not jitter near that point.
		/// </summary>
		private const float kMinDistanceToCursor = 15;

		/// <summary>
		/// Built on the first click of any instance and then reused by every instance.
		/// </summary>
		private static GenericLineRenderer lineRenderer;
		
		/// <summary>
		/// A non-null value means a drawing is in progress. SaveAndReset clears it, and that ends
		/// the drawing.
		/// </summary>
		private Vector3? firstPoint;
		private Vector3? lastPoint;
		private Vector3 cursorPoint;
		private Line line;

		public override string Text
		{
			get
			{
				return "New line (L)";
			}
		}

		public override bool UseButtonToggle
		{
			get
			{
				return true;
			}
		}

		protected override bool CanExecute
		{
			get
			{
				if (Started)
				{
					// CanExecute is polled, so this side effect keeps the cursor position and the
					// preview current on every poll while drawing.
					CoordinateGeometry.ScreenToModel(Input.mousePosition, true, out cursorPoint);
					ShowLine();
				}
				// The action is offered only while the zone still carries the placeholder
				// boundary, so it cannot redraw a finished zone.
				return Input1 != null && AnyObjectEditor.IsTemporaryZoneLine(Input1.Boundary);
			}
		}

		public bool Started
		{
			get
			{
				// Pressing L while the button is toggled clears the toggle, and this call reports
				// false.
				if (ButtonToggled && Input.GetKey(KeyCode.L))
				{
					ButtonToggled = false;
					return false;
				}
				return Input.GetKey(KeyCode.L) || ButtonToggled;
			}
		}

		protected override bool MustExecute
		{
			get
			{
				if (Started)
				{
					// Input2 is null on per-frame polls and holds a ground position on clicks, so
					// only clicks lead to Execute.
					return Input1 != null && Input2 != null;
				}
				else if (firstPoint != null && line != null)
				{
					SaveAndReset();
				}
				return false;
			}
		}

		protected override void Execute()
		{
			Vector3 clickPosition = (Vector3)Input2;

			if (firstPoint == null)
			{
				// A first click starts a new line and creates the shared renderer if it does not
				// exist yet.
				firstPoint = lastPoint = clickPosition;
				if (lineRenderer == null)
				{
					lineRenderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("ObjectDigitiser", ObjectDigitiser.Instance.LineMaterial);
				}

				line = new Line(new Vector3[] { (Vector3)firstPoint });
			}
			else
			{
				lastPoint = clickPosition;
				line.AddPoint(clickPosition);
				ShowLine();
			}
		}

		private void ShowLine(bool on = true)
		{
			if (line != null)
			{
				// Example: with lastPoint at (0,0,0) and the cursor at (20,0,0), the distance of
				// 20 exceeds 15, so the cursor is added to the line for this redraw only.
				bool distantLine = on && (cursorPoint - (Vector3)lastPoint).magnitude > kMinDistanceToCursor;
				if (distantLine)
				{
					line.AddPoint(cursorPoint);
				}
				// The loop is closed for a moment so that smoothing treats the shape as closed.
				// The closing point is removed again just after smoothing.
				line.AddPoint(line.Points[0]);

				Line tempLine = line.CreateSmoothLine();

				line.DeletePointAtPosition(line.Points.Length - 1);

				Vector3 lastRealPoint = distantLine ? cursorPoint : (Vector3)lastPoint;
				// Smoothed points are trimmed from the end back to the last real point, which
				// drops the closing curve. This needs that point to appear exactly in the smoothed
				// line, because otherwise every point is removed.
				for (int p = tempLine.Points.Length - 1; p >= 0; p--)
				{
					if (tempLine.Points[p] == lastRealPoint)
						break;
					tempLine.DeletePointAtPosition(p);
				}

				// Any earlier preview under this id is cleared first. When on is false, this is
				// the whole effect.
				if (lineRenderer.ItemExists(tempLine.Uid))
				{
					lineRenderer.RemoveItem(tempLine.Uid);
				}
				if (on)
				{
					Color red = Color.red;
					float redWidth = CurrentApplicationInfo.GetSettings().lineWidth;
					lineRenderer.AddLine(tempLine.Uid, tempLine.Points, red, redWidth);
					if (distantLine)
					{
						// The cursor point is taken off again, so line keeps only clicked points.
						line.DeletePointAtPosition(line.Points.Length - 1);
					}
				}
			}
		}

		private void SaveAndReset()
		{
			firstPoint = null;
			// Duplicates are ignored. For example, clicks at A, B, A give only 2 distinct points,
			// so the drawing is discarded.
			if (line != null && line.Points.Distinct().Count() < 3)
			{
				// Too few points to form a zone, so the placeholder boundary is kept.
				ShowLine(false);
				line = null;
				return;
			}
			if (line != null)
			{
				var manager = Input1;
				// The markers and the highlight are hidden while the polygon changes and are shown
				// again once it is rebuilt.
				manager.Highlight(false);
				manager.ShowPointMarkers(false);

				// The stored polygon is closed by repeating its first point.
				line.AddPoint(line.Points[0]);

				ZonePolygonDef polygon = manager.Content;
				polygon.ModelPolygon.SetPoints(line.Points);
				polygon.WorldPolygon = new WorldLine(line);
				polygon.ModelPolygon.RefreshPointMarkers();
				manager.UpdateLine();

				ShowLine(false);
				line = null;
				manager.ShowPointMarkers(true);
				manager.Highlight(true);
			}
		}
	}
}
