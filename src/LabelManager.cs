using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Labels are text overlayed onto the map. They are loaded in LabelManager in method LoadLabels().
/// </summary>
/// <remarks>
/// Labels are authored in the Piste Digitiser. They have 2 parts:
/// 1. The MapLabel instances are the content, serialised to disk. Saving a Map Project saves these objects.
/// 2. MapLabelGOs are runtime only, the gameobject which is rendered.
/// </remarks>
public class LabelManager : MonoBehaviour, IMapDataLoader
{
    readonly string kFolderName = "Labels";
    
    const string mapLabelsGameObjectsFolder = "Map Labels";
    const string labelUILabelPrefabResourcePath = "Prefabs/UI/MapLabel";
    const string dataListName = "Labels";
    // A metre slop for overlap
    const float labelBufferMargin = 10;

    public bool Enabled
    {
        get
        {
            return UserSettings.GetLabelsEnabled();
        }

        set
        {
            UserSettings.SetLabelsEnabled(value);
        }
    }

    /// <summary>
    /// Holds the representation of the Map Element label on the map.
    /// This is built at run time from the map source data
    /// </summary>
    public Dictionary<string, LabelManagedObject> ManagedLabels;

    public Transform CamRigTransform;

    // Not saved, runtime only
    GameObject labelPrefab;
	GameObject goParent;
	bool isEnabled;
	Vector3 storedCamRigPosition;
	Quaternion storedCamRigRotation;

	void Start()
	{
        isEnabled = Enabled;
		// A missing object named "CameraRig" leaves goCamRig null and throws here.
		if (!CamRigTransform)
		{
			// Until scenes are fixed up to define the camera rig correctly, use the following
			GameObject goCamRig = GameObject.Find("CameraRig");
			CamRigTransform = goCamRig.transform;
		}
        ManagedLabels = new Dictionary<string, LabelManagedObject>();
    }

    void LateUpdate()
	{
        // Skipping when empty also avoids touching CamRigTransform before any label is loaded.
        if (ManagedLabels.Count > 0)
        {
            bool cameraMoved = false;
            if (CamRigTransform.position != storedCamRigPosition
                || CamRigTransform.rotation != storedCamRigRotation)
            {
                // Only update clashes if we've actually changed the camera.
                cameraMoved = true;
                storedCamRigPosition = CamRigTransform.position;
                storedCamRigRotation = CamRigTransform.rotation;
            }
            else
            {
                // A settings change with a still camera must still redraw, so labels are hidden or
                // shown; DrawLabels then syncs isEnabled.
                if (isEnabled != Enabled)
                {
                    cameraMoved = true;
                }
            }

            if (cameraMoved)
            {
                DrawLabels();
            }
        }
    }

    public bool HasLabel(string labelName)
    {
        return ManagedLabels.ContainsKey(labelName);
    }

    public void RefreshLabelNames()
    {
        // Copy to preserve state during name changes
        var orig = ManagedLabels.Values.ToArray();
        ManagedLabels.Clear();
        foreach (var lmo in orig)
        {
            ManagedLabels.Add(lmo.GetName(), lmo);
        }
    }

    public LabelManagedObject LoadLabel(MapLabel label)
    {
        var worldLocation = CoordinateGeometry.WorldToModel(label.WorldLocation.Latitude, label.WorldLocation.Longitude);
        // The game object name carries importance for identification only; the dictionary key is
        // Content.Name, and a duplicate name makes Add throw after the game object already exists.
        var labelGO = CreateLabelGameObject(label, worldLocation, goParent, label.Name + "--" + label.Importance);
        var lmo = new LabelManagedObject();
        lmo.LoadLabel(label, labelGO);
        ManagedLabels.Add(lmo.Content.Name, lmo);
        return lmo;
    }

    public void UnloadLabel(LabelManagedObject lmo)
    {
        if (lmo != null)
        {
            lmo.Unload();
            // Unload runs first, so a label missing from the dictionary is still unloaded and only
            // a warning is logged.
            if (ManagedLabels.Remove(lmo.Content.Name) is false)
            {
                Debug.LogWarning("Failed to find label by name: " + lmo.Content.Name);
            }
        }
    }

    public void UnloadAll()
    {
        // We can't use loop to unload directly since this will mutate the
        // list while you're looking at it.
        var lmos = ManagedLabels.Values.ToArray();
        foreach (var lmo in lmos)
        {
            UnloadLabel(lmo);
        }
    }

