/*
 * Shows a map label's text as a screen-space UI element placed over a 3D model point, and hides it
 * when labels are off, out of range, off screen, occluded or outside the screen box. LoadLabel
 * must run first: it binds the content and game object, builds the caption, copies it into two
 * background labels, sets draw depth from the model z and draws once. Later DrawLabel calls and
 * the Location setter project the point again. Each draw that succeeds stores a screen rectangle
 * that IsWithinDistance uses for picking. The highlight colour also serves as the selection state.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
	public class LabelManagedObject : IEditableObject, IHasLocation, IHasContent<MapLabel>
	{
		/// <summary>
		/// Screen rectangle in coordinates centred on the middle of the screen. It is set only by a
		/// DrawLabel call that passes every check and keeps its last value when the label is
		/// hidden. It stays null until the first such draw.
		/// </summary>
		public BoundingBox2D BoundingBox;

		public bool UseOutline = true;

		/// <summary>
		/// The outline is applied only when the display DPI is strictly above this value and
		/// UseOutline is true.
		/// </summary>
		public float OutlineDpiThreshold = 140f;

        private GameObject goLabel1;

        private UILabel uiLabel1;

		private const float kLineSpacing = 1.8f;

		private const float kVerticalOffset = 22f;

		/// <summary>
		/// Both spacing values start at their constants and are multiplied by the display scale
		/// factor in Initialise.
		/// </summary>
		private float lineSpacing = kLineSpacing;

		private float verticalOffset = kVerticalOffset;

		private Vector3 modelPosition;

		/// <summary>
		/// Shared by all labels and rebuilt from the current screen size on every LoadLabel, so a
		/// resize takes effect on the next load.
		/// </summary>
		private static BoundingBox2D s_screenBox;

        public MapLabel Content { get; set; }

        /// <summary>
        /// Reads and writes the active state of goLabel1, so it needs LoadLabel to have set that
        /// object first.
        /// </summary>
        public bool Visible
        {
            get
            {
                return this.goLabel1.activeSelf;
            }
            set
            {
                if (this.goLabel1.activeSelf != value)
                {
                    goLabel1.SetActive(value);
                }
            }
        }

        public Vector3 Location
        {
            get
            {
                return this.modelPosition;
            }
            // Moving the label also updates the content's world location and redraws with labels
            // forced on, whatever the user setting is.
            set
            {
                this.modelPosition = value;
                this.Content.WorldLocation = CoordinateGeometry.ModelToWorld(this.modelPosition);
                this.DrawLabel(true);
            }
        }

        public LabelManagedObject()
        {

        }

        /// <summary>
        /// Reruns the whole of LoadLabel with the current content and object, which rebuilds the
        /// text, depth and position.
        /// </summary>
        public void RefreshTexts()
        {
            this.LoadLabel(this.Content, this.goLabel1);
        }

        public void LoadLabel(MapLabel label, GameObject goLab1)
        {
            this.Content = label;
            this.goLabel1 = goLab1;
            string text = label.Caption;
            if (!string.IsNullOrEmpty(label.Caption2))
            {
                // Example: Caption "Peak", Caption2 "North" and altitude 2500 give
                // "Peak\nNorth\n2500" followed by the unit suffix.
                text = text + "\n" + label.Caption2;
            }
            // An altitude of exactly 0 leaves out the elevation line entirely.
            if (label.AltitudeMeters != 0)
            {
                // The newline is added only after existing text, so a label with only an altitude
                // has no blank first line.
                if (!string.IsNullOrEmpty(text))
                {
                    text += "\n";
                }
                string elevationLabel = label.AltitudeMeters.ToString();

                // Any unit mode other than metric shows feet.
                if (UnitConverter.CurrentUnits != UnitConverter.Type.Metric)
                {
                    elevationLabel = label.AltitudeFeet.ToString();
                }

                text = text + elevationLabel + UnitConverter.UnitsToString(UnitConverter.LengthUnits.m_ft, false);
            }
            MapLabelController labelController = goLabel1.GetComponent<MapLabelController>();
            this.uiLabel1 = labelController.labelFG;
            this.uiLabel1.text = text;

			UILabel labelBG1 = labelController.labelBG1;
			// The same text goes into both background labels so they draw behind the foreground
			// text.
			string foregroundText = labelController.labelFG.text;

			labelController.labelBG2.text = foregroundText;
			labelBG1.text = foregroundText;

			DisplayManager displayManager = Terrascope.Instance.GetComponent<DisplayManager>();
			if (displayManager != null && (double)displayManager.Dpi > (double)this.OutlineDpiThreshold && this.UseOutline)
			{
				this.uiLabel1.effectStyle = UILabel.Effect.Outline;
			}
            // The screen box must be current before DrawLabel calls IsInView.
            SetScreenBoundingBox();
            this.modelPosition = label.WorldLocation.GetPosition();
            // Initialise sets the font on uiLabel1, so it has to follow the assignment above.
            this.Initialise();
            // This computes floor(|1000 + z/10|) + 3. For z = 500: 1000 + 50 = 1050, giving 1053.
            // For z = -20000: |1000 - 2000| = 1000, giving 1003.
            this.uiLabel1.depth = Mathf.FloorToInt(Mathf.Abs(1000f - -this.modelPosition.z / 10f)) + 3;

            // The background labels take depth -1 and -2 relative to the foreground, which keeps
            // them underneath it.
            labelController.labelBG2.depth = this.uiLabel1.depth - 1;
			labelController.labelBG1.depth = this.uiLabel1.depth - 2;
			this.DrawLabel(UserSettings.GetLabelsEnabled());
            // This forces the label active whatever DrawLabel decided, until the next DrawLabel
            // call checks again.
            this.Visible = true;
        }

        /// <summary>
        /// Destroys the label's game object. Visible and the other members that use it cannot be
        /// used afterwards.
        /// </summary>
        public void Unload()
        {
            UnityEngine.Object.Destroy(this.goLabel1);
        }

        public void Initialise()
        {
            this.lineSpacing = kLineSpacing * Terrascope.Instance.DisplayManager.ScaleFactor;
            this.verticalOffset = kVerticalOffset * Terrascope.Instance.DisplayManager.ScaleFactor;
            this.uiLabel1.font = Terrascope.Instance.DisplayManager.TextMedium;
        }

        static public readonly Color kColor = Color.white;

        static public readonly Color kHighlightColor = Color.yellow;

        /// <summary>
        /// The label shows only if every check passes; otherwise it is hidden and BoundingBox keeps
        /// its old value. Screen points are moved to centre-origin coordinates: on a 1920x1080
        /// screen, pixel (960,540) becomes (0,0).
        /// </summary>
        public void DrawLabel(bool labelsEnabled)
        {
            bool flag = false;
            if (labelsEnabled && this.IsWithinRange() && UtilityMethods.IsOnScreen(Camera.main, this.modelPosition) && UtilityMethods.IsPointVisible(this.modelPosition))
            {
                Vector3 vector = Camera.main.WorldToScreenPoint(this.modelPosition);
                Vector3 labelPosition = new Vector3(vector.x - (float)Screen.width / 2f, vector.y - (float)Screen.height / 2f, 1f);
                if (this.IsInView(labelPosition))
                {
                    flag = true;

                    // The upward offset is added after the in-view test, so a point near the top
                    // edge can push the label partly off screen.
                    labelPosition.y += this.verticalOffset;
                    this.PositionLabel(this.goLabel1, this.uiLabel1, labelPosition);

                    this.SetLabelBoundingBox(labelPosition);
                }
            }
            this.Visible = flag;
        }

        private void PositionLabel(GameObject goLab, UILabel uiLab, Vector3 labelPosition)
        {
            goLab.transform.localPosition = labelPosition;
            goLab.transform.localScale = new Vector3(1f, 1f, 1f);
            // The scale is set to 1 and then to the platform label scale, with z kept at 1.
            goLab.transform.localScale = new Vector3(PlatformSettings.instance.MapLabelScale,PlatformSettings.instance.MapLabelScale, 1f);
        }

        private bool IsInView(Vector3 labelPosition)
        {
            return s_screenBox.IsInBox(labelPosition, 0f);
        }

        private bool IsWithinRange()
        {
            // A label highlighted during digitiser editing counts as in range at any distance.
            if (this.IsSelectedInDigitiser)
            {
                return true;
            }

            // Squared lengths are compared so no square root is needed. With a threshold of 100
            // and a distance of 99.9: 9980 < 10000, which is true.
            return (this.modelPosition -  Camera.main.transform.position).sqrMagnitude < this.Content.ThresholdDistance * this.Content.ThresholdDistance;
        }

        private void SetLabelBoundingBox(Vector3 labelPosition)
        {
            // The size is the widget's pixel size times the label's own local scale. The box is
            // centred on the offset label position.
            Vector2 size = new Vector2((float)this.uiLabel1.width * this.uiLabel1.transform.localScale.x, (float)this.uiLabel1.height * this.uiLabel1.transform.localScale.y);
            float minX = labelPosition.x - size.x / 2f;
            float maxX = labelPosition.x + size.x / 2f;
            float minY = labelPosition.y - size.y / 2f;
            float maxY = labelPosition.y + size.y / 2f;
            Vector2[] screenPositions = new Vector2[]
            {
                new Vector2(minX, minY),
                new Vector2(maxX, maxY)
            };
            this.BoundingBox = new BoundingBox2D(screenPositions);
        }

        private static void SetScreenBoundingBox()
        {
           Vector2[] positions = new Vector2[]
           {
               new Vector2(-((float)Screen.width / 2f), -((float)Screen.height / 2f)),
               new Vector2((float)Screen.width / 2f, (float)Screen.height / 2f)
           };
            s_screenBox = new BoundingBox2D(positions);
        }

        public string GetName()
        {
            return this.Content.Name;
        }

        /// <summary>
        /// Used for picking. The stored box is shifted from centre-origin to pixel coordinates by
        /// adding half the screen size. The target's per-axis gap outside the box is measured, and
        /// the larger gap is divided by the on-screen size of one world unit at the target.
        /// Example: box centre (960,540), extents (50,10), target at (1020,540), 5 pixels per unit:
        /// dx = 10, dy = 0, distance = 2.
        /// </summary>
        public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float distance)
        {
            if ((!this.Visible) || (this.BoundingBox == null))
            {
                distance = float.MaxValue;
                return false;
            }
            Camera main = Camera.main;
            Bounds boundsWorld = new Bounds(this.BoundingBox.CornerBottomLeft, Vector3.zero);
            boundsWorld.Encapsulate(this.BoundingBox.CornerTopRight);
            boundsWorld.center += new Vector3((float)Screen.width, (float)Screen.height, 0f) / 2f;
            Vector3 screenPoint = main.WorldToScreenPoint(target);
            float dx = LabelManagedObject.BoxDistance(screenPoint.x, boundsWorld.center.x, boundsWorld.extents.x);
            float dy = LabelManagedObject.BoxDistance(screenPoint.y, boundsWorld.center.y, boundsWorld.extents.y);
            float screenDistance = Mathf.Max(dx, dy);
            if (screenDistance < 0f)
            {
                distance = 0f;
                return true;
            }
            float screenUnit = Line.WorldThresholdToScreenThreshold(target, screenPoint, 1f);
            distance = screenDistance / screenUnit;
            return distance < thresholdDistance;
        }

        /// <summary>
        /// Gives the distance outside the interval, or 0 inside it. Example: target 120, centre
        /// 100, extents 15 gives 20 - 15 = 5.
        /// </summary>
        private static float BoxDistance(float screenTarget, float boundsCenter, float boundsExtents)
        {
            float num = Mathf.Abs(screenTarget - boundsCenter);
            num = Mathf.Max(0f, num - boundsExtents);
            return num;
        }

        public bool IsSelectedInDigitiser
        {
            get
            {
                return ObjectDigitiser.IsEditing && this.IsHighlighted;
            }
        }

        /// <summary>
        /// Highlight state comes only from colour equality, so any code that sets the colour to
        /// yellow also marks the label highlighted.
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return this.uiLabel1.color == LabelManagedObject.kHighlightColor;
            }
        }

        public void Highlight(bool on)
        {
            this.uiLabel1.color = (on ? LabelManagedObject.kHighlightColor : LabelManagedObject.kColor);
        }
    }
}
