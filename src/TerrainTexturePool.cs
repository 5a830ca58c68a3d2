#define DALVOLIX_DEV

using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

// Behaviour: Loads and owns the textures (satellite images or gradients) draped over the terrain quads
//
// Operation:
//  - The lowest mipmap of every tile is the tile's main texture; it is always loaded, so every quad has a texture
//  - After each LOD update BigMap clears the jobs and asks a texture for every shown quad [ClearJobs(), LoadTexture()]
//  - A quad gets the finest loaded texture that covers it; the level it should have is queued as a job
//  - The loading loop loads the jobs one at a time, nearest quads first, as BigMap asks for them in that order [LoadTextures()]
//
// Texture levels (the FilePath convention of BigMapSettings.Texture):
//  - level < 0: mipmap -level of the whole tile (folder LOD0_Mipmaps<n>), down to -(mipmapCount - 1)
//  - level 0: the whole tile at full resolution (folder LOD0)
//  - level n > 0: the tile split into 2^n x 2^n textures of the same resolution (folder LOD<n>)
//
// See also:
//  HeightmapDataPool (the same loading loop for heightmaps)
//  TerrainQuadTree.Quad.RequestTexture

public class TerrainTexturePool {

    /// <summary>
    /// State of a pool's loading loop. HeightmapDataPool loops while Running (the default value),
    /// TerrainMeshPool while Looping; Close sets Stopping and waits for the loop to set Stopped.
    /// </summary>
    public enum LoadingLoopState {
        Running = 0,
        Looping,
        Stopping,
        Stopped
    }

    /// <summary>
    /// Estimates how many pixels a quad covers on screen, for the camera of one LOD update.
    /// </summary>
    public class ScreenSizeCalculator {
        private static float s_textureSizeOnScreenFactor = 1f;

        /// <summary>
        /// Texels wanted per screen pixel: above 1 asks for sharper textures, below 1 for coarser ones.
        /// </summary>
        public static float TextureSizeOnScreenFactor {
            get { return s_textureSizeOnScreenFactor; }
            set { s_textureSizeOnScreenFactor = Mathf.Max(0.1f, value); }
        }

        private Vector3 cameraPosition;
        private Plane[] frustum;
        private float pixelsPerUnitAtUnitDistance;
        private float nearClip;

        public ScreenSizeCalculator(Camera cam) {
            cameraPosition = cam.transform.position;
            frustum = GeometryUtility.CalculateFrustumPlanes(cam);
            // Screen pixels covered by one world unit seen from one unit away, e.g. 1080 / (2 * tan(30)) = 935 for a 60 degree view.
            pixelsPerUnitAtUnitDistance = Screen.height / (2f * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad));
            nearClip = Mathf.Max(cam.nearClipPlane, 0.01f);
        }

