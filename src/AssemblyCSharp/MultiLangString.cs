using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
	/// <summary>
	/// Translations of one text by language code ("EN", "FR", ...). Value reads the current
	/// language and falls back to English, then to the first translation.
	/// </summary>
	[Serializable]
	public class MultiLangString
	{
		/// <summary>
		/// One language's text; a list of these keeps the translations XML-serializable.
		/// </summary>
		[Serializable]
		public class Translation
		{
			[XmlAttribute("lang")]
			public string Language;

			[XmlText]
			public string Text;

			public Translation()
			{
			}

			public Translation(string language, string text)
			{
				Language = language;
				Text = text;
			}
		}

		public const string kDefaultLanguage = "EN";

		private static string currentLanguage = kDefaultLanguage;

		private List<Translation> translations = new List<Translation>();

		public MultiLangString()
		{
		}

		/// <summary>
		/// Sets the language that Value and string conversion read, e.g. "FR".
		/// </summary>
		public static void SetCurrentLanguage(string language)
		{
			currentLanguage = string.IsNullOrEmpty(language) ? kDefaultLanguage : language.ToUpperInvariant();
		}

		/// <summary>
		/// The translations, one per language.
		/// </summary>
		[XmlElement("Translation")]
		public List<Translation> Translations
		{
			get
			{
				if (translations == null)
				{
					translations = new List<Translation>();
				}
				return translations;
			}
			set { translations = value ?? new List<Translation>(); }
		}

		/// <summary>
		/// The text in the current language, else English, else the first translation; null when
		/// there is none.
		/// </summary>
		[XmlIgnore]
		public string Value
		{
			get
			{
				string text;
				if (TryGetTranslation(currentLanguage, out text) || TryGetTranslation(kDefaultLanguage, out text))
				{
					return text;
				}
				return Translations.Count > 0 ? Translations[0].Text : null;
			}
		}

		/// <summary>
		/// Sets (or replaces) the text of a language.
		/// </summary>
		public void SetTranslation(string language, string text)
		{
			Translation translation = Find(language);
			if (translation == null)
			{
				Translations.Add(new Translation(Normalize(language), text));
			}
			else
			{
				translation.Text = text;
			}
		}

		/// <summary>
		/// The text of a language, or null when it has none.
		/// </summary>
		public string GetTranslation(string language)
		{
			Translation translation = Find(language);
			return translation == null ? null : translation.Text;
		}

		public bool TryGetTranslation(string language, out string text)
		{
			Translation translation = Find(language);
			text = translation == null ? null : translation.Text;
			return translation != null;
		}

		/// <summary>
		/// Value in upper case (empty when there is no text).
		/// </summary>
		public string ToUpper()
		{
			string value = Value;
			return value == null ? string.Empty : value.ToUpper();
		}

		public override string ToString()
		{
			return Value;
		}

		public static implicit operator string(MultiLangString value)
		{
			return value == null ? null : value.Value;
		}

		private Translation Find(string language)
		{
			string key = Normalize(language);
			foreach (Translation translation in Translations)
			{
				if (string.Equals(translation.Language, key, StringComparison.OrdinalIgnoreCase))
				{
					return translation;
				}
			}
			return null;
		}

		private static string Normalize(string language)
		{
			return string.IsNullOrEmpty(language) ? kDefaultLanguage : language.ToUpperInvariant();
		}
	}
}
