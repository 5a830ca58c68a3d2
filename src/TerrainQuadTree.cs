/*
 * Builds a level-of-detail terrain mesh for one heightmap tile as a tree of quads, plus a grid
 * shared across tiles that records the step of every displayed quad. Updates run in stages.
 * EvaluateDistance splits quads by camera distance and frustum and writes leaf steps into the
 * grid, and EvaluateNeighbours then splits leaves that sit beside much finer ones.
 * CanApplySubdivision queues mesh fills and reports whether they are ready, and ApplySubdivision
 * commits the pending state, switches renderers and sets edge factors from the grid. Each quad
 * holds an applied and a pending state, vertex arrays are shared per level, and pooled quads can
 * be moved to new parents.
 */
using UnityEngine;

public class TerrainQuadTree {
	/// <summary>
	/// Grid with one cell per step-sized block of samples across a row-by-column set of tiles,
	/// holding the step of the leaf quad that covers each cell; it starts filled with the coarsest
	/// step, so cells no leaf has written count as coarsest.
	/// </summary>
	public class Neighbours {
		private delegate bool NeedsSubdivisionFun(int x0, int z0, int x1, int z1, int step);

		private int resolutionX ;
		private int resolutionZ ;
		private int samplesPerTile ;
		private int stepSize;
		private int[,] steps;
		private int currentTileOffsetX;
		private int currentTileOffsetZ;
		public Neighbours(BigMapSettings settings, int terrainTileResolution,  int samplesPerTile_, int tilesPerRow, int tilesPerColumn) {
			this.samplesPerTile = samplesPerTile_;
			// Heightmap samples per grid cell; quad coordinates are divided by this. Example: tile
			// resolution 256 with 32 samples per tile gives 8 samples per cell.
			this.stepSize = terrainTileResolution / samplesPerTile_;
			this.resolutionX = samplesPerTile * tilesPerRow;
			this.resolutionZ = samplesPerTile * tilesPerColumn;
			steps = new int[resolutionX, resolutionZ];
			int max = settings.GetMeshMaxStep();
			for (int x = 0; x < resolutionX; x++) {
				for (int z = 0; z < resolutionZ; z++) {
					steps[x, z] = max;
				}
			}
		}

		/// <summary>
		/// Must be called for the tile whose tree is being evaluated before the other public
		/// methods, because every quad coordinate is offset by that tile's block of cells. Example:
		/// tile (2,1) with 32 samples per tile starts at cell (64,32).
		/// </summary>
		public void SetCurrentTile(int x, int z) {
			currentTileOffsetX = x * samplesPerTile;
			currentTileOffsetZ = z * samplesPerTile;
		}

		/// <summary>
		/// Records a leaf quad's step in every cell it covers; coordinates arrive in heightmap
		/// samples of the current tile and are converted to cells here.
		/// </summary>
		public void FillQuad(int startX, int startZ, int size, int step) {
			startX = startX / stepSize + currentTileOffsetX;
			startZ = startZ / stepSize + currentTileOffsetZ;
			size /= stepSize;

			for (int x = startX; x < startX + size; x++) {
				for (int z = startZ; z < startZ + size; z++) {
					steps[x, z] = step;
				}
			}
		}

		/// <summary>
		/// True when any cell just outside one of the four edges holds a step less than half this
		/// quad's step. With integer division, step 8 against a neighbour of 2 gives 4 &gt; 2 and
		/// asks for a split, while a neighbour of 4 gives 2 and does not.
		/// </summary>
		public bool NeedsSubdivision(int startX, int startZ, int size, int step) {
			startX = startX / stepSize + currentTileOffsetX;
			startZ = startZ / stepSize + currentTileOffsetZ;
			size /= stepSize;

			return NeedsSubdivisionLineZ(startZ, size, step, NeedsSubdivisionXZ, startX, startX - 1)
				|| NeedsSubdivisionLineX(startX, size, step, NeedsSubdivisionXZ, startZ, startZ - 1)
				|| NeedsSubdivisionLineZ(startZ, size, step, NeedsSubdivisionXZ, startX + size - 1, startX + size)
				|| NeedsSubdivisionLineX(startX, size, step, NeedsSubdivisionXZ, startZ + size - 1, startZ + size);
		}

		/// <summary>
		/// Returns one flag per edge in the order -X, -Z, +X, +Z, set to 1 when some neighbour cell
		/// on that edge holds a coarser step; example, neighbour 8 over own step 4 gives 2 &gt; 1.
		/// </summary>
		public Vector4 GetBorderFactors(int startX, int startZ, int size, int step) {
			startX = startX / stepSize + currentTileOffsetX;
			startZ = startZ / stepSize + currentTileOffsetZ;
			size /= stepSize;

			return new Vector4(
				NeedsSubdivisionLineZ(startZ, size, step, NeedsBorderXZ, startX, startX - 1) ? 1 : 0,
				NeedsSubdivisionLineX(startX, size, step, NeedsBorderXZ, startZ, startZ - 1) ? 1 : 0,
				NeedsSubdivisionLineZ(startZ, size, step, NeedsBorderXZ, startX + size - 1, startX + size) ? 1 : 0,
				NeedsSubdivisionLineX(startX, size, step, NeedsBorderXZ, startZ + size - 1, startZ + size) ? 1 : 0
			);
		}

