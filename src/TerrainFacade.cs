#define DALVOLIX_DEV

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;

public partial class TerrainFacade : MonoBehaviour {	
	public const string kBorderSettingsName = "borderSettings";
    static TerrainFacade s_instance;
	private BigMap bigMap;
    Material innerTerrainMaterial;
    Material surroundingTerrainMaterial;
    private BigMapState bigMapState = BigMapState.Loading;
    BigMapState? pendingBigMapState = null;

    private static Listener   s_listener;    

    private enum BigMapState {
        Loading,
        Loaded,
        Unloading,
        Unloaded
    }
		
    public static TerrainFacade Instance {
        get { return s_instance; }
    }

    public static void SetListener(Listener l) {
        s_listener = l;
    }

	void Awake () {
		if (TerrainFacade.s_instance != null) {
			Debug.LogError ("TerrainFacade instance already exists!");
		}
        s_instance = this;
		bigMap = GetComponent<BigMap> ();


        LoadSettingRanges();
	}
	
	void OnDestroy () {
        s_instance = null;
	}

    public SettingRange HeightmapsLoadedOnStartSettingRange;

    public SettingRange MaxTextureLODLevelsSettingRange;
    public SettingRange MaxGradientTextureLODLevelsSettingRange;

    public SettingRange MaxTextureCountSettingRange;
    public SettingRange MaxGradientCountSettingRange;

    public SettingRange MeshSubdivisionLODLimitSettingRange;
    public SettingRange MeshSubdivisionDistanceFactorSettingRange;
    public SettingRange TextureSizeOnScreenFactorSettingRange;

    public SettingRange TimeBetweenMeshBuildsSettingRange;
    public SettingRange TimeBetweenTextureLoadsSettingRange;
    

    void LoadSettingRanges()
    {
        HeightmapsLoadedOnStartSettingRange = new SettingRange( 1f, 10f, false, 1 );

        MaxTextureLODLevelsSettingRange = new SettingRange( -2f, 2f, false, 1 );
        MaxGradientTextureLODLevelsSettingRange = new SettingRange( -2f, 0f, false, 1 );

        MaxTextureCountSettingRange = new SettingRange( 1.0f, 500.0f, false, 1 );
        MaxGradientCountSettingRange = new SettingRange( 1.0f, 50.0f, false, 1 );

        MeshSubdivisionLODLimitSettingRange = new SettingRange( 0, 4, false, 1 );
        MeshSubdivisionDistanceFactorSettingRange = new SettingRange( 0.5f, 10, true );
        TextureSizeOnScreenFactorSettingRange = new SettingRange( 0.5f, 3, true );

        TimeBetweenMeshBuildsSettingRange = new SettingRange( 0f, 0.1f, true );
        TimeBetweenTextureLoadsSettingRange = new SettingRange( 0f, 0.2f, true );
    }

    // ================ Setting using the Inspector
    public void SetHeightmapsLoadedOnStart( int value )
    {
        HeightmapDataPool.HeightmapsLoadedOnStart = value;
        ForceLODUpdate();
    }     
	public void SetMaxTextureLODLevel( int value ){
        if (TerrainTexturePool.InstanceSatelliteTextures == null)
            return;


        TerrainTexturePool.InstanceSatelliteTextures.MaxLODLevel = value;
        ForceLODUpdate ();
    }
    public void SetMaxGradientTextureLODLevel( int value ){
        TerrainTexturePool.InstanceGradients.MaxLODLevel = value;
        ForceLODUpdate ();
    }

    public void SetMaxTextureCount( int value ){
        if (TerrainTexturePool.InstanceSatelliteTextures == null)
            return;

        TerrainTexturePool.InstanceSatelliteTextures.MaxTextureCount = value;
        ForceLODUpdate ();
    }
    public void SetMaxGradientCount( int value ){
        TerrainTexturePool.InstanceGradients.MaxTextureCount = value;
        ForceLODUpdate ();
    }

