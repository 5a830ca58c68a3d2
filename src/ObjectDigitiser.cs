using AssemblyCSharp;
using BitStrap;
using ObjectEditors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using ICSharpCode.SharpZipLib.Zip;

#if DALVOLIX_DEV
public class ObjectDigitiser : ObjectDigitiserEditor, GeometryFacade.IDigitiser
{
    public static ObjectDigitiser Instance { get; private set; }
    public static bool IsEditing { get { return Instance != null && Instance.EditMode; } }

    public Material LineMaterial;
    public UIToggle EditModeToggle;
    public GameObject MenuContainer;
    public UIPopupList FeatureTypePopupList;
    public UIPopupList ObjectTypePopupList;
    public UIScrollablePopupList FeatureNamePopupList;
    public UIButton NewButton;
    public UIButton DeleteButton;
    public GameObject SelectedObjectPanel;
    public GameObject LoadingScreen;
    public UILabel LoadingScreenLabel;
    public AtlasLoginDialog loginDialog;
    public GameObject ImportToAtlasButton;
    public GameObject PointMarkerPrefab;
    public GameObject GoPointMarkers;
    public GameObject saveToDiskButton;

    private const string kNotSet = "-";
    private const string kNewPrefix = "[ff4040]";
    private const string kWarningPrefix = "[ffff40]";

    private const float kClickThreshold = 50f;
    private const float kClickThresholdSelected = 25f;

    private bool kImportToAtlasEnabled
    {
        get
        {
#if UNITY_EDITOR
            return true;
#else
            return false;
#endif
        }
    }

    protected override void Awake()
    {
        base.Awake();
        GeometryFacade.Digitiser = this;
        Instance = this;
        atlas = new Atlas();
        atlasMode = false;
        LoadingScreen.SetActive(false);
        ImportToAtlasButton.SetActive(kImportToAtlasEnabled);
        saveToDiskButton.SetActive(false);
    }

    private void Start()
    {
        InitEditors();
        
        EventDelegate.Add(EditModeToggle.onChange, OnEditModeToggleChanged);
        EventDelegate.Add(FeatureTypePopupList.onChange, OnFeatureTypePopupListChanged);
        EventDelegate.Add(ObjectTypePopupList.onChange, OnObjectTypePopupListChanged);
        EventDelegate.Add(FeatureNamePopupList.onChange, OnFeatureNamePopupListChanged);

        Terrascope.Instance.OnActivityChange += OnActivityChange;

        EditMode = false;
        SetActive(false, MenuContainer, ObjectTypePopupList.gameObject, FeatureNamePopupList.gameObject,
            SelectedObjectPanel, NewButton.gameObject);
        SetActive(false, InputText.gameObject, InputToggle.gameObject, InputList.gameObject);
        SetActive(false, ActionButton.gameObject);
    }

    private void Update()
    {
        if (SelectedObject != null && SelectedEditor != null)
        {
            if (SelectedObjectData != null && SelectedObjectData.IsEditing) return;
            SelectedEditor.OnUpdate(SelectedObject);
        }
    }

    private void ShowZonesAndHouses(bool show)
    {
        foreach (var zone in terrascope.ZoneManager.ManagedZones.Values)
        {
            zone.Show(EditMode);            
        }
        foreach (var house in terrascope.HouseManager.Items)
        {
            house.Show(EditMode);
        }
    }