		/// <summary>
		/// True unless a selected edge has an inner cell and outer neighbour whose stored steps
		/// differ by more than a factor of two either way; both sides come from the grid, not from
		/// the passed step.
		/// </summary>
		public bool HasValidSubdivision(int startX, int startZ, int size, int step,
			bool testXn, bool testZn, bool testXp, bool testZp) {

			startX = startX / stepSize + currentTileOffsetX;
			startZ = startZ / stepSize + currentTileOffsetZ;
			size /= stepSize;

			return !(testXn && NeedsSubdivisionLineZ(startZ, size, step, HasInvalidSubdivisionXZ, startX, startX - 1)
				|| testZn && NeedsSubdivisionLineX(startX, size, step, HasInvalidSubdivisionXZ, startZ, startZ - 1)
				|| testXp && NeedsSubdivisionLineZ(startZ, size, step, HasInvalidSubdivisionXZ, startX + size - 1, startX + size)
				|| testZp && NeedsSubdivisionLineX(startX, size, step, HasInvalidSubdivisionXZ, startZ + size - 1, startZ + size));
		}

		/// <summary>
		/// Walks an edge running along X at inner row z0, calling fun with each inner cell and its
		/// outer neighbour in row z1; returns false when z1 lies outside the grid, so the outer
		/// border of the tile set never triggers anything.
		/// </summary>
		private bool NeedsSubdivisionLineX(int startX, int size, int step, NeedsSubdivisionFun fun, int z0, int z1) {
			if (z1 < 0 || z1 >= resolutionZ) {
				return false;
			} else {
				for (int x = startX; x < startX + size; x++) {
					if (fun(x, z0, x, z1, step)) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Mirror of NeedsSubdivisionLineX for an edge running along Z, with x0 the inner column
		/// and x1 the outer one.
		/// </summary>
		private bool NeedsSubdivisionLineZ(int startZ, int size, int step, NeedsSubdivisionFun fun, int x0, int x1) {
			if (x1 < 0 || x1 >= resolutionX) {
				return false;
			} else {
				for (int z = startZ; z < startZ + size; z++) {
					if (fun(x0, z, x1, z, step)) {
						return true;
					}
				}
				return false;
			}
		}

		private bool NeedsSubdivisionXZ(int x0, int z0, int x1, int z1, int step) {
			return step / steps[x1, z1] > 2;
		}

		private bool NeedsBorderXZ(int x0, int z0, int x1, int z1, int step) {
			return steps[x1, z1] / step > 1;
		}

		private bool HasInvalidSubdivisionXZ(int x0, int z0, int x1, int z1, int step) {
			int step0 = steps[x0, z0];
			int step1 = steps[x1, z1];
			return step0 / step1 > 2 || step1 / step0 > 2;
		}

		/// <summary>
		/// Logs the grid with the highest Z row first, two digits per cell; with gaps, tiles are
		/// separated and each tile row is labelled with the value from BigMap.GetFileAddress.
		/// </summary>
		public void Print(bool withGaps) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int j = steps.GetLength(1) - 1; j >= 0; j--) {
				if (withGaps && j % samplesPerTile == samplesPerTile - 1) {
					for (int i = 0; i < steps.GetLength(0); i++) {
						sb.Append(i % samplesPerTile == 0	         ? "   " + BigMap.GetFileAddress(i / samplesPerTile, j / samplesPerTile).ToString().PadRight(3, ' ')	 : "   ");
					}
					sb.Append('\n');
				}
				for (int i = 0; i < steps.GetLength(0); i++) {
					if (withGaps && i % samplesPerTile == 0) {
						sb.Append("   ");
					}
					sb.Append(steps[i, j].ToString("00") + ' ');
				}
				sb.Append('\n');
			}
			Debug.Log("Neighbours: \n" + sb);
		}
	}

	/// <summary>
	/// One tree node covering a square of heightmap samples; it either shows its own mesh or hands
	/// drawing to its children.
	/// </summary>
	public class Quad {
		/// <summary>
		/// A quad is split when either reason holds: camera distance and frustum, or a much finer
		/// neighbour.
		/// </summary>
		public struct SubdivisionState {
			public bool distance;
			public bool neighbours;
			public bool subdivide {
				get {
					return distance || neighbours;
				}
			}
		}

		public const string kProperty_MainTexTransform = "_MainTexTransform";
		public const string kProperty_GradientTransform = "_GradientTransform";
		public const string kProperty_Gradient = "_Gradient";
		private const string kProperty_BordersTransform = "_BordersTransform";
		private const string kProperty_BordersFactors = "_BorderFactors";

		/// <summary>
		/// Position and extent in full-resolution heightmap samples; size counts vertices along a
		/// side, so a side of size 257 spans 256 sample intervals.
		/// </summary>
		private int startX ;
		private int startZ ;
		private int size;
		/// <summary>
		/// Samples between neighbouring vertices; halves with each level.
		/// </summary>
		private int step ;
		private int lodLevel;
		private Bounds bounds;
		public MeshRenderer renderer;

		/// <summary>
		/// Four children at levels that split the area, one child at levels that only refine the
		/// step; slots can be null after SetOwner gives a child to another parent.
		/// </summary>
		private Quad[] children = null;

		public TerrainMeshPool.MeshData meshData;
		private AdvancedHeightmapData	heightmapData;
		private TerrainQuadPool quadPool;
		private Quad parent;
		private BigMapSettings settings;

		/// <summary>
		/// subdivisionCurrent is the state last shown by ApplySubdivision; subdivisionNew is built
		/// by the evaluation passes and copied over only when applied.
		/// </summary>
		private SubdivisionState subdivisionCurrent;
		private SubdivisionState subdivisionNew;

		private static float s_subdivisionDistanceFactor = 3;
		private static int levelLimit = 1000;


		/// <summary>
		/// Components must exist before SetProperties, which names the renderer, writes material
		/// vectors and requests a mesh; parent is set first so the GameObject can be placed under
		/// the parent's renderer.
		/// </summary>
		public Quad(BigMapSettings settings_, TerrainQuadPool quadPool_, int startX_, int startZ_, int size_, int step_, int lodLevel_, AdvancedHeightmapData heightmap_, Quad parent_, Bounds initialBounds, Material initialMaterial) {
			quadPool = quadPool_;
			parent = parent_;
			settings = settings_;

			BuildMeshComponents(initialMaterial);
			SetProperties(startX_, startZ_, size_, step_, lodLevel_, heightmap_, initialBounds);
		}