    public void SetMeshSubdivisionLODLimit( int lodLimit ){
        TerrainQuadTree.Quad.LevelLimit = lodLimit;
        ForceLODUpdate (); 
    }
    public void SetMeshSubdivisionDistanceFactor( float factor )
    {
        TerrainQuadTree.Quad.SubdivisionDistanceFactor = factor;
        ForceLODUpdate(); 
    }
    public void SetTextureSizeOnScreenFactor( float factor ){
        TerrainTexturePool.ScreenSizeCalculator.TextureSizeOnScreenFactor = factor;
        ForceLODUpdate ();        
    }
    public void SetTimeBetweenMeshBuilds( float value ) {
        TerrainMeshPool.TimeBetweenMeshBuilds = value;
    }
    public void SetTimeBetweenTextureLoads( float value ) {
        TerrainTexturePool.TimeBetweenTextureLoads = value;
    }

	// =================

    void ForceLODUpdate()
    {
        this.bigMap.ForceLODUpdate();
    }


    public void SetTexturesUsed(bool used)
    {        
        SetSatelliteTexturesUsed( used );
    }

	public void SetGradientsUsed( bool used ){
        if( used == TerrainTexturePool.InstanceGradients.GetActive() )
            return;                

        TerrainTexturePool.InstanceGradients.SetActive( used );
		ForceLODUpdate ();                
	}    
    
    void SetSatelliteTexturesUsed(bool used)
    {
        if (TerrainTexturePool.InstanceSatelliteTextures == null)
            return;

        if (used == TerrainTexturePool.InstanceSatelliteTextures.GetActive())
            return;

        TerrainTexturePool.InstanceSatelliteTextures.SetActive(used);
        ForceLODUpdate();
    }
	
    public bool HasJobs()
    {
        return TerrainMeshPool.Instance.HasJobs() || (TerrainTexturePool.InstanceSatelliteTextures != null && TerrainTexturePool.InstanceSatelliteTextures.HasJobs()) || TerrainTexturePool.InstanceGradients.HasJobs() || HeightmapDataPool.Instance.HasJobs();
    }
	
	public BigMap.TerrainType GetTerrainType ()
	{
		return bigMap.GetTerrainType ();
	}

	public BigMapGrid GetGrid ()
	{
		return bigMap.GetGrid ();
	}

	public Bounds GetTileBounds ()
	{
		return bigMap.GetTileBounds ();
	}

	public BorderSettings GetBorderSettings ()
	{
		return bigMap.GetBorderSettings ();
	}

	public BigMapSettings GetSettings ()
	{
		return bigMap.GetSettings ();
	}

	public Vector3 GetNormal (float x, float z)
	{
		return bigMap.GetHeightmap (x, z).GetNormal (x, z, 1);
	}
	
	public float GetAltitude (float x, float z)
	{
		return bigMap.GetHeightmap (x, z).GetHeight (x, z);
	}
    
    public void SetOuterTerrainMaterial(Material mat)
    {
        bigMap.surroundingTerrainMaterial = mat;
        surroundingTerrainMaterial = mat;
    }

	public void SwitchTerrainGeometryType (BigMap.TerrainType terrainType)
	{
		bigMap.SwitchTerrainGeometryType (terrainType);
	}

	public void SetTerrainMaterial (Material mat)
	{
		if (innerTerrainMaterial == mat) return;
		
		bigMap.SetTerrainMaterial (mat);
        innerTerrainMaterial = mat;
		ForceLODUpdate ();
	}

    /// <summary>
    /// Raycast which hits the triangle under it and iteratively approximates the intersection with the heightmap. Cheap compared to surrounding terrain raycast
    /// </summary>
    /// <param name="ray">Ray.</param>
    /// <param name="position">Position.</param>
    public bool Raycast(Ray ray, out Vector3 position)
    {
        if (!IsHeightmapReady()) {
            Debug.LogWarning("Raycast can not be performed - terrrain is not ready."); 
            position = Vector3.zero;
            return false;
        }

        return bigMap.Raycast (ray, out position);
    }

    /// <summary>
    /// Raycast to surrounding terrain height shifted towards the camera. Expensive.
    /// </summary>
    /// <returns><c>true</c>, if surrounding terrain was raycasted, <c>false</c> otherwise.</returns>
    /// <param name="ray">Ray from camera to point on software terrain plane.</param>
    /// <param name="position">Raycast position to be returned.</param>
    public bool RaycastSurroundingTerrain(Ray ray, out Vector3 position)
    {
        return bigMap.RaycastSurroundingTerrain(ray, out position);
    }