    private string FormatObjectName(IEditableObject e, AnyObjectEditor editor, IEnumerable<string> names = null)
    {
        if (names == null) names = GetObjectNames(editor);
        string name = e.GetName();
        bool hasDuplicates = names.Count(n => n == name) > 1;
        if (hasDuplicates && atlasMap != null)
        {
            string areaName = "???";
            if (e is RouteManagedObject)
            {
                areaName = ((RouteManagedObject)e).Content.Type.ToString();
            }
            else
            {
                var atlasArea = atlasMap.FindArea(e);
                if (atlasArea == null) ErrorMessage("Unknown area", "Map doesn't contain area, which was found on " + editor.TypeName + " named '" + name + "'");
                else
                    areaName = atlasArea.Name;
            }
            name = name + " (" + areaName + ")";
        }

        bool isNew = editor.IsNewObject(e);
        if (isNew)
        {
            name = kNewPrefix + name;
        }

        var pisteEditor = editor as PisteObjectEditor;
        if (pisteEditor != null)
        {
            string flags = pisteEditor.GetFlags((PisteManagedObject)e);
            name = AddFlagsToName(name, flags, isNew);
        }

        var routeEditor = editor as RouteObjectEditor;
        if (routeEditor != null)
        {
            string flags = routeEditor.GetFlags((RouteManagedObject)e);
            name = AddFlagsToName(name, flags, isNew);
        }

        return name;
    }

    private string AddFlagsToName(string name, string flags, bool isNew)
    {
        if (!string.IsNullOrEmpty(flags))
        {
            name = name + " <" + flags + ">";
            if (!isNew) name = kWarningPrefix + name;
        }
        return name;
    }

    public void OnClick()
    {
        var pos = Input.mousePosition;
        float maxT, t;
        Vector3 hitPoint;
        if (CameraController.instance.GetTerrainTarget(pos, out hitPoint))
        {
            maxT = Vector3.Distance(Camera.main.transform.position, hitPoint) / kClickThreshold;
        }
        else return;


        if (SelectedObject != null && SelectedEditor != null)
        {
            var maxTSelected = Vector3.Distance(Camera.main.transform.position, hitPoint) / kClickThresholdSelected;
            bool isWithinDistance = SelectedObject.IsWithinDistance(hitPoint, maxTSelected, out t);
            if (SelectedEditor.PassAllClicks || isWithinDistance || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                SelectedEditor.OnClick(SelectedObject, hitPoint, isWithinDistance);
                return;
            }
        }

        // Find closest object

        AnyObjectEditor closestEditor = null;
        IEditableObject closestObject = null;
        float closestDistance = maxT;

        foreach (var anyEditor in allEditors)
        {
            if (anyEditor is RouteObjectEditor && ((RouteObjectEditor)anyEditor).Activity != Terrascope.Instance.CurrentActivity)
            {
                continue;
            }

            foreach (var obj in anyEditor.Objects)
            {
                if (anyEditor.IsTemporary(obj)) continue;
                if (obj.IsWithinDistance(hitPoint, maxT, out t) && t < closestDistance)
                {
                    closestObject = obj;
                    closestDistance = t;
                    closestEditor = anyEditor;
                }
            }
        }

        if (closestObject != null)
        {
            OnObjectTypePopupListChanged();
            SetFeatureTypeByEditor(closestEditor);
            ObjectTypePopupList.value = closestEditor.TypeName;
            FeatureNamePopupList.value = FormatObjectName(closestObject, closestEditor);
        }
        else if (SelectedObject != null && SelectedEditor != null)
        {
            SelectedEditor.OnClick(SelectedObject, hitPoint, false);
        }
    }

    #region BatchMode

    public IEnumerator SaveDataToDiskAndUploadToAmazonInBatchMode(bool production, string username, string password,
        bool uploadMobileData, bool uploadWebData, CoroutineResult<bool> success, CoroutineResult<string> publishError)
    {
        MenuContainer.SetActive(true);
        yield return StartCoroutine(loginDialog.LoginBatchMode(production, username, password));

        if (publishError.val != null) yield break;
        yield return StartCoroutine(OnEditModeToggleOnCo());
        if (publishError.val != null) yield break;

        yield return StartCoroutine(SaveAllButtonPressedCo());
        if (publishError.val != null) yield break;

        yield return StartCoroutine(DownloadInfoFiles());
        if (publishError.val != null) yield break;

        yield return StartCoroutine(UploadFilesToAmazon(uploadMobileData, uploadWebData, success));
    }

    #endregion BatchMode

    #region Edit Menu

