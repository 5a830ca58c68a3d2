/*
 * A base MonoBehaviour for the digitiser. It builds the object editors, grouped into point, line
 * and zone lists, and tracks one selected object at a time. Selecting an object asks its editor
 * for data fields, clones an input widget for each field and a button for each editor action, and
 * tells the atlas when atlas mode is on. Deselecting undoes this in reverse. The data is passed
 * back only when saving, and a temporary object that is not saved is deleted. Popup helpers show
 * warnings and errors under PopupParent.
 */
using AssemblyCSharp;
using System.Linq;
using UnityEngine;
using ObjectEditors;
using ObjectEditors.ObjectData;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;

public class ObjectDigitiserEditor : MonoBehaviour
{
    /// <summary>
    /// Assigned from the singleton in Awake. InitEditors passes its managers into every editor, so
    /// Awake must run before InitEditors.
    /// </summary>
    protected Terrascope terrascope;
    /// <summary>
    /// SelectObject calls atlas.OnObjectEdit whenever atlasMode is true, so atlas must be set
    /// before atlasMode is turned on.
    /// </summary>
    protected Atlas atlas = null;
    protected AtlasMap atlasMap = null;
    protected bool atlasMode = false;

    public GameObject PopupPrefab;
    public Transform PopupParent;

    // Object edit panel:
    public AutoSizeDialog EditFields;
    /// <summary>
    /// Templates for the three field kinds. Each field gets a clone of one of them, placed under
    /// the template's own parent.
    /// </summary>
    public DigitiserInput InputText;
    public DigitiserInput InputToggle;
    public DigitiserInput InputList;

    // Object edit actions:
    public AutoSizeDialog ActionButtons;
    /// <summary>
    /// Template button cloned once per editor action of the selected object's editor.
    /// </summary>
    public UIButton ActionButton;

    /// <summary>
    /// Filled by InitEditors in the order point editors, then zone editors, then line editors.
    /// </summary>
    protected List<AnyObjectEditor> allEditors = new List<AnyObjectEditor>();
    protected List<AnyObjectEditor> pointEditors = new List<AnyObjectEditor>();
    protected List<AnyObjectEditor> lineEditors = new List<AnyObjectEditor>();
    protected List<AnyObjectEditor> zoneEditors = new List<AnyObjectEditor>();
    protected List<AnyObjectEditor> selectedEditors = null;

    protected PisteObjectEditor pisteEditor = null;
    protected PisteObjectEditor offPisteEditor = null;
    protected LiftObjectEditor liftEditor = null;
    protected LabelObjectEditor labelEditor = null;
    protected HouseObjectEditor houseEditor = null;
    protected RoadObjectEditor roadEditor = null;
    protected RouteObjectEditor bikeRouteEditor = null;
    protected RouteObjectEditor hikeRouteEditor = null;

    /// <summary>
    /// The editor the user has picked. It can differ from selectedObjectEditor, which is the editor
    /// that owns the object currently being edited.
    /// </summary>
    private AnyObjectEditor selectedEditor = null;
    private AnyObjectEditor selectedObjectEditor = null;
    /// <summary>
    /// A temporary object is deleted through its editor if it is deselected without saving.
    /// </summary>
    private bool selectedObjectIsTemporary = false; // For new objects
    private IEditableObject selectedObject = null;

    protected ObjectNameComparer objectNameComparer = new ObjectNameComparer();

    protected virtual void Awake()
    {
        terrascope = Terrascope.Instance;
        this.ActionButtons.gameObject.SetActive(false);
    }

    /// <summary>
    /// Names come back in the order of editor.Objects, including duplicates.
    /// </summary>
    public static string[] GetObjectNames(AnyObjectEditor editor) 
    {
        return (from o in editor.Objects select o.GetName()).ToArray();
    }

    public bool EditMode {get; protected set; }
    
    public AnyObjectEditor SelectedEditor
    {
        get
        {
            return this.selectedEditor;
        }
        
        // Picking an editor other than the one owning the current object deselects that object
        // without saving. Its edits are dropped, and a temporary object is deleted.
        set
        {
            this.selectedEditor = value;
            if (this.selectedEditor != this.selectedObjectEditor && this.selectedObjectEditor != null)
            {
                this.DeselectObject();
            }
        }
    }

    /// <summary>
    /// Orders names while ignoring a leading bracketed prefix. For example, "[ff0000]Blue" and
    /// "Alpha" compare as "Blue" against "Alpha". A name that starts with "[" but has no "]" is
    /// compared whole.
    /// </summary>
    protected class ObjectNameComparer : IComparer<string>
    {
        private static string RemoveColorPrefix(string nameWithColor)
        {
            if (!nameWithColor.StartsWith("[")) return nameWithColor;
            var i = nameWithColor.IndexOf(']');
            if (i <= 0) return nameWithColor;
            return nameWithColor.Substring(i + 1);
        }