    /// <summary>
    /// Raycasts the surrounding terrain. Better precision than simple RaycastSurroundingTerrain at the cost of performance 
    /// </summary>
    /// <returns><c>true</c>, if surrounding terrain was raycasted, <c>false</c> otherwise.</returns>
    /// <param name="origin">Ray origin.</param>
    /// <param name="rayVector">Ray.</param>
    public bool RaycastSurroundingTerrain(Vector3 origin, Vector3 rayVector, ref HeightmapData.RaycastResultCache raycastResultCache)
    {
        return bigMap.RaycastSurroundingTerrain(origin, rayVector, ref raycastResultCache);
    }
	
	public bool IsInInnerTerrain (float x, float z)
	{
        return bigMap.GetBorderSettings().IsInsidePolygonBorder(new Vector3(x, 0, z));
	}
    /*
    * More or less a bounding box for the hole BigMap of all the surrounding tiles.
    * Actual border polygon is substantially smaller than this bounding box though.
    * */

    public Bounds GetSurroundingTerrainBounds()
    {
        HeightmapData heightmap = bigMap.GetSurroundingTerrainHeightmap();
        return heightmap.Bounds;

       
    }
    /*
    * Checks bounding box for the whole bigMap. No more complex checking for surroundings terrain at the moment.
    */
    public bool IsInSurroundingTerrain(float x, float z)
    {
        Bounds bounds = GetSurroundingTerrainBounds();
        return x >= bounds.min.x && x <= bounds.max.x && z >= bounds.min.z && z <= bounds.max.z;
    }

    public bool IsHeightmapReady()
    {
        return bigMap != null && bigMap.IsHeightmapReady();
    }

    /// <summary>
    /// True if there isn't any heightmaps, surrounding terrain nor meshes loaded. True under condition that LINQ is not broken.
    /// </summary>    
    public bool IsInitialLoad() {
        return bigMap == null || bigMap.IsInitialLoad();
    }

    public void ReloadBigmapIfNeededOnSwitchToFG() {
      #if DALVOLIX_DEV
        Debug.Log("TerrainFacade.ReloadBigmapIfNeededOnSwitchToFG: " + bigMapState);
      #endif
        ChangeState(BigMapState.Loaded);
    }

    public IEnumerator UnloadBigMapCo() {        
        ChangeState(BigMapState.Unloaded);

        while (bigMapState != BigMapState.Unloaded) {
            yield return null;
        }
    }

    void ChangeState(BigMapState newState) {
        if (newState == BigMapState.Loading || newState == BigMapState.Unloading) {
            Debug.LogError("Unexpected new state: " + newState);
            return;
        }

        if (bigMapState == BigMapState.Loading || bigMapState == BigMapState.Unloading) {
            // We queue new target state, if we are changing the state right now.
            pendingBigMapState = newState;
        }
        else if (newState != bigMapState) {
            StartCoroutine(ChangeStateCo(newState));
        }
    }

    IEnumerator ChangeStateCo(BigMapState newState) {
#if DALVOLIX_DEV
        Debug.Log("TerrainFacade.ChangeStateCo: " + newState);
#endif

        if (bigMapState == BigMapState.Loading || bigMapState == BigMapState.Unloading) {
            Debug.LogError("Internal error: ChangeStateCo should not be called when another switch is happening. Current state: " + bigMapState + ", target state: " + newState);
            yield break;
        }

        LoadingScreenHandle loadingScreen = ShowLoadingScreen("Unload BigMap");

        if (newState == BigMapState.Loaded) {
            if (bigMapState != BigMapState.Unloaded) {
                Debug.LogError("Can not reload BigMap, because it's not unloaded. Current state: " + bigMapState);
                yield break;
            }

            bigMapState = BigMapState.Loading;
            bigMap = this.gameObject.AddComponent<BigMap>();
            bigMap.Reload(innerTerrainMaterial, surroundingTerrainMaterial);

            while (bigMapState == BigMapState.Loading) { // Wait until SetBigmapLoadingComplete is called by bigmap on complete
                yield return null;
            }
        }
        else if (newState == BigMapState.Unloaded) {
            if (bigMapState != BigMapState.Loaded) {
                Debug.LogError("Can not unload BigMap, because it's not loaded. Current state: " + bigMapState);
                yield break;
            }

            bigMapState = BigMapState.Unloading;

            var bigMapCopy = bigMap;            
            bigMap = null;
            yield return StartCoroutine(bigMapCopy.UnloadCo()); // Can't use LINQ by that point

            bigMapState = BigMapState.Unloaded;
        }
        else {
            Debug.LogError("Unexpected new state: " + newState);
        }

        HideLoadingScreen(ref loadingScreen);

        // Proceed to pending state if any
        if (pendingBigMapState != null) {
            newState = (BigMapState)pendingBigMapState;
            pendingBigMapState = null;

            ChangeState(newState);
        }
    }

