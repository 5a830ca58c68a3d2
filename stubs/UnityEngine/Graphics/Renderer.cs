// Stand-in for the Unity engine: Renderer and MeshRenderer (materials and bounds kept, nothing drawn).
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	/// <summary>What a renderer draws with. The world bounds come from the mesh of the object's
	/// MeshFilter, carried through the transform.</summary>
	public class Renderer : Component
	{
		// Which renderer made each instance material. Kept outside the objects, so a copy of a renderer
		// (Instantiate) does not take its original's instances for its own.
		static readonly ConditionalWeakTable<Material, Renderer> s_owners = new ConditionalWeakTable<Material, Renderer>();

		Material[] _materials = new Material[0];
		bool _enabled = true;

		public bool enabled { get { return _enabled; } set { _enabled = value; } }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		/// <summary>The older on/off form of shadowCastingMode.</summary>
		public bool castShadows
		{
			get { return shadowCastingMode != ShadowCastingMode.Off; }
			set { shadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off; }
		}

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				if (_materials.Length == 0)
				{
					sharedMaterials = new Material[] { value };
					return;
				}
				Material[] m = (Material[])_materials.Clone();
				m[0] = value;
				sharedMaterials = m;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set
			{
				_materials = value == null ? new Material[0] : (Material[])value.Clone();
			}
		}

		/// <summary>The first material, turned into this renderer's own copy on first read (as in Unity: a
		/// material assigned here is copied on the next read too).</summary>
		public Material material
		{
			get
			{
				if (_materials.Length == 0)
					return null;
				Instance(0);
				return _materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < _materials.Length; i++)
					Instance(i);
				return (Material[])_materials.Clone();
			}
			set { sharedMaterials = value; }
		}

		/// <summary>World-space box around the mesh, or an empty box at the object's position.</summary>
		public Bounds bounds
		{
			get
			{
				Mesh mesh = LocalMesh();
				Transform t = transform;
				if (mesh == null)
					return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
				Bounds local = mesh.bounds;
				if (t == null)
					return local;
				Vector3 min = local.min;
				Vector3 max = local.max;
				Bounds world = new Bounds(t.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
					world.Encapsulate(t.TransformPoint(corner));
				}
				return world;
			}
		}

		/// <summary>The mesh this renderer draws (the MeshFilter's on the same object).</summary>
		internal virtual Mesh LocalMesh()
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			return filter != null ? filter.sharedMesh : null;
		}

		void Instance(int i)
		{
			Material m = _materials[i];
			Renderer owner;
			if (m == null || (s_owners.TryGetValue(m, out owner) && ReferenceEquals(owner, this)))
				return;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			s_owners.AddOrUpdate(copy, this);
			// A new array, never written in place, so a copied renderer keeps its own slots.
			Material[] a = (Material[])_materials.Clone();
			a[i] = copy;
			_materials = a;
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}
}
