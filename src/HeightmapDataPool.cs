#define DALVOLIX_DEV

using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

// Behaviour: Loads and owns heightmap data for tiles
//
// Operation:
//  - Updates the job queue based on tiles sorted by distance to camera [UpdateQueue()]
//  - The thread reads files from disk and unpacks them to HeightmapData [LoadHeightmaps(), LoadHeightmapLod(), LoadHeightmap()]
//
//  - Because thread is used to pull data, there should be no moment when user is locked for long to wait loading to finish
//
// See also:
//  AdvancedHeightmapData.ReadLodJob
//  AdvancedHeightmapData.ReadJob

public class HeightmapDataPool {

    private static int s_heightmapsLoadedOnStart = 0;
    public static int HeightmapsLoadedOnStart { 
        get { return s_heightmapsLoadedOnStart; }
        // Negative values are clamped to zero.
        set { s_heightmapsLoadedOnStart = Mathf.Max (0, value); }
    }

    // This is singleton for DalvoLix game
    private static HeightmapDataPool s_instance;
    public static HeightmapDataPool Instance { get { return s_instance; } }
    public static void Init (
        TerrainFacade.AssetManager assetManager_,
        BigMap bigMap_,
        HeightmapData.Buffer buffer_,
        bool useEncryption_,
        int levelCount_,
        bool isStreaming_) {
        // A second call only logs an error and then replaces the existing instance, so the old
        // pool's loading loop keeps running.
        if (s_instance != null) Debug.LogError ("Already has instance");
        s_instance = new HeightmapDataPool (
            assetManager_,
            bigMap_,
            buffer_,
            useEncryption_,
            levelCount_,
            isStreaming_);
    }
    public static System.Collections.IEnumerator Close () {
        // Requests the loading loop to stop; LoadHeightmaps sets the state to Stopped once the
        // file pool is closed, which ends this wait.
        s_instance.loadingLoopState = TerrainTexturePool.LoadingLoopState.Stopping;
        while (s_instance.loadingLoopState == TerrainTexturePool.LoadingLoopState.Stopping) {
            yield return null;
        }
        // The instance is cleared only after the loop has stopped, so no coroutine still uses it.
        s_instance = null;
    }

    // Read all heightmap LODs so that heightmaps don't need to be loaded or streamed on-the-fly
    // This will blow the memory usage out of proportions.
    // Use in Editor only!
    public System.Collections.IEnumerator ForceLoadAllLODsCo () {
        // From now on UpdateQueue asks for the last LOD level of every tile instead of the active
        // one.
        forceLoadAllLODs = true;
        long memUsed1 = MemoryUsed;
        do {
            yield return null;
            // The queue is rebuilt every frame until no job is queued or running.
            UpdateQueue ();
        } while (HasJobs ());
        long memUsed2 = MemoryUsed;
        // Shifting right by 20 converts bytes to megabytes, e.g. 3145728 >> 20 = 3.
        Debug.Log ("Loaded all LODs for Heightmaps. Memory before: " + (memUsed1 >> 20) + "MB, after: " + (memUsed2 >> 20) + "MB");
    }

    private HeightmapData.Buffer buffer;
    private TerrainFacade.AssetManager assetManager; // used to locate data
    private BigMap bigMap; // Used to enumerate tiles
    private bool useEncryption; // Should heightmap data be decrypted
    private bool isStreaming; // Should files be downloaded before they are read

    private int levelCount;

    // Queue will keep jobs sorted by distance to camera. 
    // Order is important because player probably wants to see the heightmap closest to him loaded first
    private FileJobPool<Job> filePool;

    // This job is threaded and runs in separate thread. There no other jobs running except this item
    private Job threadedJob;

    // Read all LODs at once. High memory usage - use in Editor only
    private bool forceLoadAllLODs;

    // State of background loading thread
    private TerrainTexturePool.LoadingLoopState loadingLoopState;

    // Since maps can be read as dtm or dsm, some tiles may be read in wrong heightmap type and need to be changed
    private bool switchingTerrainGeometryType;

    private BigMap.TerrainType terrainType;

    private HeightmapDataPool
        (TerrainFacade.AssetManager assetManager_,
        BigMap bigMap_,
        HeightmapData.Buffer buffer_,
        bool useEncryption_,
        int levelCount_,
        bool isStreaming_) {
        assetManager = assetManager_;
        bigMap = bigMap_;
        buffer = buffer_;
        useEncryption = useEncryption_;
        isStreaming = isStreaming_;
        levelCount = levelCount_;
        // Must exist before the coroutines below start, because both use it.
        filePool = new FileJobPool<Job> ();

        if (isStreaming) {
            // When streaming, files are downloaded in a separate coroutine before jobs using them
            // become ready.
            bigMap.StartCoroutine (filePool.DownloadFiles (bigMap));
        }
        bigMap.StartCoroutine (LoadHeightmaps (bigMap));

    }