    public bool UseEncryption() {
        return s_listener.UseEncryption();
    }

    LoadingTimer    loadingTimer;

    public void SetLoadingText(string text, bool final) {
        if (loadingTimer == null) {
            if (!final) {
                loadingTimer = new LoadingTimer(text);
                loadingTimer.Start();
            }
        }
        else if (text != loadingTimer.timerMessage) {
            loadingTimer.End();
            loadingTimer.timerMessage = text;
            loadingTimer.Start();
        }
    }

    public abstract class AssetManager {
		public abstract BigMapGrid GetGrid();
		public abstract BigMapSettings GetBigMapSettings();
		public abstract BorderSettings GetBorderSettings();
		public abstract string GetHeightmapPath(bool delta);
		public abstract string GetHeightmapStreamingPath(bool delta);
		public abstract string GetHeightmapLODPath(bool delta, int lod);
		public abstract string GetHeightmapLODStreamingPath(bool delta, int lod);
        public abstract string GetSurroundingTerrainDataPath();
        public abstract string GetSurroundingTerrainGOPath();
        public abstract string GetTextureLODPath (TexturesFolder tex, int LOD, int mipmap);
		public abstract string GetTextureLODStreamingPath(TexturesFolder tex, int LOD, int mipmap);

        public bool IsStreaming {
            get;
            set;
        }

        public static string GetMipmapName(int mipmap) {
            return mipmap <= 0 ? string.Empty : "_Mipmaps" + mipmap;
        }

        public static string GetLODSubPath(int LOD, int mipmap) {
            return string.Format("LOD{0}{1}/", LOD, GetMipmapName(mipmap));
        }

        public enum TexturesFolder {
            Textures,
            Gradients,
            [System.Obsolete("ProceduralTextures should not be used - we've dropped support for it in runtime code")]
            ProceduralTextures
        }
    }

    public AssetManager GetAssetManager() {
        return s_listener.GetAssetManager();
    }

    public AssetManager GetAssetManager(CountryArea area) {
        return s_listener.GetAssetManager(area);
    }
            
    public interface AmazonS3Signer {
        void ToggleIPv6();
        void GetPublicURLSync(string bucket, string itemName, int expiresInMin, out string url);
    }
    
    public interface Listener {
        TerrainFacade.LoadingScreenHandle ShowLoadingScreen(string debugText);
        void HideLoadingScreen(ref TerrainFacade.LoadingScreenHandle handle);
        bool UseEncryption();
        bool IsAppInForeground();
        bool IsLowEndDevice();
        TerrainFacade.AssetManager GetAssetManager();
        TerrainFacade.AssetManager GetAssetManager(CountryArea area);
        TerrainFacade.AmazonS3Signer GetAmazonS3Signer(out string amazonBucket);
    }

    public TerrainFacade.AmazonS3Signer GetAmazonS3Signer(out string amazonBucket) {
        return s_listener.GetAmazonS3Signer(out amazonBucket);
    }

    public LoadingScreenHandle ShowLoadingScreen(string debugText) {
        return s_listener.ShowLoadingScreen(debugText);
    }

    public void HideLoadingScreen(ref LoadingScreenHandle handle) {
        s_listener.HideLoadingScreen(ref handle);
    }

    public void SetBigmapLoadingComplete(bool initialLoad) {
        bigMapState = BigMapState.Loaded;
        if (initialLoad)
            ApplyQualitySettings();

        // The initial load does not run through ChangeStateCo, so proceed to pending state here
        if (initialLoad && pendingBigMapState != null) {
            BigMapState nextState = (BigMapState)pendingBigMapState;
            pendingBigMapState = null;
            ChangeState(nextState);
        }
    }

    void ApplyQualitySettings() {
        if (s_listener.IsLowEndDevice()) {
            SetMaxTextureLODLevel(1);
            SetMaxTextureCount(50);

            SetMeshSubdivisionLODLimit(3);
            SetMeshSubdivisionDistanceFactor(0.7f);
            SetTextureSizeOnScreenFactor(1f);
        }
    }

