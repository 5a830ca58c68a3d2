/*
 * Builds and drives a streamed terrain made of a grid of tiles plus one surrounding terrain mesh
 * and heightmap. Awake starts the Init coroutine, which creates a tile per occupied grid cell,
 * reads every tile heightmap from two shared combined-file readers, builds quad trees and pools,
 * then loads the surrounding heightmap; it yields between steps so loading text can update. Update
 * keeps camera-driven work off until the heightmap, mesh and main textures are ready and no mesh
 * jobs remain, then hides the loading screen. After that, camera movement or pending changes
 * trigger UpdateTiles, which re-sorts tiles by distance, re-evaluates quad-tree subdivision,
 * spreads constraints to neighbouring tiles and applies the result. The StopUpdate flags pause
 * this work during load, reload, geometry switching and shutdown.
 */
#define DALVOLIX_DEV
#pragma warning disable 162
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using UnityEngine;

public class BigMap : MonoBehaviour
{
	/// <summary>
	/// These are assigned at different steps of Init, so the getters below return null if called
	/// before Init reaches them.
	/// </summary>
	TerrainFacade.AssetManager assetManager = null;
	BigMapSettings settings = null;
	BigMapGrid grid = null;
	BorderSettings borderSettings = null;

	public Material initialTerrainMaterial;
	public Material treeMaterial;
	public bool treeRenderingEnabled;
	[HideInInspector]
	public Material surroundingTerrainMaterial;

	GameObject surroundingTerrain;
	HeightmapData surroundingTerrainHeightmap = null;
	/// <summary>
	/// Set only once Init's retry loop has read the heightmap; Update and IsHeightmapReady read it.
	/// </summary>
	bool surroundingTerrainHeightmapLoaded = false;
	/// <summary>
	/// Set at the end of LoadSurroundingTerrainMesh even when no asset came back, so Update's
	/// readiness check can still pass.
	/// </summary>
	bool surroundingTerrainMeshLoaded = false;

	TerrainQuadTree.Neighbours neighbours = null;
	TerrainQuadPool quadPool = null;
	/// <summary>
	/// Indexed by grid x and z; cells the grid marks empty stay null, so check grid.HasTile before
	/// indexing.
	/// </summary>
	MegaTile[,] tiles;
	/// <summary>
	/// Holds the same tiles as the array, re-sorted by camera distance whenever the camera moves,
	/// so index 0 is the nearest tile as of the last sort.
	/// </summary>
	List<SortableTile> sortedTiles;

	public const string kHeightmapDTMFileName = "Heightmap_";
	public const string kHeightmapDSMFileName = "Heightmap_Delta_";
	public const string kCombinedHeightmapDTMFileName = "CombinedHeightmap";
	public const string kCombinedHeightmapDSMFileName = "CombinedHeightmapDelta";
	TerrainFacade.LoadingScreenHandle loadingScreen;
	public const string kSurroundingTerrainId = "go";
	/// <summary>
	/// Set by DelayLoading and cleared inside PerformLoadingDelay, which then waits longer.
	/// </summary>
	bool delayLoading;

	public BigMapSettings GetSettings ()
	{
		return settings;
	}

	public BigMapGrid GetGrid ()
	{
		return grid;
	}

	public BorderSettings GetBorderSettings ()
	{
		return borderSettings;
	}

	public HeightmapData GetSurroundingTerrainHeightmap ()
	{
		return surroundingTerrainHeightmap;
	}

	public MegaTile GetTile (int x, int z)
	{
		return tiles [x, z];
	}

	public List<SortableTile> GetSortedTiles ()
	{
		return sortedTiles;
	}

	/// <summary>
	/// Returns the union of all tile heightmap bounds; with no tiles it returns a zero-size Bounds
	/// at the origin.
	/// </summary>
	public Bounds GetTileBounds ()
	{
		if (sortedTiles.Count == 0)
			return new Bounds ();

		Bounds b = sortedTiles [0].tile.GetAdvancedHeightmap ().bounds;

		foreach (SortableTile tile in sortedTiles)
		{
			b.Encapsulate (tile.tile.GetAdvancedHeightmap().bounds);
		}
		return b;
	}