        public int Compare(string x, string y)
        {
            x = RemoveColorPrefix(x);
            y = RemoveColorPrefix(y);
            return x.CompareTo(y);
        }
    }

    /// <summary>
    /// Each call appends to the lists, so it is meant to run once, after Awake has set terrascope.
    /// Point editors are one symbol editor per symbol in the settings plus the label editor. Line
    /// editors are pistes, off-piste, lifts, paths and the two route kinds. Zone editors are the
    /// six listed zone types plus buildings.
    /// </summary>
    protected void InitEditors()
    {
        var symbols = CurrentApplicationInfo.GetSettings().GetSymbols();
        foreach (var symbol in symbols)
        {
            // The symbol's enum member name becomes the editor's display TypeName.
            var name = System.Enum.GetName(typeof(SymbolType), symbol);
            pointEditors.Add(new SymbolObjectEditor(terrascope.SymbolManager, symbol) { TypeName = name });
        }

        pointEditors.Add(this.labelEditor = new LabelObjectEditor(terrascope.LabelManager) { TypeName = "Map label" });
        
        lineEditors.Add(this.pisteEditor = new PisteObjectEditor(terrascope.PisteManager, PisteObjectEditorType.Piste) { TypeName = "Piste" });
        lineEditors.Add(this.offPisteEditor = new PisteObjectEditor(terrascope.PisteManager, PisteObjectEditorType.OffPiste) { TypeName = "Off piste" });
        lineEditors.Add(this.liftEditor = new LiftObjectEditor(terrascope.LiftManager) { TypeName = "Lift" });
        
        lineEditors.Add(this.roadEditor = new RoadObjectEditor(terrascope.RoadManager) { TypeName = "Path" });
        lineEditors.Add(this.hikeRouteEditor = new RouteObjectEditor(terrascope.RouteManager, MapActivity.Hike) { TypeName = "Hike Route" });
        lineEditors.Add(this.bikeRouteEditor = new RouteObjectEditor(terrascope.RouteManager, MapActivity.Bike) { TypeName = "Bike Route" });
        
        var zoneTypes = new ZoneType[] { ZoneType.Moguls, ZoneType.Crevasses, ZoneType.FunPark, ZoneType.Beginners, ZoneType.ProhibitedArea, ZoneType.SkiAreaBoundary };
        foreach (var zoneType in zoneTypes)
        {
            zoneEditors.Add(new ZoneObjectEditor(terrascope.ZoneManager, zoneType) { TypeName = zoneType.ToString() });
        }

        zoneEditors.Add(this.houseEditor = new HouseObjectEditor(terrascope.HouseManager) { TypeName = "Buildings" });

        allEditors.AddRange(pointEditors);
        allEditors.AddRange(zoneEditors);
        allEditors.AddRange(lineEditors);
    }

    public ObjectEditors.ObjectData.DataFields SelectedObjectData { get; private set; }
    public IEditableObject SelectedObject { get { return this.selectedObject; } }

    /// <summary>
    /// Reselecting the object that is already selected does nothing, even with a different editor.
    /// Passing a null obj while something is selected clears the selection. A new selection always
    /// ends the previous one first, without saving it.
    /// </summary>
    public void SelectObject(AnyObjectEditor editor, IEditableObject obj, bool isTemporary = false)
    {
        if (obj == this.SelectedObject) return;  // Already selected

        this.DeselectObject();

        if (editor != null && obj != null && obj != this.SelectedObject)
        {
            selectedObjectIsTemporary = isTemporary;

            this.selectedObjectEditor = editor;
            this.selectedObject = obj;
            // If OnStartEdit returns null, no input fields are built, but action buttons are still
            // created.
            this.SelectedObjectData = this.selectedObjectEditor.OnStartEdit(this.selectedObject);     
            if (this.SelectedObjectData != null)
            {
                this.CreateEditFields(this.SelectedObjectData);
            }

            var actions = this.selectedObjectEditor.EditorActions;
            if (actions != null)
            {
                this.CreateActionButtons(actions);
            }

            if (atlasMode)
            {
                atlas.OnObjectEdit(obj);
            }

            // Check for duplicate object names
            if (editor.Objects.Count(o => o.GetName() == obj.GetName() && !(o is RouteManagedObject)) > 1)
            {
                // The count includes obj itself, so more than one match means another object
                // shares its name. Route objects are left out of the count.
                this.Popup("Duplicate name", "Warning, this object name is duplicated");
            }
        }
    }

