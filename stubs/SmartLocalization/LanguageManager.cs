// Stand-in for Smart Localization: LanguageManager with no language files; a key reads as itself.
using System.Collections.Generic;

namespace SmartLocalization
{
	public class LanguageManager
	{
		static LanguageManager instance;

		public static LanguageManager Instance
		{
			get { return instance ?? (instance = new LanguageManager()); }
		}

		public static bool HasInstance
		{
			get { return instance != null; }
		}

		/// <summary>Texts a host or a test may set, by key.</summary>
		public readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		public string GetTextValue(string key)
		{
			string text;
			return texts.TryGetValue(key, out text) ? text : key;
		}

		public bool HasKey(string key)
		{
			return texts.ContainsKey(key);
		}
	}
}