    private void OnEditModeToggleChanged()
    {
        EditMode = EditModeToggle.value;
        MenuContainer.SetActive(EditMode);
        if (!EditMode)
        {
            OnObjectTypePopupListChanged();

            // Smooth roads
            foreach (RoadManagedObject roadObject in roadEditor.Items)
            {
                roadObject.SmoothAllLines();
            }
        }

        ShowZonesAndHouses(EditMode);

        if (EditMode)
        {
            StartCoroutine(OnEditModeToggleOnCo());
        }
    }

    private IEnumerator OnEditModeToggleOnCo()
    {
        while (!loginDialog.HasValues)
        {
            CoroutineResult<bool> pressedOk = new CoroutineResult<bool>();
            yield return StartCoroutine(loginDialog.ShowCo(pressedOk));
            if (!pressedOk.val)
            {
                EditModeToggle.value = false;
                yield break;
            }

            if (!loginDialog.HasValues)
            {
                yield return StartCoroutine(ErrorMessageCo("You must enter Atlas login information"));
            }
        }

        yield return StartCoroutine(LoadHighestLODsCo());

        if (!kImportToAtlasEnabled)
        {
            yield return StartCoroutine(LoadFromAtlasCo());
        }
    }

    private IEnumerator LoadHighestLODsCo()
    {
        ShowLoadingScreen("Loading LODs ...");
        yield return StartCoroutine(TerrainFacade.Instance.ForceLoadAllHeightmapLODsCo());
        HideLoadingScreen();
    }

    private void OnFeatureTypePopupListChanged()
    {
        switch (FeatureTypePopupList.value)
        {
            case kNotSet:
                selectedEditors = new List<AnyObjectEditor>();
                break;
            case "Point":
                selectedEditors = pointEditors;
                break;
            case "Line":
                selectedEditors = lineEditors;
                break;
            case "Area":
                selectedEditors = zoneEditors;
                break;
            default:
                Debug.LogError("Unknown feature type: " + FeatureTypePopupList.value);
                return;
        }

        if (selectedEditors.Count == 0)
        {
            SetActive(false, ObjectTypePopupList.gameObject, FeatureNamePopupList.gameObject,
                SelectedObjectPanel, NewButton.gameObject);
        }
        else
        {
            SetActive(true, ObjectTypePopupList.gameObject);
            ObjectTypePopupList.items = selectedEditors.Select(e => e.TypeName).ToList();
            ObjectTypePopupList.value = kNotSet;
        }
    }

    private void OnObjectTypePopupListChanged()
    {
        if (ObjectTypePopupList.value != kNotSet && selectedEditors != null)
        {
            SelectedEditor = selectedEditors.Find(e => e.TypeName == ObjectTypePopupList.value);
        }
        else
        {
            SelectedEditor = null;
        }
        if (SelectedEditor != null)
        {
            var routeEditor = SelectedEditor as RouteObjectEditor;
            if (routeEditor != null)
            {
                Terrascope.Instance.CurrentActivity = routeEditor.Activity;
            }

            SetActive(true, FeatureNamePopupList.gameObject);
            SetActive(!SelectedEditor.DisableNew, NewButton.gameObject);
            SelectedObjectPanel.SetActive(SelectedObject != null);
            var names = GetObjectNames(SelectedEditor).ToArray();
            var items =
                SelectedEditor.Objects.Select(e => FormatObjectName(e, SelectedEditor, names)).OrderBy(name => name, objectNameComparer).ToList();
            items.Insert(0, kNotSet);
            FeatureNamePopupList.items = items;
            FeatureNamePopupList.value = kNotSet;
        }
        else
        {
            SetActive(false, FeatureNamePopupList.gameObject, SelectedObjectPanel, NewButton.gameObject);
        }
    }