		public int GetLODLevel() {
			return lodLevel;
		}

		public Bounds GetBounds() {
			return bounds;
		}

		public bool IsActive() {
			return meshData.IsOwner(renderer) && meshData.IsActive();
		}

		public AdvancedHeightmapData GetHeightmap() {
			return heightmapData;
		}

		/// <summary>
		/// Deepest level in the pending tree under this quad; scanning stops once the last level
		/// the settings allow is reached, since nothing deeper exists.
		/// </summary>
		public int GetMaxActiveLODLevel() {
			int maxLOD = lodLevel;
			if (subdivisionNew.subdivide) {
				foreach (Quad quad in children) {
					maxLOD = Mathf.Max(maxLOD, quad.GetMaxActiveLODLevel());
					if (maxLOD == settings.GetMeshLevelCount() - 1) {
						break;
					}
				}
			}
			return maxLOD;
		}

		/// <summary>
		/// Resets a quad for a new area, whether fresh or reused from the pool; an invalid step is
		/// only logged. Both subdivision states are cleared and the GameObject stays hidden until
		/// ApplySubdivision activates it.
		/// </summary>
		private void SetProperties(int startX_, int startZ_, int size_, int step_, int lodLevel_, AdvancedHeightmapData heightmap_, Bounds initialBounds) {
			if (step_ <= 0) {
				Debug.LogError("Invalid step " + step_);
			}

			startX = startX_;
			startZ = startZ_;
			size = size_;
			step = step_;
			lodLevel = lodLevel_;
			bounds = initialBounds;

			heightmapData = heightmap_;

			subdivisionCurrent.distance = subdivisionCurrent.neighbours = false;
			subdivisionNew = subdivisionCurrent;

			renderer.name = "T " + startX + "x" + startZ;
			SetBordersTransform();

			RequestFillMesh();
			renderer.gameObject.SetActive(false);
		}

		private void BuildMeshComponents(Material material) {
			GameObject go = new GameObject(string.Empty, typeof(MeshFilter));
			if (parent != null) {
				go.transform.parent = parent.renderer.transform;
			}

			renderer = go.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = material;
			
			SetLayer();

			meshData = TerrainMeshPool.Instance.GetMesh(this);
		}

		/// <summary>
		/// Stores the XZ centre and half extents in the material, each half extent reduced by half
		/// a sample at this level; example, width 100 with sample size 2 gives 50 - 1 = 49. Reading
		/// renderer.material gives the renderer its own material instance, so the values are per
		/// quad.
		/// </summary>
		private void SetBordersTransform() {
			float sampleSize = heightmapData.GetSampleSizeX(lodLevel);
			float shrink = sampleSize / 2;
			
			renderer.material.SetVector(kProperty_BordersTransform, new Vector4(bounds.center.x, bounds.center.z, bounds.size.x / 2 - shrink, bounds.size.z / 2 - shrink));
		}


		/// <summary>
		/// Returns true only when this quad already owns a filled mesh. If another quad has taken
		/// the pooled mesh, it fetches a new one and queues it; if it owns an empty one, it queues
		/// that. Either way the mesh is marked as waiting for activation.
		/// </summary>
		private bool RequestFillMesh() {
			bool b = false;

			if (!meshData.IsOwner(renderer)) {
				meshData = TerrainMeshPool.Instance.GetMesh(this);
				TerrainMeshPool.Instance.QueueMesh(meshData);
			}
			else if (!meshData.filled) {
				TerrainMeshPool.Instance.QueueMesh(meshData);
			}
			else {
				b = true;
			}
			meshData.MarkWaitingActivation();
			return b;
		}

		/// <summary>
		/// An owned mesh on an active object is rebuilt now, while one on an inactive object is
		/// only marked unfilled so a later RequestFillMesh queues it. The layer is refreshed on
		/// every quad, and null child slots are skipped.
		/// </summary>
		public void RebuildMesh() {
			if (meshData.IsOwner(renderer)) {
				if (renderer.gameObject.activeInHierarchy) {
					if (!heightmapData.ReadyForLOD(lodLevel)) {
						Debug.LogError("We need to fill the mesh, but we don't have the right heightmaps in memory");
					}
					meshData.SetMesh(CreateMesh(), true);
				}
				else {
					meshData.filled = false;
				}
			}
			SetLayer();
			if (children != null) {
				foreach (Quad quad in children) {
					if (quad != null) {
						quad.RebuildMesh();
					}
				}
			}
		}

		/// <summary>
		/// Layer follows the current terrain type: DSM, otherwise DTM.
		/// </summary>
		private void SetLayer() {
			renderer.gameObject.layer = LayerMask.NameToLayer(TerrainFacade.Instance.GetTerrainType() == BigMap.TerrainType.DSM ? "DSM" : "DTM");
		}

		// ------------------- Section to fill meshes -------------------

		private class VertexCache {
			/// <summary>
			/// Arrays reused by every quad at one level, so a mesh must be built from them before
			/// another quad of that level refills them.
			/// </summary>
			public Vector3[] vertices;
			public Vector4[] tangents;
			public int[] triangles;

			public VertexCache() {
			}
		}

		/// <summary>
		/// One cache per mipmap level plus one shared by all area-splitting levels, which all have
		/// the same vertex count because size and step halve together.
		/// </summary>
		private static Quad.VertexCache[] s_caches;

