/*
 * Manages map symbols on top of BaseManager, which loads SymbolData and calls Create for each
 * item. Create drops symbol types not used in the settings and fills a missing area id from the
 * current area. LoadSymbol then instantiates the symbol prefab under the Symbols folder, gives it
 * a GUID id if it has none, and sets its visibility from the per-type user setting. BuildObjects
 * has to find that folder before the base build runs. The nested visibility controller stores
 * per-type show flags in UserSettings and applies them to loaded symbols.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;

public class SymbolManager : BaseManager<SymbolManagedObject, SymbolData, SymbolContent>, IObjectManager
{
    /// <summary>
    /// RaiseBy is not read by any code here; ObjectScale is passed to each symbol when it loads.
    /// </summary>
    public float RaiseBy = 2.0f;
    public float ObjectScale = 0.026f;
    public bool Highlighting = true;
    public bool PopUpsEnabled = true;
    bool highlightingEnabled;
    bool popUpInfoEnabled = true;
    IPopUp popUp;
    GameObject symbolsFolder;
    const string symbolsGameObjectsFolder = "Symbols";
    SymbolTypeVisibilityController visibility;

    #region Interface Properties

    public bool HighlightingEnabled
    {
        get { return highlightingEnabled; }
    }

    public bool PopUpInfoEnabled
    {
        get { return popUpInfoEnabled; }
    }

    public IPopUp PopUp
    {
        get
        {
            if (popUp == null)
                CreateReusablePopUp();
            return popUp;
        }
        set
        {
            // A value that is not a SymbolPopUp is stored as null, and the next get fetches the
            // shared symbol pop-up again.
            popUp = value as SymbolPopUp;
        }
    }
    #endregion

    public SymbolTypeVisibilityController Visibility
    {
        get { return visibility; }
    }

    protected override bool ShouldLoadData { get { return true; } }
    protected override BaseDataLoader<SymbolManagedObject, SymbolData> Loader { get { return new SymbolDataLoaderBinaryMultipleFiles(); } }

    public override bool NeedsHeightmapData { get { return false; } }

    public override void BuildObjects()
    {   
        // Must be found before base.BuildObjects creates the symbols; if it is not found, symbols
        // are created without a parent.
        symbolsFolder = GameObject.Find("Symbols");

        base.BuildObjects();
    }

    protected override bool Create(SymbolData symbolData, out SymbolManagedObject item, out bool show)
    {
        // Only load for supported types.
        var app = CurrentApplicationInfo.GetGO();
        if(!app.settings.IsSymbolUsed(symbolData.Content.SymbolType))
        {
            item = null;
            show = false;
            
            return false;
        }

        // A missing area id is filled with the current area's id, which changes the loaded content
        // itself.
        if (string.IsNullOrEmpty(symbolData.Content.AreaId))
        {
            symbolData.Content.AreaId = FPManager.Instance.CurrentArea.Id;
        }

        // This check fails only if the current area's id is also empty.
        if (!string.IsNullOrEmpty(symbolData.Content.AreaId))
        {
            item = LoadSymbol(symbolData.Content, symbolData.ModelPointData.Point, out show);

            return true;
        }
        else
        {
            item = null;
            show = false;

            return false;
        }
    }

    protected override void Destroy(SymbolManagedObject item)
    {
        item.UnloadSymbol();
    }

    void Awake()
    {
        visibility = new SymbolTypeVisibilityController(this);

        highlightingEnabled = Highlighting;
    }

    void Update()
    {
        // Copies the inspector toggles every frame, so changing them in the editor takes effect at
        // once.
        highlightingEnabled = Highlighting;

        popUpInfoEnabled = PopUpsEnabled;
        if (popUp != null && !popUpInfoEnabled)
        {
            popUp.Hide();
        }
    }

    public bool SelectClosestObject(Vector3 target, float thresholdDistance, out ISelectableObject selectedObject)
    {
        selectedObject = null;

        bool isWithinDistance = false;

        float minDistance = thresholdDistance;

        // Check if the click point is within the threshold distance of any symbols, in which case return the closest.
        foreach (SymbolManagedObject managedObject in Items)
        {
            float distance = 0.0f;
            if (managedObject.IsWithinDistance(target, thresholdDistance, out distance))
            {
                // A strictly smaller distance is needed, so on a tie the first symbol found is
                // kept.
                if (distance < minDistance)
                {
                    isWithinDistance = true;
                    selectedObject = managedObject;
                    minDistance = distance;

                    // We shouldn't just return yet.  We need to verify if a closer managed object is available
                }
            }
        }

        return isWithinDistance;
    }

    public void EnableHighlighting(bool on)
    {
        this.Highlighting = on;
        this.highlightingEnabled = on;
    }
    public void HighlightObject(string id, bool on)
    {
        SymbolManagedObject symbolManagedObject = GetSymbolById(id);

        if (symbolManagedObject != null)
        {
            symbolManagedObject.Highlight(on);
        }
    }

    public List<SymbolManagedObject> GetAllSymbolsOfType(SymbolType type)
    {
        List<SymbolType> types = new List<SymbolType>();
        types.Add(type);
        return GetAllSymbolsOfTypes(types);
    }
    public List<SymbolManagedObject> GetAllSymbolsOfTypes(List<SymbolType> types)
    {
        List<SymbolManagedObject> foundSymbols = new List<SymbolManagedObject>();
        foreach (SymbolManagedObject toTest in Items)
        {
            for (int i = 0; i < types.Count; i++)
            {
                SymbolType type = types[i];
                if (toTest.Content.SymbolType == type)
                {
                    foundSymbols.Add(toTest);
                    // The break stops a symbol from being added twice when types lists the same
                    // type more than once.
                    break;
                }
            }
        }
        return foundSymbols;
    }

    public String GetFolder(ISelectableObject iSelectableObject)
    {
        // Casts directly, so passing any other selectable type throws an InvalidCastException.
        SymbolManagedObject smo = (SymbolManagedObject) iSelectableObject;
        return string.Format("Symbols/{0}", smo.Content.SymbolType.ToString());
    }
    //
    // Load.
    //

    private SymbolManagedObject LoadSymbol(SymbolContent content, Vector3 position, out bool show)
    {
        try{
            GameObject symbolGameObject = CreateSymbolGameObject(content.SymbolType, content.Filename, position);
            SymbolManagedObject smo = new SymbolManagedObject();
            smo.LoadSymbol(content, symbolGameObject, position, true, ObjectScale);
            
            // Gives the symbol a new id only when its content has none, so ids that came from the
            // data are kept.
            SetId(ref smo);

            show = this.visibility.IsTypeVisible(content.SymbolType);

            return smo;
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Could not load Symbol: Type={0}, Name={1}, Filename={2}, Error={3}", content.SymbolType, content.Name, content.Filename, e.Message));
        }

        show = false;
        return null;
    }



    public SymbolManagedObject GetSymbolById(string id)
    {
        SymbolManagedObject match = null;

        foreach (SymbolManagedObject symbol in Items)
        {
            // Compares ids case-insensitively; an empty id on either side never matches.
            if (!String.IsNullOrEmpty(symbol.Content.Id) &&
                !String.IsNullOrEmpty(id) &&
                symbol.Content.Id.ToLower() == id.ToLower())
            {
                match = symbol;
                break;
            }
        }

        return match;
    }

    public SymbolManagedObject GetSymbolByName(SymbolType type, String name)
    {
        SymbolManagedObject match = null;

        foreach (SymbolManagedObject symbol in Items)
        {
            // Returns the first symbol whose name matches case-insensitively, whatever its type.
            if (!String.IsNullOrEmpty(symbol.Content.Name) &&
                !String.IsNullOrEmpty(name) &&
                symbol.Content.Name.Value.ToLower() == name.ToLower())
            {
                match = symbol;
                break;
            }
        }

        return match;
    }

    public bool SymbolExists(SymbolType type, String name)
    {
        return !(GetSymbolByName(type, name) == null);
    }

    /// <summary>
    /// Builds keys in the form "&lt;type&gt;_&lt;name&gt;", the same form used for symbol
    /// GameObject names.
    /// </summary>
    public static String GetSymbolKey(SymbolType symbolType, String name)
    {
        return string.Format("{0}_{1}", symbolType.ToString(), name);
    }

    #region private methods
    private void SetId(ref SymbolManagedObject smo)
    {
        var idHasToBeSet = false;
        if (String.IsNullOrEmpty(smo.Content.Id))
            idHasToBeSet = true;
        

        if (idHasToBeSet)
        {
            Guid guid = Guid.NewGuid();
            smo.Content.Id = guid.ToString();
        }
    }

    private GameObject CreateSymbolGameObject(SymbolType symbolType, String name, Vector3 location)
    {
        GameObject symbolGameObject;
        
        GameObject symbolPrefab = CurrentApplicationInfo.GetGO().settings.symbolPrefab;

        // A missing prefab is only logged; the Instantiate call below then fails, and LoadSymbol
        // catches and logs that failure.
        if (symbolPrefab == null)
        {
            Debug.LogError("SymbolPrefab is not set");
        }
                
        symbolGameObject = Instantiate(symbolPrefab, location, Quaternion.identity) as GameObject;

        symbolGameObject.name = string.Format("{0}_{1}", symbolType, name);

        // Parenting needs the folder that BuildObjects found.
        if(symbolsFolder != null)
        {
            Radical.SetParent(symbolGameObject, symbolsFolder);
        }

        return symbolGameObject;
    }

    private void CreateReusablePopUp()
    {
        if (popUpInfoEnabled)
        {
            popUp = CurrentApplicationInfo.DynamicInfo.SymbolPopup;
        }
    }

    private String GetFolder(SymbolType type)
    {
        return string.Format("Symbols/{0}", type.ToString());
    }

    #endregion

    public class SymbolTypeVisibilityController : BaseItemTypeVisibilityController<SymbolType>
    {
        private SymbolManager manager;

        public SymbolTypeVisibilityController(SymbolManager manager_)
        {
            this.manager = manager_;
        }

        /// <summary>
        /// Starts from the symbol types in the settings and drops those with no loaded symbols.
        /// </summary>
        public override List<SymbolType> GetUsedTypes()
        {
            List<SymbolType> symbols = new List<SymbolType>(CurrentApplicationInfo.GetSettings().GetSymbols());

            // Filter symbols without objects:
            for (int i = 0; i < symbols.Count; i++)
            {
                if (this.manager.GetAllSymbolsOfType(symbols[i]).Count == 0)
                {
                    // Decrementing i keeps the loop on the element that moved into the removed
                    // slot. From [A, B, C] with B empty, B is removed, i goes back to 0 and then
                    // up to 1, so C is checked next.
                    symbols.RemoveAt(i--);
                }
            }

            return symbols;
        }

        public override bool IsTypeVisible(SymbolType type)
        {
            return UserSettings.GetSymbolEnabled(type);
        }
        public override void SetTypeVisible(SymbolType type, bool show)
        {
            // Saves the choice first and then shows or hides every loaded symbol of that type.
            UserSettings.SetSymbolEnabled(type, show);

            var symbols = this.manager.Items.Where(item => item.Content.SymbolType == type);
            foreach (var symbol in symbols)
            {
                symbol.Show(show);
            }
        }

        public bool IsAnyTypeVisible(bool includeLabels)
        {
            // With includeLabels set, enabled map labels also count as a visible type.
            return this.IsAnyTypeVisible() || (includeLabels && Terrascope.Instance.LabelManager.Enabled);
        }

        public void SetAllTypesVisibile(bool show, bool includeLabels)
        {
            this.SetAllTypesVisibile(show);
            if (includeLabels)
            {
                Terrascope.Instance.LabelManager.Enabled = show;
            }
        }
    }
}