    private void OnFeatureNamePopupListChanged()
    {
        var objectName = FeatureNamePopupList.value;
        if (SelectedEditor != null && objectName != kNotSet)
        {
            var names = GetObjectNames(SelectedEditor).ToArray();
            var obj = SelectedEditor.Objects.FirstOrDefault(o => objectName == FormatObjectName(o, SelectedEditor, names));
            if (obj == null)
            {
                Debug.LogWarning("Cant find object, probably selecting itself after edit");
                SetActive(false, SelectedObjectPanel);
                DeselectObject();
                OnObjectTypePopupListChanged();
                return;
            }
            SetActive(true, SelectedObjectPanel);
            var deleteEnabled = !atlasMode;
            SetActive(deleteEnabled, DeleteButton.gameObject);
            SelectObject(SelectedEditor, obj);
        }
        else
        {
            SetActive(false, SelectedObjectPanel);
            DeselectObject();
        }
    }

    #endregion Edit Menu

    #region Selected Object Panel

    public void NewButtonPressed()
    {
        if (atlasMap != null && atlasMap.Areas.Count > 1)
        {
            ErrorMessage("Current map has multiple areas", "Please create the object trough CMS first");
            return;
        }
        SetActive(true, SelectedObjectPanel);
        SetActive(false, DeleteButton.gameObject);
        var selectedObject = SelectedEditor.OnNew();
        SelectObject(SelectedEditor, selectedObject, true);
    }

    public void DeleteButtonPressed()
    {
        var editObject = SelectedObject;
        DeselectObject();
        SelectedEditor.OnDelete(editObject);
        if (atlasMode) atlas.OnObjectDelete(editObject);
        OnObjectTypePopupListChanged();
    }

    #endregion Selected Object Panel

    #region Selected Object Data Input

    public void EnterButtonPressed()
    {
        if (SelectedObjectData != null)
        {
            SelectedObjectData.UpdateFromInput();
            var validation = SelectedEditor.OnValidate(SelectedObject, SelectedObjectData);
            if (!validation.IsValid)
            {
                ErrorMessage(validation.Title, validation.ErrorMessage);
                return;
            }
        }

        DeselectObject(true);
        OnObjectTypePopupListChanged();
    }

    public void CancelButtonPressed()
    {
        DeselectObject();
        OnObjectTypePopupListChanged();
    }

    #endregion Selected Object Data Input

    private void OnActivityChange(MapActivity? currentActivity)
    {
        if (currentActivity == null || (currentActivity != MapActivity.Bike && currentActivity != MapActivity.Hike))
        {
            ObjectTypePopupList.value = string.Empty;
        }
        else if (FeatureTypePopupList.value == "Line")
        {
            var editor = lineEditors
                .Where(le => le is RouteObjectEditor).Cast<RouteObjectEditor>()
                .Where(re => re.Activity == Terrascope.Instance.CurrentActivity)
                .FirstOrDefault();

            ObjectTypePopupList.value = editor.TypeName;
        }
    }

    public void ShowLoadingScreen(string text)
    {
        LoadingScreen.SetActive(true);
        LoadingScreenLabel.text = text;
    }

    public void HideLoadingScreen()
    {
        LoadingScreen.SetActive(false);
    }

    public void SaveAllButtonPressed()
    {
        StartCoroutine(SaveAllButtonPressedCo());
    }

    private void CheckIds<T>(IEnumerable<T> objects, Func<T, string> idFunc, Func<T, string> nameFunc)
    {
        foreach (var o in objects)
        {
            if (idFunc(o) == null)
            {
                ErrorMessage("Saving a newly created object: " + nameFunc(o) + " has no id whilse saving");
            }
        }
    }

