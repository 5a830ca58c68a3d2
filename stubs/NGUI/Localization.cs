// Stand-in for NGUI: Localization, key-to-text tables per language, read from a CSV TextAsset ("KEY,Lang1,Lang2,...").
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	public delegate void OnLocalizeNotification();

	/// <summary>Called after the language changed.</summary>
	public static OnLocalizeNotification onLocalize;

	/// <summary>Set when a table has been loaded (or the loader found none).</summary>
	public static bool localizationHasBeenSet = false;

	static string[] mLanguages = new string[0];
	static Dictionary<string, string[]> mDictionary = new Dictionary<string, string[]>();
	static Dictionary<string, string> mOldDictionary = new Dictionary<string, string>();
	static int mLanguageIndex = -1;
	static string mLanguage;

	/// <summary>Every key with its text in each known language.</summary>
	public static Dictionary<string, string[]> dictionary
	{
		get
		{
			if (!localizationHasBeenSet) LoadDictionary(null);
			return mDictionary;
		}
		set
		{
			localizationHasBeenSet = value != null;
			mDictionary = value ?? new Dictionary<string, string[]>();
		}
	}

	public static string[] knownLanguages
	{
		get
		{
			if (!localizationHasBeenSet) LoadDictionary(PlayerPrefs.GetString("Language", "English"));
			return mLanguages;
		}
	}

	/// <summary>The current language; setting it picks that column of the table and remembers the choice.</summary>
	public static string language
	{
		get
		{
			if (string.IsNullOrEmpty(mLanguage))
			{
				mLanguage = PlayerPrefs.GetString("Language", "English");
				LoadAndSelect(mLanguage);
			}
			return mLanguage;
		}
		set
		{
			if (mLanguage == value) return;
			mLanguage = value;
			LoadAndSelect(value);
		}
	}

	/// <summary>
	/// The value argument is ignored here, so only the shared "Localization" asset is tried. NGUI's
	/// loader also falls back to a per-language text asset named by that value.
	/// </summary>
	static bool LoadDictionary(string value)
	{
		if (!localizationHasBeenSet)
		{
			localizationHasBeenSet = true;
			TextAsset asset = Resources.Load("Localization") as TextAsset;
			if (asset != null) LoadCSV(asset.text, false);
		}
		return mDictionary.Count > 0 || mOldDictionary.Count > 0;
	}

	static void LoadAndSelect(string value)
	{
		if (value == null) return;
		LoadDictionary(value);
		mLanguageIndex = System.Array.IndexOf(mLanguages, value);
		if (value != null) PlayerPrefs.SetString("Language", value);
		if (onLocalize != null) onLocalize();
	}

	/// <summary>Loads a key=value table for one language (as NGUI's older text files).</summary>
	public static void Set(string languageName, Dictionary<string, string> dict)
	{
		mLanguage = languageName;
		PlayerPrefs.SetString("Language", mLanguage);
		mOldDictionary = dict ?? new Dictionary<string, string>();
		localizationHasBeenSet = true;
		mLanguageIndex = -1;
		mLanguages = new string[] { languageName };
		if (onLocalize != null) onLocalize();
	}

	/// <summary>Sets one key's text in the current language.</summary>
	public static void Set(string key, string value)
	{
		if (mLanguageIndex >= 0 && mDictionary.TryGetValue(key, out string[] vals) && mLanguageIndex < vals.Length) vals[mLanguageIndex] = value;
		else mOldDictionary[key] = value;
	}

	public static bool LoadCSV(TextAsset asset, bool merge = false)
	{
		return asset != null && LoadCSV(asset.text, merge);
	}

	public static bool LoadCSV(byte[] bytes, bool merge = false)
	{
		return bytes != null && LoadCSV(Encoding.UTF8.GetString(bytes), merge);
	}

	/// <summary>Reads a CSV whose first row is "KEY,Language1,Language2,..." and whose other rows are "key,text1,text2,...".</summary>
	public static bool LoadCSV(string text, bool merge)
	{
		if (string.IsNullOrEmpty(text)) return false;
		List<List<string>> rows = ParseCSV(text);
		if (rows.Count == 0 || rows[0].Count < 2) return false;
		List<string> header = rows[0];
		string[] languages = new string[header.Count - 1];
		for (int i = 0; i < languages.Length; ++i) languages[i] = header[i + 1];

		if (!merge)
		{
			mDictionary = new Dictionary<string, string[]>();
			mLanguages = languages;
		}
		else
		{
			List<string> all = new List<string>(mLanguages);
			foreach (string l in languages)
				if (!all.Contains(l)) all.Add(l);
			if (all.Count != mLanguages.Length)
			{
				Dictionary<string, string[]> grown = new Dictionary<string, string[]>();
				foreach (KeyValuePair<string, string[]> kv in mDictionary)
				{
					string[] v = new string[all.Count];
					System.Array.Copy(kv.Value, v, kv.Value.Length);
					grown[kv.Key] = v;
				}
				mDictionary = grown;
				mLanguages = all.ToArray();
			}
		}

		for (int r = 1; r < rows.Count; ++r)
		{
			List<string> row = rows[r];
			if (row.Count == 0 || string.IsNullOrEmpty(row[0])) continue;
			if (!mDictionary.TryGetValue(row[0], out string[] vals))
			{
				vals = new string[mLanguages.Length];
				mDictionary[row[0]] = vals;
			}
			for (int i = 0; i < languages.Length && i + 1 < row.Count; ++i)
			{
				int index = System.Array.IndexOf(mLanguages, languages[i]);
				if (index >= 0) vals[index] = row[i + 1];
			}
		}
		localizationHasBeenSet = true;
		if (!string.IsNullOrEmpty(mLanguage)) mLanguageIndex = System.Array.IndexOf(mLanguages, mLanguage);
		return true;
	}

	static List<List<string>> ParseCSV(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == '"')
				{
					if (i + 1 < text.Length && text[i + 1] == '"')
					{
						field.Append('"');
						++i;
					}
					else quoted = false;
				}
				else field.Append(c);
				continue;
			}
			if (c == '"' && field.Length == 0) quoted = true;
			else if (c == ',')
			{
				row.Add(field.ToString());
				field.Length = 0;
			}
			else if (c == '\n' || c == '\r')
			{
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ++i;
				row.Add(field.ToString());
				field.Length = 0;
				if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
				row = new List<string>();
			}
			else field.Append(c);
		}
		if (field.Length > 0 || row.Count > 0)
		{
			row.Add(field.ToString());
			rows.Add(row);
		}
		foreach (List<string> r in rows)
			for (int i = 0; i < r.Count; ++i) r[i] = r[i].Replace("\\n", "\n");
		return rows;
	}

	/// <summary>The text of the key in the current language (or the first language that has it); the key itself if none.</summary>
	public static string Get(string key)
	{
		if (string.IsNullOrEmpty(key)) return null;
		if (!localizationHasBeenSet) LoadDictionary(PlayerPrefs.GetString("Language", "English"));
		if (mLanguageIndex < 0 && !string.IsNullOrEmpty(mLanguage)) mLanguageIndex = System.Array.IndexOf(mLanguages, mLanguage);

		if (mDictionary.TryGetValue(key, out string[] vals))
		{
			if (mLanguageIndex >= 0 && mLanguageIndex < vals.Length && !string.IsNullOrEmpty(vals[mLanguageIndex])) return vals[mLanguageIndex];
			foreach (string v in vals)
				if (!string.IsNullOrEmpty(v)) return v;
		}
		if (mOldDictionary.TryGetValue(key, out string val)) return val;
		return key;
	}

	public static string Format(string key, params object[] parameters)
	{
		return string.Format(Get(key), parameters);
	}

	public static bool Exists(string key)
	{
		if (!localizationHasBeenSet) LoadDictionary(null);
		return mDictionary.ContainsKey(key) || mOldDictionary.ContainsKey(key);
	}
}