		private static VertexCache GetVertexCache(int lodLevel) {
			lodLevel = Mathf.Min(lodLevel, s_caches.Length - 1);
			return s_caches[lodLevel];
		}


		/// <summary>
		/// Resizes the table to meshMipmapCount + 1 and drops all arrays when the level-0 vertex
		/// count no longer matches; arrays are then allocated on the next mesh build. Example:
		/// resolution 257 with maximum step 8 gives 256 / 8 + 1 = 33 vertices per side, 1089 in
		/// all.
		/// </summary>
		public static void ResetCache(BigMapSettings settings, int heightmapResolution) {
			if (s_caches == null || s_caches.Length != settings.meshMipmapCount + 1) {
				s_caches = new VertexCache[settings.meshMipmapCount + 1];
			}
			int res = (heightmapResolution - 1) / settings.GetMeshMaxStep() + 1;
			if (s_caches[0] == null || s_caches[0].vertices == null || s_caches[0].vertices.Length != res * res) {

				for (int i = 0; i < s_caches.Length; i++) {
					s_caches[i] = new VertexCache();
				}
			}
		}

		/// <summary>
		/// Estimated bytes for one mesh of a level, two per index plus seven floats per vertex;
		/// with 33 vertices per side, 6144 * 2 + 1089 * 28 = 42780. Returns 0 before that level's
		/// arrays exist.
		/// </summary>
		public static int MemoryPerMesh(int lodLevel) {
			VertexCache vc = GetVertexCache(lodLevel);
			if (vc.vertices == null)
				return 0;
			int triangles = vc.triangles.Length * 2;
			int vertices = vc.vertices.Length * sizeof(float) * (3 + 4 /* vertices + tangents */);
			return vertices + triangles;
		}

		/// <summary>
		/// Logs which quad failed, then rethrows so the exception still reaches the caller.
		/// </summary>
		public Mesh CreateMesh() {
			try {
				return CreateMeshInternal();
			}
			catch (System.Exception ex) {
				Debug.LogError("Exception in Quad.CreateMesh (name: " + renderer.name + ", bounds: " + bounds + "): " + ex);
				throw ex;
			}
		}
		/// <summary>
		/// Builds triangles from per-cell split bits, positions from this level's heightmap,
		/// coarser-level heights in tangent w and normals in tangent xyz, all indexed as x * res +
		/// z.
		/// </summary>
		private Mesh CreateMeshInternal() {
			HeightmapData heightmap = heightmapData.GetHeightmapFromLOD(lodLevel);
			HeightmapData heightmapLowRes = heightmapData.GetHeightmapFromLOD(lodLevel - 1);
			// Example: size 129 at step 4 gives 128 / 4 + 1 = 33 vertices per side.
			int res = (size - 1) / step + 1;

			VertexCache cache = GetVertexCache(lodLevel);
			if (cache.vertices == null) {
				cache.vertices = new Vector3[res * res];
				cache.tangents = new Vector4[cache.vertices.Length];
				cache.triangles = new int[(res - 1) * (res - 1) * 6];
			}
			else if (cache.vertices.Length != res * res) {
				Debug.LogError("Cache (LOD: " + lodLevel + ") has invalid size: " + cache.vertices.Length + ", expected: " + (res * res));
			}

			int[] triangles = cache.triangles;
			byte[] quadSplitDirs = heightmapData.GetQuadSplitDirections(lodLevel);

			// vi starts at vertex (1,1) and always points at the far corner of the current cell;
			// the extra increment after each row skips the z = 0 vertex of the next row.
			int ti = 0;
			int vi = res + 1;
			for (int x = 1; x < res; x++) {
				// Cell row offset in this level's heightmap, which has resolutionZ - 1 cells per
				// row.
				int tileOffsetX = (startX / step + x - 1) * (heightmap.resolutionZ - 1);

				for (int z = 1; z < res; z++) {
					int tileOffsetZ = startZ / step + z - 1;
					int tileOffset = tileOffsetX + tileOffsetZ;
					if (tileOffset / 8 >= quadSplitDirs.Length) {
						Debug.LogError("d " + tileOffset + " > " + quadSplitDirs.Length);
						Debug.LogError("x " + x + " " + tileOffsetX + " " + startX + " " + heightmap.resolutionX + " " + step);
						Debug.LogError("z " + z + " " + tileOffsetZ + " " + startZ + " " + heightmap.resolutionZ + " " + step);
					}
					// One bit per heightmap cell, eight per byte; example, cell 19 reads bit 3 of
					// byte 2. A clear bit splits the cell along the diagonal from vi - 1 to vi -
					// res, a set bit along the diagonal from vi to vi - 1 - res.
					if ((quadSplitDirs[tileOffset / 8] & (1 << (tileOffset % 8)) ) == 0) {
						triangles[ti++] = vi;
						triangles[ti++] = vi - 1;
						triangles[ti++] = vi - res;
						triangles[ti++] = vi - 1;
						triangles[ti++] = vi - 1 - res;
						triangles[ti++] = vi - res;
					}
					else {
						triangles[ti++] = vi;
						triangles[ti++] = vi - 1;
						triangles[ti++] = vi - 1 - res;
						triangles[ti++] = vi;
						triangles[ti++] = vi - 1 - res;
						triangles[ti++] = vi - res;
					}

					vi++;
				}
				vi++;
			}

			Vector3[] vertices = cache.vertices;
			Vector4[] tangents = cache.tangents;

			Bounds heightmapBounds = heightmap.Bounds;

			// World width of one full-resolution sample, so startX * sampleSize is the quad's
			// offset from the heightmap edge.
			float sampleSize = heightmapBounds.size.x / (heightmapData.resolution - 1);
			float stepSize = this.step * sampleSize;
			Vector3 vertex = Vector3.zero;
			vertex.x = heightmapBounds.min.x + this.startX * sampleSize;
			int xx = 0;
			int index = 0;
			for (int x = 0; x < this.size; x += this.step) {
				int resX = this.startX + x;
				int hx = resX / this.step;
				vertex.z = heightmapBounds.min.z + this.startZ * sampleSize;
				for (int z = 0; z < this.size; z += this.step) {
					int resZ = this.startZ + z;
					int hz = resZ / this.step;
					vertex.y = heightmap.GetHeightI(hx, hz);
					vertices[index] = vertex;
					// Interior vertices keep their own height in w; edge vertices get the height
					// of the next coarser level at the same spot.
					float averageHeight = vertex.y;

					// On an edge, a vertex at an odd position of the coarser grid takes the mean
					// of the two coarser samples around it, and one at an even position takes the
					// coarser sample directly. Example with step 2 and startX 0: xx = 2 gives hx =
					// 1, averaging coarser samples 0 and 1.
					if (xx % (step * 2) == step && (z == 0 || z == size - 1)) {
						averageHeight = (heightmapLowRes.GetHeightI(hx / 2, hz / 2) + heightmapLowRes.GetHeightI(hx / 2 + 1, hz / 2)) / 2;
					}
					else if (z % (step * 2) == step && (xx == 0 || xx == size - 1)) {
						averageHeight = (heightmapLowRes.GetHeightI(hx / 2, hz / 2) + heightmapLowRes.GetHeightI(hx / 2, hz / 2 + 1)) / 2;
					}
					else if ((xx % (step * 2) == 0 && (z == 0 || z == size - 1))
							|| (z % (step * 2) == 0 && (xx == 0 || xx == size - 1))) {
						averageHeight = heightmapLowRes.GetHeightI(hx / 2, hz / 2);
					}

					tangents[index].w = averageHeight;

					index++;
					vertex.z += stepSize;
				}
				xx += this.step;
				vertex.x += stepSize;
			}

			// Interior normals come from this level's heightmap.
			for (int x = step; x < size - step; x += step) {
				int resX = startX + x;
				for (int z = step; z < size - step; z += step) {
					int resZ = startZ + z;
					int i = x / step * res + z / step;
					Vector3 normal = heightmap.GetNormalFastI(resX / step, resZ / step, 1);

					tangents[i] = new Vector4(normal.x, normal.y, normal.z, tangents[i].w);
				}
			}

			// Edge normals are looked up through heightmapData at this level instead; corners are
			// written twice with the same value.
			for (int x = 0; x < res; x++) {
				SetNormalNHD(tangents, x, 0, step, res);
				SetNormalNHD(tangents, x, res - 1, step, res);

				SetNormalNHD(tangents, 0, x, step, res);
				SetNormalNHD(tangents, res - 1, x, step, res);
			}

			// Vertices are assigned before triangles so every index refers to an existing vertex.
			Mesh newMesh = new Mesh {
				vertices = vertices,
				tangents = tangents
			};

			newMesh.name = "Mesh " + renderer.name;
			newMesh.triangles = cache.triangles;
			newMesh.RecalculateBounds();
			// Passing true releases the CPU copy after upload, so this mesh's data cannot be read
			// back later.
			newMesh.UploadMeshData(true);

			// Bounds now follow the real heights; distance, frustum and texture requests use them
			// afterwards.
			bounds = newMesh.bounds;

			return newMesh;
		}