    public void SaveLabelData(AssetManager assetManager, IEnumerable<LabelManagedObject> labels = null)
    {
        if (labels == null)
        {
            labels = ManagedLabels.Values;
        }

        // Every existing label file is deleted first, so labels left out of the passed set are
        // lost from disk.
        PisteDataLoaderBinaryMultipleFiles.DeleteAll(assetManager, kFolderName);
        foreach (var lmo in labels)
        {
            PersistBinaryLabelData(assetManager, lmo);
            // XML copies are written only for local data, in addition to the binary files.
            if (assetManager.IsLocalData())
            {
                PersistXmlLabelData(assetManager, lmo);
            }
        }
    }

    /// <summary>
    /// Label positions depend on terrain heights, so the heightmap must be available before
    /// BuildObjects.
    /// </summary>
    public bool NeedsHeightmapData => true;

    public void ReadData(AssetManager assetManager)
    {
        // Data loading takes place at build time in this class
    }

    public void BuildObjects()
    {
        LoadLabels();
    }

    void ResolveClashes(LabelManagedObject label)
    {
        // This function determines label clashes and makes it so lower
        // priority labels are controlled so labels never overlapped.

        var labels = from item in ManagedLabels
                     where item.Value.Visible
                        && item.Value.Content.Importance >= label.Content.Importance
                        && item.Value.Content.Name != label.Content.Name
                     select item;

        foreach (var other in labels)
        {
            // Boxes closer than labelBufferMargin count as overlapping, e.g. two boxes 8 apart
            // clash, boxes 12 apart do not.
            if (label.BoundingBox.IsOverlapping(other.Value.BoundingBox, labelBufferMargin))
            {
                other.Value.Visible = false;
            }
        }
    }

	private void LoadLabels()
	{
		goParent = GameObject.Find(mapLabelsGameObjectsFolder);
		// Must be loaded before any LoadLabel call, since CreateLabelGameObject instantiates this
		// prefab.
		labelPrefab = Resources.Load(labelUILabelPrefabResourcePath) as GameObject;

        var searchDir = $"{AssetManager.Instance.GetSelectedAreaMapObjectsPath()}/{kFolderName}";

        foreach (string fileName in AssetManager.GetFiles(searchDir))
        {
            // Files that fail to deserialize to a MapLabel are skipped.
            var row = AssetManager.LoadBinarySerializedAsset<MapLabel>(fileName);
            if (row != null)
            {
                LoadLabel(row);
            }
        }
    }

    void DrawLabels()
    {
        // If this function is called when ManagedLabels is  _Null_, it's
        // because no GameObject has called Start on the LabelManager.
        if (ManagedLabels is null)
        {
            return;
        }

        var labels = ManagedLabels.Values;

        if (Enabled)
        {
            // All labels are drawn and reset first, so clash resolution in the second pass starts
            // from a fresh visibility state.
            foreach (var label in labels)
            {
                label.DrawLabel(true);
            }

            foreach (var label in labels)
            {
                // A label hidden by an earlier clash no longer hides others; a label selected in
                // the digitiser hides nothing itself but can still be hidden.
                if (label.Visible && (label.IsSelectedInDigitiser == false))
                {
                    ResolveClashes(label);
                }
            }
        }
        else if (isEnabled)
        {
            foreach (var label in labels)
            {
                label.Visible = false;
            }
        }

        isEnabled = Enabled;
    }

    GameObject CreateLabelGameObject(MapLabel label, Vector3 location, GameObject goParent, string name)
	{
		GameObject mapPlace = (GameObject)Instantiate(labelPrefab, location, Quaternion.identity);
		mapPlace.name = "Label " + name;
		Radical.SetParent(mapPlace, goParent);
		return mapPlace;
	}

    void PersistBinaryLabelData(AssetManager assetManager, LabelManagedObject lmo)
    {
        var filename = $"{kFolderName}/{PathFormatting.FormatContentFilename(lmo.Content.Name)}";
        var data = lmo.Content;

        // Local data is written to both the source and local folders, as well as the selected-area
        // folder below.
        if (assetManager.IsLocalData())
        {
            BinarySerialization.SerializeToFile(data, $"{assetManager.GetSelectedAreaSourceMapObjectsPath()}/{filename}.bytes");
            BinarySerialization.SerializeToFile(data, $"{assetManager.GetSelectedAreaLocalMapObjectsPath()}/{filename}.bytes");
        }

        BinarySerialization.SerializeToFile(data, $"{assetManager.GetSelectedAreaMapObjectsPath(false)}/{filename}.bytes");
    }

    void PersistXmlLabelData(AssetManager assetManager, LabelManagedObject lmo)
    {
        assetManager.SaveMapObjectXml(lmo.Content, kFolderName, lmo.Content.Name);
    }
}
