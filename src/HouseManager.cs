/*
 * Builds the house objects for an area: when the map metadata asks for generated houses, a
 * coroutine loads a houses prefab and instantiates it, then one line renderer shared by every
 * house is built and the base build runs. House data is loaded in the editor and on non-mobile
 * platforms only.
 */
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
// Responsible for creating all houses for a particular area
/// </summary>
public class HouseManager : BaseManagerMapObjectsOnly<HouseManagedObject, HouseContent>
{
    public Material LineMaterial;

    GenericLineRenderer lineRenderer;

    const string kFolderName = "Houses";

    protected override bool ShouldLoadData
    {
        // In Editor, always load data. On mobile, run away from houses.
        get { return Application.isEditor || !Application.isMobilePlatform; }
    }

    protected override BaseDataLoader<HouseManagedObject, HouseContent> Loader
    {
        get { return new DataLoaderBinaryMultipleMapObjectFiles<HouseManagedObject, HouseContent>(kFolderName); }
    }

    public override void BuildObjects()
    {
        if (Terrascope.Instance.TerrainManager.MapMetaData.UseGeneratedHouses)
        {
            StartCoroutine(LoadHouseMeshes());
        }

        // Assigned before base.BuildObjects so any Create call during it hands houses this
        // renderer rather than null.
        lineRenderer = LineRendererBaseT<GenericLineRenderer>.BuildLineRenderer(kFolderName, LineMaterial, null);

        base.BuildObjects();
    }

    IEnumerator LoadHouseMeshes()
    {
        var result = new CoroutineResult<GameObject>();
        yield return StartCoroutine(BigMapResources.LoadAsset<GameObject>(AssetManager.Instance.GetHousesGOPath(), false, "House", result, this));
        if (result.val != null)
        {
            // This instantiates all of the meshes into the scene
            Instantiate(result.val);
            // The loaded asset is destroyed once copied, leaving only the scene instance.
            DestroyImmediate(result.val, true);
        }
    }

    protected override HouseManagedObject Create(HouseContent content)
    {
        return new HouseManagedObject(lineRenderer, content);
    }
}