	/// <summary>
	/// Example: gridX 0, gridZ 0 gives 'A' and 1, so "A1"; gridX 2, gridZ 4 gives "C5". Columns
	/// past 25 continue with non-letter characters.
	/// </summary>
	public static string GetFileAddress (int gridX, int gridZ)
	{
		// +1 because grid[0,0] is in fact 1,1
		return ((char)(gridX + 65)) + "" + (gridZ + 1);
	}

	public bool IsHeightmapReady ()
	{
		return surroundingTerrainHeightmapLoaded;
	}

	void Awake ()
	{
		StartCoroutine (Init ());
	}

	/// <summary>
	/// Delta files always ask for the extension with false, whatever useEncryption is. Example: x
	/// 1, z 0, non-delta gives kHeightmapDTMFileName + "B1" + "." + extension.
	/// </summary>
	static string GetHeightmapFileName (int x, int z, bool useEncryption, bool delta)
	{
		return (delta ? kHeightmapDSMFileName : kHeightmapDTMFileName) +
			BigMap.GetFileAddress (x, z) + "." + Crypto.GetHeightmapExtension (delta ? false : useEncryption);
	}

	public static string GetHeightmapPath (TerrainFacade.AssetManager assetManager, int x, int z, bool useEncryption, bool delta)
	{
		return assetManager.GetHeightmapPath (delta) + GetHeightmapFileName (x, z, useEncryption, delta);
	}

	public static string GetHeightmapStreamingPath (TerrainFacade.AssetManager assetManager, int x, int z, bool useEncryption, bool delta)
	{
		return assetManager.GetHeightmapStreamingPath (delta) + GetHeightmapFileName (x, z, useEncryption, delta);
	}

	public static string GetHeightmapLODPath (TerrainFacade.AssetManager assetManager, int x, int z, int lod, bool useEncryption, bool delta = false)
	{
		return assetManager.GetHeightmapLODPath (delta, lod) + GetHeightmapFileName (x, z, useEncryption, delta);
	}

	public static string GetHeightmapLODStreamingPath (TerrainFacade.AssetManager assetManager, int x, int z, int lod, bool useEncryption, bool delta = false)
	{
		return assetManager.GetHeightmapLODStreamingPath (delta, lod) + GetHeightmapFileName (x, z, useEncryption, delta);
	}

	string CombinedHeightmapPath (bool useEncryption)
	{
		return assetManager.GetHeightmapPath (false) + kCombinedHeightmapDTMFileName + "." + Crypto.GetHeightmapExtension (useEncryption);
	}

	public string CombinedDeltaHeightmapPath ()
	{
		return assetManager.GetHeightmapPath (true) + kCombinedHeightmapDSMFileName + "." + Crypto.GetHeightmapExtension (false);
	}