    /// <summary>
    /// By default changes are discarded. OnEndEdit receives null instead of the data, and a
    /// temporary object is then deleted. The action buttons are removed first, and the input
    /// widgets are destroyed only after OnEndEdit has run.
    /// </summary>
    public void DeselectObject(bool saveChanges = false)
    {
        if (this.selectedObject != null)
        {
            var actions = this.selectedObjectEditor.EditorActions;
            if (actions != null)
            {
                this.ClearActionButtons(actions);
            }

            this.selectedObjectEditor.OnEndEdit(this.selectedObject, saveChanges ? this.SelectedObjectData : null);
            this.ClearEditFields(this.SelectedObjectData);

            if (this.selectedObjectIsTemporary && !saveChanges)
            {
                this.selectedObjectEditor.OnDelete(this.selectedObject);
            }

            // Resetting every piece of selection state lets the next SelectObject start clean. It
            // also lets a second call do nothing.
            this.selectedObjectIsTemporary = false;
            this.selectedObjectEditor = null;
            this.selectedObject = null;
            this.SelectedObjectData = null;
        }
    }

    /// <summary>
    /// Each action keeps a reference to its cloned button, which ClearActionButtons later uses to
    /// find and destroy it.
    /// </summary>
    private void CreateActionButtons(IEnumerable<IEditorAction> actions)
    {
        foreach(var action in actions)
        {
            GameObject button = NGUITools.AddChild(this.ActionButton.transform.parent.gameObject, this.ActionButton.gameObject);

            action.Button = button.GetComponent<UIButton>();
        }
        this.ActionButtons.Reposition();
    }

    private void ClearActionButtons(IEnumerable<IEditorAction> actions)
    {
        foreach (var action in actions)
        {
            // Only actions that still hold a button are cleared. Nulling the reference keeps the
            // action from pointing at a destroyed object.
            var i = action.Button;
            if (i != null)
            {
                action.Button = null;
                // DestroyImmediate removes the child at once, so the Reposition below lays out
                // only the buttons that remain.
                DestroyImmediate(i.gameObject);
            }
        }
        this.ActionButtons.Reposition();
    }

    private void CreateEditFields(ObjectEditors.ObjectData.DataFields data)
    {       
        foreach (var item in data)
        {
            GameObject go = null;
            switch (item.Type)
            {
                // Integer fields reuse the text input widget.
                case ObjectEditors.ObjectData.DataFieldType.Text:
                case ObjectEditors.ObjectData.DataFieldType.Integer:
                    go = this.InputText.gameObject;
                    break;

                case ObjectEditors.ObjectData.DataFieldType.List:
                    go = this.InputList.gameObject;
                    break;

                case ObjectEditors.ObjectData.DataFieldType.Toggle:
                    go = this.InputToggle.gameObject;
                    break;

                default:
                    // Fields built before the unsupported one keep their widgets, later fields get
                    // none, and Reposition is skipped.
                    Debug.LogError("ObjectDataFieldType is not supported: " + item.Type);
                    return;
            }

            GameObject component = NGUITools.AddChild(go.transform.parent.gameObject, go);
            // The clone is activated explicitly, whatever the active state of the template.
            component.SetActive(true);

            item.Input = component.GetComponent<DigitiserInput>();
        }
        this.EditFields.Reposition();
    }

    private void ClearEditFields(ObjectEditors.ObjectData.DataFields data)
    {
        // Data is null when the editor's OnStartEdit returned none.
        if (data == null) return;
        foreach (var item in data)
        {
            if (!object.ReferenceEquals(item.Input.gameObject, null))
            {
                DestroyImmediate(item.Input.gameObject);
            }
        }
        this.EditFields.Reposition();
    }

    /// <summary>
    /// The popup is created under PopupParent at its local origin. The GameObject is returned so
    /// callers can wait for it to close.
    /// </summary>
    public GameObject Popup(string title, string text)
    {
        var go = Object.Instantiate(this.PopupPrefab) as GameObject;
        go.transform.parent = this.PopupParent;
        go.transform.localPosition = Vector3.zero;
        go.GetComponent<Popup>().Setup(title, text);
        return go;
    }

    public GameObject ErrorMessage(string title, string text)
    {
        Debug.LogError("Digitiser error. " + title + "\n" + text);
        return this.Popup(title, text);
    }

    public GameObject ErrorMessage(string text)
    {
        return ErrorMessage("Error", text);
    }

    /// <summary>
    /// A coroutine that waits, one frame at a time, until the popup is destroyed or deactivated.
    /// Unity's overloaded equality makes a destroyed object compare equal to null.
    /// </summary>
    public IEnumerator ErrorMessageCo(string text)
    {
        var go = this.Popup("Error", text);
        while (go != null && go.activeSelf) yield return null;
    }
}
