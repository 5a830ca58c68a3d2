// Stand-in for the Unity engine: AssetBundle, a file whose named assets the host registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>A loaded bundle file. What it holds is registered by the host per file name
	/// (Register); the file itself only has to exist. Asset names match whole or by their file name
	/// without extension, ignoring case, as in Unity.</summary>
	public sealed class AssetBundle : Object
	{
		static readonly Dictionary<string, List<KeyValuePair<string, Func<Object>>>> s_registry =
			new Dictionary<string, List<KeyValuePair<string, Func<Object>>>>(StringComparer.OrdinalIgnoreCase);
		// Downloaded bundle bytes remember the file they came from, so LoadFromMemory(www.bytes) knows the bundle.
		static readonly ConditionalWeakTable<byte[], string> s_sources = new ConditionalWeakTable<byte[], string>();
		static readonly object s_lock = new object();

		readonly string _file;
		readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		bool _unloaded;

		AssetBundle(string file)
		{
			_file = file;
			name = file;
		}

		/// <summary>Says that the bundle file of this name (any folder) holds an asset made by create.
		/// A GameObject is built as an asset (inactive, out of the scene), like a prefab.</summary>
		public static void Register(string bundleFileName, string assetName, Func<Object> create)
		{
			if (bundleFileName == null || assetName == null || create == null)
				throw new ArgumentNullException(bundleFileName == null ? "bundleFileName" : (assetName == null ? "assetName" : "create"));
			string key = FileKey(bundleFileName);
			lock (s_lock)
			{
				List<KeyValuePair<string, Func<Object>>> list;
				if (!s_registry.TryGetValue(key, out list))
				{
					list = new List<KeyValuePair<string, Func<Object>>>();
					s_registry[key] = list;
				}
				list.RemoveAll(e => string.Equals(e.Key, assetName, StringComparison.OrdinalIgnoreCase));
				list.Add(new KeyValuePair<string, Func<Object>>(assetName, create));
			}
		}

		/// <summary>Marks downloaded bytes as the content of that file (WWW does it).</summary>
		internal static void NoteSource(byte[] bytes, string fileOrUrl)
		{
			if (bytes == null || string.IsNullOrEmpty(fileOrUrl))
				return;
			lock (s_lock)
				s_sources.AddOrUpdate(bytes, FileKey(fileOrUrl));
		}

		internal static string FileKey(string fileOrUrl)
		{
			string p = fileOrUrl;
			int q = p.IndexOfAny(new[] { '?', '#' });
			if (q >= 0 && p.Contains("://"))
				p = p.Substring(0, q);
			p = Uri.UnescapeDataString(p.Replace('\\', '/'));
			int slash = p.LastIndexOf('/');
			return slash >= 0 ? p.Substring(slash + 1) : p;
		}

		// ---- loading bundles ----

		/// <summary>Bytes that WWW downloaded from a bundle file; other bytes are not a bundle (null).</summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			string file = null;
			if (binary != null)
			{
				lock (s_lock)
					s_sources.TryGetValue(binary, out file);
			}
			if (file == null)
			{
				Debug.LogError("AssetBundle.LoadFromMemory: the data is not a known asset bundle");
				return null;
			}
			return new AssetBundle(file);
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			return new AssetBundleCreateRequest(LoadFromMemory(binary));
		}

		// ---- assets ----

		/// <summary>The named asset if it is of that type, else null.</summary>
		public Object LoadAsset(string name, Type type)
		{
			if (_unloaded)
			{
				Debug.LogError("AssetBundle '" + _file + "' was unloaded; cannot load '" + name + "'");
				return null;
			}
			string key = Lookup(name);
			if (key == null)
				return null;
			Object o = Make(key);
			return o != null && (type == null || type.IsInstanceOfType(o)) ? o : null;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return new AssetBundleRequest(new[] { LoadAsset(name, type) });
		}

		/// <summary>With unloadAllLoadedObjects, the assets taken from this bundle are destroyed too.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in _loaded.Values)
				{
					if (o != null)
						DestroyImmediate(o, true);
				}
			}
			_loaded.Clear();
			_unloaded = true;
		}

		List<KeyValuePair<string, Func<Object>>> Entries()
		{
			lock (s_lock)
			{
				List<KeyValuePair<string, Func<Object>>> list;
				return s_registry.TryGetValue(_file, out list) ? new List<KeyValuePair<string, Func<Object>>>(list) : new List<KeyValuePair<string, Func<Object>>>();
			}
		}

		/// <summary>The registered name that the asked name means (whole, or file name without extension).</summary>
		string Lookup(string name)
		{
			if (name == null)
				return null;
			string wanted = name.Replace('\\', '/');
			List<KeyValuePair<string, Func<Object>>> entries = Entries();
			foreach (KeyValuePair<string, Func<Object>> e in entries)
			{
				if (string.Equals(e.Key, wanted, StringComparison.OrdinalIgnoreCase))
					return e.Key;
			}
			foreach (KeyValuePair<string, Func<Object>> e in entries)
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(e.Key), wanted, StringComparison.OrdinalIgnoreCase))
					return e.Key;
			}
			return null;
		}

		/// <summary>The asset of this bundle load, made on first use.</summary>
		Object Make(string key)
		{
			Object o;
			if (_loaded.TryGetValue(key, out o) && o != null)
				return o;
			Func<Object> create = null;
			foreach (KeyValuePair<string, Func<Object>> e in Entries())
			{
				if (e.Key == key)
					create = e.Value;
			}
			if (create == null)
				return null;
			o = BuildAsset(_file, key, create);
			_loaded[key] = o;
			return o;
		}

		/// <summary>Runs create the way the engine builds a prefab, so a GameObject stays out of the scene.</summary>
		static Object BuildAsset(string file, string key, Func<Object> create)
		{
			Object made = null;
			string path = "AssetBundles/" + file + "/" + key;
			Engine.RegisterPrefab(path, () =>
			{
				made = create();
				return made as GameObject;
			});
			GameObject go = Engine.GetPrefab(path);
			return go != null ? go : made;
		}
	}

	/// <summary>A bundle load; finished at once.</summary>
	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundleCreateRequest(AssetBundle bundle)
		{
			assetBundle = bundle;
			Finish();
		}

		public AssetBundle assetBundle { get; private set; }
	}

	/// <summary>An asset load; finished at once.</summary>
	public sealed class AssetBundleRequest : AsyncOperation
	{
		readonly Object[] _assets;

		internal AssetBundleRequest(Object[] assets)
		{
			_assets = assets;
			Finish();
		}

		public Object asset { get { return _assets.Length > 0 ? _assets[0] : null; } }
	}
}