	IEnumerator Init ()
	{
		assetManager = TerrainFacade.Instance.GetAssetManager ();
		
		loadingScreen = TerrainFacade.Instance.ShowLoadingScreen ("Load BigMap");

		yield return StartCoroutine (PerformLoadingDelay ("#1 Initializing BigMap"));

		// Started without yield, so the mesh loads alongside the rest of Init; Update learns it
		// has finished through surroundingTerrainMeshLoaded.
		StartCoroutine (LoadSurroundingTerrainMesh ());

		settings = assetManager.GetBigMapSettings ();
		grid = assetManager.GetGrid ();

		// This one buffer is reused for every heightmap read in Init and is then handed to
		// HeightmapDataPool.
		HeightmapData.Buffer heightmapBuffer = new HeightmapData.Buffer (526338);

		TerrainMeshPool.Init ();
		
		if (treeRenderingEnabled) {
			TreeMeshPool.Init(treeMaterial);
		}

		sortedTiles = new List<SortableTile> ();

		bool useEncryption = TerrainFacade.Instance.UseEncryption ();
		
		yield return StartCoroutine (PerformLoadingDelay ("#2 Preparing tiles"));
		
		tiles = new MegaTile[grid.GetLengthX(), grid.GetLengthZ()];
		for (int x = 0; x < grid.GetLengthX(); x++) {
			for (int z = 0; z < grid.GetLengthZ(); z++) {
				if (grid [x, z]) {
					GameObject go = new GameObject ("MegaTile_" + x + "x" + z + "__" + GetFileAddress (x, z), typeof(MegaTile));
					go.transform.parent = transform;
					MegaTile tile = go.GetComponent<MegaTile> ();
					tiles [x, z] = tile;
					SortableTile sortableTile = new SortableTile ();
					sortableTile.x = x;
					sortableTile.z = z;
					sortableTile.tile = tile;
					sortableTile.center = grid.GetTileCenter (x, z);

					sortableTile.heightmapPath = GetHeightmapPath (assetManager, x, z, useEncryption, false);
					sortableTile.deltaHeightmapPath = GetHeightmapPath (assetManager, x, z, useEncryption, true);
					sortedTiles.Add (sortableTile);
				}
			}
		}

		// Sorting here makes sortedTiles[0] the tile nearest the main camera; later steps read its
		// resolution, so Init needs at least one occupied grid cell.
		SortTiles (Camera.main.transform.position);

		// Each InitHeightmap call reads from the same two readers, so the x-outer, z-inner order
		// over occupied cells decides which data each tile gets.
		using (BinaryReader readerHeightmap = AdvancedHeightmapData.Combined.ReadHeader (CombinedHeightmapPath (useEncryption), useEncryption, grid))
		{
			using (BinaryReader readerDeltaHeightmap = AdvancedHeightmapData.Combined.ReadAdditiveHeightmapHeader (CombinedDeltaHeightmapPath (), grid))
			{
				for (int x = 0, tile = 0; x < grid.GetLengthX(); x++) {
					for (int z = 0; z < grid.GetLengthZ(); z++) {
						if (!grid [x, z])
							continue;
						tiles [x, z].InitHeightmap (readerHeightmap, readerDeltaHeightmap, heightmapBuffer);

						// The counter only counts occupied cells and is tested before it is
						// incremented, so there is a yield at tiles 0, 20, 40 and so on.
						if (tile % 20 == 0)
						{
							yield return StartCoroutine (PerformLoadingDelay ("#3 Loading Heightmaps"));
						}
						tile++;
					}
				}
			}
		}

		// The cache is reset with the resolution of the nearest tile only.
		TerrainQuadTree.Quad.ResetCache (settings, sortedTiles [0].tile.GetAdvancedHeightmap ().resolution);

		System.GC.Collect ();

		borderSettings = assetManager.GetBorderSettings ();
		quadPool = new TerrainQuadPool ();
		
		yield return StartCoroutine (PerformLoadingDelay ("#4 Initializing QuadTrees"));
		
		float shrinkTextureBorder = borderSettings.shrinkTextureBorder;
		for (int x = 0; x < grid.GetLengthX(); x++) {
			for (int z = 0; z < grid.GetLengthZ(); z++) {
				if (grid [x, z]) {
					// This runs as a separate pass so every neighbour's heightmap already exists;
					// missing neighbours at grid edges or holes are passed as null by
					// GetTileAdvancedHeightmapI.
					tiles [x, z].InitQuadTree (settings,
						GetTileAdvancedHeightmapI (x - 1, z),
						GetTileAdvancedHeightmapI (x, z - 1),
						GetTileAdvancedHeightmapI (x + 1, z),
						GetTileAdvancedHeightmapI (x, z + 1),
						borderSettings.GetTileBorders (x, z), shrinkTextureBorder, initialTerrainMaterial, quadPool);
					if (treeRenderingEnabled)
					{
						TreeMeshPool.Instance.AddNewRandomlyGeneratedTile(10000,tiles[x,z].GetAdvancedHeightmap());
					}
				}
			}
		}

		bool isStreaming = assetManager.IsStreaming;
		HeightmapDataPool.Init (assetManager, this, heightmapBuffer, useEncryption, settings.GetMeshLevelCount(), isStreaming);

		yield return StartCoroutine (PerformLoadingDelay ("#5 Initializing Texture pool"));

		TerrainTexturePool.Init (assetManager, settings, grid, this, useEncryption, isStreaming);

		yield return StartCoroutine (PerformLoadingDelay ("#6 Initializing neighbours"));

		MegaTile tile0 = sortedTiles [0].tile;
		neighbours = new TerrainQuadTree.Neighbours (settings, tile0.GetAdvancedHeightmap ().resolution, settings.GetMeshMaxStep (), grid.GetLengthX (), grid.GetLengthZ ());
		
		yield return StartCoroutine (PerformLoadingDelay ("#7 Loading surrounding terrain heightmap"));

		surroundingTerrainHeightmap = new HeightmapData ();
		bool doneReading = false;
		// Repeats, with a loading delay between tries, until the read succeeds; only
		// OutOfMemoryException is turned into a retry, and any other exception propagates out of
		// the coroutine.
		while (doneReading == false)
		{
			doneReading = LoadSurroundingTerrainHeightmap (surroundingTerrainHeightmap,
				assetManager.GetSurroundingTerrainDataPath (), heightmapBuffer);

			if (!doneReading)
			{
				yield return StartCoroutine (PerformLoadingDelay ("#7.1 Failed to load surrounding terrain heightmap. Retrying."));
			}
		}
		surroundingTerrainHeightmapLoaded = true;

		yield return StartCoroutine (PerformLoadingDelay ("#9 Loading textures & meshes"));
	}