		/// <summary>
		/// Converts the vertex grid position to absolute coordinates at this level and keeps the
		/// stored w.
		/// </summary>
		private void SetNormalNHD(Vector4[] tangents, int x, int z, int step, int res) {
			int ax = this.startX / step + x;
			int az = this.startZ / step + z;

			int index = x * res + z;

			Vector3 normal = heightmapData.GetNormalFastI(ax, az, 1, lodLevel);
			tangents[index] = new Vector4(normal.x, normal.y, normal.z, tangents[index].w);
		}

		// ------------------- Section to apply subdivision -------------------

		private void ChangeSubdivision(bool subdividedNew) {
			// Only a split acts here: children are created if needed and their pending state is
			// cleared, while a merge keeps the children for reuse.
			if (subdividedNew) {
				InitChildren();
				foreach (Quad quad in children) {
					quad.subdivisionNew.distance = quad.subdivisionNew.neighbours = false;
				}
			}
		}

		/// <summary>
		/// Creates the child array on first use and fills any slot emptied by SetOwner, leaving
		/// existing children in place.
		/// </summary>
		private void InitChildren() {
			bool childrenInitialized = false;
			bool subdividable = IsSubdividable(settings, lodLevel);

			if (children == null) {
				children = new Quad[subdividable ? 4 : 1];
				childrenInitialized = true;
			}
			else {
				if (children.Length != (subdividable ? 4 : 1)) {
					Debug.LogError("Invalid child count: " + children.Length + ", subdividable: " + subdividable + " lodLevel: " + lodLevel, renderer);
				}
				foreach (Quad quad in children) {
					if (quad == null) {
						childrenInitialized = true;
						break;
					}
				}
			}

			if (childrenInitialized) {
				int stepNew = step / 2;
				int lodLevelNew = lodLevel + 1;
				Material material = renderer.material;
				if (subdividable) {
					// Children share the middle row and column; example, size 257 gives halfSize
					// 128, so children of size 129 start at offsets 0 and 128.
					int halfSize = (size - 1) / 2;
					int sizeNew = halfSize + 1;

					children[0] = children[0] != null
							? children[0]
							: quadPool.GetQuad(settings, startX, startZ, sizeNew, stepNew, lodLevelNew, heightmapData, this, CalculateChildBounds(0, 0), material);
					children[1] = children[1] != null
							? children[1]
							: quadPool.GetQuad(settings, startX + halfSize, startZ, sizeNew, stepNew, lodLevelNew, heightmapData, this, CalculateChildBounds(1, 0), material);
					children[2] = children[2] != null
							? children[2]
							: quadPool.GetQuad(settings, startX, startZ + halfSize, sizeNew, stepNew, lodLevelNew, heightmapData, this, CalculateChildBounds(0, 1), material);
					children[3] = children[3] != null
							? children[3]
							: quadPool.GetQuad(settings, startX + halfSize, startZ + halfSize, sizeNew, stepNew, lodLevelNew, heightmapData, this, CalculateChildBounds(1, 1), material);
				}
				else {
					// We could reallocate only if we don't have a mesh already or the step size is different
					children[0] = quadPool.GetQuad(settings, startX, startZ, size, stepNew, lodLevelNew, heightmapData, this, bounds, material);
				}
			}
		}