    private IEnumerator SaveAllButtonPressedCo()
    {
        ShowLoadingScreen("Saving ...");
        yield return null;

        var assetManager = AssetManager.Instance.Copy(true);
        assetManager.BackUpMapObjects();
        assetManager.BackUpContent();


        var pistes = pisteEditor.Items.Where(i => !pisteEditor.IsNew(i) && ValidModeration(i.Content)).ToList();
        CheckIds(pistes, p => p.Content.Id, p => p.Content.Name);
        terrascope.PisteManager.SavePistes(assetManager, pistes);
        var offPistes = offPisteEditor.Items.Where(i => !offPisteEditor.IsNew(i) && ValidModeration(i.Content)).ToList();
        CheckIds(offPistes, p => p.Content.Id, p => p.Content.Name);
        terrascope.PisteManager.SaveOffPistes(assetManager, offPistes);
        var zones = terrascope.ZoneManager.ManagedZones.Values.Where(z => !ZoneObjectEditor.IsNewZone(z));
        CheckIds(zones, z => z.Content.Id, z => z.Content.Name);
        terrascope.ZoneManager.SaveZoneData(assetManager, zones);
        var lifts = liftEditor.Items.Where(i => !liftEditor.IsNew(i) && ValidModeration(i.Content)).ToList();
        CheckIds(lifts, l => l.Content.Id, l => l.Content.Name);
        terrascope.LiftManager.SaveLiftData(assetManager, lifts);
        var symbols = terrascope.SymbolManager.Items.Where(s => !SymbolObjectEditor.IsNewSymbol(s) && ValidModeration(s.Content)).ToList();

        CheckIds(symbols, l => l.Content.Id, l => (string)l.Content.Name);
        terrascope.SymbolManager.Save(assetManager, symbols);
        var labels = labelEditor.Items.Where(i => !labelEditor.IsNew(i));
        CheckIds(labels, l => l.Content.Id, l => l.Content.Name);
        terrascope.LabelManager.SaveLabelData(assetManager, labels);

        var houses = houseEditor.Items.Where(i => !houseEditor.IsNew(i));
        terrascope.HouseManager.Save(assetManager, houses);

        var roads = roadEditor.Items.Where(i => !roadEditor.IsNew(i)).ToList();
        terrascope.RoadManager.Save(assetManager, roads);

        var routes = hikeRouteEditor.Items.Union(bikeRouteEditor.Items).Where(i => !bikeRouteEditor.IsNew(i) && ValidModeration(i.Content)).ToList();
        CheckIds(routes, l => l.Content.Id, l => (string)l.Content.Name);
        terrascope.RouteManager.SaveRouteData(assetManager, routes);

        bool euroMap = terrascope.TerrainManager.MapMetaData.Region == Region.Europe;
        IEnumerable<PathSegment> roadPathSegments;
        IEnumerable<PathSegment> osmPathSegments;

        if (roads.Count == 0)
        {
            roadPathSegments = new List<PathSegment>();
            osmPathSegments = new List<PathSegment>();
        }
        else
        {
            if (roads.Count > 1) Debug.LogError("Expected to find just one RoadContent object, found: " + roads.Count);
            RoadDataLoaderBinaryMultipleFiles.GetSmoothedPathSegments(roads[0].Content,
                smoothLines: true, roadPathSegments: out roadPathSegments, osmPathSegments: out osmPathSegments);

        }

        yield return StartCoroutine(WebObjects.SaveJson(this, assetManager, euroMap,
            pistes, offPistes, symbols, lifts, labels, routes, roadPathSegments, osmPathSegments));


        HideLoadingScreen();

        Popup("Successful!", "Save Complete");
    }

    private static bool ValidModeration(DalvolixContent content)
    {
        if (content.Id == null)
        {
            return true;
        }
        else
        {
            var valid = content.ContentModeration.AllowPublishing() && content.ContentProofreading.AllowPublishing();
            if (!valid)
            {
                Debug.LogWarning("Invalid " + content.GetType() + ": " + content.Name);
            }
            return valid;
        }
    }

