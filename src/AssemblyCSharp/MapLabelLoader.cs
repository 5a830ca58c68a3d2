/*
 * Exports map labels to a six-column tab-separated file named MapLabels.tsv in the selected area's
 * source map objects folder, and imports that file back in place of the whole list. Both
 * directions use the same column order: LabelType, Name, Id, Caption, Caption 2, Importance.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace AssemblyCSharp
{
	public class MapLabelLoader
	{
		private const string kFilename = "MapLabels";

		#region Static Methods

		public static string GetFilePath(AssetManager assetManager)
		{
			return assetManager.GetSelectedAreaSourceMapObjectsPath() + "/" + MapLabelLoader.kFilename + ".tsv";
		}
		
		public static void ExportToTsvFile(string path, List<MapLabel> data)
		{
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			
			// Backs up any existing file before it is rewritten.
			DataHelper.BackupFile(path);
			
			using (TSVFileWriter tsvWriter = new TSVFileWriter(path))
			{
				// Column headers
				tsvWriter.Write("LabelType");
				tsvWriter.Write("Name");
				tsvWriter.Write("Id");
				tsvWriter.Write("Caption");
				tsvWriter.Write("Caption 2");
				tsvWriter.Write("Importance");
				tsvWriter.WriteLine();

				// Properties
				foreach (MapLabel label in data)
				{
					tsvWriter.Write(label.LabelType.ToString());
					tsvWriter.Write(label.Name);
					tsvWriter.Write(label.Id);
					tsvWriter.Write(label.Caption);
					tsvWriter.Write(label.Caption2);
					tsvWriter.Write(label.Importance);
					tsvWriter.WriteLine();
				}
			}
			
			stopwatch.Stop();
			UnityEngine.Debug.Log(string.Format("ExportMapLabelsToTsvFile: Time elapsed = {0}ms", stopwatch.ElapsedMilliseconds));
		}
		
		public static void ImportFromTsvFile(string path, List<MapLabel> data)
		{
			// The list is cleared before the file is read, so afterwards it holds only labels from
			// rows that passed the count check.
			string[] languages = Terrascope.Languages;
			
			// Clear the labels to start with
			data.Clear();
			
			// Read from the tsv file
			using (TSVFileReader reader = new TSVFileReader(path, true))
			{
				while(reader.Next())
				{
					const int nonLanguageProperties = 6;
					const int languageFields = 0;
					// languageFields is 0, so the expected count is 6 whatever the language list;
					// rows with any other count are logged and skipped.
					int expectedCount = nonLanguageProperties + languageFields * languages.Length;
					if (reader.PropertyCount != expectedCount)
					{
						UnityEngine.Debug.LogError(string.Format("Wrong number of properties in file ({0}): Expected {1}, Actual {2}", path, expectedCount, reader.PropertyCount));
						continue;
					}

					MapLabel label = new MapLabel();
					
					// Fields are read in the export's column order.
					label.LabelType = reader.ReadEnum<MapLabelType>();
					label.Name = reader.ReadString();
					label.Id = reader.ReadString();
					label.Caption = reader.ReadString();
					label.Caption2 = reader.ReadString();
					label.Importance = reader.ReadInt();

					data.Add(label);
				}
			}
		}
		#endregion
	}
}