	static bool LoadSurroundingTerrainHeightmap (HeightmapData surroundingTerrainHeightmap, string path, HeightmapData.Buffer buffer)
	{
		try
		{
			surroundingTerrainHeightmap.ReadBinary(path, buffer);
			return true;
		}
		catch (System.OutOfMemoryException ex)
		{
			Debug.LogError ("Failed to allocate memory for heightmap: " + ex);

			return false;
		}
	}

	/// <summary>
	/// The grid converts world x and z into tile indices; the result is null when that cell has no
	/// tile.
	/// </summary>
	public HeightmapData GetTileHeightmap (float x, float z)
	{
		int x1, z1;
		grid.GetTileCoordinate (x, z, out x1, out z1);
		return GetTileHeightmapI (x1, z1);
	}

	/// <summary>
	/// Falls back to the surrounding heightmap outside the tiles, so callers get non-null once Init
	/// has created it.
	/// </summary>
	public HeightmapData GetHeightmap (float x, float z)
	{
		HeightmapData tileHM = GetTileHeightmap (x, z);

		return tileHM != null ? tileHM : surroundingTerrainHeightmap;
	}

	HeightmapData GetTileHeightmapI (int x, int z)
	{
		return grid.HasTile (x, z) ? tiles [x, z].GetAdvancedHeightmap ().GetMaxAvailableHeightmap() : null;
	}

	AdvancedHeightmapData GetTileAdvancedHeightmapI (int x, int z)
	{
		return grid.HasTile (x, z) ? tiles [x, z].GetAdvancedHeightmap () : null;
	}

	/// <summary>
	/// The loaded asset is instantiated and then destroyed with allowDestroyingAssets, leaving only
	/// the copy; every child renderer gets surroundingTerrainMaterial and the OutsideTerrain layer.
	/// </summary>
	IEnumerator LoadSurroundingTerrainMesh ()
	{
		LoadingTimer timer = new LoadingTimer ("SurroundingTerrain AssetBundle loading", 1);
		timer.Start ();
		
		CoroutineResult<GameObject> result = new CoroutineResult<GameObject> ();
		yield return StartCoroutine (BigMapResources.LoadAsset<GameObject> (assetManager.GetSurroundingTerrainGOPath (), false, kSurroundingTerrainId, result, this));
		
		timer.End (false, true, false);

		if (result.val != null)
		{
			surroundingTerrain = (GameObject)Instantiate (result.val);
			DestroyImmediate (result.val, true);
			int outsideTerrainLayer = LayerMask.NameToLayer ("OutsideTerrain");
			surroundingTerrain.transform.parent = transform;
			surroundingTerrain.layer = outsideTerrainLayer;

			Renderer[] rends = surroundingTerrain.GetComponentsInChildren<Renderer>();
			
			foreach (Renderer r in rends)
			{
				r.material = surroundingTerrainMaterial;
				r.gameObject.layer = outsideTerrainLayer;
			}
		}
		
		surroundingTerrainMeshLoaded = true;
	}

