using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using AssemblyCSharp;
using ObjectEditors.ObjectData;

namespace ObjectEditors
{
    /// <summary>
    /// Object editor.
    /// Idea behind this class is to split editing object related users action (like edit cubic bezier or edit line contour)
    /// into independent class which just doing the part of work. In other words it's editor mode.
    /// Object editor will do some common logic part (like consistence data) and encaplusating 
    /// logic in terms of concrete object edit methods.
    /// Each object should have own editor class (i.e PisteObjectEditor)
    /// </summary>
    public interface IEditorAction
    {
        /// <summary>
        /// Text shown associated with editor action
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Button used to toggle editor mode
        /// </summary>
        UIButton Button { get; set; }

        /// <summary>
        /// Does toggling trigger change editor mode
        /// </summary>
        bool UseButtonToggle { get; }

        /// <summary>
        /// Toggle state of button
        /// </summary>
        bool ButtonToggled { get; set; }
    }

    /// <summary>
    /// Base of IObjectEditor, so every object editor exposes an Actions list.
    /// </summary>
    public interface IEditorModeActions
    {
        List<IEditorAction> Actions { get; }
    }

    /// <summary>
    /// StartEdit returns the DataFields that Validate and EndEdit take back. Click and Update match
    /// IEditorModeClick and IEditorModeUpdate.
    /// </summary>
    public interface IObjectEditor<EO> : IEditorModeActions where EO : IEditableObject
    {
        /// <summary>
        /// The editor gets this name, used to show where in the UI
        /// </summary>
        string TypeName { get; set; }

        /// <summary>
        /// Items this editor handles
        /// </summary>
        IEnumerable<EO> Items { get; }

        /// <summary>
        /// Modes offered by this object editor
        /// </summary>
        /// <value>The modes.</value>
        IEnumerable<EditorMode> Modes { get; }

        /// <summary>
        ///  The default editor mode we want to revert to when entering edit mode
        /// </summary>
        EditorMode DefaultMode { get; }

        /// <summary>
        /// The default editor new mode
        /// </summary>
        /// <value>The default new mode.</value>
        EditorMode DefaultNewMode { get; }

        /// <summary>
        /// Current editor mode
        /// </summary>
        EditorMode Mode { get; }

        /// <summary>
        /// Sets the mode.
        /// </summary>
        /// <param name="mode">Mode.</param>
        /// <param name="selectedObject">Selected object.</param>
        /// <param name="saveOlderChanges">If set to <c>true</c> save older changes.</param>
        void SetMode(EditorMode mode, EO selectedObject, bool saveOlderChanges);

        /// <summary>
        /// Handle a click or deselect in editor context
        /// </summary>
        /// <param name="selectedObject">Selected object.</param>
        /// <param name="groundPosition">Position of click on terrain</param>
        /// <param name="sameObjectSelected">If set to <c>true</c> same object selected.</param>
        void Click(EO selectedObject, Vector3 groundPosition, bool sameObjectSelected);

        /// <summary>
        /// Creates and returns data fields for editing
        /// </summary>
        /// <returns>Object data fields, see DataFields class</returns> 
        /// <param name="selectedObject">Selected object to edit</param>
        DataFields StartEdit(EO selectedObject);

        /// <summary>
        /// Ends the editing session of selectedObject, passing in edited data changes (if any)
        /// </summary>
        /// <param name="selectedObject">Selected object.</param>
        /// <param name="data">Object data</param> 
        void EndEdit(EO selectedObject, DataFields data = null);

        /// <summary>
        /// Deletes selected object
        /// </summary>
        /// <param name="selectedObject">Selected object.</param>
        void Delete(EO selectedObject);

        /// <summary>
        /// Determines whether this selected object is new (created).
        /// </summary>
        /// <returns><c>true</c> if this instance is new the specified selectedObject isNew; otherwise, <c>false</c>.</returns>
        /// <param name="selectedObject">Selected object.</param>
        bool IsNew(EO selectedObject);

        /// <summary>
        /// Creates a new object of EO to edit
        /// </summary>
        EO New();

        /// <summary>
        /// Update editor specific behaviour 
        /// </summary>
        /// <param name="selectedObject">Selected object.</param>
        void Update(EO selectedObject);

        /// <summary>
        /// Validate the specified selectedObject and dataFields.
        /// </summary>
        /// <param name="selectedObject">Selected object.</param>
        /// <param name="dataFields">Data fields.</param>
        EditorValidation Validate(EO selectedObject, DataFields dataFields);
    }
}
