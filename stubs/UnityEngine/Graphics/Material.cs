// Stand-in for the Unity engine: Material and Shader (named properties kept, nothing drawn).
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
	/// <summary>A shader and its named properties. The property tables are immutable and replaced on
	/// each change, so a copy made by Instantiate never shares edits with its original.</summary>
	public class Material : Object
	{
		const string kColor = "_Color";
		const string kMainTex = "_MainTex";

		ImmutableDictionary<string, float> _floats = ImmutableDictionary<string, float>.Empty;
		ImmutableDictionary<string, Color> _colors = ImmutableDictionary<string, Color>.Empty;
		ImmutableDictionary<string, Vector4> _vectors = ImmutableDictionary<string, Vector4>.Empty;
		ImmutableDictionary<string, Matrix4x4> _matrices = ImmutableDictionary<string, Matrix4x4>.Empty;
		ImmutableDictionary<string, Texture> _textures = ImmutableDictionary<string, Texture>.Empty;
		int _renderQueue = -1;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = string.Empty;
		}

		public Material(Material source)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			name = source.name;
			shader = source.shader;
			_floats = source._floats;
			_colors = source._colors;
			_vectors = source._vectors;
			_matrices = source._matrices;
			_textures = source._textures;
			_renderQueue = source._renderQueue;
		}

		public Shader shader { get; set; }

		/// <summary>-1 means "the shader's queue" (2000, geometry), as in Unity.</summary>
		public int renderQueue
		{
			get { return _renderQueue < 0 ? 2000 : _renderQueue; }
			set { _renderQueue = value; }
		}

		public Color color { get { return GetColor(kColor); } set { SetColor(kColor, value); } }
		public Texture mainTexture { get { return GetTexture(kMainTex); } set { SetTexture(kMainTex, value); } }

		public void SetFloat(string name, float value) { _floats = _floats.SetItem(name, value); }
		public float GetFloat(string name) { float v; return _floats.TryGetValue(name, out v) ? v : 0f; }

		/// <summary>Colours and vectors share one slot per name, as they do on a GPU.</summary>
		public void SetColor(string name, Color value)
		{
			_colors = _colors.SetItem(name, value);
			_vectors = _vectors.Remove(name);
		}

		public Color GetColor(string name)
		{
			Color c;
			if (_colors.TryGetValue(name, out c))
				return c;
			Vector4 v;
			if (_vectors.TryGetValue(name, out v))
				return new Color(v.x, v.y, v.z, v.w);
			return new Color(0f, 0f, 0f, 0f);
		}

		public void SetVector(string name, Vector4 value)
		{
			_vectors = _vectors.SetItem(name, value);
			_colors = _colors.Remove(name);
		}

		public Vector4 GetVector(string name)
		{
			Vector4 v;
			if (_vectors.TryGetValue(name, out v))
				return v;
			Color c;
			if (_colors.TryGetValue(name, out c))
				return new Vector4(c.r, c.g, c.b, c.a);
			return new Vector4(0f, 0f, 0f, 0f);
		}

		public void SetMatrix(string name, Matrix4x4 value) { _matrices = _matrices.SetItem(name, value); }

		public void SetTexture(string name, Texture value) { _textures = _textures.SetItem(name, value); }
		public Texture GetTexture(string name) { Texture t; return _textures.TryGetValue(name, out t) ? t : null; }

		/// <summary>Takes every property of the other material, keeping this material's shader.</summary>
		public void CopyPropertiesFromMaterial(Material mat)
		{
			_floats = mat._floats;
			_colors = mat._colors;
			_vectors = mat._vectors;
			_matrices = mat._matrices;
			_textures = mat._textures;
		}
	}

	/// <summary>A named shader; global properties are kept in tables.</summary>
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, float> s_floats = new Dictionary<string, float>();
		static readonly object s_lock = new object();

		Shader(string name)
		{
			this.name = name;
		}

		/// <summary>The shader of that name: one object per name.</summary>
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			lock (s_lock)
			{
				Shader s;
				if (!s_shaders.TryGetValue(name, out s) || s == null)
				{
					s = new Shader(name);
					s_shaders[name] = s;
				}
				return s;
			}
		}

		public static void SetGlobalFloat(string name, float value) { lock (s_lock) s_floats[name] = value; }
	}
}