    void OnApplicationPause() {
        ReceivedMemoryWarning();
    }

    void OnApplicationQuit() {
        ReceivedMemoryWarning();
    }

    public void ReceivedMemoryWarning() {
        if (!IsHeightmapReady() || bigMap.IsInitialLoad()) {
            Debug.LogWarning("Received Memory Warning. Delaying loading.");
            // The app started in the background, so we have to wait
            if (bigMapState == BigMapState.Loading && bigMap != null)
                bigMap.DelayLoading();
            return;
        }    

        if (bigMapState == BigMapState.Loaded) {
          #if DALVOLIX_DEV
            Debug.Log("TerrainFacade.ReceivedMemoryWarning");
          #endif
            string before = PrintMemoryUsageToString();
            TerrainMeshPool.Instance.UnloadUnused();
            TerrainTexturePool.InstanceGradients.UnloadUnused();
            if (TerrainTexturePool.InstanceSatelliteTextures != null)
                TerrainTexturePool.InstanceSatelliteTextures.UnloadUnused();
            string after = PrintMemoryUsageToString();

            Debug.Log("Released unused BigMap resources. Memory ussage: " + "\nBefore(mb): " + before + "\nAfter(mb): " + after);

            if (!s_listener.IsAppInForeground() && bigMapState == BigMapState.Loaded)
                ChangeState(BigMapState.Unloaded);
        }
        else {
            Debug.Log("Ignoring memory warning, because BigMap is not loaded. Current state: " + bigMapState);
        }
    }

    public string PrintMemoryUsageToString() {
        long meshUsed       = TerrainMeshPool.Instance.MemoryUsed;
        long gradientsUsed  = TerrainTexturePool.InstanceGradients.MemoryUsed;
        long texturesUsed   = TerrainTexturePool.InstanceSatelliteTextures == null ? 0 : TerrainTexturePool.InstanceSatelliteTextures.MemoryUsed;
        long heightmapsUsed = HeightmapDataPool.Instance.MemoryUsed;
        int  quadsCount, quadsPixelSize;
        bigMap.GetMemoryUsed(out quadsPixelSize, out quadsCount);

        int[] lodCounts = new int[bigMap.GetSettings().GetMeshLevelCount()];
        foreach (var sortableTile in bigMap.GetSortedTiles()) {
            for (int lod = 0; lod < lodCounts.Length; lod++)
                if (sortableTile.tile.GetAdvancedHeightmap().HasLOD(lod))
                    ++lodCounts[lod];
        }

        string lodCountsStr = string.Empty;
        for (int lod = 0; lod < lodCounts.Length; lod++)
            lodCountsStr += (lodCountsStr.Length > 0 ? ", " : string.Empty) + lod + ": " + lodCounts[lod];

        return ((meshUsed + texturesUsed + gradientsUsed + heightmapsUsed)/1048576) +
               "\n  Meshes: " + meshUsed/1048576 +
               "\n  Textures: " + (texturesUsed+gradientsUsed)/1048576 + " (satellite textures: " + texturesUsed/1048576 + " gradients: " + gradientsUsed/1048576 + ")" +
               "\n  Heightmaps: " + heightmapsUsed/1048576 + " (" + lodCountsStr + ")" +
               "\n  Quads: " + quadsPixelSize/1048576f + " (count: " + quadsCount + ")";
    }
    // ================================================== Debugging ==============================================

    public IEnumerator ForceLoadAllHeightmapLODsCo() {
        yield return StartCoroutine(HeightmapDataPool.Instance.ForceLoadAllLODsCo());
    }

    public IEnumerator ForceLoadAllLODsCo() {
        yield return StartCoroutine(ForceLoadAllHeightmapLODsCo());
        yield return StartCoroutine(ForceLoadAllLODsCo(TerrainTexturePool.InstanceSatelliteTextures));
        yield return StartCoroutine(ForceLoadAllLODsCo(TerrainTexturePool.InstanceGradients));
    }

    IEnumerator ForceLoadAllLODsCo(TerrainTexturePool pool) {
        if (pool != null) {
            pool.MaxTextureCount = 100000;
            yield return StartCoroutine(pool.ForceLoadAllLODsCo(this));
        }
    }

