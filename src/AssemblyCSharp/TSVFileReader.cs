/*
 * Reads a UTF-16 tab-separated file row by row: Next splits the following line into fields and
 * resets a cursor, and each Read call consumes the next field, so callers must read columns in the
 * file's order.
 */
using System;
using UnityEngine;
using System.IO;
using System.Text;

namespace AssemblyCSharp
{
	internal class TSVFileReader : IDisposable
	{
		private StreamReader file;
		private string[] line = new string[0];
		private int index;
		
		public TSVFileReader(string filePath, bool skipFirstLine)
		{
			file = new StreamReader(filePath, Encoding.Unicode);
			if (skipFirstLine)
			{
				// Consumes the header row so that the first Next returns data.
				Next();
			}
		}

		public void Dispose()
		{
			file.Dispose();
		}
		
		public bool Next()
		{
			if (file.EndOfStream)
			{
				return false;
			}

			line = file.ReadLine().Split('\t');
			index = 0;
			
			return true;
		}

		private string Read()
		{
			// Past the last field, Read logs and returns null; ReadString passes the null on,
			// while ReadInt and ReadEnum then throw in int.Parse or Enum.Parse.
			if (index >= line.Length)
			{
				Debug.LogError("No more values on the line: "+string.Join("\t", line));
				return null;
			}
			return line[index++];
		}
		
		public string ReadString()
		{
			return DataHelper.ConvertTextFromDalvolixFormat(Read());
		}
		
		public int ReadInt()
		{
			return int.Parse(Read());
		}
		
		public int? ReadNullableInt()
		{
			return DataHelper.ConvertStringToNullableInt(Read());
		}
		
		public T ReadEnum<T>()
		{
			return (T)Enum.Parse(typeof(T), Read());
		}
		
		public MultiLangString ReadMultiLangString(string[] languages)
		{
			MultiLangString mls = new MultiLangString();
			foreach (string language in languages)
			{
				mls.SetTranslation(language, ReadString());
			}
			return mls;
		}
		
		public void ReadMultiLangStrings(MultiLangString[] values, string[] languages)
		{
			foreach (MultiLangString value in values)
			{
				// Old translations are cleared so that languages not in the list do not survive.
				value.Translations.Clear();
			}
			foreach (string language in languages)
			{
				foreach (MultiLangString value in values)
				{
					value.SetTranslation(language, ReadString());
				}
			}
		}

		public int PropertyCount { get { return line.Length; } }
	}
}
