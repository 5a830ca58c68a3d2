using AssemblyCSharp;
using ObjectEditors.ObjectData;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class is the ancester class to all our object editors. A sub-editor differs from him in that she works on only one type of object,
/// hence its name.
/// 
/// The main action of this class is taking three major events that can happen on an editable attribute and relaying it to
/// the current object editor using virtual methods:
/// - Click occurs anywhere on the screen
/// - Modification to an object occurs
/// - Deletion of an object occurs
/// 
/// It also holds helpers shared by the sub-editors, such as the creation and detection of temporary points and lines.
/// </summary>
namespace ObjectEditors
{
    /// <summary>
    /// Sub-editors supply the object set, their actions, and the click, edit, validate and delete
    /// callbacks; this base only adds shared placeholder helpers.
    /// </summary>
    public abstract class AnyObjectEditor
    {
        public abstract IEnumerable<IEditableObject> Objects { get; }		
        public abstract List<IEditorAction> EditorActions { get; }
		public abstract bool PassAllClicks { get; }

        /////////////////
        // Actions

        /// <summary>
        /// Action on a click
        /// </summary>
        /// <param name="selectedObject">An object that is selected by the click. Null if no object is selected.</param>
        /// <param name="groundPosition">The position selected by the click.</param>
        /// <param name="sameObjectSelected">True if the previous click selected the same object.</param>
        public abstract void OnClick(IEditableObject selectedObject, Vector3 groundPosition, bool sameObjectSelected);
        /// <summary>
        /// Action on a frame update.
        /// </summary>
        /// <param name="selectedObject">The data corresponding to the selected object</param>
        public abstract void OnUpdate(IEditableObject selectedObject);
        /// <summary>
        /// Action on a deletion. Mandatory if the object editor displays the delete button.
        /// </summary>
        public abstract void OnDelete(IEditableObject selectedObject);
        /// <summary>
        /// Action on creation of a new object
        /// </summary>
        public abstract IEditableObject OnNew();
        /// <summary>
        /// Action when editing of an existing object (click on an existing object).
        /// </summary>
        /// <returns>Returns the data fields relative to the object so that the panel displays them.</returns>
        public abstract DataFields OnStartEdit(IEditableObject selectedObject);
        /// <summary>
        /// Action when a property has changed in the selected object. This callback is only invoked if all pre-conditions are met and
        /// the fields have successfully validated.
        /// </summary>
        public abstract void OnEndEdit(IEditableObject selectedObject, DataFields data = null);

        /// <summary>
        /// Action in the event of a validation, before the actual new data is applied to the edited object. Can be useful if for example
        /// the validation involves adjusting other objects not sent to Modify on the OnEndEdit event.
        /// </summary>
        public abstract EditorValidation OnValidate(IEditableObject selectedObject, DataFields dataFields);

        /// <summary>
        /// Action invoked whenever an object is being edited to determine if it has been created through the New button.
        /// </summary>
        public abstract bool IsNewObject(IEditableObject selectedObject);

        /////////////////////
        // Helpers for editors
        #region

        private const float kThresholdY = 0.1f;
        private const float kTemporaryY = -1000f;
        private const float kThresholdAltitude = 1f;

        // P O I N T S
        public static Vector3 CreateTemporaryPoint()
        {
            return new Vector3(1000f, kTemporaryY, 10000f);
        }
        public static bool IsTemporaryPoint(Vector3 point)
        {
            // Points count as temporary by height alone: any y within 0.1 of -1000, so from
            // -1000.1 to -999.9. X and Z are ignored.
            return point.y >= kTemporaryY - kThresholdY && point.y <= kTemporaryY + kThresholdY;
        }
        /// <summary>
        /// Built once when the class is first used, so every altitude check compares against the
        /// same converted value.
        /// </summary>
        private static readonly WorldPoint kTemporaryWorldPoint = CreateTemporaryWorldPoint();
        public static WorldPoint CreateTemporaryWorldPoint()
        {
            return CoordinateGeometry.ModelToWorld(CreateTemporaryPoint());
        }
        public static bool IsTemporaryWorldPoint(WorldPoint worldPoint)
        {
            // Null is never temporary. The reference altitude is converted once from the
            // model-space point, and a 1-unit band is allowed on either side of it.
            return worldPoint == null ? false :worldPoint.Altitude >= kTemporaryWorldPoint.Altitude - kThresholdAltitude && worldPoint.Altitude <= kTemporaryWorldPoint.Altitude + kThresholdAltitude;
        }

        // L I N E S
        public static Line CreateTemporaryLine()
        {
            // Both points sit at the temporary height, so the line stays detectable whichever end
            // is read.
            return new Line(new Vector3[] { CreateTemporaryPoint(), new Vector3(1000f, kTemporaryY, 100f) });
        }
        public static bool IsTemporaryLine(Line line)
        {
            // Only the first point is tested, so a line whose other points were moved still counts
            // as temporary until its first point is. An empty line is never temporary.
            return line.Points.Length > 0 && IsTemporaryPoint(line.Points[0]);
        }
        public static Line CreateTemporaryZoneLine()
        {
            // Three points that begin and end on the same temporary point, giving a closed shape
            // that still passes the first-point test.
            return new Line(new Vector3[] { CreateTemporaryPoint(), new Vector3(1000f, kTemporaryY, 100f), CreateTemporaryPoint() });
        }
        public static bool IsTemporaryZoneLine(Line line)
        {
            return line.Points.Length > 0 && IsTemporaryPoint(line.Points[0]);
        }

		// OBJECTS
		public string TypeName {
			get;
            set;
		}
        public bool DisableNew {
            get;
            set;
        }
		/// <summary>
		/// By default no object counts as temporary; editors that use placeholders override this.
		/// </summary>
		public virtual bool IsTemporary (IEditableObject obj) {
			return false;
		}

        #endregion
    }
}