	/// <summary>
	/// Blocks the calling thread for 150 ms, then asks the next PerformLoadingDelay to wait extra
	/// frames.
	/// </summary>
	public void DelayLoading ()
	{
		Thread.Sleep (150);
		delayLoading = true;
	}

	/// <summary>
	/// Always yields at least one frame; each pass of the while loop waits at least 5 frames and at
	/// least 150 ms, and repeats if DelayLoading was called again meanwhile.
	/// </summary>
	IEnumerator PerformLoadingDelay (string loadingText)
	{
		TerrainFacade.Instance.SetLoadingText (loadingText, false);
		yield return null;
		while (delayLoading)
		{
			delayLoading = false;

			float startTime = Time.realtimeSinceStartup;
			// Wait at least 5 frames and at least 150ms.
			for (int i = 0; i < 5 || (Time.realtimeSinceStartup - startTime) < 0.150f; ++i)
				yield return null;
		}
	}

	public bool IsInitialLoad ()
	{
		return stopUpdate.initialLoad;
	}

	/// <summary>
	/// Any true flag makes Update return before camera-driven work; initialLoad starts true, so
	/// nothing updates until the first load completes.
	/// </summary>
	class StopUpdate {
		public bool initialLoad = true;
		public bool reload = false;
		public bool updatingTerrainGeometry = false;
		public bool shutDown = false;

