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
		ImmutableDictionary<string, Vector2> _texScales = ImmutableDictionary<string, Vector2>.Empty;
		ImmutableDictionary<string, Vector2> _texOffsets = ImmutableDictionary<string, Vector2>.Empty;
		ImmutableHashSet<string> _keywords = ImmutableHashSet<string>.Empty;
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
			_texScales = source._texScales;
			_texOffsets = source._texOffsets;
			_keywords = source._keywords;
			_renderQueue = source._renderQueue;
		}

		public Shader shader { get; set; }

		/// <summary>-1 means "the shader's queue" (2000, geometry), as in Unity.</summary>
		public int renderQueue
		{
			get { return _renderQueue < 0 ? 2000 : _renderQueue; }
			set { _renderQueue = value; }
		}

		public string[] shaderKeywords
		{
			get { return new List<string>(_keywords).ToArray(); }
			set { _keywords = value == null ? ImmutableHashSet<string>.Empty : ImmutableHashSet.CreateRange(value); }
		}

		public Color color { get { return GetColor(kColor); } set { SetColor(kColor, value); } }
		public Texture mainTexture { get { return GetTexture(kMainTex); } set { SetTexture(kMainTex, value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale(kMainTex); } set { SetTextureScale(kMainTex, value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset(kMainTex); } set { SetTextureOffset(kMainTex, value); } }

		public bool HasProperty(string name)
		{
			return _floats.ContainsKey(name) || _colors.ContainsKey(name) || _vectors.ContainsKey(name)
				|| _matrices.ContainsKey(name) || _textures.ContainsKey(name);
		}
		public bool HasProperty(int nameID) { return HasProperty(Shader.IDToName(nameID)); }

		public void SetFloat(string name, float value) { _floats = _floats.SetItem(name, value); }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToName(nameID), value); }
		public float GetFloat(string name) { float v; return _floats.TryGetValue(name, out v) ? v : 0f; }
		public float GetFloat(int nameID) { return GetFloat(Shader.IDToName(nameID)); }

		public void SetInt(string name, int value) { SetFloat(name, value); }
		public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
		public int GetInt(string name) { return (int)GetFloat(name); }
		public int GetInt(int nameID) { return (int)GetFloat(nameID); }

		/// <summary>Colours and vectors share one slot per name, as they do on a GPU.</summary>
		public void SetColor(string name, Color value)
		{
			_colors = _colors.SetItem(name, value);
			_vectors = _vectors.Remove(name);
		}
		public void SetColor(int nameID, Color value) { SetColor(Shader.IDToName(nameID), value); }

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
		public Color GetColor(int nameID) { return GetColor(Shader.IDToName(nameID)); }

		public void SetVector(string name, Vector4 value)
		{
			_vectors = _vectors.SetItem(name, value);
			_colors = _colors.Remove(name);
		}
		public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToName(nameID), value); }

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
		public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToName(nameID)); }

		public void SetMatrix(string name, Matrix4x4 value) { _matrices = _matrices.SetItem(name, value); }
		public void SetMatrix(int nameID, Matrix4x4 value) { SetMatrix(Shader.IDToName(nameID), value); }
		public Matrix4x4 GetMatrix(string name) { Matrix4x4 m; return _matrices.TryGetValue(name, out m) ? m : Matrix4x4.identity; }
		public Matrix4x4 GetMatrix(int nameID) { return GetMatrix(Shader.IDToName(nameID)); }

		public void SetTexture(string name, Texture value) { _textures = _textures.SetItem(name, value); }
		public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToName(nameID), value); }
		public Texture GetTexture(string name) { Texture t; return _textures.TryGetValue(name, out t) ? t : null; }
		public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToName(nameID)); }

		public void SetTextureScale(string name, Vector2 value) { _texScales = _texScales.SetItem(name, value); }
		public Vector2 GetTextureScale(string name) { Vector2 v; return _texScales.TryGetValue(name, out v) ? v : new Vector2(1f, 1f); }
		public void SetTextureOffset(string name, Vector2 value) { _texOffsets = _texOffsets.SetItem(name, value); }
		public Vector2 GetTextureOffset(string name) { Vector2 v; return _texOffsets.TryGetValue(name, out v) ? v : new Vector2(0f, 0f); }

		public void EnableKeyword(string keyword) { _keywords = _keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { _keywords = _keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

		/// <summary>Takes every property of the other material, keeping this material's shader.</summary>
		public void CopyPropertiesFromMaterial(Material mat)
		{
			_floats = mat._floats;
			_colors = mat._colors;
			_vectors = mat._vectors;
			_matrices = mat._matrices;
			_textures = mat._textures;
			_texScales = mat._texScales;
			_texOffsets = mat._texOffsets;
			_keywords = mat._keywords;
		}
	}

	/// <summary>A named shader; global properties are kept in tables.</summary>
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static readonly List<string> s_names = new List<string>();
		static readonly Dictionary<string, float> s_floats = new Dictionary<string, float>();
		static readonly Dictionary<string, Vector4> s_vectors = new Dictionary<string, Vector4>();
		static readonly Dictionary<string, Color> s_colors = new Dictionary<string, Color>();
		static readonly Dictionary<string, Matrix4x4> s_matrices = new Dictionary<string, Matrix4x4>();
		static readonly Dictionary<string, Texture> s_textures = new Dictionary<string, Texture>();
		static readonly object s_lock = new object();

		Shader(string name)
		{
			this.name = name;
		}

		public bool isSupported { get { return true; } }
		public int maximumLOD { get; set; }
		public static int globalMaximumLOD { get; set; }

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

		public static int PropertyToID(string name)
		{
			lock (s_lock)
			{
				int id;
				if (!s_ids.TryGetValue(name, out id))
				{
					id = s_names.Count;
					s_names.Add(name);
					s_ids[name] = id;
				}
				return id;
			}
		}

		internal static string IDToName(int id)
		{
			lock (s_lock)
			{
				if (id < 0 || id >= s_names.Count)
					return "#" + id;
				return s_names[id];
			}
		}

		public static void SetGlobalFloat(string name, float value) { lock (s_lock) s_floats[name] = value; }
		public static void SetGlobalFloat(int nameID, float value) { SetGlobalFloat(IDToName(nameID), value); }
		public static float GetGlobalFloat(string name) { lock (s_lock) { float v; return s_floats.TryGetValue(name, out v) ? v : 0f; } }
		public static void SetGlobalInt(string name, int value) { SetGlobalFloat(name, value); }
		public static int GetGlobalInt(string name) { return (int)GetGlobalFloat(name); }
		public static void SetGlobalVector(string name, Vector4 value) { lock (s_lock) s_vectors[name] = value; }
		public static Vector4 GetGlobalVector(string name) { lock (s_lock) { Vector4 v; return s_vectors.TryGetValue(name, out v) ? v : new Vector4(0f, 0f, 0f, 0f); } }
		public static void SetGlobalColor(string name, Color value) { lock (s_lock) s_colors[name] = value; }
		public static Color GetGlobalColor(string name) { lock (s_lock) { Color v; return s_colors.TryGetValue(name, out v) ? v : new Color(0f, 0f, 0f, 0f); } }
		public static void SetGlobalMatrix(string name, Matrix4x4 value) { lock (s_lock) s_matrices[name] = value; }
		public static Matrix4x4 GetGlobalMatrix(string name) { lock (s_lock) { Matrix4x4 v; return s_matrices.TryGetValue(name, out v) ? v : Matrix4x4.identity; } }
		public static void SetGlobalTexture(string name, Texture value) { lock (s_lock) s_textures[name] = value; }
		public static Texture GetGlobalTexture(string name) { lock (s_lock) { Texture v; return s_textures.TryGetValue(name, out v) ? v : null; } }
	}
}
