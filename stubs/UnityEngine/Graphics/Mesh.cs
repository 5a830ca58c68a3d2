// Stand-in for the Unity engine: Mesh and MeshFilter (vertex data kept, bounds and normals computed).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>Vertex and index data. Getters hand out copies, as Unity does; no GPU upload.</summary>
	public sealed class Mesh : Object
	{
		// The arrays are replaced on every change and never written in place, so a shallow copy of a mesh
		// is a real copy.
		Vector3[] _vertices = new Vector3[0];
		Vector3[] _normals = new Vector3[0];
		Vector4[] _tangents = new Vector4[0];
		Vector2[] _uv = new Vector2[0];
		Vector2[] _uv2 = new Vector2[0];
		Color[] _colors = new Color[0];
		int[][] _subMeshes = new int[][] { new int[0] };
		MeshTopology[] _topologies = new MeshTopology[] { MeshTopology.Triangles };
		Bounds _bounds;
		bool _readable = true;

		public Mesh()
		{
			name = string.Empty;
		}

		public IndexFormat indexFormat { get; set; }
		public bool isReadable { get { return _readable; } }
		public int vertexCount { get { return _vertices.Length; } }

		public Vector3[] vertices
		{
			get { return Copy(_vertices); }
			set
			{
				_vertices = Copy(value);
				RecalculateBounds();
			}
		}

		public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
		public Vector4[] tangents { get { return Copy(_tangents); } set { _tangents = Copy(value); } }
		public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
		public Vector2[] uv2 { get { return Copy(_uv2); } set { _uv2 = Copy(value); } }
		public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }

		public Color32[] colors32
		{
			get
			{
				Color32[] c = new Color32[_colors.Length];
				for (int i = 0; i < c.Length; i++)
					c[i] = _colors[i];
				return c;
			}
			set
			{
				Color[] c = new Color[value == null ? 0 : value.Length];
				for (int i = 0; i < c.Length; i++)
					c[i] = value[i];
				_colors = c;
			}
		}

		/// <summary>All submeshes' indices one after the other; setting it leaves one submesh.</summary>
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] s in _subMeshes)
					all.AddRange(s);
				return all.ToArray();
			}
			set
			{
				_subMeshes = new int[][] { Copy(value) };
				_topologies = new MeshTopology[] { MeshTopology.Triangles };
				RecalculateBounds();
			}
		}

		public int subMeshCount
		{
			get { return _subMeshes.Length; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");
				int[][] s = new int[value][];
				MeshTopology[] t = new MeshTopology[value];
				for (int i = 0; i < value; i++)
				{
					s[i] = i < _subMeshes.Length ? _subMeshes[i] : new int[0];
					t[i] = i < _topologies.Length ? _topologies[i] : MeshTopology.Triangles;
				}
				_subMeshes = s;
				_topologies = t;
			}
		}

		public Bounds bounds { get { return _bounds; } set { _bounds = value; } }

		public int[] GetTriangles(int submesh)
		{
			CheckSubMesh(submesh);
			return Copy(_subMeshes[submesh]);
		}

		public int[] GetIndices(int submesh)
		{
			return GetTriangles(submesh);
		}

		public MeshTopology GetTopology(int submesh)
		{
			CheckSubMesh(submesh);
			return _topologies[submesh];
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			SetTriangles(triangles, submesh, true);
		}

		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
		{
			SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
		}

		public void SetTriangles(List<int> triangles, int submesh)
		{
			SetTriangles(triangles == null ? null : triangles.ToArray(), submesh, true);
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			SetIndices(indices, topology, submesh, true);
		}

		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
		{
			CheckSubMesh(submesh);
			int[] idx = Copy(indices);
			foreach (int i in idx)
			{
				if (i < 0 || i >= _vertices.Length)
					throw new ArgumentException("Mesh.SetIndices: index " + i + " is out of bounds (" + _vertices.Length + " vertices).");
			}
			int[][] s = (int[][])_subMeshes.Clone();
			s[submesh] = idx;
			_subMeshes = s;
			MeshTopology[] t = (MeshTopology[])_topologies.Clone();
			t[submesh] = topology;
			_topologies = t;
			if (calculateBounds)
				RecalculateBounds();
		}

		public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		public void SetNormals(List<Vector3> inNormals) { _normals = inNormals.ToArray(); }
		public void SetTangents(List<Vector4> inTangents) { _tangents = inTangents.ToArray(); }
		public void SetColors(List<Color> inColors) { _colors = inColors.ToArray(); }
		public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }

		public void SetUVs(int channel, List<Vector2> uvs)
		{
			if (channel == 0)
				_uv = uvs.ToArray();
			else if (channel == 1)
				_uv2 = uvs.ToArray();
			else
				throw new ArgumentOutOfRangeException("channel");
		}

		public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(_vertices); }
		public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(_normals); }

		/// <summary>Box around every vertex (empty box at the origin when there are none).</summary>
		public void RecalculateBounds()
		{
			if (_vertices.Length == 0)
			{
				_bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = _vertices[0];
			Vector3 max = _vertices[0];
			for (int i = 1; i < _vertices.Length; i++)
			{
				Vector3 v = _vertices[i];
				if (v.x < min.x) min.x = v.x;
				if (v.y < min.y) min.y = v.y;
				if (v.z < min.z) min.z = v.z;
				if (v.x > max.x) max.x = v.x;
				if (v.y > max.y) max.y = v.y;
				if (v.z > max.z) max.z = v.z;
			}
			_bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		/// <summary>Each vertex gets the normalised sum of its triangles' area-weighted face normals
		/// (Unity's winding: clockwise seen from the front).</summary>
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[_vertices.Length];
			for (int s = 0; s < _subMeshes.Length; s++)
			{
				if (_topologies[s] != MeshTopology.Triangles)
					continue;
				int[] t = _subMeshes[s];
				for (int i = 0; i + 2 < t.Length; i += 3)
				{
					Vector3 a = _vertices[t[i]];
					Vector3 b = _vertices[t[i + 1]];
					Vector3 c = _vertices[t[i + 2]];
					Vector3 face = Vector3.Cross(b - a, c - a);
					n[t[i]] += face;
					n[t[i + 1]] += face;
					n[t[i + 2]] += face;
				}
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			_normals = n;
		}

		public void RecalculateTangents()
		{
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool keepVertexLayout)
		{
			_vertices = new Vector3[0];
			_normals = new Vector3[0];
			_tangents = new Vector4[0];
			_uv = new Vector2[0];
			_uv2 = new Vector2[0];
			_colors = new Color[0];
			_subMeshes = new int[][] { new int[0] };
			_topologies = new MeshTopology[] { MeshTopology.Triangles };
			_bounds = new Bounds(Vector3.zero, Vector3.zero);
		}

		public void MarkDynamic()
		{
		}

		public void Optimize()
		{
		}

		/// <summary>There is no GPU: the data stays here; with markNoLongerReadable only the flag changes.</summary>
		public void UploadMeshData(bool markNoLongerReadable)
		{
			if (markNoLongerReadable)
				_readable = false;
		}

		/// <summary>A copy of this mesh (what MeshFilter.mesh makes on first use).</summary>
		internal Mesh Duplicate()
		{
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m.indexFormat = indexFormat;
			m._vertices = _vertices;
			m._normals = _normals;
			m._tangents = _tangents;
			m._uv = _uv;
			m._uv2 = _uv2;
			m._colors = _colors;
			m._subMeshes = _subMeshes;
			m._topologies = _topologies;
			m._bounds = _bounds;
			return m;
		}

		void CheckSubMesh(int submesh)
		{
			if (submesh < 0 || submesh >= _subMeshes.Length)
				throw new IndexOutOfRangeException("Mesh submesh index " + submesh + " is out of range (" + _subMeshes.Length + " submeshes).");
		}

		static T[] Copy<T>(T[] a)
		{
			return a == null ? new T[0] : (T[])a.Clone();
		}
	}

	public enum MeshTopology
	{
		Triangles = 0,
		Quads = 2,
		Lines = 3,
		LineStrip = 4,
		Points = 5
	}

	/// <summary>Holds the mesh a MeshRenderer draws.</summary>
	public sealed class MeshFilter : Component
	{
		// Which filter made each instance mesh (outside the objects, so a copied filter makes its own).
		static readonly ConditionalWeakTable<Mesh, MeshFilter> s_owners = new ConditionalWeakTable<Mesh, MeshFilter>();

		Mesh _sharedMesh;

		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
			set { _sharedMesh = value; }
		}

		/// <summary>This filter's own copy of the shared mesh, made on first use (as in Unity).</summary>
		public Mesh mesh
		{
			get
			{
				MeshFilter owner;
				if (_sharedMesh == null)
				{
					_sharedMesh = new Mesh();
					s_owners.AddOrUpdate(_sharedMesh, this);
				}
				else if (!s_owners.TryGetValue(_sharedMesh, out owner) || !ReferenceEquals(owner, this))
				{
					_sharedMesh = _sharedMesh.Duplicate();
					s_owners.AddOrUpdate(_sharedMesh, this);
				}
				return _sharedMesh;
			}
			set
			{
				_sharedMesh = value;
				if (value != null)
					s_owners.AddOrUpdate(value, this);
			}
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum IndexFormat
	{
		UInt16 = 0,
		UInt32 = 1
	}
}