		/// <summary>
		/// Box with half the parent's size on each axis, centred a quarter of the parent size from
		/// the parent's centre; example, parent centre 0 and width 100 give child centres -25 and
		/// +25 with width 50.
		/// </summary>
		private Bounds CalculateChildBounds(int x, int z) {
			Bounds childBounds = new Bounds(bounds.center, bounds.size / 2);
			childBounds.center += new Vector3((x - 0.5f) * childBounds.size.x, 0, (z - 0.5f) * childBounds.size.z);
			return childBounds;
		}

		/// <summary>
		/// Scales the split distance; values below 0.5 are raised to 0.5.
		/// </summary>
		public static float SubdivisionDistanceFactor {
			get {
				return s_subdivisionDistanceFactor;
			}
			set {
				s_subdivisionDistanceFactor = Mathf.Max(0.5f, value);
			}
		}

		/// <summary>
		/// Once hasSubdivisionDifference is set, every quad visited afterwards keeps its applied
		/// distance decision, so a pass that starts with the flag clear changes at most one quad.
		/// With mergeOnly a pending split is dropped, so only merges go through. Leaves then write
		/// their step into the grid that EvaluateNeighbours reads.
		/// </summary>
		public void EvaluateDistance(Vector3 cameraPos, Plane[] frustum, Neighbours neighbours, bool mergeOnly, ref bool hasSubdivisionDifference) {
			subdivisionNew.neighbours = false;
			if (hasSubdivisionDifference) {
				subdivisionNew.distance = subdivisionCurrent.distance;
				ChangeSubdivision(subdivisionNew.distance);
			}
			else {
				// Levels that only refine the step get a wider range, doubling per level below
				// meshMipmapCount; with 3 mipmap levels, level 0 uses 4, level 1 uses 2 and level
				// 2 uses 1.
				float subdivisionFactor = IsSubdividable(settings, lodLevel) ? 1 : (1 << (settings.meshMipmapCount - 1 - lodLevel));
				float maxDistance = bounds.size.x * s_subdivisionDistanceFactor * subdivisionFactor;
				Vector3 cameraDist = bounds.center - cameraPos;

				// Splits when the box centre is within range on every axis, the box meets the
				// frustum, the step can still halve and the level limit allows it.
				subdivisionNew.distance = step != 1
											&& Mathf.Abs(cameraDist.x) <= maxDistance
											&& Mathf.Abs(cameraDist.z) <= maxDistance
											&& Mathf.Abs(cameraDist.y) <= maxDistance
											&& GeometryUtility.TestPlanesAABB(frustum, bounds)
											&& lodLevel < GetClampedLevelLimit();
				if (subdivisionNew.distance != subdivisionCurrent.distance) {
					if (mergeOnly && subdivisionNew.distance) {
						subdivisionNew.distance = subdivisionCurrent.distance;
					}
					else {
						hasSubdivisionDifference = true;
					}
				}

				ChangeSubdivision(subdivisionNew.distance);
				Validate(subdivisionNew.distance);
			}

			Validate(subdivisionNew.distance);
			if (!subdivisionNew.distance) {
				FillNeighboursInfo(neighbours);
			}
			else {
				foreach (Quad child in children) {
					child.EvaluateDistance(cameraPos, frustum, neighbours, mergeOnly, ref hasSubdivisionDifference);
				}
			}
		}

		private void Validate(bool v) {
			if (!v) return;
			foreach (Quad child in children) {
				if (child == null) {
					Debug.LogError("Child is null");
				}
			}
		}

		/// <summary>
		/// True at levels whose children split the area into four; lower levels get one child
		/// covering the same area at half the step.
		/// </summary>
		public static bool IsSubdividable(BigMapSettings settings, int lodLevel) {
			return lodLevel >= settings.meshMipmapCount;
		}


		public static int LevelLimit {
			get { return levelLimit; }
			set { levelLimit = value; }
		}

		/// <summary>
		/// Keeps the user limit within the levels the settings define.
		/// </summary>
		private int GetClampedLevelLimit() {
			return Mathf.Clamp(levelLimit, 0, settings.GetMeshLevelCount() - 1);
		}

		private void FillNeighboursInfo(Neighbours neighbours) {
			neighbours.FillQuad(startX, startZ, size, step);
		}

		/// <summary>
		/// A pending leaf next to a neighbour more than twice as fine is split, and its children
		/// write their steps into the grid at once so quads visited later see them. New children
		/// are visited as well, so one pass can cascade; the flag reports any change.
		/// </summary>
		public void EvaluateNeighbours(Neighbours neighbours, ref bool hasSubdivisionDifference) {
			if (!subdivisionNew.subdivide) {
				subdivisionNew.neighbours = lodLevel < GetClampedLevelLimit() && neighbours.NeedsSubdivision(startX, startZ, size, step);
				ChangeSubdivision(subdivisionNew.neighbours);

				if (subdivisionNew.neighbours) {
					foreach (Quad child in children) {
						child.FillNeighboursInfo(neighbours);
					}
					hasSubdivisionDifference = true;
				}
			}

			if (subdivisionNew.subdivide) {
				foreach (Quad child in children) {
					child.EvaluateNeighbours(neighbours, ref hasSubdivisionDifference);
				}
			}
		}

