using UnityEngine;
using System.Collections.Generic;

public class TreeMeshPool : MonoBehaviour
{
	static TreeMeshPool s_instance;
	public static TreeMeshPool Instance
	{
		get { return s_instance; }
	}

	/// <summary>
	/// Each tree is two crossed quads (8 vertices); a mesh holds at most this many trees, so it
	/// stays under the 65000 vertex limit of 16-bit indices.
	/// </summary>
	const int kTreesPerMesh = 8000;
	const float kTreeHeight = 12f;
	const float kTreeWidth = 6f;

	Material material;
	List<Mesh> meshes = new List<Mesh> ();

	public static void Init (Material material)
	{
		if (s_instance != null)
		{
			Debug.LogError ("Instace already exists");
			return;
		}

		s_instance = new GameObject ("TreeMeshPool").AddComponent <TreeMeshPool> ();
		s_instance.material = material;
	}

	void OnDestroy ()
	{
		foreach (Mesh m in meshes)
			DestroyImmediate (m);
		meshes.Clear ();
		if (s_instance == this)
			s_instance = null;
	}

	/// <summary>
	/// Scatters count trees over the heightmap's bounds, standing on its heights. The scatter is
	/// seeded by the tile's position, so a tile always gets the same trees.
	/// </summary>
	public void AddNewRandomlyGeneratedTile (int count, AdvancedHeightmapData heightmap)
	{
		HeightmapData heights = heightmap.GetMaxAvailableHeightmap ();
		Bounds bounds = heightmap.bounds;
		System.Random random = new System.Random (Mathf.RoundToInt (bounds.min.x) * 73856093 ^ Mathf.RoundToInt (bounds.min.z) * 19349663);

		for (int first = 0; first < count; first += kTreesPerMesh)
		{
			int trees = Mathf.Min (kTreesPerMesh, count - first);
			Vector3[] vertices = new Vector3[trees * 8];
			Vector2[] uv = new Vector2[trees * 8];
			int[] triangles = new int[trees * 12];

			for (int t = 0; t < trees; t++)
			{
				float x = bounds.min.x + (float)random.NextDouble () * bounds.size.x;
				float z = bounds.min.z + (float)random.NextDouble () * bounds.size.z;
				float angle = (float)random.NextDouble () * Mathf.PI;
				Vector3 foot = new Vector3 (x, heights.GetHeight (x, z), z);
				AddTree (vertices, uv, triangles, t, foot, angle);
			}

			Mesh mesh = new Mesh ();
			mesh.name = "Trees " + meshes.Count;
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.RecalculateBounds ();
			meshes.Add (mesh);

			GameObject go = new GameObject (mesh.name, typeof(MeshFilter));
			go.transform.parent = transform;
			go.GetComponent<MeshFilter> ().sharedMesh = mesh;
			go.AddComponent<MeshRenderer> ().sharedMaterial = material;
		}
	}

	// Two upright quads crossing at the tree's foot, the first turned by angle around the vertical
	static void AddTree (Vector3[] vertices, Vector2[] uv, int[] triangles, int tree, Vector3 foot, float angle)
	{
		Vector3 up = Vector3.up * kTreeHeight;
		for (int q = 0; q < 2; q++)
		{
			float a = angle + q * Mathf.PI / 2;
			Vector3 side = new Vector3 (Mathf.Cos (a), 0, Mathf.Sin (a)) * (kTreeWidth / 2);
			int v = tree * 8 + q * 4;
			vertices[v] = foot - side;
			vertices[v + 1] = foot + side;
			vertices[v + 2] = foot + side + up;
			vertices[v + 3] = foot - side + up;
			uv[v] = new Vector2 (0, 0);
			uv[v + 1] = new Vector2 (1, 0);
			uv[v + 2] = new Vector2 (1, 1);
			uv[v + 3] = new Vector2 (0, 1);

			int i = tree * 12 + q * 6;
			triangles[i] = v;
			triangles[i + 1] = v + 2;
			triangles[i + 2] = v + 1;
			triangles[i + 3] = v;
			triangles[i + 4] = v + 3;
			triangles[i + 5] = v + 2;
		}
	}
}
