/*
 * Pools one terrain mesh per quad and builds the meshes over time on a coroutine, on a singleton
 * created by Init. Callers take a MeshData from GetMesh and then call QueueMesh. GetMesh reuses
 * the inactive entry with the oldest timestamp, or appends a new one if none is inactive.
 * FillMeshes takes entries from the front of the queue and builds one mesh per pass, waiting
 * between passes while other limits hold. UpdateMeshes refreshes the timestamps of active entries,
 * and that sets the reuse order. Close stops the loop, waits for it to finish, then destroys every
 * pooled mesh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TerrainMeshPool : MonoBehaviour
{
	public class MeshData
	{
		TerrainQuadTree.Quad quad;
		Mesh mesh;
		public float timeStamp;
		public bool queued;
		public bool filled;
		/// <summary>
		/// This holds the frame in which MarkWaitingActivation was last called. IsActive counts the
		/// entry as active for that frame and the two after it, whatever the renderer's state. For
		/// example, if it is marked on frame 100, the entry stays active through frame 102.
		/// </summary>
		int waitingActivationFrame;

		public MeshData (TerrainQuadTree.Quad quad_)
		{
			timeStamp = Time.time;
			queued = false;

			SetOwner (quad_);
		}

		public TerrainQuadTree.Quad GetOwner ()
		{
			return quad;
		}

		/// <summary>
		/// This clears filled so that QueueMesh accepts the entry again for its new owner. The
		/// previous mesh stays in place until SetMesh replaces it.
		/// </summary>
		public void SetOwner (TerrainQuadTree.Quad quad_)
		{
			quad = quad_;
			filled = false;
		}

		public bool IsActive ()
		{
			Renderer renderer_ = quad.renderer;

			return
				Time.frameCount - waitingActivationFrame <= 2 ||
				renderer_.enabled && renderer_.gameObject.active;
		}


		public void Update ()
		{
			if (IsActive ())
				timeStamp = Time.time;
		}

		//Mesh methods

		public Mesh GetMesh ()
		{
			return mesh;
		}

		/// <summary>
		/// The previous mesh is destroyed before the new one is stored. The new mesh is then
		/// assigned to the owner's MeshFilter as its sharedMesh.
		/// </summary>
		public void SetMesh (Mesh m, bool filled_)
		{
			DestroyImmediate (mesh);
			mesh = m;
			quad.renderer.GetComponent <MeshFilter> ().sharedMesh = mesh;
			filled = filled_;
		}

		public bool IsOwner (Renderer r)
		{
			return quad != null && quad.renderer == r;
		}

		public void BuildMesh ()
		{
			SetMesh (quad.CreateMesh (), true);
		}

		public void MarkWaitingActivation ()
		{
			waitingActivationFrame = Time.frameCount;
		}

		public Bounds GetQuadBounds ()
		{
			return quad.GetBounds ();
		}

		/// <summary>
		/// This releases the mesh and detaches the owner. Callers also remove the entry from the
		/// meshes list, as CloseInternal and UnloadUnused do.
		/// </summary>
		public void Destroy ()
		{
			DestroyImmediate (mesh);
			quad = null;
			filled = false;
		}
	}




	static TerrainMeshPool s_instance;
	public static TerrainMeshPool Instance
	{
		get { return s_instance; }
	}

	/// <summary>
	/// This is the minimum number of seconds between builds. FillMeshes applies it only while
	/// delayLoads is true, and the setter clamps negative values to zero.
	/// </summary>
	static float s_timeBetweenMeshBuilds = 0.01f;
	public static float TimeBetweenMeshBuilds
	{
		get
		{
			return s_timeBetweenMeshBuilds;
		}
		set
		{
			s_timeBetweenMeshBuilds = value;
			s_timeBetweenMeshBuilds = Mathf.Max (0f, s_timeBetweenMeshBuilds);
		}
	}

	List <MeshData> meshes = new List <MeshData> ();
	List <MeshData> loadingQueue = new List <MeshData> ();
	float lastMeshBuildTime = 0f;
	int meshPerLastFrame = 0;
	float totalLoadingTime = 0f;
	/// <summary>
	/// The value -1 marks that no build has happened yet. The first build stores its time directly,
	/// and later builds move the average 5% toward the new time. For example, an average of 0.02
	/// and a new time of 0.04 give 0.021.
	/// </summary>
	float averageLoadingTime = -1;
	bool delayLoads = false;


	public static void Init ()
	{
		if (s_instance != null)
		{
			Debug.LogError ("Instace already exists");
			return;
		}

		s_instance = new GameObject ("TerrainMeshPool").AddComponent <TerrainMeshPool> ();
	}

	TerrainTexturePool.LoadingLoopState loadingLoopState = TerrainTexturePool.LoadingLoopState.Looping;

	/// <summary>
	/// Close must run as a coroutine. It changes the state from Looping to Stopping. FillMeshes
	/// sees that the state is no longer Looping, breaks out and sets Stopped, which ends the wait
	/// here.
	/// </summary>
	public static IEnumerator Close ()
	{
		if (s_instance.loadingLoopState == TerrainTexturePool.LoadingLoopState.Looping)
			s_instance.loadingLoopState = TerrainTexturePool.LoadingLoopState.Stopping;
		while (s_instance.loadingLoopState == TerrainTexturePool.LoadingLoopState.Stopping)
			yield return null;

		s_instance.CloseInternal ();
		s_instance = null;
	}

	void CloseInternal ()
	{
		foreach (MeshData md in meshes)
			md.Destroy ();
		meshes.Clear ();
	}

	public bool HasJobs ()
	{
		return loadingQueue.Count > 0;
	}

	public void SetDelayLoads (bool value)
	{
		delayLoads = value;
	}

	//---------   Monobehaviour methods  ------------

	void Awake ()
	{
		StartCoroutine (FillMeshes ());
	}

	//---------   MeshData methods  ------------

	public MeshData GetMesh (TerrainQuadTree.Quad quad)
	{
		// A reused entry is taken out of the queue and its queued flag is cleared. SetOwner has
		// reset filled, so the caller has to call QueueMesh again to get it built.
		MeshData oldestInactive = GetOldestInactiveMesh ();
		if (oldestInactive != null)
		{
			oldestInactive.SetOwner (quad);
			if (oldestInactive.queued)
			{
				RemoveFromQueue (oldestInactive);
			}
			return oldestInactive;
		}

		MeshData data = new MeshData (quad);
		meshes.Add (data);


		return data;
	}

	int GetInactiveMeshCount ()
	{
		int count = 0;
		foreach (MeshData md in meshes)
		{
			if (!md.IsActive ())
			{
				count ++;
			}
		}

		return count;
	}

	MeshData GetOldestInactiveMesh ()
	{
		if (meshes.Count == 0)
			return null;

		MeshData oldestInactive = null;		
		foreach (MeshData md in meshes)
		{
			if (!md.IsActive ())
			{
				if (oldestInactive == null || md.timeStamp < oldestInactive.timeStamp)
						oldestInactive = md;
			}
		}

		return oldestInactive;
	}
	
	public void QueueMesh (MeshData data)
	{
		if (data.filled || data.queued)
			return;
		
		loadingQueue.Add (data);
		data.queued = true;
	}

	IEnumerator FillMeshes ()
	{
		while (true)
		{
			// The loop waits a frame while any of these holds: the queue is empty, 30 builds have
			// been counted since Update last reset the counter, the delay interval has not passed,
			// or the heightmap pool still has jobs. A state other than Looping ends the wait at
			// once.
			while (	loadingLoopState == TerrainTexturePool.LoadingLoopState.Looping && 
			        (  loadingQueue.Count == 0 || 
			         meshPerLastFrame >= 30 || 
			         (delayLoads && Time.time - lastMeshBuildTime < s_timeBetweenMeshBuilds) ||
			         HeightmapDataPool.Instance.HasJobs ()
			)	)
				yield return null;

			if (loadingLoopState != TerrainTexturePool.LoadingLoopState.Looping)
				break;
			
			// Any exception sets the state to Stopped and is rethrown, which ends the coroutine.
			try
			{

				// The queue is first in, first out.
				MeshData data = loadingQueue [0];
				loadingQueue.RemoveAt (0);
				data.queued = false;

				float start = Time.realtimeSinceStartup;
				data.BuildMesh ();
				float time = Time.realtimeSinceStartup - start;

				averageLoadingTime = averageLoadingTime < 0 ? time : Mathf.Lerp (averageLoadingTime, time, 0.05f);
				totalLoadingTime += time;
				meshPerLastFrame ++;
				lastMeshBuildTime = Time.time;
				// HasMeshesFilledSinceLastCall reads this flag and then clears it.
				hasMeshesFilled = true;
			}
			catch (System.Exception e)
			{
				Debug.LogError ("Exception in FillMeshes: " + e);
				loadingLoopState = TerrainTexturePool.LoadingLoopState.Stopped;
				throw e;
			}
		}

		Debug.Log ("Mesh loading loop stopped");
		loadingLoopState = TerrainTexturePool.LoadingLoopState.Stopped;
	}

	int lastQueueSize;
	public void Update ()
	{
		// This resets the per-frame build counter and the total loading time. It does nothing when
		// no mesh was built and the queue size has not changed.
		if (meshPerLastFrame > 0 || lastQueueSize != loadingQueue.Count)
		{
			meshPerLastFrame = 0;
			totalLoadingTime = 0;
			lastQueueSize = loadingQueue.Count;
		}
	}

	public void UpdateMeshes ()
	{
		foreach (MeshData md in meshes)
			md.Update ();
	}

	public void ClearQueue ()
	{
		foreach (MeshData md in loadingQueue)
			md.queued = false;
		
		loadingQueue.Clear ();
	}

	void RemoveFromQueue (MeshData m)
	{
		if (!loadingQueue.Remove (m))
			Debug.LogError ("Queue didn't contain mesh " + m.GetMesh ().name);

		m.queued = false;
	}

	void PrintMeshCount ()
	{
		if (meshes.Count == 0)
			return;

		Debug.Log ("Total meshes: " + meshes.Count + ". This frame: " + meshPerLastFrame + ". Memory: " + 
		           (MemoryUsed / 1024) + "kb, Inactive: " + GetInactiveMeshCount () + " / " + meshes.Count + 
		           " Queue: " + loadingQueue.Count +
		           " Laoding time: average " + averageLoadingTime + ", total " + totalLoadingTime
		);
	}

	bool hasMeshesFilled = false;
	public bool HasMeshesFilledSinceLastCall ()
	{
		bool ret = hasMeshesFilled;
		hasMeshesFilled = false;
		return ret;
	}

	void OnDrawGizmos ()
	{
		Color color = Color.red;
		// The colour starts at red and drops by equal steps, so entries nearer the front of the
		// queue are drawn brighter.
		Color colorStep = color / loadingQueue.Count;
		for (int i = 0; i < loadingQueue.Count; i ++)
		{
			MeshData md = loadingQueue [i];
			Bounds bounds = md.GetQuadBounds ();
			
			DrawDebug.DrawCircle (bounds.center, bounds.size.x / 2f, 16, color);
			
			color -= colorStep;
		}
	}

	public long MemoryUsed
	{
		get
		{
			if (meshes.Count == 0)
				return 0;

			int mem = 0;
			foreach (MeshData md in meshes)
				mem += TerrainQuadTree.Quad.MemoryPerMesh (md.GetOwner ().GetLODLevel ());

			return mem;
		}
	}

	public void UnloadUnused ()
	{
		for (int i = 0; i < meshes.Count; i ++)
		{
			MeshData md = meshes [i];
			if (!md.IsActive ())
			{
				if (md.queued)
					RemoveFromQueue (md);
				md.Destroy ();
				meshes.RemoveAt (i);
				// The index steps back after RemoveAt so that the element shifted into this slot
				// is still checked.
				-- i;
			}
		}
	}
}