    public void SaveToGPX()
    {
        var assetManager = AssetManager.Instance.Copy(true);

        // pistes
        var pistes = pisteEditor.Items.Where(i => !pisteEditor.IsNew(i)).ToList();
        string pisteFolderPath
            = assetManager.GetSelectedAreaLocalGPXPath() + "/Pistes";
        if (!Directory.Exists(pisteFolderPath))
        {
            Directory.CreateDirectory(pisteFolderPath);
        }
        foreach (PisteManagedObject piste in pistes)
        {
            GPXExporter gpxExporter = new GPXExporter(piste.GetName());

            foreach (Line line in piste.GetModelLineData(false).Lines)
            {
                gpxExporter.AddTrack(line);
            }

            string fileName = PathFormatting.FormatContentFilename(piste.GetName());
            string finalFileName = pisteFolderPath + "/" + fileName + ".gpx";

            File.WriteAllText(finalFileName, gpxExporter.GetGPXString());
        }


        var offPistes = offPisteEditor.Items.Where(i => !offPisteEditor.IsNew(i)).ToList();
        string offPisteFolderPath
            = assetManager.GetSelectedAreaLocalGPXPath() + "/OffPistes";
        if (!Directory.Exists(offPisteFolderPath))
        {
            Directory.CreateDirectory(offPisteFolderPath);
        }
        foreach (PisteManagedObject offPiste in offPistes)
        {
            GPXExporter gpxExporter = new GPXExporter(offPiste.GetName());

            foreach (Line line in offPiste.GetModelLineData(false).Lines)
            {
                gpxExporter.AddTrack(line);
            }

            string fileName = PathFormatting.FormatContentFilename(offPiste.GetName());
            string finalFileName = offPisteFolderPath + "/" + fileName + ".gpx";

            File.WriteAllText(finalFileName, gpxExporter.GetGPXString());
        }


        // lifts
        var lifts = liftEditor.Items.Where(i => !liftEditor.IsNew(i)).ToList();
        string liftFolderPath
            = assetManager.GetSelectedAreaLocalGPXPath() + "/Lifts";
        if (!Directory.Exists(liftFolderPath))
        {
            Directory.CreateDirectory(liftFolderPath);
        }
        foreach (LiftManagedObject lift in lifts)
        {
            GPXExporter gpxExporter = new GPXExporter(lift.GetName());

            gpxExporter.AddTrack(lift.Line);

            string fileName = PathFormatting.FormatContentFilename(lift.GetName());
            string finalFileName = liftFolderPath + "/" + fileName + ".gpx";

            File.WriteAllText(finalFileName, gpxExporter.GetGPXString());
        }

        Popup("Export complete!", "Exported to: " + Path.GetFullPath(assetManager.GetSelectedAreaLocalGPXPath()));
    }

    public void LoginToAtlasPressed()
    {
        loginDialog.ResetKey();
        StartCoroutine(OnEditModeToggleOnCo());
    }

    public void LoadFromAtlasPressed()
    {
        StartCoroutine(LoadFromAtlasCo());
    }

    private IEnumerator LoadMapFromAtlasCo(string token, CoroutineResult<AtlasMap> resultMap)
    {
        atlas.SetServer(loginDialog.AtlasServer, loginDialog.BinnacleServer);

        FPArea area = UIMainController.instance.chosenArea;

        CoroutineResult<AtlasResult> loadResult = new CoroutineResult<AtlasResult>();
        yield return StartCoroutine(atlas.LoadCurrentMapID(token, area, resultMap, loadResult));
        if (loadResult.val != AtlasResult.Ok)
        {
            ErrorMessage(loadResult.val.Title, loadResult.val.ErrorMessage);

            if (loadResult.val.IsUnauthorized)
            {
                loginDialog.ResetKey();
            }
        }
        else if (resultMap.val == null)
        {
            ErrorMessage("Map id not found", "Map is not registered in API, area id: " + area.Id + " name: " + area.Name);
        }
        else
        {
            atlasMap = resultMap.val;
        }
    }