		/// <summary>
		/// Only pending leaves need meshes, and each one asks for a fill; the flag is only ever
		/// cleared, so the caller must start it as true.
		/// </summary>
		public void CanApplySubdivision(ref bool canApplySubdivision) {
			if (!subdivisionNew.subdivide) {
				if (!RequestFillMesh()) {
						canApplySubdivision = false;
				}
			}
			else {
				foreach (Quad child in children) {
					child.CanApplySubdivision( ref canApplySubdivision);
				}
			}
		}

		/// <summary>
		/// A leaf turns its renderer on, hides all child objects without discarding them, hides
		/// itself again if its mesh is not ready, and reads edge factors from the grid, which must
		/// already hold the pending leaves. An inner quad hides its own renderer and recurses.
		/// </summary>
		public void ApplySubdivision(Neighbours neighbours, SubdivisionState parentSubdivision) {
			subdivisionCurrent = subdivisionNew;

			renderer.gameObject.SetActive(true);

			if (!subdivisionCurrent.subdivide) {
				renderer.enabled = true;
				foreach (Transform child in renderer.transform) {
					child.gameObject.SetActive(false);
				}
				if (!meshData.IsOwner(renderer) || !meshData.filled) {
					Debug.LogError("Mesh is not ready: " + meshData.IsOwner(renderer) + " " + meshData.filled);
					renderer.enabled = false;
					meshData.GetMesh().name += "--NOTREADY";
				}

				Vector4 borderFactors = neighbours.GetBorderFactors(startX, startZ, size, step);
				renderer.material.SetVector(kProperty_BordersFactors, borderFactors);
			}
			else {
				renderer.enabled = false;
				foreach (Quad child in children) {
					child.ApplySubdivision(neighbours, subdivisionCurrent);
				}
			}
		}

		/// <summary>
		/// Visible quads request textures with a screen size computed for step 1 &lt;&lt; lodLevel;
		/// hidden ones pass the request on to their children.
		/// </summary>
		public void RequestTexture(TerrainTexturePool.ScreenSizeCalculator screenSizeCalculator) {
			if (renderer.enabled) {
				int actualStep = 1 << lodLevel;
				bool applyLimit;
				float screenSize = screenSizeCalculator.CalculateScreenSize(bounds, actualStep, out applyLimit);
				TerrainTexturePool.InstanceGradients.LoadTexture(bounds.min.x, bounds.min.z, bounds.size.x, this, screenSize, applyLimit);

				if (TerrainTexturePool.InstanceSatelliteTextures != null) {
					TerrainTexturePool.InstanceSatelliteTextures.LoadTexture(bounds.min.x, bounds.min.z, bounds.size.x, this, screenSize, applyLimit);
				}
			}
			else {
				foreach (Quad child in children) {
					child.RequestTexture(screenSizeCalculator);
				}
			}

		}

		/// <summary>
		/// Debug drawing at height 3000, green for distance splits and blue for neighbour splits; a
		/// leaf at a step-refining level also gets a cross that shrinks with level, for example
		/// extents * 3/4 at level 0 with 3 mipmap levels.
		/// </summary>
		public void DrawGizmos(bool subdividedByDistance) {
			Color color = subdividedByDistance ? Color.green : Color.blue;
			color.a = 0.5f;

			DrawDebug.DrawRect(bounds, 3000, color);
			if (children != null && subdivisionCurrent.subdivide) {
				foreach (Quad child in children) {
					child.DrawGizmos(subdivisionCurrent.distance);
				}
			}
			else if (!Quad.IsSubdividable(settings, lodLevel)) {
				Vector3 pos = bounds.center;
				pos.y = 3000;
				DrawDebug.DrawCross(pos, bounds.extents.x * (settings.meshMipmapCount - lodLevel) / (settings.meshMipmapCount + 1), color);
			}
		}

		// ----------------- SECTION TO SET PROPERTIES -----------------
		private static void ApplyMaterial(Renderer renderer, Material mat) {
			// Swaps the material but carries textures and transform vectors over from the current
			// one; border lines and convexity are not copied, so they must come with the new
			// material, as ApplyBorders provides through SetTerrainMaterial.
			Material old = renderer.sharedMaterial;
			renderer.material = mat;
			Material newMat = renderer.material;
			newMat.mainTexture = old.mainTexture;
			newMat.SetTexture(kProperty_Gradient, old.GetTexture(kProperty_Gradient));
			newMat.SetVector(kProperty_MainTexTransform, old.GetVector(kProperty_MainTexTransform));
			newMat.SetVector(kProperty_GradientTransform, old.GetVector(kProperty_GradientTransform));
			newMat.SetVector(kProperty_BordersTransform, old.GetVector(kProperty_BordersTransform));
			newMat.SetVector(kProperty_BordersFactors, old.GetVector(kProperty_BordersFactors));
		}

		public void SetMaterial(Material mat) {
			ApplyMaterial(renderer, mat);
			if (children != null) {
				foreach (Quad quad in children) {
					if (quad != null) {
						quad.SetMaterial(mat);
					}
				}
			}
		}

