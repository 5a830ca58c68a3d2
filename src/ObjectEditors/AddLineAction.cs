/*
 * A generic editor action for drawing a new line point by point. It is active while L is held or
 * its button is toggled on. Each execution appends the model point from Input2, and a red smoothed
 * preview follows the cursor. When the action stops, a line with at least two points is handed to
 * the subclass's AddLine together with Input1, and the preview is removed.
 */
using UnityEngine;
using Vectrosity;
using AssemblyCSharp;

namespace ObjectEditors
{
    public abstract class AddLineAction<T> : BaseEditorAction2<T, Vector3?>
    {
        /// <summary>
        /// Measured in model coordinates, between the last placed point and the cursor. For
        /// example, with the last point at the origin, a cursor 10 units away adds no cursor
        /// segment, while one 20 units away does.
        /// </summary>
        private const float kMinDistanceToCursor = 15.0f; // The minimum distance from the last point where the cursor line should show up

        /// <summary>
        /// Static, so it is shared by all instances of the same constructed AddLineAction&lt;T&gt;
        /// and built lazily on the first point.
        /// </summary>
        private static GenericLineRenderer lineRenderer = null;

        private Vector3? firstPoint = null;
        private Vector3? lastPoint = null;
        private Vector3 cursorPoint;
        private Line line = null;

        public override string Text
        {
            get
            {
                return "New line (L)";
            }
        }

        public override bool UseButtonToggle { get { return true; } }

        public bool Started
        {
            get
            {
                // Pressing L while the button is toggled turns the toggle off and reports not
                // started for that frame.
                if (this.ButtonToggled && Input.GetKey(KeyCode.L))
                {
                    this.ButtonToggled = false;
                    return false;
                }

                return Input.GetKey(KeyCode.L) || this.ButtonToggled;
            }
        }

        protected override bool MustExecute
        {
            get
            {
                // This getter has side effects. While started, it updates the cursor point and
                // redraws the preview every frame. Once stopped, it finishes the line in progress.
                if (this.Started)
                {
                    Vector3 result;
                    if (CoordinateGeometry.ScreenToModel(Input.mousePosition, true, out result))
                    {
                        this.cursorPoint = result;
                        this.ShowLine();
                    }

                    return Input1 != null && Input2.HasValue;
                }
                else if (this.firstPoint.HasValue && line != null)
                {
                    SaveAndReset();
                }

                return false;
            }
        }        

        protected override void Execute()
        {
            var p = Input2.Value;
            if (this.firstPoint == null)
            {
                // Starts a new line. The preview first appears on the next MustExecute call, which
                // draws it through ShowLine.
                this.firstPoint = this.lastPoint = p;
                // GenericLineRenderer is a Monobehaviour, So it is not instantiated but must be built via BuildLineRenderer. 
                if(lineRenderer == null) lineRenderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer("ObjectDigitiser", ObjectDigitiser.Instance.LineMaterial);                

                this.line = new Line(new Vector3[] { this.firstPoint.Value });
            }
            else
            {
                this.lastPoint = p;

                this.line.AddPoint(p);
                this.ShowLine();
            }
        }

        protected abstract void AddLine(T obj, Line line);

        private void ShowLine(bool on = true)
        {
            if (line != null)
            {
                // The cursor point is appended only for drawing. It is removed again after the
                // preview is added, so the Line keeps only placed points.
                bool useCursorPoint = on && (this.cursorPoint - this.lastPoint.Value).magnitude > kMinDistanceToCursor;
                if (useCursorPoint) line.AddPoint(cursorPoint);
                var smoothLine = this.line.CreateSmoothLine();

                // lineRenderer.AddLine throws an exception if you're adding the same line id again.
                if (lineRenderer.ItemExists(smoothLine.Uid))
                {
                    lineRenderer.RemoveItem(smoothLine.Uid, true);
                }

                // With on false, the old preview item is only removed and nothing is redrawn.
                if (on)
                {
                    lineRenderer.AddLine(smoothLine.Uid, smoothLine.Points, Color.red, CurrentApplicationInfo.GetSettings().lineWidth);
                    if (useCursorPoint) line.DeletePointAtPosition(line.Points.Length - 1);
                }     
            }
        }

        /// <summary>
        /// Clearing firstPoint lets the next click start a new line. A line with fewer than two
        /// points is dropped without calling AddLine.
        /// </summary>
        private void SaveAndReset()
        {
            this.firstPoint = null;

            if (line != null)
            {
                if (line.Points.Length >= 2)
                {
                    this.AddLine(this.Input1, this.line);
                }

                this.ShowLine(false);
                this.line = null;
            }
        }
    }
}