    private IEnumerator LoadFromAtlasCo()
    {
        CoroutineResult<bool> loggedIn = new CoroutineResult<bool>();
        yield return StartCoroutine(loginDialog.CheckCo(loggedIn));
        if (!loggedIn.val) yield break;

        DeselectObject();
        ObjectTypePopupList.value = kNotSet;
        FeatureTypePopupList.value = kNotSet;

        ShowLoadingScreen("Loading ...");
        var token = loginDialog.Key;
        var mapResult = new CoroutineResult<AtlasMap>();
        yield return StartCoroutine(LoadMapFromAtlasCo(token, mapResult));

        if (mapResult.val != null)
        {
            Bounds mapBounds = TerrainFacade.Instance.GetSurroundingTerrainBounds();

            CoroutineResult<AtlasResult> loadResult = new CoroutineResult<AtlasResult>();
            yield return StartCoroutine(atlas.LoadAll(token, terrascope, mapBounds, mapResult.val, loadResult));
            if (loadResult.val == AtlasResult.Ok)
            {
                bikeRouteEditor.DisableNew = false;
                hikeRouteEditor.DisableNew = false;

                pointEditors.Find(e => e.TypeName == SymbolType.Restaurant.ToString()).DisableNew = true;
                pointEditors.Find(e => e.TypeName == SymbolType.Hut.ToString()).DisableNew = true;

                atlasMode = true;
                ShowZonesAndHouses(true);
                terrascope.RoadManager.Visibility.SetAllTypesVisibile(true);

                bool hasDuplicates = false;
                if (!atlasMap.Areas.Any())
                {
                    hasDuplicates = true;
                    ErrorMessage("Area not defined", "No area is defined for this map");
                }
                foreach (var editor in allEditors)
                {
                    var names = GetObjectNames(editor);
                    var formattedNames = editor.Objects.Select(o => FormatObjectName(o, editor, names));
                    var duplicates = formattedNames.GroupBy(f => f).Where(group => group.Count() > 1).Select(group => group.Key).ToArray();
                    if (duplicates.Any())
                    {
                        hasDuplicates = true;
                        ErrorMessage("Duplicate objects", "Editor: " + editor.GetType().Name + ", objects: " + String.Join(", ", duplicates));
                        break;
                    }
                }

                if (!hasDuplicates)
                {
                    Popup("Load completed", "Data successfully imported from Atlas");
                }
            }
            else
            {
                ErrorMessage(loadResult.val.Title, loadResult.val.ErrorMessage);
            }
        }

        HideLoadingScreen();
    }

    public void SaveToAtlasPressed()
    {
        StartCoroutine(SaveToAtlasPressedCo());
    }

    private IEnumerator SaveToAtlasPressedCo()
    {
        ShowLoadingScreen("Saving ...");

        atlas.SetServer(loginDialog.AtlasServer, loginDialog.BinnacleServer);

        var token = loginDialog.Key;
        yield return StartCoroutine(SaveToAtlasCo(token, true));

        HideLoadingScreen();
    }

    private IEnumerator SaveToAtlasCo(string token, bool saveEditedOnly)
    {
        CoroutineResult<bool> loggedIn = new CoroutineResult<bool>();
        yield return StartCoroutine(loginDialog.CheckCo(loggedIn));
        if (!loggedIn.val) yield break;

        CoroutineResult<AtlasResult> saveResult = new CoroutineResult<AtlasResult>();
        yield return StartCoroutine(atlas.SaveAll(token, terrascope, atlasMap, saveEditedOnly, saveResult));
        if (saveResult.val == AtlasResult.Ok)
        {
            Popup("Save completed", "Data successfully transferred to Atlas");
        }
        else
        {
            Popup(saveResult.val.Title, saveResult.val.ErrorMessage);

            if (saveResult.val.IsUnauthorized)
            {
                loginDialog.ResetKey();
            }
        }

    }

    public void ImportToAtlasPressed()
    {
        StartCoroutine(ImportToAtlasCo());
    }

    private IEnumerator ImportToAtlasCo()
    {
        ShowLoadingScreen("Importing ...");
        var token = loginDialog.Key;

        var mapResult = new CoroutineResult<AtlasMap>();
        yield return StartCoroutine(LoadMapFromAtlasCo(token, mapResult));
        if (mapResult.val != null)
        {
            yield return StartCoroutine(SaveToAtlasCo(token, false));
        }
        HideLoadingScreen();
    }

    #region Selection helper functions