		public bool IsActive() {
			return initialLoad || reload || updatingTerrainGeometry || shutDown;
		}
	}
	StopUpdate stopUpdate = new StopUpdate();
	
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.U)) {
			// For automated and playtest testers who do not have a memory
			// warning reporting feature.
			TerrainFacade.Instance.ReceivedMemoryWarning ();
		}

		// Reload sets reload, which sends Update back through this same readiness check; satellite
		// textures are optional and pass when their pool is null.
		if (stopUpdate.initialLoad || stopUpdate.reload) {
			if (surroundingTerrainHeightmapLoaded
				&& surroundingTerrainMeshLoaded
				&& TerrainTexturePool.InstanceGradients.MainTexturesLoaded ()
				&& (TerrainTexturePool.InstanceSatelliteTextures == null
					|| TerrainTexturePool.InstanceSatelliteTextures.MainTexturesLoaded ()))
			{
				if (!TerrainMeshPool.Instance.HasJobs ()) {
					TerrainMeshPool.Instance.SetDelayLoads(true);
					TerrainFacade.Instance.SetLoadingText ("#10 Done", true);
					// Passed before the flags are cleared, so the facade can tell a first load
					// (true) from a reload (false).
					TerrainFacade.Instance.SetBigmapLoadingComplete (stopUpdate.initialLoad);
					TerrainFacade.Instance.HideLoadingScreen (ref loadingScreen);
					stopUpdate.reload = stopUpdate.initialLoad = false;
					System.GC.Collect ();
				}
			}
		}

		if (stopUpdate.IsActive()) {
			return;
		}

		Camera cam = Camera.main;
		Vector3 cameraPosition = cam.transform.position;
		Quaternion cameraRotation = cam.transform.rotation;
		
		// Thresholds are 1 world unit and 1 degree; a position change also counts as a rotation
		// change, so one flag triggers the update for both.
		bool hasPositionDifference = Vector3.Distance(cameraPosition, lastCameraPosition) > 1;
		bool hasRotationDifference = (hasPositionDifference || Quaternion.Angle(cameraRotation, lastCameraRotation) > 1);
		
		// Newly filled meshes or the needsUpdate left by the previous UpdateTiles also trigger a
		// pass, so subdivision keeps advancing while meshes stream in.
		if (needsUpdate || forceUpdate || hasRotationDifference || TerrainMeshPool.Instance.HasMeshesFilledSinceLastCall ()) {
			UpdateTiles (cam, cameraPosition, hasPositionDifference);
			lastCameraPosition = cameraPosition;
			lastCameraRotation = cameraRotation;
		}
	}

	bool needsUpdate = true;
	Vector3 lastCameraPosition;
	Quaternion lastCameraRotation;
	bool forceUpdate = false;
	int maxNeighbourTiles = 0;


	void SortTiles (Vector3 cameraPosition)
	{
		foreach (SortableTile tile in sortedTiles)
		{
			tile.BeforeSort (cameraPosition);
		}

		sortedTiles.Sort ();
	}
	
	/// <summary>
	/// Evaluates distances from farthest to nearest with the flag true; only if nothing asked for
	/// an update does it run a second pass, nearest first, with the flag false.
	/// </summary>
	void UpdateTiles (Camera cam, Vector3 cameraPosition, bool hasPositionDifference)
	{
		if (hasPositionDifference) {
			SortTiles (cameraPosition);
		}

		Plane[] planes = GeometryUtility.CalculateFrustumPlanes (cam);

		TerrainMeshPool.Instance.ClearQueue ();
		bool needsUpdate = false;
		for (int i = sortedTiles.Count - 1; i >= 0; --i)
		{
			SortableTile tile = sortedTiles [i];
			neighbours.SetCurrentTile (tile.x, tile.z);
			tile.tile.quadTree.EvaluateDistance (cameraPosition, planes, neighbours, true, ref needsUpdate);
		}
		if (!needsUpdate)
		{
			foreach (SortableTile tile in sortedTiles)
			{
				neighbours.SetCurrentTile (tile.x, tile.z);
				tile.tile.quadTree.EvaluateDistance (cameraPosition, planes, neighbours, false, ref needsUpdate);
			}
		}
		if (needsUpdate || forceUpdate)
		{
			int cumulativeUpdateTilesCount = 0;
			// update tiles which are placed out of the range of update
			List<SortableTile> updatedTiles = new List<SortableTile>(sortedTiles);
			while (updatedTiles.Count > 0) {
				cumulativeUpdateTilesCount += updatedTiles.Count;
				bool newUpdate = false;
				bool [,] updateTiles = new bool[grid.GetLengthX(), grid.GetLengthZ()];
				foreach (SortableTile tile in updatedTiles)
				{
					neighbours.SetCurrentTile(tile.x, tile.z);
					if (tile.tile.quadTree.EvaluateNeighbours(neighbours)) {
						newUpdate = true;
						AddTile (grid, tile.x-1, tile.z, updateTiles);
						AddTile (grid, tile.x, tile.z-1, updateTiles);
						AddTile (grid, tile.x+1, tile.z, updateTiles);
						AddTile (grid, tile.x, tile.z+1, updateTiles);
					}
				}
				updatedTiles.Clear();
				if (newUpdate) {
					foreach (SortableTile tile in sortedTiles)
					{
						if (updateTiles[tile.x,tile.z])
							updatedTiles.Add(tile);
					}			
				}
			}
	
			// Logs only when the total number of tiles evaluated in this call sets a new maximum.
			if (cumulativeUpdateTilesCount > maxNeighbourTiles) {
				maxNeighbourTiles = cumulativeUpdateTilesCount;
				Debug.Log("Max EvaluateNeighbours tile count: " + maxNeighbourTiles);
			}

			ValidateNeighbours ();

			// Starts true and is passed by ref to every quad tree's CanApplySubdivision;
			// subdivision and mesh updates happen only if it is still true afterwards.
			bool applyChanges = true;
			foreach (SortableTile tile in sortedTiles)
			{
				tile.tile.quadTree.CanApplySubdivision (ref applyChanges);
			}

			if (applyChanges)
			{
				foreach (SortableTile tile in sortedTiles)
				{
					neighbours.SetCurrentTile(tile.x, tile.z);
					tile.tile.quadTree.ApplySubdivision (neighbours);
				}

				TerrainMeshPool.Instance.UpdateMeshes ();
			}
		}

		TerrainTexturePool.InstanceGradients.ClearJobs ();
		if (TerrainTexturePool.InstanceSatelliteTextures != null)
		{
			TerrainTexturePool.InstanceSatelliteTextures.ClearJobs ();
		}
		TerrainTexturePool.ScreenSizeCalculator screenSizeCalculator = new TerrainTexturePool.ScreenSizeCalculator (cam);
		foreach (SortableTile tile in sortedTiles)
		{
			tile.tile.quadTree.RequestTexture (screenSizeCalculator);
		}

		HeightmapDataPool.Instance.UpdateQueue ();

		// The local needsUpdate shadows the field; storing it makes the next Update run another
		// pass if work is still pending.
		this.needsUpdate = needsUpdate;
		forceUpdate = false;
	}

	/// <summary>
	/// HasTile guards both grid edges and empty cells before writing into the array.
	/// </summary>
	static void AddTile (BigMapGrid grid, int x, int z, bool [,] updateTiles)
	{
		if (grid.HasTile (x, z))
		{
			updateTiles[x, z] = true;
		}
	}

	/// <summary>
	/// Only logs tiles whose subdivision fails the neighbour check and prints the neighbour data;
	/// it does not stop changes from being applied.
	/// </summary>
	void ValidateNeighbours ()
	{
		bool failed = false;
		string msg = string.Empty;
		foreach (SortableTile tile in sortedTiles)
		{
			neighbours.SetCurrentTile (tile.x, tile.z);
			if (!neighbours.HasValidSubdivision (0, 0, tile.tile.GetAdvancedHeightmap ().resolution, settings.GetMeshMaxStep (),
			                                     grid.HasTile(tile.x - 1, tile.z), grid.HasTile(tile.x, tile.z - 1), grid.HasTile(tile.x + 1, tile.z), grid.HasTile(tile.x, tile.z + 1))) {
				msg += "\n  Tile: " + GetFileAddress (tile.x, tile.z) + " still needs subdivision or has too much subdivision";
				failed = true;
			}
		}
		if (failed)
		{
			Debug.LogError ("Not all tiles were properly subdivided: " + msg);
			neighbours.Print (true);
		}
	}

	void OnDrawGizmos ()
	{
		if (null == sortedTiles || sortedTiles.Count == 0) {
			return;
		}

		if (null != HeightmapDataPool.Instance) {
			HeightmapDataPool.Instance.OnDrawGizmos ();
		}
		
		if (null != borderSettings) {
			borderSettings.OnDrawGizmos ();
		}
	}

	/// <summary>
	/// Tiles are tried in sortedTiles order and the first hit is returned, which need not be the
	/// hit closest to the ray origin. A surrounding-terrain hit counts only if it lands in a cell
	/// without a tile.
	/// </summary>
	public bool Raycast (Ray ray, out Vector3 position)
	{
		foreach (SortableTile tile in sortedTiles)
		{
			if (tile.tile.GetAdvancedHeightmap().GetMaxAvailableHeightmap().Raycast (ray, out position))
			{
				return true;
			}
		}

		bool hasPosition = RaycastSurroundingTerrain (ray, out position);
		if (hasPosition)
		{
			int x, z;
			grid.GetTileCoordinate (position.x, position.z, out x, out z);
			hasPosition = !grid.HasTile (x, z);
		}
		return hasPosition;
	}

	public bool RaycastSurroundingTerrain (Ray ray, out Vector3 position)
	{
		return surroundingTerrainHeightmap.Raycast (ray, out position);
	}

	public bool RaycastSurroundingTerrain (Vector3 origin, Vector3 rayVector, ref HeightmapData.RaycastResultCache raycastResultCache)
	{
		return surroundingTerrainHeightmap.Raycast (origin, rayVector, ref raycastResultCache);
	}
	
	public enum TerrainType { DSM, DTM };
	TerrainType terrainType;
	bool hasPendingTerrainType;
	TerrainType pendingTerrainType;

	public TerrainType GetTerrainType () {
		return terrainType;
	}

	/// <summary>
	/// While a switch is running, only the latest request is kept as pending and re-issued when
	/// that switch finishes.
	/// </summary>
	public void SwitchTerrainGeometryType (TerrainType terrainType_) {
		if (stopUpdate.updatingTerrainGeometry)
		{
			hasPendingTerrainType = true;
			pendingTerrainType = terrainType_;
		}
		else if (terrainType != terrainType_) {
			terrainType = terrainType_;
			StartCoroutine(SwitchTerrainGeometryTypeCo());
		}
	}

	// Note: It is important that SwitchTerrainGeometryTypeCo is always started through StartCoroutine(SwitchTerrainGeometryTypeCo())
	// and never a prefetched coroutine to preserve the important properties that sometimes rely on
	// synchronous program behavior and the before/after behavior of pairs of successive calls.
	IEnumerator SwitchTerrainGeometryTypeCo() {
		if (HeightmapDataPool.Instance == null) {
			// game might be in the process of shutting down and HeightmapDataPool has been destroyed already
			yield break;
		}

		if (stopUpdate.updatingTerrainGeometry)
		{
			Debug.LogError ("Internal error: SwitchTerrainGeometryTypeCo should not be called when another switch is happening");
			yield break;
		}
		// The flag is set before the first yield, so a call made during the switch takes the
		// pending path in SwitchTerrainGeometryType.
		stopUpdate.updatingTerrainGeometry = true;

		yield return StartCoroutine (HeightmapDataPool.Instance.SwitchTerrainGeometryTypeCo (this, terrainType));

		// Rebuilds one tile's mesh per frame.
		foreach (SortableTile st in sortedTiles)
		{
			st.tile.quadTree.RebuildMesh ();
			yield return null;
		}

		stopUpdate.updatingTerrainGeometry = false;
		if (hasPendingTerrainType)
		{
			hasPendingTerrainType = false;
			SwitchTerrainGeometryType (pendingTerrainType);
		}
	}

	public void SetTerrainMaterial (Material mat)
	{
		foreach (SortableTile tile in sortedTiles)
		{
			tile.tile.quadTree.SetTerrainMaterial (mat, borderSettings.shrinkTextureBorder);
		}
	}

	/// <summary>
	/// Setting shutDown first stops Update's camera work; the texture, mesh and heightmap pools
	/// close one after another. Child objects are destroyed normally, while the surrounding
	/// terrain's shared meshes and this component are destroyed immediately.
	/// </summary>
	public IEnumerator UnloadCo ()
	{
		Debug.Log ("Unloading terrain from memory");
		stopUpdate.shutDown = true;

		yield return StartCoroutine (TerrainTexturePool.Close (this));

		yield return StartCoroutine (TerrainMeshPool.Close ());

		yield return StartCoroutine (HeightmapDataPool.Close ());

		MonoBehaviourSingleton<DownloadableFileCache>.Instance.StopCacheChecker();

		foreach (Transform child in this.transform)
		{
			Destroy (child.gameObject);
		}

		if (surroundingTerrain != null)
		{
			foreach (MeshFilter m in surroundingTerrain.GetComponentsInChildren<MeshFilter>())
			{
				DestroyImmediate (m.sharedMesh, true);
			}
		}

		DestroyImmediate (this);

		System.GC.Collect ();
	}

	/// <summary>
	/// Loads no data itself: it swaps the materials and pauses updates until Update's readiness
	/// check passes again, which then reports completion with false.
	/// </summary>
	public void Reload (Material innerTerrainMaterial, Material surroundingTerrainMaterial_)
	{
		this.initialTerrainMaterial = innerTerrainMaterial;
		this.surroundingTerrainMaterial = surroundingTerrainMaterial_;
		stopUpdate.initialLoad = false;
		stopUpdate.reload = true;
	}

	/// <summary>
	/// Makes the next active Update run UpdateTiles and its full subdivision path even if the
	/// camera did not move.
	/// </summary>
	public void ForceLODUpdate ()
	{
		forceUpdate = true;
	}

	public void GetMemoryUsed (out int mem, out int quadCount)
	{
		quadPool.GetMemoryUsed (out mem, out quadCount);
	}

	/// <summary>
	/// Sort order is ascending distance, so the nearest tile comes first. BeforeSort must run
	/// before Sort because CompareTo reads the cached distance, and comparing with any other type
	/// throws on the cast.
	/// </summary>
	public class SortableTile : IComparable
	{
		public int x, z;
		public Vector3 center;
		public MegaTile tile;
		public string heightmapPath;
		public string deltaHeightmapPath;

		float distance;
		public void BeforeSort (Vector3 cameraPosition)
		{
			distance = (Vector3.Distance (cameraPosition, center));
		}

		public int CompareTo (object o)
		{
			SortableTile tile = (SortableTile)o;
			return distance.CompareTo (tile.distance);
		}
	}
}