    // Function that needs to be run regularily so the queue would be up to date
    public void UpdateQueue () {
        // Throw away the jobs, they will be re-filled with fresh data
        filePool.Clear ();

        int lodLevel;
        foreach (var item in bigMap.GetSortedTiles ()) {

            // Checks

            #region filtering

            MegaTile tilePtr = item.tile;
            AdvancedHeightmapData heightmapPtr = tilePtr.GetAdvancedHeightmap ();
            // Forced loading targets the last level; otherwise the tile's highest active LOD is
            // targeted.
            lodLevel = forceLoadAllLODs ? heightmapPtr.GetLevelCount () - 1 : tilePtr.GetMaxActiveLODLevel ();

            // If data is loaded, then it can be used and skipped here
            if (heightmapPtr.ReadyForLOD (lodLevel)) { continue; }

            // jobs[heightmapPtr] is set to be read and is about to read next required LOD level => skip
            if (threadedJob != null && heightmapPtr == threadedJob.heightmap && lodLevel <= threadedJob.requiredLODLevel) { continue; }

            #endregion

            if (isStreaming) {
                // Also requests one level beyond the needed one, clamped to the last level; e.g.
                // with 5 levels and lodLevel 4 it stays 4.
                int lastLODLevelRequired = Mathf.Min (levelCount - 1, lodLevel + 1); // +1 for next LOD

                // Each missing level from 0 up gets its own LOD job, so coarse levels are fetched
                // before finer ones.
                for (int i = 0; i <= lastLODLevelRequired; ++i) {
                    if (heightmapPtr.HasLOD (i)) { continue; }

                    Job job = new Job ();
                    job.requiredLODLevel = i;
                    job.heightmap = heightmapPtr;
                    job.lodJob = true;


                    string lodHeightmapPath = BigMap.GetHeightmapLODPath (assetManager, item.x, item.z, i, useEncryption);
                    string lodDeltaHeightmapPath = BigMap.GetHeightmapLODPath (assetManager, item.x, item.z, i, useEncryption, true);
                    string lodHeightmapURL = BigMap.GetHeightmapLODStreamingPath (assetManager, item.x, item.z, i, useEncryption);
                    string lodDeltaHeightmapURL = BigMap.GetHeightmapLODStreamingPath (assetManager, item.x, item.z, i, useEncryption, true);

                    // The same job is registered for both the base and the delta file, so it
                    // should only become ready once both are available.
                    filePool.AddJob (job, lodHeightmapPath, lodHeightmapURL);
                    filePool.AddJob (job, lodDeltaHeightmapPath, lodDeltaHeightmapURL);
                }
            }
            else {
                Job job = new Job ();
                job.heightmap = heightmapPtr;
                job.requiredLODLevel = lodLevel;
                // Without streaming there is nothing to download; the job is added twice to match
                // the two-file registration used by streaming jobs.
                filePool.AddJobWithoutFile (job);
                filePool.AddJobWithoutFile (job);
            }
        }
    }

    public bool HasJobs () {
        // A job still running in the thread counts as pending even when the queue is empty.
        return filePool.Count > 0 || threadedJob != null;
    }




    // Loop-thread forever loads heightmaps and writes result to HeightmapPool
    private System.Collections.IEnumerator LoadHeightmaps (MonoBehaviour owner) {
        // NOTE: Opening files is still bound to main-thread so if possible then open all files first and
        // queue the jobs later
        while (true) {
            yield return null;

            while
            (loadingLoopState == TerrainTexturePool.LoadingLoopState.Running
                && (filePool.ReadyJobs.Count() == 0 || switchingTerrainGeometryType)) {
                yield return null;
            }
            // Any state other than Running leaves the loop and starts the shutdown below.
            if (loadingLoopState != TerrainTexturePool.LoadingLoopState.Running) { break; }

            // The first ready job is the nearest to the camera, because the queue is filled in
            // sorted order.
            Job job = filePool.ReadyJobs.First ();
            // Removed before loading, so a later UpdateQueue does not hand the same job out again.
            filePool.RemoveJob (job);
            if (job.lodJob) {
                yield return owner.StartCoroutine (LoadHeightmapLod (job));
            }
            else {
                yield return owner.StartCoroutine (LoadHeightmap (job));
            }
        }
        Debug.Log ("HeightmapData loading loop stopped");
        yield return owner.StartCoroutine (filePool.Close ());
        loadingLoopState = TerrainTexturePool.LoadingLoopState.Stopped;
    }


