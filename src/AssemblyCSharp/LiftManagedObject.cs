/*
 * Wraps one lift route for display and editing. LoadLift takes a rendered line and an editable
 * digitised line from model data. Point-marker edits change the digitised line, and UpdateLine
 * rebuilds the rendered line over the terrain surface from it. Setting Enabled is the one path
 * that redraws: it removes any renderer item with the line's Uid, re-adds it in skin colours when
 * enabled, and shows or hides live status through the injected delegates. LoadLift must run before
 * the other members, because the renderer, the content and both lines are assigned there.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace AssemblyCSharp
{
    public class LiftManagedObject : ISelectableObject, IHasPointMarkers, IEditableObject, IHasContent<LiftContent>, IHasPointMarkersReadOnly
    {
        /// <summary>
        /// Assigned only in LoadLift. Enabled, Highlight and UpdateLine use it without a null
        /// check, so they need LoadLift to have run first.
        /// </summary>
        private RoadLineRenderer lineRenderer;

        /// <summary>
        /// Optional callbacks injected by the owner. When a delegate is null, the matching
        /// live-status call is skipped.
        /// </summary>
        private LiveStatusUtils.ShowLiveStatusDelegate onShowLiveStatusDelegate;
        private LiveStatusUtils.HideLiveStatusDelegate onHideLiveStatusDelegate;

        private LiftContent content;
        /// <summary>
        /// line is the terrain-following line that gets drawn and hit-tested. digitisedLine holds
        /// the edited points that line is rebuilt from.
        /// </summary>
        private Line line;
        private Line digitisedLine;
        private bool enabled;
        private bool isHighlighted;
        private Color normalColour;
        /// <summary>
        /// Written through a ref by SelectableObjectHelper during IsWithinDistance and read back
        /// through Distance.
        /// </summary>
        private float distance;
        private bool showPointMarkers;

        public LiftManagedObject()
        { }

        public LiveStatusUtils.ShowLiveStatusDelegate OnShowLiveStatusDelegate
        {
            set { this.onShowLiveStatusDelegate = value; }
        }

        public LiveStatusUtils.HideLiveStatusDelegate OnHideLiveStatusDelegate
        {
            set { this.onHideLiveStatusDelegate = value; }
        }

        public LiftContent Content { get { return this.content; } }
        public Line Line { get { return this.line; } }
        public Line DigitisedLine { get { return this.digitisedLine; } }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                this.enabled = value;

                // Removing first keeps a single renderer item per Uid, so setting Enabled to true
                // again works as a full redraw.
                if (this.lineRenderer.ItemExists(this.line.Uid))
                {
                    this.lineRenderer.RemoveItem(this.line.Uid, showNonExistWarning: true);
                }

                // A line that an object editor treats as temporary is not drawn. Live status below
                // still follows the enabled flag either way.
                if (this.enabled && !ObjectEditors.AnyObjectEditor.IsTemporaryLine(this.digitisedLine))
                {
                    // The line width and the cap width from the skin are scaled by the same
                    // constant before they reach the renderer.
                    PathColorsConfig.Line lineConfig = CurrentApplicationInfo.GetAppSkin().Lift;
                    this.lineRenderer.AddLine(
                        this.line.Uid,
                        this.line.Points,
                        this.GetColour(),
                        lineConfig.borderColor,
                        lineConfig.fadeStart,
                        lineConfig.fadeEnd,
                        lineConfig.lineWidth * 0.0005809091f,
                        lineConfig.lineTexture,
                        lineConfig.lineCap.width * 0.0005809091f,
                        lineConfig.lineCap.texture
                    );
                }

                if (this.enabled)
                {
                    // Live status is shown only for content with a non-empty Id. The same
                    // condition guards hiding it.
                    if ((this.onShowLiveStatusDelegate != null) && (!string.IsNullOrEmpty(this.Content.Id)))
                        this.onShowLiveStatusDelegate(this.Content.Id, this.Line);
                }
                else
                {
                    if ((this.onHideLiveStatusDelegate != null) && (!string.IsNullOrEmpty(this.Content.Id)))
                        this.onHideLiveStatusDelegate(this.Content.Id);
                }
            }
        }

        public bool IsHighlighted { get { return this.isHighlighted; } }

        /// <summary>
        /// Re-sends live status for an enabled lift, for example after the status data changed.
        /// Nothing is sent while the lift is disabled.
        /// </summary>
        public void RefreshLiveStatusInfo()
        {
            if (this.Enabled)
            {
                if (this.onShowLiveStatusDelegate != null)
                    this.onShowLiveStatusDelegate(this.Content.Id, this.Line);
            }
        }

        #region Display fields

        /// <summary>
        /// Formats the rendered line's length in km or miles with one decimal, with the unit
        /// appended and without localisation.
        /// </summary>
        public string Display_Length
        {
            get
            {
                return UnitConverter.ConvertToString(this.Line.Length, UnitConverter.LengthUnits.km_mi, "0.0", appendUnit: true, localize: false);
            }
        }

        /// <summary>
        /// Puts the difference first, then the range. For example, start 1200 and end 1500 give 300
        /// with its unit, then 1200 without a unit and 1500 with one.
        /// </summary>
        public string Display_Vertical
        {
            get
            {
                return string.Format("{0} ({1} - {2})",
                    UnitConverter.ConvertToString(this.EndAltitude - this.StartAltitude, appendUnit: true, localize: false),
                    UnitConverter.ConvertToString(this.StartAltitude, appendUnit: false, localize: false),
                    UnitConverter.ConvertToString(this.EndAltitude, appendUnit: true, localize: false));
            }
        }

        /// <summary>
        /// Uses the same three values as Display_Vertical, but with the range first and the
        /// difference in parentheses.
        /// </summary>
        public string Display_Vertical2
        {
            get
            {
                return string.Format("{0} - {1} ({2})",
                    UnitConverter.ConvertToString(this.StartAltitude, appendUnit: false, localize: false),
                    UnitConverter.ConvertToString(this.EndAltitude, appendUnit: true, localize: false),
                    UnitConverter.ConvertToString(this.EndAltitude - this.StartAltitude, appendUnit: true, localize: false));
            }
        }

        public string Display_Capacity
        {
            get
            {
                // Uses the singular label only when the capacity is exactly 1. Zero and larger
                // values take the plural.
                return string.Format("{0} {1}", this.content.Capacity, ((this.content.Capacity == 1) ? LocalizationUtils.LabelPerson : LocalizationUtils.LabelPeople));
            }
        }

        public string Display_Uplift
        {
            get
            {
                return LocalizationUtils.Units_PerHour(this.content.UpliftCapacity);
            }
        }

        #endregion

        #region IHasPointMarkers

        /// <summary>
        /// Altitudes are the y values of the first and last rendered points, so the line needs at
        /// least one point.
        /// </summary>
        public float StartAltitude { get { return this.Line.Points[0].y; } }
        public float EndAltitude { get { return this.Line.Points[this.Line.Points.Length - 1].y; } }

        public float Distance { get { return this.distance; } }

        public bool PointMarkersOn { get { return this.showPointMarkers; } }

        public IEnumerable<Line> Lines
        {
            // Only the digitised line is offered for point markers, so marker edits never act on
            // the interpolated line directly.
            get { return new List<Line> { this.DigitisedLine }; }
        }

        public void ShowPointMarkers(bool on)
        {
            this.showPointMarkers = on;

            // Markers are cleared before being shown, so turning them on twice does not duplicate
            // them.
            this.digitisedLine.ClearPointMarkers();

            if (on)
            {
                this.digitisedLine.ShowPointMarkers(null, null, this);
            }
        }

        public bool GetNearestPointMarker(Vector3 groundTarget, out float distance, float threshold, out LinePointMarker linePointMarker)
        {
            int dummyPointIndex = 0;
            return this.digitisedLine.GetNearestPointMarker(groundTarget, threshold, out distance, out dummyPointIndex, out linePointMarker);
        }

        /// <summary>
        /// Move a selected point marker
        /// </summary>
        /// <param name="pointMarker">point marker to move</param>
        /// <param name="updateLine">update the line after the point has been moved (refresh contours, etc.)</param>
        public void MovePointMarker(LinePointMarker pointMarker, bool updateLine)
        {
            // With updateLine false, only the digitised point moves and the drawn line stays
            // unchanged until a later UpdateLine. This lets a drag postpone the terrain
            // interpolation.
            this.digitisedLine.MovePoint(pointMarker.PointIndex, pointMarker.Position);

            if (updateLine)
                this.UpdateLine();
        }

        public void DeletePointMarker(LinePointMarker pointMarker)
        {
            // The first and last points are never deleted, so the lift keeps both endpoints. The
            // highlight is reapplied whether or not anything was removed.
            if ((pointMarker.PointIndex != 0) && (pointMarker.PointIndex != (this.digitisedLine.Points.Length - 1)))
            {
                this.digitisedLine.DeletePointMarker(pointMarker);
                this.UpdateLine();
            }

            this.Highlight(true);
        }

        /// <summary>
        /// Each deletion runs its own UpdateLine, so deleting N markers re-interpolates and redraws
        /// N times.
        /// </summary>
        public void DeletePointMarkers(List<LinePointMarker> pointMarkers)
        {
            foreach (LinePointMarker pointMarker in pointMarkers)
            {
                this.DeletePointMarker(pointMarker);
            }
        }

        public void AddPointMarker(LinePointMarker pointMarker, Vector3 position)
        {
            // Inserts at the given marker's PointIndex. Markers are refreshed after UpdateLine so
            // they match the new point list.
            this.digitisedLine.AddPointMarker(pointMarker.PointIndex, position, this);
            this.UpdateLine();
            this.digitisedLine.RefreshPointMarkers();
        }

        public void AddPointMarker(Vector3 position, float threshold)
        {
            float minimumDistance;
            int nearestPointIndex;
            // A point is added only when the position lies within threshold of the digitised line.
            // The nearest point index reported by that check sets where it is inserted.
            if (this.digitisedLine.IsWithinDistance(position, threshold, out minimumDistance, out nearestPointIndex))
            {
                this.digitisedLine.AddPointMarker(nearestPointIndex, position, this);
                this.UpdateLine();
                this.digitisedLine.RefreshPointMarkers();
            }
        }

        /// <summary>
        /// The marker argument is not used; every marker on the digitised line is refreshed.
        /// </summary>
        public void RefreshPointMarkers(LinePointMarker pointMarker)
        {
            this.digitisedLine.RefreshPointMarkers();
        }

        #endregion

        #region Load, Enable, Update, Unload

        public void LoadLift(RoadLineRenderer renderer, ModelLineData modelLineData, LiftContent liftContent)
        {
            this.lineRenderer = renderer;
            this.content = liftContent; // stores the server content (= get server data)

            // Lines[0] becomes the rendered line, so modelLineData must hold at least one line. A
            // second line, when present, is taken as the digitised line; otherwise one is built
            // from the rendered points.
            this.line = modelLineData.Lines[0];

            if (modelLineData.Lines.Count > 1)
            {
                this.digitisedLine = modelLineData.Lines[1];
            }
            else
            {
                this.digitisedLine = new Line(this.line.Points);
            }
        }

        /// <summary>
        /// Recalculate line based on digitised line and update rendering
        /// </summary>
        public void UpdateLine()
        {
            // The Uid is carried over so that the Enabled setter replaces the existing renderer
            // item. Setting Enabled to true also redraws a lift that was disabled.
            this.line = Line.InterpolateLineOverTerrainSurface(this.line.Uid, this.digitisedLine.Points);
            this.Enabled = true;
        }

        public void UnloadLift()
        {
            // Clears the markers on both lines, then disables the lift, which removes the renderer
            // item and hides live status.
            this.line.ClearPointMarkers();
            this.digitisedLine.ClearPointMarkers();

            this.Enabled = false;
        }

        #endregion

        #region Snap Camera

        public void SnapToStandardView()
        {
            CameraController.instance.SnapToStandardView(this.Line);
        }

        #endregion

        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            // Builds five newline-terminated property lines: name, length, vertical, capacity and
            // uplift.
            sb.AppendLine(LocalizationUtils.PropName((string)this.content.Name));
            sb.AppendLine(LocalizationUtils.PropLength(this.Display_Length));
            sb.AppendLine(LocalizationUtils.PropVertical(this.Display_Vertical));
            sb.AppendLine(LocalizationUtils.PropCapacity(this.Display_Capacity));
            sb.AppendLine(LocalizationUtils.PropUplift(this.Display_Uplift));
            return sb.ToString();
        }

        #region ISelectableObject

        public bool IsWithinDistance(Vector3 target, float thresholdDistance, out float minimumDistance)
        {
            // The helper receives the enabled flag along with the rendered line and stores the
            // measured distance in the distance field.
            return SelectableObjectHelper.IsWithinDistance(this.enabled, this.line, ref this.distance, target, thresholdDistance, out minimumDistance);
        }

        public void Highlight(bool on)
        {
            Debug.Log("LiftManagedObject:" + (string)Content.Name + ",Highlight:" + on);
            
            this.isHighlighted = on;

            // Skips the recolour for a temporary editor line, which Enabled also leaves undrawn.
            if (!ObjectEditors.AnyObjectEditor.IsTemporaryLine(this.digitisedLine))
            {
                this.lineRenderer.UpdateLineColor(this.line.Uid, GetColour());
            }
        }

        public IPopUp GetPopUp()
        {
            Debug.Log("LIFT GET POPUP");

            // Returns the LiftManager's shared popup, re-initialised with this lift on every call.
            IPopUp ret = Terrascope.Instance.LiftManager.PopUp;

            ret.Init(this);

            return ret;
        }

        public string GetName()
        {
            return (string)this.content.Name;
        }

        /// <summary>
        /// Check whether all required properties have been specified
        /// </summary>
        /// <returns>true if the lift has no unspecified properties; false otherwise</returns>
        public bool IsDataValid(bool alsoCheckId = false)
        {
            Debug.LogError("This method is not implemented");
            return false;
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// The skin picks the lift colour from the highlight flag, so Highlight and Enabled draw in
        /// matching colours.
        /// </summary>
        private Color GetColour()
        {
            return CurrentApplicationInfo.GetAppSkin().GetLiftLineColour(isHighlighted);
        }

        #endregion
    }
}