		/// <summary>
		/// Moves a pooled quad under a new parent. It empties its slot in the old parent so
		/// InitChildren there can refill it, copies the border lines and convexity from the new
		/// parent's material, marks an owned mesh for refilling, and resets the area like a new
		/// quad.
		/// </summary>
		public void SetOwner(Quad newParent, int startX_, int startZ_, int size_, int step_, int lodLevel_, AdvancedHeightmapData heightmap_, Bounds initialBounds) {
			if (parent.children != null) {
				for (int i = 0; i < parent.children.Length; i++) {
					if (parent.children[i] == this) {
						parent.children[i] = null;
						break;
					}
				}
			}
			parent = newParent;
			renderer.transform.parent = newParent.renderer.transform;

			Material parentMat = parent.renderer.material;
			Material mat = renderer.material;
			mat.SetVector(kParam_BorderLine1, parentMat.GetVector(kParam_BorderLine1));
			mat.SetVector(kParam_BorderLine2, parentMat.GetVector(kParam_BorderLine2));
			mat.SetFloat(kParam_BorderConvex, parentMat.GetFloat(kParam_BorderConvex));
			
			if (meshData.IsOwner(renderer)) {
				meshData.filled = false; // Need to refill
			}
			SetProperties(startX_, startZ_, size_, step_, lodLevel_, heightmap_, initialBounds);
		}

		/// <summary>
		/// A quad can be reused only with no child objects and an inactive GameObject, and only
		/// when some ancestor is a leaf in both applied and pending state, so its whole branch is
		/// neither shown nor about to be.
		/// </summary>
		public bool CanChangeOwner() {
			if (renderer.transform.childCount > 0 || renderer.gameObject.activeInHierarchy) {
				return false;
			}
			Quad parent = this.parent;
			while (parent != null) {
				if (!parent.subdivisionCurrent.subdivide && !parent.subdivisionNew.subdivide) {
					return true;
				}
				parent = parent.parent;
			}
			return false;
		}
	}

	private Quad root;

	private BorderSettings.TileBorders tileBorders;

	private const string kParam_BorderLine1 = "_BorderLine1";
	private const string kParam_BorderLine2 = "_BorderLine2";
	private const string kParam_BorderConvex = "_BorderConvex";

	/// <summary>
	/// The root covers the full heightmap at the coarsest step and level 0, has no parent quad and
	/// stays active; ApplySubdivision controls only its renderer.
	/// </summary>
	public TerrainQuadTree(BigMapSettings settings, AdvancedHeightmapData heightmap, BorderSettings.TileBorders tileBorders_, float shrinkBorder, Material initialMaterial, Transform parent, TerrainQuadPool quadPool) {
		this.tileBorders = tileBorders_;
		root = quadPool.GetQuad(settings, 0, 0, heightmap.resolution, settings.GetMeshMaxStep(), 0, heightmap, null, heightmap.bounds, ApplyBorders(initialMaterial, shrinkBorder));
		root.renderer.gameObject.SetActive(true);
		root.renderer.transform.parent = parent;
	}

	public Quad GetRootQuad() {
		return root;
	}

	public void EvaluateDistance(Vector3 cameraPosition, Plane[] frustum, Neighbours neighbours, bool mergeOnly, ref bool hasSubdivisionDifference) {
		root.EvaluateDistance(cameraPosition, frustum, neighbours, mergeOnly, ref hasSubdivisionDifference);
	}

	/// <summary>
	/// Runs the neighbour pass once from the root and reports whether it split any quad.
	/// </summary>
	public bool EvaluateNeighbours(Neighbours neighbours) {
		bool hasSubdivisionDifference = false;
		root.EvaluateNeighbours(neighbours, ref hasSubdivisionDifference);
		return hasSubdivisionDifference;
	}

	public void CanApplySubdivision(ref bool canApplySubdivision) {
		root.CanApplySubdivision(ref canApplySubdivision);
	}

	/// <summary>
	/// Commits from the root; the grid must already hold every pending leaf step for the edge
	/// factors to be right.
	/// </summary>
	public void ApplySubdivision(Neighbours neighbours) {
		Quad.SubdivisionState parentSubdivision;
		parentSubdivision.distance = true;
		parentSubdivision.neighbours = false;
		root.ApplySubdivision(neighbours, parentSubdivision);
	}

	public void RequestTexture(TerrainTexturePool.ScreenSizeCalculator screenSizeCalculator) {
		root.RequestTexture(screenSizeCalculator);
	}

	public void DrawGizmos() {
		root.DrawGizmos(true);
	}

	public void RebuildMesh() {
		root.RebuildMesh();
	}

	public int GetMaxActiveLODLevel() {
		return root.GetMaxActiveLODLevel();
	}

	public void SetTerrainMaterial(Material mat, float shrinkBorder) {
		root.SetMaterial(ApplyBorders(mat, shrinkBorder));
	}

	/// <summary>
	/// Works on a copy, so the passed material keeps its values; sets both border lines and the
	/// convex flag on the copy.
	/// </summary>
	private Material ApplyBorders(Material mat, float shrinkBorder) {
		Material m = mat;
		mat = Object.Instantiate<Material>(mat);
		mat.CopyPropertiesFromMaterial(m);

		SetBorderLine(mat, kParam_BorderLine1, tileBorders.lines[0], shrinkBorder);
		SetBorderLine(mat, kParam_BorderLine2, tileBorders.lines[1], shrinkBorder);
		mat.SetFloat(kParam_BorderConvex, (tileBorders.convex ? 1 : 0));
		return mat;
	}

	private static void SetBorderLine(Material mat, string name, BorderSettings.BorderLine line, float shrinkBorder) {
		// The line is pushed along its normal by shrinkBorder; example, position (10, 0), normal
		// (1, 0) and shrink 2 give (12, 0, 1, 0).
		Vector2 borderPosition = line.position + line.normal * shrinkBorder;
		mat.SetVector(name, new Vector4(borderPosition.x, borderPosition.y, line.normal.x, line.normal.y));
	}
}