    // Loads only LOD-levels then reads heightmap in 1 go. Should be faster but it doesn't provide
    // progress on partially read heightmap and because user is given mostly loaded heightmap the user
    // may get hitched in rendering
    private System.Collections.IEnumerator LoadHeightmapLod (Job job) {
        AdvancedHeightmapData hd = job.heightmap;

        BigMap.SortableTile tileToLoad = null;
        var tiles = bigMap.GetSortedTiles (); // sorted tiles by distance to cam
        // Searching from the far end, the match that remains is the one nearest the camera.
        for (int i = tiles.Count - 1; i >= 0; --i) // so get it from the end
        {
            BigMap.SortableTile candidate = tiles[i];
            MegaTile tilePtr = candidate.tile;
            if (tilePtr.GetAdvancedHeightmap () == hd) {
                tileToLoad = candidate;
            }
        }

        if (hd.ReadyForLOD (job.requiredLODLevel)) {
            // just in case
            Debug.LogError ("Internal error: AdvancedHeightmapData must not be loaded");
            yield break;
        }
        // Memory is allocated on the main thread before the worker thread writes into it.
        hd.AllocateHeightmap (job.requiredLODLevel);

        if (threadedJob != null) { Debug.LogError ("Threaded job is already set!"); }
        // Setting this makes UpdateQueue skip this heightmap and makes a geometry switch wait
        // until the read ends.
        threadedJob = job;

        // Load DTM (or DSM) from LOD file. After that read DH channel from separate file if NOT combined format
        string lodHeightmapPath = BigMap.GetHeightmapLODPath (
            assetManager,
            tileToLoad.x,
            tileToLoad.z,
            job.requiredLODLevel,
            useEncryption);

        // The delta file is only read for DTM; with DSM it is left out.
        string lodArtificialHeightmapPath = terrainType == BigMap.TerrainType.DTM
            ? BigMap.GetHeightmapLODPath (
                assetManager,
                tileToLoad.x,
                tileToLoad.z,
                job.requiredLODLevel,
                useEncryption,
                true)
            : null;

        // The LOD index is passed reversed; e.g. with 5 levels, LOD 0 becomes 4.
        AdvancedHeightmapData.ReadLodJob readJob = new AdvancedHeightmapData.ReadLodJob (hd, levelCount - job.requiredLODLevel - 1, lodHeightmapPath, useEncryption, buffer, lodArtificialHeightmapPath, true);

        if (isStreaming) {
            // Marks the files as in use for the length of the read.
            MonoBehaviourSingleton<DownloadableFileCache>.Instance.UseFile (lodHeightmapPath);
            if (lodArtificialHeightmapPath != null) { MonoBehaviourSingleton<DownloadableFileCache>.Instance.UseFile (lodArtificialHeightmapPath); }
        }
        // Runs on the main thread; only Run goes to the worker thread.
        readJob.Preprocess ();

        Thread task = new Thread (readJob.Run);
        task.Start ();

        while (task.IsAlive) {
            yield return null;
        }
        // Runs on the main thread once the thread has ended, making the data active.
        readJob.Postprocess (); // activate heightmap

        if (isStreaming) {
            MonoBehaviourSingleton<DownloadableFileCache>.Instance.ReleaseFile (lodHeightmapPath);
            if (lodArtificialHeightmapPath != null) { MonoBehaviourSingleton<DownloadableFileCache>.Instance.ReleaseFile (lodArtificialHeightmapPath); }
        }

        threadedJob = null;
    }

