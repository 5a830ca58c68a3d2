/*
 * Builds one row at a time in a buffer and writes it as a line of a UTF-16 file when WriteLine is
 * called; each Write appends one field, so callers simply write values in column order.
 */
using System;
using UnityEngine;
using System.IO;
using System.Text;

namespace AssemblyCSharp
{
	internal class TSVFileWriter : IDisposable
	{
		private StreamWriter file;
		private StringBuilder line;
		private bool rowStarted;
		public const char kTab = '\t';
		
		public TSVFileWriter(string filePath)
		{
			file = new StreamWriter(filePath, false, Encoding.Unicode);
			line = new StringBuilder();
		}

		public void Dispose()
		{
			file.Dispose();
		}

		private void WriteInternal(object value)
		{
			// A tab goes before every field except the first in a row, so rows have no leading or
			// trailing tab.
			if (rowStarted)
			{
				line.Append(kTab);
			}
			rowStarted = true;
			line.Append(value);
		}
		
		public void Write(string value)
		{
			WriteInternal(DataHelper.ConvertTextToDalvolixFormat(value));
		}
		
		public void Write(int value)
		{
			WriteInternal(value);
		}
		
		public void Write(int? value)
		{
			// A null value appends nothing, which gives an empty cell.
			WriteInternal(value);
		}
		
		public void Write(MultiLangString value)
		{
			Debug.LogError("DO NOT CALL. Use method which takes MultiLangString and languages");
		}
		
		public void Write(MultiLangString value, string[] languages)
		{
			foreach (string language in languages)
			{
				Write(value.GetTranslation(language));
			}
		}
		
		public void Write(MultiLangString[] values, string[] languages)
		{
			foreach (string language in languages)
			{
				foreach (MultiLangString value in values)
				{
					Write(value.GetTranslation(language));
				}
			}
		}
		
		public void WriteMultiLanguageHeaders(string[] headers, string[] languages)
		{
			foreach (string language in languages)
			{
				foreach (string header in headers)
				{
					Write(header+" ("+language.ToUpper()+")");
				}
			}
		}
		
		public void WriteLine()
		{
			file.WriteLine(line);
			// The buffer and the row flag are reset so the next row starts fresh.
			line.Length = 0;
			rowStarted = false;
		}
	}
}
