// Stand-in for the Unity engine: Mesh and MeshFilter (vertex data kept, bounds and normals computed).
using System;
using System.Collections.Generic;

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
		Color[] _colors = new Color[0];
		int[][] _subMeshes = new int[][] { new int[0] };
		MeshTopology[] _topologies = new MeshTopology[] { MeshTopology.Triangles };
		Bounds _bounds;
		bool _readable = true;

		public Mesh()
		{
			name = string.Empty;
		}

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
		public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }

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

		public void SetTriangles(int[] triangles, int submesh)
		{
			SetTriangles(triangles, submesh, true);
		}

		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
		{
			SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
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

		/// <summary>There is no GPU: the data stays here; with markNoLongerReadable only the flag changes.</summary>
		public void UploadMeshData(bool markNoLongerReadable)
		{
			if (markNoLongerReadable)
				_readable = false;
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
		Triangles = 0
	}

	/// <summary>Holds the mesh a MeshRenderer draws.</summary>
	public sealed class MeshFilter : Component
	{
		// Which filter made each instance mesh (outside the objects, so a copied filter makes its own).

		Mesh _sharedMesh;

		public Mesh sharedMesh
		{
			get { return _sharedMesh; }
			set { _sharedMesh = value; }
		}
	}
}

namespace UnityEngine.Rendering
{
}
