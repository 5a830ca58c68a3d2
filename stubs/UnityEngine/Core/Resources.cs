// Stand-in for the Unity engine: Resources (registered prefabs, text assets from a folder) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>A text or binary file loaded by Resources.Load.</summary>
	public class TextAsset : Object
	{
		byte[] m_Bytes;

		public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
		internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes; }

		public byte[] bytes { get { return m_Bytes; } }

		public string text
		{
			get
			{
				int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
			}
		}

		public override string ToString() { return text; }
	}

	public static class Resources
	{
		static string s_Folder;

		/// <summary>The folder that stands for the project's Resources folders (set by the host or a test); another folder forgets the TextAssets read.</summary>
		public static string Folder
		{
			get { return s_Folder; }
			set
			{
				if (value != s_Folder) s_TextCache.Clear();
				s_Folder = value;
			}
		}

		/// <summary>Hook for other stand-ins (textures...): (path, requested type) -> object or null.</summary>
		public static Func<string, Type, Object> ExtraLoader;

		static readonly Dictionary<string, TextAsset> s_TextCache = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path)) return null;
			path = path.Replace('\\', '/').Trim('/');
			Type type = systemTypeInstance ?? typeof(Object);
			if (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type))
			{
				if (Engine.HasPrefab(path))
				{
					GameObject go = Engine.GetPrefab(path);
					if (go == null) return null;
					if (type.IsInstanceOfType(go)) return go;
					Component c = go.GetComponent(type);
					if (c != null) return c;
				}
			}
			if (ExtraLoader != null)
			{
				Object o = ExtraLoader(path, type);
				if (o != null) return o;
			}
			if (type.IsAssignableFrom(typeof(TextAsset)))
				return LoadText(path);
			return null;
		}

		static TextAsset LoadText(string path)
		{
			TextAsset cached;
			if (s_TextCache.TryGetValue(path, out cached) && cached != null) return cached;
			string file = FindFile(path);
			if (file == null) return null;
			TextAsset t = new TextAsset(Path.GetFileName(path), File.ReadAllBytes(file));
			s_TextCache[path] = t;
			return t;
		}

		/// <summary>The file in Folder for a Resources path: the path with any extension.</summary>
		public static string FindFile(string path)
		{
			if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder)) return null;
			string full = Path.Combine(Folder, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full);
			string baseName = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
			{
				if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
				if (string.Equals(Path.GetFileNameWithoutExtension(f), baseName, StringComparison.OrdinalIgnoreCase)) return f;
			}
			if (File.Exists(full)) return full;
			return null;
		}
	}
}
