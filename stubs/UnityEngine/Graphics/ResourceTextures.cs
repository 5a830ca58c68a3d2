// Stand-in for the Unity engine: textures for Resources.Load, read from image files in the Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Gives Resources.Load a Texture2D for "path" when Resources.Folder holds path.png, .jpg
	/// or .jpeg (one object per path, as in Unity). Hooked in when the stand-in assembly loads, in front
	/// of any loader already there.</summary>
	internal static class ResourceTextures
	{
		static readonly string[] s_extensions = { ".png", ".jpg", ".jpeg" };
		static readonly Dictionary<string, Texture2D> s_cache = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);

		[ModuleInitializer]
		internal static void Install()
		{
			Func<string, Type, Object> previous = Resources.ExtraLoader;
			Resources.ExtraLoader = (path, type) => Load(path, type) ?? (previous != null ? previous(path, type) : null);
		}

		static Object Load(string path, Type type)
		{
			if (type != null && !type.IsAssignableFrom(typeof(Texture2D)))
				return null;
			string folder = Resources.Folder;
			if (string.IsNullOrEmpty(folder))
				return null;
			string full = Path.Combine(folder, path);
			lock (s_cache)
			{
				Texture2D cached;
				string key = Path.GetFullPath(full);
				if (s_cache.TryGetValue(key, out cached) && cached != null)
					return cached;
				foreach (string ext in s_extensions)
				{
					string file = full + ext;
					if (!File.Exists(file))
						continue;
					Texture2D tex = new Texture2D(2, 2);
					if (!tex.LoadImage(File.ReadAllBytes(file)))
						continue;
					tex.name = Path.GetFileName(path);
					s_cache[key] = tex;
					return tex;
				}
			}
			return null;
		}
	}
}
