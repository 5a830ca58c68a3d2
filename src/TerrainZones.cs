/*
 * Builds polygon zones from the app skin's zone list and the loaded zone data, answers whether a
 * point lies inside a zone or one of its levels, and shows or hides meshes taken from a loaded
 * prefab. Each TerrainZone holds one ZoneLevel per configured colour, and each level holds
 * smoothed closed Polygons plus inverted ones that act as holes. Awake builds and loads every zone
 * synchronously, then starts the mesh coroutine, so containment queries work before any mesh
 * arrives. Enable requests made before the meshes load are stored on each zone and applied once
 * its mesh child is found.
 */
using AssemblyCSharp;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TerrainZones : MonoBehaviour
{
	/// <summary>
	/// Asset id passed to BigMapResources.LoadAsset when fetching the prefab whose children are the
	/// zone meshes.
	/// </summary>
	public const string kZonesGOId = "go";

	/// <summary>
	/// Template material that is cloned once per zone level with mesh renderers; each clone gets
	/// the level colour at half alpha.
	/// </summary>
	public Material zoneStencilMaterial;

	[System.Serializable]
	public class Polygon
	{
		private Bounds boundingBox;

		private List<Vector3> points_;
		private string name_;

		/// <summary>
		/// Points are copied, closed and smoothed before the bounds are computed, so the bounds fit
		/// the smoothed outline rather than the raw input.
		/// </summary>
		public Polygon(Vector3[] points, string name)
		{
			points_ = new List<Vector3>(points);
			name_ = name;
			SmoothPoints();
			CalcBounds();
		}

		public List<Vector3> points
		{
			get { return this.points_; }
		}

		public Bounds bounds
		{
			get { return this.boundingBox; }
		}

		public string name
		{
			get { return this.name_; }
		}

		public bool IsInside(Vector3 point, out float distanceToBoundary)
		{
			// Sentinel meaning "far away"; callers take minimums over it, so a point that misses
			// the box still reports this value.
			distanceToBoundary = 100000;

			//Quick test on bounds, then more time consuming polygon test
			var boundsCheck = this.boundingBox.Contains(new Vector3(point.x, 0, point.z));
			if (boundsCheck)
			{
				return AreaTest.IsInsideArea(point, this.points, out distanceToBoundary);
			}

			return false;
		}

		private void CalcBounds()
		{
			if (points.Count == 0)
			{
				boundingBox = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}

			// Heights are dropped: the box lies on the XZ plane at y=0 and starts with one unit of
			// height, so it is never flat in y.
			boundingBox = new Bounds(new Vector3(points[0].x, 0, points[0].z), Vector3.up); //Slightly dirty hack to extend the bounds in the up direction. This will make quick isInside calls more accurate
			foreach(var point in points)
			{
				boundingBox.Encapsulate(new Vector3(point.x, 0, point.z));
			}
		}

		/// <summary>
		/// Creates a smoothed version of the points
		/// </summary>
		private void SmoothPoints()
		{			  
			// With fewer than two points the input is kept as given, unclosed and unsmoothed.
			if (points.Count < 2) { return; } //needs to be at least 2 points

			//Ensures that the zone is complete
			while (points.Count > 2) //always need at least 2 points
			{
				var index = points.Count - 1;
				var line = points[index] - points[index - 1];
				var line2 = points[0] - points[index];
				if(line.magnitude > 0.1f &&
					line2.magnitude > 0.1f &&
					Vector3.Dot(line, line2) > 0)
				{
					break;
				}

				points.RemoveAt(index);
			}
			// Closes the ring by repeating the first point; the wrap-around neighbour lookup in
			// the spline relies on the first and last points being equal.
			points.Add(points[0]);

			//Remove all points that are within 10m of each other
			{
				// Walks the accumulated path length and keeps a point once more than 10 units have
				// passed since the last kept one. With points 4 apart, the sums 4, 8, 12 keep
				// every third point. The final point is kept whenever any length remains.
				var smallestDist = 10;
				var sparsePoints = new List<Vector3>();
				sparsePoints.Add(points[0]);
				var currentDist = 0f;

				for (int i = 1; i < points.Count; ++i)
				{
					currentDist += Vector3.Distance(points[i], points[i - 1]);
					if (currentDist > smallestDist
						|| (i == (points.Count - 1) && currentDist > 0.001f)) //Always add the last point
					{
						sparsePoints.Add(points[i]);
						currentDist = 0;
					}
				}

				//Spline the points
				{
					// Starts from the first point, then adds four cubic Bezier samples per sparse
					// segment at t = 0.25, 0.5, 0.75 and 1. So n sparse points give 1 + 4(n-1)
					// points, and each t=1 sample lands exactly on J.
					var smoothPoints = new List<Vector3>();
					smoothPoints.Add(points[0]);

					for (int i = 1; i < sparsePoints.Count; ++i)
					{
						// Neighbours wrap around the closed ring: for the first segment preI is
						// the second-to-last sparse point (the last equals the first), and for the
						// last segment postJ is index 1.
						var preI = sparsePoints[i > 1 ? i - 2 : (sparsePoints.Count - 2)];
						var I = sparsePoints[i - 1];
						var J = sparsePoints[i];
						var postJ = sparsePoints[i + 1 < sparsePoints.Count ? i + 1 : 1];

						// Each control point sits one third of the segment length from its node,
						// along the direction between the node's two neighbours, so the curve
						// passes smoothly through the nodes.
						var splineLength = Vector3.Distance(I, J) / 3;

						var aa = I; //node 1
						var ab = I + (J - preI).normalized * splineLength; //control 1
						var ba = J + (I - postJ).normalized * splineLength; //control 2
						var bb = J; //node 2

						for (int k = 1; k < 5; ++k) //only do 4 extra segments for each segment
						{
							var t = k / (float)4;

							var Mt = 1 - t;
							var point = aa * (Mt * Mt * Mt) + ab * (3 * Mt * Mt * t) + ba * (3 * Mt * t * t) + bb * (t * t * t);

							smoothPoints.Add(point);
						}
					}
					// Replaces the list, so the points property returns the smoothed copy from
					// here on.
					points_ = smoothPoints;
				}
			}
		}

		public void DebugRender(Color color)
		{
			for (int i = 1; i < points.Count; i++)
			{
				// The first edge is drawn white to show where the outline starts and which way it
				// winds.
				Debug.DrawLine(points[i - 1], points[i], i == 1 ? Color.white : color
					, 0f, true);
			}
		}
	}

	[System.Serializable]
	public class ZoneLevel
	{
		public Color color = Color.red;

		/// <summary>
		/// Inverted zone data is stored here; a point counts as inside the level only when it is in
		/// some polygon and in no hole.
		/// </summary>
		private List<Polygon> polygons = new List<Polygon>();
		private List<Polygon> polygonHoles = new List<Polygon>();

		public ZoneLevel(Color c)
		{
			this.color = c;
		}

		public List<Polygon> GetPolygons()
		{
			return polygons;
		}

		public List<Polygon> GetPolygonHoles()
		{
			return polygonHoles;
		}

		/// <summary>
		/// When outside every polygon, the distance is the smallest one among them. When inside, it
		/// is the containing polygon's distance, lowered to the hole distance if that is smaller.
		/// </summary>
		public bool IsInside(Vector3 point, out float distanceToBoundary)
		{
			if (!IsInsidePolygons(point, polygons, out distanceToBoundary))
			{
				return false;
			}

			float distanceToHole;
			var insideHole = IsInsidePolygons(point, polygonHoles, out distanceToHole);
			distanceToBoundary = Mathf.Min(distanceToBoundary, distanceToHole);

			return !insideHole;
		}

		private static bool IsInsidePolygons(Vector3 point, List<Polygon> polygons, out float distanceToBoundary)
		{
			distanceToBoundary = 100000;

			foreach (var p in polygons)
			{
				float distance;
				// Stops at the first containing polygon and reports only its distance, discarding
				// the minimum gathered so far. An empty list returns false with 100000.
				if (p.IsInside(point, out distance))
				{
					distanceToBoundary = distance;
					return true;
				}
				else
				{
					distanceToBoundary = Mathf.Min(distanceToBoundary, distance);
				}
			}
			return false;
		}

		public void DebugRender()
		{
			// Sets alpha on the field itself, so the colour stays opaque after this call.
			color.a = 1;
			foreach (var p in polygons)
			{              
				p.DebugRender(color);
			}

			// Holes are drawn in the level colour darkened halfway toward black.
			var holeColor = Color.Lerp(color, Color.black, 0.5f);
			foreach (var p in polygonHoles)
			{
				p.DebugRender(holeColor);
			}
		}

		public void Clear()
		{
			polygons.Clear();
			polygonHoles.Clear();
		}

		public void AddPolygon(ZoneManagedObject zoneData)
		{
			var poly = new TerrainZones.Polygon(zoneData.Boundary.Points, zoneData.Content.Name);

			if (zoneData.Content.Inverted)
			{
				polygonHoles.Add(poly);
			}
			else
			{
				polygons.Add(poly);
			}
		}
	}

	[System.Serializable]
	public class TerrainZone
	{
		public ZoneType zoneType;
		/// <summary>
		/// One level per skin colour; the level index carried by loaded zone data selects the
		/// entry.
		/// </summary>
		public List<ZoneLevel> levels = new List<ZoneLevel>();

		/// <summary>
		/// Requested visibility, default false; it is stored even before the mesh exists and is
		/// applied when LoadZoneMeshes finds that mesh.
		/// </summary>
		internal bool enabled;
		/// <summary>
		/// The zone's mesh child under the zones root, null until LoadZoneMeshes finds it.
		/// </summary>
		internal GameObject gameObject;

		public TerrainZone(ZoneType type, Color[] levelColors)
		{
			zoneType = type;
			foreach (var c in levelColors)
			{
				levels.Add(new ZoneLevel(c));
			}
		}

		public bool IsAlwaysOn
		{
			// Read from the current app skin on every access, not cached.
			get { return CurrentApplicationInfo.GetAppSkin().IsAlwaysOnPolygonZone(zoneType); }
		}

		public void Load(AssetManager assetManager, int zoneIndex)
		{
			// Loads into a fresh dictionary and clears every level before distributing, so a
			// reload replaces polygons instead of appending. Entries whose level index is
			// levels.Count or higher are logged and skipped; zoneIndex appears only in that
			// message.
			Dictionary<string, ZoneManagedObject> loadedZoneData = new Dictionary<string, ZoneManagedObject>();
			ZoneManager.LoadZoneData(assetManager, zoneType, levels.Count, 0.002f, null, null, loadedZoneData);

			//Clear levels
			for (int i = 0; i < levels.Count; i++)
			{
				var level = levels[i];
				level.Clear();
			}

			//Add new data to levels
			foreach (var loadedZone in loadedZoneData.Values)
			{
				var levelIndex = loadedZone.Content.GetLevelIndex();

				if (levelIndex >= levels.Count)
				{
					Debug.LogError("Level can not be used, it is out of bounds (" + levelIndex + 
						") on zone " + zoneIndex);
					continue;
				}
				
				levels[levelIndex].AddPolygon(loadedZone);
			}
		}

		public void Unload()
		{
			foreach (var level in this.levels)
			{
				level.Clear();
			}
		}

		public bool HasMeshes()
		{
			// True only once a mesh object is attached and it has at least one MeshRenderer,
			// counting inactive children.
			return this.gameObject != null && gameObject.GetComponentsInChildren<MeshRenderer>(true).Length > 0;
		}
	}
	
	/// <summary>
	/// Filled in Awake in app-skin order; a position in this list is the zone number used by
	/// IsInsideZone and IsInsideZoneLevel.
	/// </summary>
	private List<TerrainZone> zones;
	private GameObject zonesRoot;
	/// <summary>
	/// Root visibility requested through DisplayZones; it is applied when the root is created, or
	/// immediately if the root already exists.
	/// </summary>
	private bool displayZones = true;

	/// <summary>
	/// Static, so zones can be built without a component; each zone is loaded right after it is
	/// constructed, and its array position is passed for error messages.
	/// </summary>
	public static TerrainZone[] PrepareZones(AssetManager assetManager)
	{
		AppSkin.Zone[] zones = CurrentApplicationInfo.GetAppSkin().polygonZones;
		TerrainZone[] groups = new TerrainZone[zones.Length];
		
		for (int i = 0; i < groups.Length; ++i)
		{
			groups[i] = new TerrainZone(zones[i].zoneType, zones[i].levels);
			groups[i].Load(assetManager, i);
		}

		return groups;
	}

	public void Unload()
	{
		foreach (var zone in this.zones)
		{
			zone.Unload();
		}
	}

	void Awake()
	{
		this.zones = new List<TerrainZone>(PrepareZones(AssetManager.Instance));
		StartCoroutine(LoadZoneMeshes());
	}
		
	//Check to see if a locations is inside a zone
	public bool IsInsideZone(Vector3 point, int zone)
	{
		if (zone >= zones.Count)
		{
			Debug.LogError("Invalid zone: " + zone);
			return false;
		}

		// Levels are tested in order and the first hit wins.
		for (int i = 0; i < zones[zone].levels.Count; ++i)
		{
			if (IsInsideZoneLevel(point, zone, i))
			{
				return true;
			}
		}

		return false;
	}

	//Check to see if a locations is inside a level of a zone
	public bool IsInsideZoneLevel(Vector3 point, int zone, int level)
	{
		if (zone >= zones.Count)
		{
			Debug.LogError("Invalid zone: " + zone);
			return false;
		}

		if (level >= zones[zone].levels.Count)
		{
			Debug.LogError("Invalid level: " + level);
			return false;
		}

		float distanceToBoundary;
		// The boundary distance is computed but dropped; only the inside result is returned.
		return zones[zone].levels[level].IsInside(point, out distanceToBoundary);
	}

	public void SetZonesEnabled(bool enableZones)
	{
		for (int i = 0; i < zones.Count; ++i)
		{
			// Always-on zones are skipped, so they never reach the refusal in SetZoneEnabled.
			if(zones[i].IsAlwaysOn == false)
			{
				SetZoneEnabled(i, enableZones);
			}
		}
	}

	private void SetZoneEnabled(int zone, bool enableZone)
	{
		if (zone >= zones.Count)
		{
			Debug.LogError("Can not access zone " + zone);
			return;
		}
		
		TerrainZone terrainZone = zones[zone];
		if (terrainZone.IsAlwaysOn)
		{
			Debug.LogError("Can not toggle zone (" + terrainZone.zoneType + ") which has IsAlwaysOn flag");
			return;
		}

		terrainZone.enabled = enableZone;

		// Without a mesh only the flag is stored; LoadZoneMeshes applies it later.
		if (terrainZone.gameObject != null)
		{
			terrainZone.gameObject.SetActive(enableZone);
		}
	}

	public void SetZoneEnabled(ZoneType zoneType, bool enableZone)
	{
		int zone = GetZoneIndex(zoneType);
		if (zone < 0) 
		{
			Debug.LogError("Zone with type " + zoneType + " not found");
		}
		else
		{
			SetZoneEnabled(zone, enableZone);
		}
	}

	private int GetZoneIndex(ZoneType zoneType)
	{
		// Linear search; the first match wins if types repeat, and -1 means absent.
		for(int i = 0; i < zones.Count; ++i) 
		{
			if (zones [i].zoneType == zoneType) 
			{
				return i;
			}
		}
		return -1;
	}    

	private IEnumerator LoadZoneMeshes()
	{
		var go = new CoroutineResult<GameObject>();
		// Waits for the prefab load, then instantiates it under this object and frees the loaded
		// source with DestroyImmediate(…, true), which permits destroying assets. If loading
		// yields null, no zone gets a mesh and HasMeshes stays false.
		yield return StartCoroutine(BigMapResources.LoadAsset<GameObject>(
			AssetManager.Instance.GetZonesGOPath(), false, kZonesGOId, go, this));
		if (go.val != null)
		{
			zonesRoot = (GameObject) Instantiate(go.val);
			DestroyImmediate(go.val, true);
			zonesRoot.transform.parent = transform;

			var createdZones = new List<Transform>();
			for (int i = 0; i < zones.Count; ++i)
			{
				TerrainZone terrainZone = zones[i];
				// The mesh child must be named exactly zoneType.ToString(); a zone without one is
				// logged and skipped.
				Transform zone = zonesRoot.transform.FindChild(terrainZone.zoneType.ToString());
				if(zone == null)
				{
					Debug.LogWarning("Failed to find mesh for zoneType: " + terrainZone.zoneType, this);
					continue;
				}
				createdZones.Add(zone);
				terrainZone.gameObject = zone.gameObject;

				// Apply stencil material to level parts
				for (int levelIdx = 0; levelIdx < terrainZone.levels.Count; ++levelIdx)
				{
					// Level children are named Level1, Level2 and so on, one-based, while levelIdx
					// is zero-based.
					Transform levelT = terrainZone.gameObject.transform.FindChild("Level" + (levelIdx+1));
					Renderer[] renderers = levelT != null ? levelT.GetComponentsInChildren<Renderer>() : new Renderer[0];
					if (renderers.Length > 0)
					{
						// One material per level, shared by all renderers of that level.
						Material mat = Object.Instantiate(zoneStencilMaterial);
						Color c = terrainZone.levels[levelIdx].color;
						c.a = 0.5f;
						mat.color = c;
						foreach (Renderer rend in renderers)
							rend.material = mat;
					}
				}

				// Turn this zone on if always on flag is set
				// Should do this before setting the gameObject to non active (as per below) which will 
				// disable any update calls
				if (terrainZone.IsAlwaysOn)
				{
					// Always-on zones are activated directly, because SetZoneEnabled refuses them.
					terrainZone.gameObject.SetActive(true);
				}
				else
				{
					// Set as active/non active based on configured default state (which should default as off)
					SetZoneEnabled(terrainZone.zoneType, terrainZone.enabled);
				}
			}

			// Children that match no configured zone are destroyed. Destroy is deferred to the end
			// of the frame, so removing them during this foreach does not disturb the iteration.
			if(createdZones.Count != zonesRoot.transform.childCount)
			{
				foreach(Transform t in zonesRoot.transform)
				{
					if(createdZones.Contains(t) == false)
					{
						Destroy(t.gameObject);
						Debug.LogWarning("Zone mesh contains zone (" + t.name + ") that are not used by the app. It will be removed");
					}
				}
			}

			// Make zones non-visible if user has disabled
			zonesRoot.SetActive(displayZones);
		}
	}

	public void DisplayZones(bool show)
	{
		// Shows or hides all zone meshes through the root; per-zone enabled flags are untouched,
		// so showing again restores each zone's own state.
		displayZones = show;
		if (zonesRoot != null)
			zonesRoot.SetActive(displayZones);
	}

	public bool HasData(ZoneType zoneType)
	{
		// False when no zone has this type or its mesh has no MeshRenderer.
		TerrainZone zone = zones.Find ( z => z.zoneType == zoneType );
		return zone != null && zone.HasMeshes ();
	}
	
}// TerrainZones