    // When new lod level -based heightmap is required then load required LOD but preload
    // next LOD level form same filePool so that next load will be faster
    private System.Collections.IEnumerator LoadHeightmap (Job job) {
        AdvancedHeightmapData hd = job.heightmap;

        if (hd.ReadyForLOD (job.requiredLODLevel)) {
            // just in case
            Debug.LogError ("Internal error: AdvancedHeightmapData must not be loaded");
            yield break;
        }

        BigMap.SortableTile tileToLoad = null;
        List<int> lodsToLoad = new List<int> ();

        // always load next lod too
        int lastLODToLoad = Mathf.Min (levelCount - 1, job.requiredLODLevel + 1);
        for (int i = 0; i <= lastLODToLoad; ++i) {
            if (!hd.HasLOD (i)) {
                lodsToLoad.Add (i);
            }
        }

        // In editor: Forcibly read all LOD levels
        if (forceLoadAllLODs) {
            foreach (var item in bigMap.GetSortedTiles ()) // sorted tiles by distance to cam
            {
                if (item.tile.GetAdvancedHeightmap () == hd) {
                    tileToLoad = item;
                }
            }
        }
        else {
            bool allseemsgood = true;

            // Iterate through all tiles. Different tiles may be neightbours to current tile and have
            // heightmap data that is not available for files being loaded.
            var tiles = bigMap.GetSortedTiles (); // sorted tiles by distance to cam
            // Walks from the far end, so the nearest matching tile is the last one assigned.
            for (int i = tiles.Count - 1; i >= 0; --i) // so get it from the end
            {
                BigMap.SortableTile candidate = tiles[i];
                MegaTile tilePtr = candidate.tile;

                // get the the actual heightmap currently being loaded
                if (tilePtr.GetAdvancedHeightmap () == hd) {
                    tileToLoad = candidate;
                }

                // search for heightmap that has most data ready
                if (!allseemsgood) {
                    continue;
                }

                int maxLevel = tilePtr.GetMaxActiveLODLevel ();
                AdvancedHeightmapData heightmapPtr = tilePtr.GetAdvancedHeightmap ();
                allseemsgood = false;

                // Starts two levels above the other tile's active level and only copies levels
                // this heightmap is missing.
                for (int lod = maxLevel + 2; lod <= lastLODToLoad; ++lod) {
                    if (!hd.HasLOD (lod) && heightmapPtr.HasLOD (lod)) {
                        hd.TakeHeightmapFrom (heightmapPtr, lod);
                    }
                    else if (!hd.HasLOD (lod)) {
                        allseemsgood = true;
                    }
                }
            }
        }

        for (int i = 0; i <= lastLODToLoad; ++i) {
            if (hd.HasLOD (i)) { continue; }

            // Only missing levels are allocated, so data taken from other tiles is kept.
            hd.AllocateHeightmap (i);
        }

        if (threadedJob != null) { Debug.LogError ("Threaded job is already set!"); }
        threadedJob = job;

        // Base and delta paths come from the matching tile; if no tile matches, tileToLoad is null
        // here.
        string deltaHeightmapPath = terrainType == BigMap.TerrainType.DTM ? tileToLoad.deltaHeightmapPath : null;
        AdvancedHeightmapData.ReadJob readJob
            = new AdvancedHeightmapData.ReadJob (hd, lodsToLoad, tileToLoad.heightmapPath, useEncryption, buffer, deltaHeightmapPath, true);
        readJob.Preprocess ();

        Thread task = new Thread (readJob.Run);
        task.Start ();

        while (task.IsAlive) { yield return null; } // active loading loop
        readJob.Postprocess ();   // blocking

        threadedJob = null;
    }

    // Show which LODs are loaded for each tile
    public void OnDrawGizmos () {
        foreach (BigMap.SortableTile item in bigMap.GetSortedTiles ()) {
            AdvancedHeightmapData heightmapPtr = item.tile.GetAdvancedHeightmap ();
            if (heightmapPtr == null) { continue; }

            Bounds bounds = heightmapPtr.bounds;
            // Each loaded LOD is drawn as a smaller nested rectangle so the levels can be told
            // apart.
            bounds.size *= 0.95f;
            Vector3 shrink = Vector3.one * bounds.size.x * 0.05f;
            for (int i = 0; i < levelCount; ++i) {
                if (heightmapPtr.HasLOD (i)) {
                    DrawDebug.DrawRect (bounds, 3000f, Color.yellow);
                }
                bounds.size -= shrink;
            }
        }
    }