    private void SetFeatureTypeByEditor(AnyObjectEditor editor)
    {
        if (pointEditors.Contains(editor))
        {
            FeatureTypePopupList.value = "Point";
        }
        else if (lineEditors.Contains(editor))
        {
            FeatureTypePopupList.value = "Line";
        }
        else if (zoneEditors.Contains(editor))
        {
            FeatureTypePopupList.value = "Area";
        }
        else
        {
            Debug.LogError("Editor is not registered: " + SelectedEditor.TypeName + ", " + SelectedEditor);
        }
    }

    #endregion Selection helper functions

    #region Shortcuts

    private void SetActive(bool isActive, params GameObject[] gameObjects)
    {
        foreach (var go in gameObjects)
        {
            go.SetActive(isActive);
        }
    }

    private IEnumerator DownloadInfoFiles()
    {
        var loadResult = new CoroutineResult<AtlasResult>();
        yield return StartCoroutine(atlas.LoadInfo(loginDialog.Key, atlasMap, AssetManager.Instance, loadResult));
        if (loadResult.val != AtlasResult.Ok)
        {
            Debug.LogError("Failed to download info htmls");
        }
    }

    private IEnumerator UploadFilesToAmazon(bool uploadMobileData, bool uploadWebData, CoroutineResult<bool> success)
    {
        var settings = CurrentApplicationInfo.GetAmazonSettings();
        var amazon = new AmazonS3Helper(settings);
        var assetManager = AssetManager.Instance;
        string ftpSourcePath = assetManager.GetSelectedAreaFTPSourcePath();

        yield return StartCoroutine(amazon.DeleteFiles(this, settings.Bucket, PathTools.Combine(new string[] { ftpSourcePath, "Xml" }), success));
        if (!success.val) yield break;

        if (uploadMobileData)
        {
            var zipTypes = new BigMapResources.ZipType[] { BigMapResources.ZipType.Content, BigMapResources.ZipType.MapObjects, BigMapResources.ZipType.OSM };
            foreach (var zipType in zipTypes)
            {
                string serverPath = PathTools.Combine(new string[] { ftpSourcePath, zipType.ToString() });
                string folderPath = assetManager.GetSelectedAreaSourceZipPath(zipType);
                if (!Directory.Exists(folderPath) && zipType == BigMapResources.ZipType.OSM)
                {
                    Directory.CreateDirectory(folderPath);
                }
                string zipPath = ZipAndDeleteFolder(folderPath);

                yield return StartCoroutine(amazon.DeleteFiles(this, settings.Bucket, serverPath, success));
                if (!success.val) yield break;

                yield return StartCoroutine(amazon.UploadFileCo((MonoBehaviour)this, zipPath, settings.Bucket, serverPath + ".zip", success));
                if (!success.val) yield break;
            }
        }

        if (uploadWebData)
        {
            string serverPath = PathTools.Combine(new string[] { ftpSourcePath, "WebContent" });
            string folderPath = assetManager.GetSourceWebContentPath();
            string zipPath = ZipAndDeleteFolder(folderPath);

            yield return StartCoroutine(amazon.DeleteFiles(this, settings.Bucket, serverPath, success));
            if (!success.val) yield break;

            yield return StartCoroutine(amazon.UploadFileCo((MonoBehaviour)this, zipPath, settings.Bucket, serverPath + ".zip", success));
            if (!success.val) yield break;
        }
    }

    private string ZipAndDeleteFolder(string sourceFolder)
    {
        FastZip fastZip = new FastZip();
        fastZip.CreateEmptyDirectories = true;

        string fileName = sourceFolder + ".zip";

        fastZip.CreateZip(fileName, sourceFolder, true, null);
        // Remove all files from folder
        Directory.Delete(sourceFolder, true);

        return fileName;
    }

    #endregion Shortcuts

    public void GetPointMarkerInfo(out GameObject prefab, out GameObject parent)
    {
        prefab = PointMarkerPrefab;
        parent = GoPointMarkers;
    }

    public bool IsTemporaryLine(Line line, bool isZoneLine)
    {
        return (isZoneLine && AnyObjectEditor.IsTemporaryZoneLine(line)) ||
                (!isZoneLine && AnyObjectEditor.IsTemporaryLine(line));
    }
}
#endif
