// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Entry
		{
			public string type;
			public string value;
		}

		static string s_FilePath;
		static Dictionary<string, Entry> s_Values;

		/// <summary>The file the preferences are kept in (default: playerprefs.json in Application.persistentDataPath).</summary>
		public static string FilePath
		{
			// Unity keeps preferences in platform storage, such as the registry, a plist or an XML
			// file, not in this JSON file.
			get { return s_FilePath ?? Path.Combine(Application.persistentDataPath, "playerprefs.json"); }
			set { s_FilePath = value; s_Values = null; }
		}

		static Dictionary<string, Entry> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, Entry>();
				string f = FilePath;
				if (File.Exists(f))
				{
					try
					{
						s_Values = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(f)) ?? new Dictionary<string, Entry>();
					}
					catch (Exception e)
					{
						Debug.LogWarning("PlayerPrefs: could not read " + f + ": " + e.Message);
					}
				}
				return s_Values;
			}
		}

		static void Set(string key, string type, string value)
		{
			Values[key] = new Entry { type = type, value = value };
			// Every change is written to the file at once. Unity holds changes in memory until
			// Save is called or the application quits.
			Save();
		}

		static string Get(string key, string type)
		{
			Entry e;
			if (Values.TryGetValue(key, out e) && e.type == type) return e.value;
			return null;
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			string v = Get(key, "int");
			int r;
			return v != null && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key)) Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			string f = FilePath;
			try
			{
				string dir = Path.GetDirectoryName(f);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllText(f, JsonConvert.SerializeObject(Values, Formatting.Indented));
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not write " + f + ": " + e.Message);
			}
		}
	}
}