    // combined file is around 4GB and takes over 3 minutes to read
    //
    // after 1.37: each tile has its own extra heightmap so still takes a minutes to read 
    // but switching to DVM should be instant
    public System.Collections.IEnumerator SwitchTerrainGeometryTypeCo (MonoBehaviour owner, BigMap.TerrainType terrainType_) {
        // Delta heights are added or subtracted, so applying the same direction twice would double
        // the change.
        if (terrainType == terrainType_) {
            Debug.LogError ("Applying Additive heightmap in same direction twice is not allowed");
            yield break;
        }
        if (switchingTerrainGeometryType) {
            Debug.LogError ("Already switching terrain geometry type");
            // Waits for the running switch to finish, then switches again unless it already reached this type.
            while (switchingTerrainGeometryType) { yield return null; }
            if (terrainType == terrainType_) {
                Debug.LogError ("Applying Additive heightmap in same direction twice is not allowed");
                yield break;
            }
        }
        switchingTerrainGeometryType = true;

        // No files needs to be loaded - the data must be used, else it won't switch
        // While switchingTerrainGeometryType is set, the loading loop is paused

        // Wait until all ongoing threaded data is copied. switchingTerrainGeometryType will stop new loads
        while (threadedJob != null) { yield return null; }

        terrainType = terrainType_;

        int batchSize = 0; // count-down for loading data in chunks

        BigMapGrid grid = bigMap.GetGrid ();

        // Without streaming each tile's own delta file is applied to every loaded LOD.
        if (!isStreaming) {
            // Read deltaheightmap from each tile file and add to DTM (or DSM) data
            foreach (BigMap.SortableTile st in bigMap.GetSortedTiles ()) {
                AdvancedHeightmapData ahd = st.tile.GetAdvancedHeightmap ();
                List<int> lodsToChange = new List<int> ();
                for (int i = 0; i < levelCount; ++i) {
                    if (ahd.HasLOD (i)) {
                        lodsToChange.Add (i);
                    }
                }

                // Remove/add DH differences to the heightmap data
                st.tile.GetAdvancedHeightmap ()
                    .ReadAndApplyAdditiveHeightmapData (
                    st.deltaHeightmapPath,
                    terrainType == BigMap.TerrainType.DSM,
                    lodsToChange);

                batchSize++; // distribute to multiple frames
                // Yields after every 3 tiles to spread the work over several frames.
                if (batchSize >= 3) {
                    batchSize = 0;
                    yield return null; // wait after 3 reads
                }
            }
            switchingTerrainGeometryType = false;
            yield break;
        }

        // Switching from DTM to DSM must be done like this or the whole file will be read again
        using (BinaryReader readerDeltaHeightmap = AdvancedHeightmapData.Combined.
            ReadAdditiveHeightmapHeader (bigMap.CombinedDeltaHeightmapPath (), grid)) {
            int x = 0;
            int tile = 0;
            while (x < grid.GetLengthX ()) {
                int z = 0;
                while (z < grid.GetLengthZ ()) {
                    if (grid[x, z]) {
                        AdvancedHeightmapData.Combined.ReadAndApplyAdditiveHeightmapData (
                            readerDeltaHeightmap,
                            bigMap.GetTile (x, z).GetAdvancedHeightmap (),
                            terrainType == BigMap.TerrainType.DSM);
                        // Yields on tile 0 and then after every 20 tiles.
                        if (tile % 20 == 0) {
                            yield return null;
                        }
                        tile++;
                    }
                    z++;
                }
                x++;
            }
        }

        // Read LODs - they are in non combined format
        foreach (BigMap.SortableTile st in bigMap.GetSortedTiles ()) {
            AdvancedHeightmapData ahd = st.tile.GetAdvancedHeightmap ();
            for (int i = 2; i < levelCount; ++i) // skip first 2 LODlevels cause allready read
            {
                if (!ahd.HasLOD (i)) { continue; }

                string deltaHeightmapPath = BigMap.GetHeightmapLODPath (assetManager, st.x, st.z, i, useEncryption, true);
                string deltaHeightmapStreamingPath = BigMap.GetHeightmapLODStreamingPath (
                    assetManager,
                    st.x,
                    st.z,
                    i,
                    useEncryption,
                    true);

                // The delta file must be on disk before File.Open below.
                yield return owner.StartCoroutine (filePool.DownloadFile (owner, deltaHeightmapPath, deltaHeightmapStreamingPath));

                using (BinaryReader reader = new BinaryReader (File.Open (deltaHeightmapPath, FileMode.Open))) { 
                    ahd.GetHeightmapFromLOD (i).ReadAndApplyAdditiveHeightmapData (
                        reader,
                        terrainType == BigMap.TerrainType.DSM);
                }
            }
            batchSize++; // distribute to multiple frames
            if (batchSize >= 3) {
                batchSize = 0;
                yield return null; // wait after 3 reads, avoid freeze
            }
        }

        // Clears the flag so the loading loop continues with the new terrain type.
        switchingTerrainGeometryType = false;

    }

    // add up all memory usage in heightmaps
    public long MemoryUsed {
        get { long memUsed = 0;
            foreach (var item in bigMap.GetSortedTiles ()) {
                // Walks all tiles, so the cost grows with the map size.
                memUsed += item.tile.GetAdvancedHeightmap ().MemoryUsed;
            }
            return memUsed;
        }
    }
    // Use this as indexing for job
    private class Job {
        // LOD = Level Of Detail
        public int requiredLODLevel;

        // this is where data is written
        public AdvancedHeightmapData heightmap;

        // if false, load the whole heightmap
        public bool lodJob;
    }
}