    public void SetHighEndSettings() {
        SetMeshSubdivisionDistanceFactor(5f);
        SetTextureSizeOnScreenFactor(2f);
        SetTimeBetweenMeshBuilds(0.00001f);
        SetTimeBetweenTextureLoads(0.00001f);
        SetMaxTextureCount(100000);
        SetMaxGradientCount(100000);
        TerrainMeshPool.Instance.SetDelayLoads(false);
    }
}

public class SettingRange {
    public float MinValue;
    public float MaxValue;
    public bool Continuous;
    public int Increment;

    public SettingRange() {
    }

    public SettingRange(float min, float max, bool continuous, int? increment = null) {
        MinValue = min;
        MaxValue = max;
        Continuous = continuous;
        if (increment.HasValue)
            Increment = increment.Value;
    }
}

/// <summary>
/// Provide access to altitude for inner and surrounding terrain based on X and Z coords. Used for software plane rendering.
/// </summary>
public class TerrainHeightmap {
	private TerrainFacade.AssetManager assetManager;
	private BigMapGrid grid;
	private AdvancedHeightmapData[,] tilesDSM;
	private AdvancedHeightmapData[,] tilesDTM;
	private HeightmapData surroundingTerrain;

	private bool encrypted;

	private HeightmapData.Buffer buffer = new HeightmapData.Buffer (526338);

	public TerrainHeightmap (TerrainFacade.AssetManager assetManager_, bool encrypted_)
	{
		if(Application.isPlaying)
			Debug.LogWarning("TerrainHeightmap should not be used at runtime");

		assetManager = assetManager_;
		encrypted = encrypted_;
        
        grid = assetManager.GetGrid ();
        tilesDSM = new AdvancedHeightmapData[grid.GetLengthX (), grid.GetLengthZ ()];
        tilesDTM = new AdvancedHeightmapData[grid.GetLengthX (), grid.GetLengthZ ()];
        surroundingTerrain = new HeightmapData();
        surroundingTerrain.ReadBinary(assetManager.GetSurroundingTerrainDataPath(), buffer);
    }

	public float GetAltitude (float x, float z, BigMap.TerrainType terrainType)
	{        
        AdvancedHeightmapData heightmap = GetTile(x, z, terrainType);
        if (heightmap != null) {           
            return heightmap.GetFullHeightmap().GetHeight(x, z);            
        }
        else {            
            return surroundingTerrain.GetHeight(x, z);            
        }
    }

    public Vector3 PlaneToModel(Vector2 planePoint, bool surface)
    {
        float y = GetAltitude(planePoint.x, planePoint.y, surface ? BigMap.TerrainType.DSM : BigMap.TerrainType.DTM);
        return new Vector3(planePoint.x, y, planePoint.y);
    }

    AdvancedHeightmapData GetTile (float x, float z, BigMap.TerrainType terrainType)
    {
        int tileX;
        int tileZ;
        this.grid.GetTileCoordinate (x, z, out tileX, out tileZ);

		if (!grid.HasTile (tileX, tileZ))
		{
			return null;
		}
        AdvancedHeightmapData[,] tiles = terrainType == BigMap.TerrainType.DSM ? tilesDSM : tilesDTM;

		if (tiles [tileX, tileZ] == null) {
			string path = BigMap.GetHeightmapPath (assetManager, tileX, tileZ, encrypted, false);
			string deltaPath = BigMap.GetHeightmapPath (assetManager, tileX, tileZ, encrypted, true);

			List<int> currentLODsPerHeightmap = new List<int>(new int[1]); // Load just the LOD0 at first

			AdvancedHeightmapData tile = new AdvancedHeightmapData ();
			tile.ReadBinary (path, encrypted, buffer, currentLODsPerHeightmap, true);

			currentLODsPerHeightmap.Add(tile.GetLevelCount()-1); // load the last LOD next
			tile.ReadBinary (path, encrypted, buffer, currentLODsPerHeightmap, true);

			if (terrainType == BigMap.TerrainType.DSM)
				// Delta files exist only for DSM-based terrains.
				tile.ReadAndApplyAdditiveHeightmapData (deltaPath, true, currentLODsPerHeightmap);

			tiles [tileX, tileZ] = tile;
		}
		
		return tiles [tileX, tileZ];
	}
}