        /// <summary>
        /// Width in screen pixels of the quad's bounds seen from the nearest point of the bounds,
        /// times TextureSizeOnScreenFactor. applyLimit is set when the bounds are outside the view,
        /// so the quad is held to its tile's main texture. step is the quad's subdivision step
        /// (1 &lt;&lt; mesh LOD level); the size follows from the bounds alone.
        /// </summary>
        public float CalculateScreenSize(Bounds bounds, int step, out bool applyLimit) {
            applyLimit = !GeometryUtility.TestPlanesAABB(frustum, bounds);

            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            Vector3 nearest = new Vector3(
                Mathf.Clamp(cameraPosition.x, min.x, max.x),
                Mathf.Clamp(cameraPosition.y, min.y, max.y),
                Mathf.Clamp(cameraPosition.z, min.z, max.z));
            float distance = Mathf.Max(Vector3.Distance(cameraPosition, nearest), nearClip);

            return bounds.size.x * pixelsPerUnitAtUnitDistance / distance * s_textureSizeOnScreenFactor;
        }
    }

    // ================================================ Static ================================================

    private const string kTextureAssetId = "tex";

    private static TerrainTexturePool s_satelliteTextures;
    private static TerrainTexturePool s_gradients;

    /// <summary>
    /// Null when the area has no satellite textures (no texture mipmaps in its BigMapSettings).
    /// </summary>
    public static TerrainTexturePool InstanceSatelliteTextures { get { return s_satelliteTextures; } }
    public static TerrainTexturePool InstanceGradients { get { return s_gradients; } }

    private static float s_timeBetweenTextureLoads = 0.02f;
    public static float TimeBetweenTextureLoads {
        get { return s_timeBetweenTextureLoads; }
        // Negative intervals are clamped to zero.
        set { s_timeBetweenTextureLoads = Mathf.Max(0f, value); }
    }

    public static void Init(
        TerrainFacade.AssetManager assetManager_,
        BigMapSettings settings_,
        BigMapGrid grid_,
        MonoBehaviour owner_,
        bool useEncryption_,
        bool isStreaming_) {
        if (s_gradients != null) Debug.LogError("Already has instance");

        s_gradients = new TerrainTexturePool(assetManager_, TerrainFacade.AssetManager.TexturesFolder.Gradients,
            settings_, grid_, owner_, useEncryption_, isStreaming_, 30);

        BigMapSettings.Texture satellite = settings_.GetSettings(TerrainFacade.AssetManager.TexturesFolder.Textures);
        s_satelliteTextures = satellite.mipmapCount > 0
            ? new TerrainTexturePool(assetManager_, TerrainFacade.AssetManager.TexturesFolder.Textures,
                settings_, grid_, owner_, useEncryption_, isStreaming_, 150)
            : null;
    }

    /// <summary>
    /// Stops both loading loops, waits for them and unloads every texture.
    /// </summary>
    public static IEnumerator Close(MonoBehaviour owner) {
        if (s_satelliteTextures != null) {
            yield return owner.StartCoroutine(s_satelliteTextures.CloseInternal());
        }
        if (s_gradients != null) {
            yield return owner.StartCoroutine(s_gradients.CloseInternal());
        }
        s_satelliteTextures = null;
        s_gradients = null;
    }

    /// <summary>
    /// File name of one texture of a tile: the whole tile (mipmaps and LOD 0) is "A1_0_0", the
    /// part (2, 3) of a tile split at LOD 2 is "A1_2_3".
    /// </summary>
    public static string GetTextureFileNameWithoutExtension(int lod, string tileFileName, int subX, int subZ) {
        if (lod <= 0) {
            return tileFileName + "_0_0";
        }
        return tileFileName + "_" + subX + "_" + subZ;
    }

    // ================================================ Instance ================================================

    private TerrainFacade.AssetManager assetManager;
    private TerrainFacade.AssetManager.TexturesFolder folder;
    private BigMapSettings.Texture textureSettings;
    private BigMapGrid grid;
    private MonoBehaviour owner;
    private bool useEncryption;
    private bool isStreaming;

    // Material properties the texture and its world-to-uv transform go to (null texture property: mainTexture)
    private string textureProperty;
    private string transformProperty;

    private bool active = true;
    private int maxLODLevel;
    private int maxTextureCount;

    private Dictionary<TextureId, LoadedTexture> textures = new Dictionary<TextureId, LoadedTexture>();
    // Textures that could not be loaded are not asked for again
    private HashSet<TextureId> failed = new HashSet<TextureId>();
    // The texture given to each quad, to know which textures are in use
    private Dictionary<TerrainQuadTree.Quad, TextureId> quadTextures = new Dictionary<TerrainQuadTree.Quad, TextureId>();

    // Jobs are kept in the order they were asked for, which is the order of the tiles' distance to the camera
    private FileJobPool<Job> filePool;
    private Job loadingJob;
    private LoadingLoopState loadingLoopState = LoadingLoopState.Running;
    private float lastLoadTime = float.MinValue;

    // Read all levels of all tiles. High memory usage - use in Editor only
    private bool forceLoadAllLODs;

    private TerrainTexturePool(
        TerrainFacade.AssetManager assetManager_,
        TerrainFacade.AssetManager.TexturesFolder folder_,
        BigMapSettings settings_,
        BigMapGrid grid_,
        MonoBehaviour owner_,
        bool useEncryption_,
        bool isStreaming_,
        int maxTextureCount_) {
        assetManager = assetManager_;
        folder = folder_;
        textureSettings = settings_.GetSettings(folder_);
        grid = grid_;
        owner = owner_;
        useEncryption = useEncryption_;
        isStreaming = isStreaming_;
        maxTextureCount = maxTextureCount_;
        maxLODLevel = MaxLevel;

        bool gradients = folder == TerrainFacade.AssetManager.TexturesFolder.Gradients;
        textureProperty = gradients ? TerrainQuadTree.Quad.kProperty_Gradient : null;
        transformProperty = gradients ? TerrainQuadTree.Quad.kProperty_GradientTransform : TerrainQuadTree.Quad.kProperty_MainTexTransform;

        // Must exist before the coroutines below start, because both use it.
        filePool = new FileJobPool<Job>();
        if (isStreaming) {
            owner.StartCoroutine(filePool.DownloadFiles(owner));
        }
        owner.StartCoroutine(LoadTextures());

        QueueStandingJobs();
    }

    /// <summary>
    /// Lowest level: the coarsest mipmap, which is the tile's main texture.
    /// </summary>
    private int MinLevel {
        get { return -Mathf.Max(0, textureSettings.mipmapCount - 1); }
    }

    private int MaxLevel {
        get { return Mathf.Max(0, textureSettings.lodCount - 1); }
    }

    /// <summary>
    /// Finest level loaded, clamped to the levels the area has (e.g. -2..2 with 3 mipmaps and 3 LODs).
    /// </summary>
    public int MaxLODLevel {
        get { return maxLODLevel; }
        set { maxLODLevel = Mathf.Clamp(value, MinLevel, MaxLevel); }
    }

    /// <summary>
    /// How many textures besides the main ones may be loaded at once.
    /// </summary>
    public int MaxTextureCount {
        get { return maxTextureCount; }
        set { maxTextureCount = Mathf.Max(1, value); }
    }

    public bool GetActive() {
        return active;
    }

    /// <summary>
    /// An inactive pool neither loads nor hands out textures; its textures stay until UnloadUnused.
    /// </summary>
    public void SetActive(bool active_) {
        active = active_;
        ClearJobs();
    }

    public bool HasJobs() {
        // A texture being loaded counts as pending even when the queue is empty.
        return filePool.Count > 0 || loadingJob != null;
    }

    /// <summary>
    /// Throws the quads' jobs away; the main textures still missing (and, when forced, all levels) stay queued.
    /// </summary>
    public void ClearJobs() {
        filePool.Clear();
        QueueStandingJobs();
    }

    /// <summary>
    /// True when every tile's main texture is loaded (or failed to load), or when the pool is not used.
    /// </summary>
    public bool MainTexturesLoaded() {
        if (!active) {
            return true;
        }
        foreach (BigMapGrid.Tile tile in grid) {
            TextureId id = MainTextureId(tile.x, tile.z);
            if (!textures.ContainsKey(id) && !failed.Contains(id)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Unloads every texture that is neither a main texture nor shown on a quad.
    /// </summary>
    public void UnloadUnused() {
        HashSet<TextureId> used = GetUsedTextures();
        foreach (TextureId id in textures.Keys.ToList()) {
            if (!textures[id].main && !used.Contains(id)) {
                Unload(id);
            }
        }
    }

    /// <summary>
    /// Bytes of the loaded textures, at four bytes a texel.
    /// </summary>
    public long MemoryUsed {
        get {
            long memUsed = 0;
            foreach (LoadedTexture loaded in textures.Values) {
                memUsed += (long)loaded.texture.width * loaded.texture.height * 4;
            }
            return memUsed;
        }
    }

    // Read all texture levels so that textures don't need to be loaded or streamed on-the-fly
    // This will blow the memory usage out of proportions.
    // Use in Editor only!
    public IEnumerator ForceLoadAllLODsCo(MonoBehaviour owner_) {
        forceLoadAllLODs = true;
        long memUsed1 = MemoryUsed;
        QueueStandingJobs();
        do {
            yield return null;
        } while (HasJobs());
        long memUsed2 = MemoryUsed;
        Debug.Log("Loaded all LODs for " + folder + ". Memory before: " + (memUsed1 >> 20) + "MB, after: " + (memUsed2 >> 20) + "MB");
    }

    /// <summary>
    /// Gives the quad at (x, z) with the given size the finest loaded texture that covers it, and
    /// queues the level it should have when that one is not loaded yet. The level wanted has at
    /// least as many texels across the quad as the quad has pixels on screen, within MaxLODLevel;
    /// with applyLimit (quad out of view) it is the main texture.
    /// </summary>
    public void LoadTexture(float x, float z, float size, TerrainQuadTree.Quad quad, float screenSize, bool applyLimit) {
        if (!active) {
            return;
        }

        int tileX, tileZ;
        float centerX = x + size / 2;
        float centerZ = z + size / 2;
        grid.GetTileCoordinate(centerX, centerZ, out tileX, out tileZ);
        if (!grid.HasTile(tileX, tileZ)) {
            return;
        }

        float tileSize = grid.GetTileSize();
        int wantedLevel = applyLimit ? MinLevel : GetWantedLevel(size, tileSize, screenSize);
        // A texture of level n > 0 is a 1/2^n part of the tile, and one quad shows one texture,
        // so the quad must fit in such a part, e.g. a quad of a quarter of the tile allows level 2.
        int fittingLevel = Mathf.FloorToInt(Mathf.Log(tileSize / size, 2f) + 0.001f);
        wantedLevel = Mathf.Clamp(Mathf.Min(wantedLevel, Mathf.Min(fittingLevel, maxLODLevel)), MinLevel, MaxLevel);

        Vector3 tileCenter = grid.GetTileCenter(tileX, tileZ);
        float tileMinX = tileCenter.x - tileSize / 2;
        float tileMinZ = tileCenter.z - tileSize / 2;

        for (int level = wantedLevel; level >= MinLevel; --level) {
            TextureId id = GetTextureId(tileX, tileZ, level, centerX - tileMinX, centerZ - tileMinZ, tileSize);
            LoadedTexture loaded;
            if (textures.TryGetValue(id, out loaded)) {
                Apply(quad, id, loaded, tileMinX, tileMinZ, tileSize);
                break;
            }
            if (level == wantedLevel) {
                QueueJob(id, false);
            }
        }
    }

    // Level whose texels across the quad reach its size on screen, e.g. a 1024 texel tile seen 2000 px wide needs level 1.
    private int GetWantedLevel(float size, float tileSize, float screenSize) {
        float lod0TexelsAcrossQuad = textureSettings.GetLOD0Resolution() * size / tileSize;
        if (lod0TexelsAcrossQuad <= 0f || screenSize <= 0f) {
            return MinLevel;
        }
        return Mathf.CeilToInt(Mathf.Log(screenSize / lod0TexelsAcrossQuad, 2f) - 0.001f);
    }

    private TextureId MainTextureId(int tileX, int tileZ) {
        return new TextureId(tileX, tileZ, MinLevel, -1, -1);
    }

    // The texture of the given level holding the point (localX, localZ) of the tile
    private static TextureId GetTextureId(int tileX, int tileZ, int level, float localX, float localZ, float tileSize) {
        if (level < 0) {
            return new TextureId(tileX, tileZ, level, -1, -1);
        }
        int count = 1 << level;
        float partSize = tileSize / count;
        int subX = Mathf.Clamp(Mathf.FloorToInt(localX / partSize), 0, count - 1);
        int subZ = Mathf.Clamp(Mathf.FloorToInt(localZ / partSize), 0, count - 1);
        return new TextureId(tileX, tileZ, level, subX, subZ);
    }

    private void Apply(TerrainQuadTree.Quad quad, TextureId id, LoadedTexture loaded, float tileMinX, float tileMinZ, float tileSize) {
        loaded.lastUsedTime = Time.time;
        quadTextures[quad] = id;

        // World XZ to texture UV: uv = (world - textureMin) / textureSize
        float textureSize = tileSize / (1 << Mathf.Max(0, id.level));
        float textureMinX = tileMinX + Mathf.Max(0, id.subX) * textureSize;
        float textureMinZ = tileMinZ + Mathf.Max(0, id.subZ) * textureSize;

        Material material = quad.renderer.material;
        if (textureProperty == null) {
            material.mainTexture = loaded.texture;
        }
        else {
            material.SetTexture(textureProperty, loaded.texture);
        }
        material.SetVector(transformProperty, new Vector4(1f / textureSize, 1f / textureSize, -textureMinX / textureSize, -textureMinZ / textureSize));
    }

    // Main textures first, then (when forced) every level of every tile
    private void QueueStandingJobs() {
        if (!active) {
            return;
        }
        foreach (BigMapGrid.Tile tile in grid) {
            QueueJob(MainTextureId(tile.x, tile.z), true);
        }
        if (!forceLoadAllLODs) {
            return;
        }
        foreach (BigMapGrid.Tile tile in grid) {
            for (int level = MinLevel + 1; level <= MaxLevel; ++level) {
                int count = level <= 0 ? 1 : 1 << level;
                for (int subX = 0; subX < count; ++subX) {
                    for (int subZ = 0; subZ < count; ++subZ) {
                        QueueJob(level < 0 ? new TextureId(tile.x, tile.z, level, -1, -1) : new TextureId(tile.x, tile.z, level, subX, subZ), false);
                    }
                }
            }
        }
    }

    private void QueueJob(TextureId id, bool main) {
        if (textures.ContainsKey(id) || failed.Contains(id)) {
            return;
        }
        if (loadingJob != null && loadingJob.id.Equals(id)) {
            return;
        }
        if (filePool.AllJobs.Any(j => j.id.Equals(id))) {
            return;
        }

        Job job = new Job();
        job.id = id;
        job.main = main;
        job.path = GetTexturePath(id, false);

        if (isStreaming) {
            filePool.AddJob(job, job.path, GetTexturePath(id, true));
        }
        else {
            filePool.AddJobWithoutFile(job);
        }
    }

    private string GetTexturePath(TextureId id, bool streaming) {
        int lod = Mathf.Max(0, id.level);
        int mipmap = Mathf.Max(0, -id.level);
        string folderPath = streaming
            ? assetManager.GetTextureLODStreamingPath(folder, lod, mipmap)
            : assetManager.GetTextureLODPath(folder, lod, mipmap);
        return folderPath + GetTextureFileNameWithoutExtension(id.level, BigMap.GetFileAddress(id.tileX, id.tileZ), id.subX, id.subZ)
            + "." + Crypto.GetTextureExtension(useEncryption);
    }

    // Textures shown on a quad that is on screen
    private HashSet<TextureId> GetUsedTextures() {
        HashSet<TextureId> used = new HashSet<TextureId>();
        List<TerrainQuadTree.Quad> gone = new List<TerrainQuadTree.Quad>();
        foreach (KeyValuePair<TerrainQuadTree.Quad, TextureId> pair in quadTextures) {
            MeshRenderer renderer = pair.Key.renderer;
            if (renderer == null) {
                gone.Add(pair.Key);
            }
            else if (renderer.enabled && renderer.gameObject.activeInHierarchy) {
                used.Add(pair.Value);
            }
        }
        foreach (TerrainQuadTree.Quad quad in gone) {
            quadTextures.Remove(quad);
        }
        return used;
    }

    /// <summary>
    /// Unloads the least recently shown unused textures until a new one fits in MaxTextureCount.
    /// False when every loaded texture is in use.
    /// </summary>
    private bool MakeRoomForTexture() {
        int count = textures.Values.Count(t => !t.main);
        if (count < maxTextureCount) {
            return true;
        }

        HashSet<TextureId> used = GetUsedTextures();
        List<TextureId> unused = textures.Where(p => !p.Value.main && !used.Contains(p.Key))
                                         .OrderBy(p => p.Value.lastUsedTime)
                                         .Select(p => p.Key)
                                         .ToList();
        foreach (TextureId id in unused) {
            if (count < maxTextureCount) {
                break;
            }
            Unload(id);
            count--;
        }
        return count < maxTextureCount;
    }

    private void Unload(TextureId id) {
        LoadedTexture loaded = textures[id];
        textures.Remove(id);
        Object.Destroy(loaded.texture);
    }

    // Loop forever loads the queued textures, one at a time
    private IEnumerator LoadTextures() {
        while (true) {
            yield return null;

            while (loadingLoopState == LoadingLoopState.Running
                && (filePool.ReadyJobs.Count() == 0 || Time.time - lastLoadTime < s_timeBetweenTextureLoads)) {
                yield return null;
            }
            // Any state other than Running leaves the loop and starts the shutdown below.
            if (loadingLoopState != LoadingLoopState.Running) { break; }

            Job job = filePool.ReadyJobs.First();
            // Removed before loading, so the same job is not handed out again.
            filePool.RemoveJob(job);
            if (textures.ContainsKey(job.id)) { continue; }
            if (!job.main && !MakeRoomForTexture()) { continue; }

            loadingJob = job;
            yield return owner.StartCoroutine(LoadTextureFile(job));
            loadingJob = null;
            lastLoadTime = Time.time;
        }
        Debug.Log("Texture loading loop stopped (" + folder + ")");
        yield return owner.StartCoroutine(filePool.Close());
        loadingLoopState = LoadingLoopState.Stopped;
    }

    private IEnumerator LoadTextureFile(Job job) {
        if (!File.Exists(job.path)) {
            Debug.LogWarning("Texture not found: " + job.path);
            failed.Add(job.id);
            yield break;
        }

        if (isStreaming) {
            // Marks the file as in use for the length of the read.
            MonoBehaviourSingleton<DownloadableFileCache>.Instance.UseFile(job.path);
        }

        CoroutineResult<Texture2D> result = new CoroutineResult<Texture2D>();
        yield return owner.StartCoroutine(BigMapResources.LoadAsset<Texture2D>(job.path, useEncryption, kTextureAssetId, result, owner));

        if (isStreaming) {
            MonoBehaviourSingleton<DownloadableFileCache>.Instance.ReleaseFile(job.path);
        }

        if (result.val == null) {
            failed.Add(job.id);
        }
        else if (loadingLoopState != LoadingLoopState.Running || textures.ContainsKey(job.id)) {
            Object.Destroy(result.val);
        }
        else {
            result.val.name = Path.GetFileNameWithoutExtension(job.path);
            textures[job.id] = new LoadedTexture(result.val, job.main);
        }
    }

    private IEnumerator CloseInternal() {
        // Requests the loading loop to stop; LoadTextures sets the state to Stopped once the file pool is closed.
        loadingLoopState = LoadingLoopState.Stopping;
        while (loadingLoopState == LoadingLoopState.Stopping) {
            yield return null;
        }
        foreach (LoadedTexture loaded in textures.Values) {
            Object.Destroy(loaded.texture);
        }
        textures.Clear();
        quadTextures.Clear();
    }

    // One texture: tile, level and, for levels above 0, the part of the tile (-1 for the whole tile)
    private struct TextureId : System.IEquatable<TextureId> {
        public readonly int tileX;
        public readonly int tileZ;
        public readonly int level;
        public readonly int subX;
        public readonly int subZ;

        public TextureId(int tileX_, int tileZ_, int level_, int subX_, int subZ_) {
            tileX = tileX_;
            tileZ = tileZ_;
            level = level_;
            subX = subX_;
            subZ = subZ_;
        }

        public bool Equals(TextureId other) {
            return tileX == other.tileX && tileZ == other.tileZ && level == other.level && subX == other.subX && subZ == other.subZ;
        }

        public override bool Equals(object obj) {
            return obj is TextureId && Equals((TextureId)obj);
        }

        public override int GetHashCode() {
            return (((tileX * 397 ^ tileZ) * 397 ^ level) * 397 ^ subX) * 397 ^ subZ;
        }
    }

    private class LoadedTexture {
        public Texture2D texture;
        public bool main;
        public float lastUsedTime;

        public LoadedTexture(Texture2D texture_, bool main_) {
            texture = texture_;
            main = main_;
            lastUsedTime = Time.time;
        }
    }

    // Use this as indexing for job
    private class Job {
        public TextureId id;
        public bool main;
        // where the file is read from
        public string path;
    }
}
