/*
 * Defines the edit modes that an object editor switches between. An untyped base is called with
 * IEditableObject, and a typed layer casts to EO and forwards the call. Click and update events
 * reach a mode only if it also implements IEditorModeClick<EO> or IEditorModeUpdate<EO>; otherwise
 * they are ignored.
 */
using AssemblyCSharp;
using UnityEngine;
using ObjectEditors;

namespace ObjectEditors
{
	public abstract class EditorMode
	{
		public abstract void OnStartEdit(IEditableObject selectedObject);
		public abstract void OnEndEdit(IEditableObject selectedObject, bool saveChanges);
		public abstract void OnClick(IEditableObject selectedObject, Vector3 groundPosition, bool sameObjectSelected);
		public abstract void OnUpdate(IEditableObject selectedObject);

		protected EditorMode() {}

		/// <summary>
		/// Set by subclasses, e.g. by the drag modes while a line is being drawn.
		/// </summary>
		public bool PassAllClicks { get; protected set; }
	}

	public abstract class EditorMode<EO>: EditorMode where EO: IEditableObject
	{
		public abstract void StartEdit(EO selectedObject);
		public abstract void EndEdit(EO selectedObject, bool saveChanges);
		protected EditorMode() {}

		/// <summary>
		/// The cast throws InvalidCastException if a non-null object is not an EO.
		/// </summary>
		public override void OnStartEdit(IEditableObject selectedObject) { this.StartEdit((EO)selectedObject); }
		public override void OnEndEdit(IEditableObject selectedObject, bool saveChanges)
		{
			this.EndEdit((EO)selectedObject, saveChanges);
		}
		public override void OnClick(IEditableObject selectedObject, Vector3 groundPosition, bool sameObjectSelected)
		{
			if (this is IEditorModeClick<EO>)
				(this as IEditorModeClick<EO>).Click((EO)selectedObject, groundPosition, sameObjectSelected);
		}
		public override void OnUpdate(IEditableObject selectedObject)
		{
			if (this is IEditorModeUpdate<EO>)
				(this as IEditorModeUpdate<EO>).Update((EO)selectedObject);
		}
	}
}
