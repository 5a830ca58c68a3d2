/*
 * Provides the shared typed base for object editors. It tracks the current edit mode and the
 * object that mode is bound to. StartEdit picks a mode, clicks and updates are forwarded to it,
 * and EndEdit ends it with a save flag. Subclasses supply the items, the new-object test, the
 * default modes, and creation and deletion. The AnyObjectEditor overrides cast IEditableObject to
 * EO and call the typed methods, and Validate requires a name that is non-empty and unique among
 * Items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
	public abstract class BaseObjectEditor<EO>: AnyObjectEditor, IObjectEditor<EO>,
		IEditorModeActions where EO: IEditableObject
	{
		public abstract IEnumerable<EO> Items { get; }
		public abstract bool IsNew(EO selectedObject);

		/// <summary>
		/// Feet per meter, e.g. 100 m gives about 328.08 ft.
		/// </summary>
		public double kFeetInMeter = 3.28083990;

		protected BaseObjectEditor()
		{
		}

		#region Data fields

		/// <summary>
		/// Labels used as keys into DataFields; subclasses read and write form fields through them.
		/// </summary>
		public const string kName = "Name";
		public const string kImportance = "Importance";
		public const string kType = "Type";
		public const string kCaption = "Caption";
		public const string kHole = "Hole";
		public const string kLevel = "Level";
		public const string kAltitudeFeet = "Altitude (feet)";
		public const string kAltitudeMeters = "Altitude (meter)";
		public const string kDirectional = "Directional";
		public const string kShortDescription = "Short description";
		public const string kDescription = "Description";
		public const string kDirections = "Directions";
		public const string kGrade = "Grade";
		public const string kGradeHike = "Hike grade";
		public const string kTrackCharacter = "Track character";
		public const string kPublicTransport = "Public transport";
		public const string kTerrain = "Terrain";
		public const string kNearestTown = "Nearest town";
		public const string kSeasonalVariations = "Seasonal variations";
		public const string kEquipment = "Equipment";
		public const string kEquipmentSeparator = ",";
		public const string kLocalGrade = "Local grade";
		public const string kTimeRequired = "Time required";
		public const string kClimbType = "Climb type";
		public const string kAspect = "Aspect";
		public const string kAccess = "Access";
		#endregion

		#region OnModes

		private static readonly IEnumerable<EditorMode> kEmptyModes = new EditorMode[0];
		public virtual IEnumerable<EditorMode> Modes { get { return kEmptyModes; } }
		public virtual EditorMode DefaultMode { get { return null; } }
		public virtual EditorMode DefaultNewMode { get { return null; } }
		public EditorMode Mode { get; private set; }
		/// <summary>
		/// The object the current mode was started on; it is replaced only when a non-null mode
		/// starts.
		/// </summary>
		private EO modeObject;

		public List<IEditorAction> Actions { get { return this.Mode as IEditorModeActions != null ?
				(this.Mode as IEditorModeActions).Actions : null; } }

		public void SetMode(EditorMode mode, EO selectedObject = default(EO), bool saveOlderChanges = false)
		{
			// The mode restarts only when the mode or the object changes. The old mode is ended on
			// its own object with saveOlderChanges before the new one starts, and the same pair
			// again does nothing.
			if (this.Mode != mode || !Eq(modeObject, selectedObject))
			{
				if (this.Mode != null)
					this.Mode.OnEndEdit(modeObject, saveOlderChanges);
				this.Mode = mode;
				if (this.Mode != null)
				{
					modeObject = selectedObject;
					this.Mode.OnStartEdit(modeObject);
				}
			}
		}

		public virtual void Click(EO selectedObject, Vector3 groundPosition, bool sameObjectSelected)
		{
			// If the clicked object differs from the bound one, the current mode is ended on the
			// old object without saving and started on the new one. A mode must already be set,
			// e.g. by StartEdit.
			this.SetMode(this.Mode, selectedObject);
			this.Mode.OnClick(selectedObject, groundPosition, sameObjectSelected);
		}

		public void Update(EO selectedObject)
		{
			this.SetMode(this.Mode, selectedObject);
			this.Mode.OnUpdate(selectedObject);
		}

		public virtual ObjectData.DataFields StartEdit(EO selectedObject)
		{
			// New objects use DefaultNewMode, falling back to DefaultMode when that is null.
			if (this.IsNew(selectedObject))
				this.SetMode(this.DefaultNewMode ?? this.DefaultMode, selectedObject);
			else
				this.SetMode(this.DefaultMode, selectedObject);

			// Subclasses supply the form fields.
			return null;
		}

		public virtual void EndEdit(EO selectedObject, ObjectData.DataFields data = null)
		{
			// Ends the current mode with no replacement; changes are saved only when form data is
			// given.
			this.SetMode(null, default(EO), data != null);
		}
			
		public virtual void Delete(EO selectedObject)
		{
			throw new NotImplementedException("Delete is not supported for type: " + this.TypeName);
		}

		public virtual EO New()
		{
			throw new NotImplementedException();
		}

		public void UntoggleActions(EO selectedObject)
		{
			var actions = this.Actions;
			if (actions != null)
			{
				// Only toggle-style actions are switched off. The update afterwards lets the mode
				// react within the same call, e.g. by finishing a line being drawn.
				foreach (var action in actions)
					if (action.UseButtonToggle && action.ButtonToggled)
						action.ButtonToggled = false;
				
				this.Mode.OnUpdate(selectedObject);
			}
		}

		public virtual EditorValidation Validate(EO selectedObject, ObjectData.DataFields dataFields)
		{
			UntoggleActions(selectedObject);
			string name = dataFields.GetValue<string>(kName);
			// An empty name is rejected first. Then any other item (compared with Eq) with exactly
			// the same name is rejected, and case matters, e.g. "A" and "a" both pass.
			if (string.IsNullOrEmpty(name))
				return new EditorValidation("Epmty name", "Enter object name");
			else if (this.Items.Any(i => !Eq(i, selectedObject) && i.GetName() == name))
				return new EditorValidation("Duplicate name", "Enter unique name");
			else
				return EditorValidation.Valid;
		}

		public bool Eq(EO x, EO y)
		{
			// Uses the default equality comparer, so two default values such as nulls count as
			// equal.
			return EqualityComparer<EO>.Default.Equals(x, y);
		}

		#endregion

		#region AnyObjectEditor

		public override IEnumerable<IEditableObject> Objects { get { return this.Items.Cast<IEditableObject>(); } }

		public override List<IEditorAction> EditorActions { get { return Actions; } }

		public override bool PassAllClicks
		{
			// False when no mode is active.
			get { return this.Mode != null ? this.Mode.PassAllClicks : false;}
		}

		public override void OnClick(IEditableObject selectedObject, Vector3 groundPosition, bool sameObjectSelected)
		{
			this.Click((EO)selectedObject, groundPosition, sameObjectSelected);
		}

		public override void OnUpdate(IEditableObject selectedObject)
		{
			this.Update((EO)selectedObject);
		}

		public override void OnDelete(IEditableObject selectedObject)
		{
			this.Delete((EO)selectedObject);
		}

		public override IEditableObject OnNew()
		{
			// DisableNew is checked before New is called.
			if (this.DisableNew)
				throw new Exception("New object creation is disabled");
			return this.New();
		}

		public override ObjectData.DataFields OnStartEdit(IEditableObject selectedObject)
		{
			return this.StartEdit((EO)selectedObject);
		}

		public override void OnEndEdit(IEditableObject selectedObject, ObjectData.DataFields data = null)
		{
			this.EndEdit((EO)selectedObject, data);
		}

		public override EditorValidation OnValidate(IEditableObject selectedObject, ObjectData.DataFields dataFields)
		{
			return this.Validate((EO)selectedObject, dataFields);
		}

		public override bool IsNewObject(IEditableObject selectedObject)
		{
			return IsNew((EO)selectedObject);
		}

		#endregion
	}

	/// <summary>
	/// Result of a validation: Valid carries no title or message, while an error carries both.
	/// </summary>
	public class EditorValidation: EventArgs
	{
		private EditorValidation()
		{
		}

		public EditorValidation(string title, string errorMessage)
		{
			Title = title;
			ErrorMessage = errorMessage;
		}

		public static readonly EditorValidation Valid = new EditorValidation();
		
		public string Title { get; set; }
		public string ErrorMessage { get; set; }

		/// <summary>
		/// True only when both strings are null, as for Valid; HouseObjectEditor instead compares
		/// by reference with Valid.
		/// </summary>
		public bool IsValid { get { return this.Title == null && this.ErrorMessage == null; } }

		public override string ToString()
		{
			return this.Title + " " + this.ErrorMessage;
		}
	}
}
