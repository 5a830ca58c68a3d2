/*
 * Converts lift managed objects into one list of LiftData and saves it as a single binary asset
 * named lifts, with an XML copy for local packages. It also exports lift content to a UTF-16
 * tab-separated file and imports it back. Export and import share one column layout: Id, Filename
 * and LiftType; then a name and a short description for each language in Terrascope.Languages;
 * then eight fixed columns. A row therefore has 11 plus twice the language count fields. Import
 * merges rows into an existing list by Filename and can then drop entries whose content is not
 * marked modified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Diagnostics;

namespace AssemblyCSharp
{
	public class LiftDataLoaderBinarySingleFile : DataLoaderBinarySingleFile, IDataLoader
	{
		const string filename = "lifts";

		/// <summary>
		/// Captured once at construction. Its length and order fix where every column after
		/// LiftType sits, so exporting and importing under different language lists makes every row
		/// fail the field-count check.
		/// </summary>
		string[] languages;

		Stopwatch stopwatch;

		public LiftDataLoaderBinarySingleFile() : base()
		{
			languages = Terrascope.Languages;
		}

		#region IDataLoader Getting and Setting

		/// <summary>
		/// Loads data from all files of type of relevant type (lift).
		/// </summary>
		/// <returns>The data of type Lift.</returns>
		public object LoadAll(AssetManager assetManager)
		{
			// Stored in the main bundle
			return AssetManager.LoadBinarySerializedAsset<List<LiftData>>(assetManager.GetSelectedAreaMapObjectsPath() + "/" + LiftDataLoaderBinarySingleFile.filename + ".bytes", LogLevel.Warning);
		}

		public void SaveAll(AssetManager assetManager, object data)
		{
			// The cast throws if data is not a List<LiftManagedObject>.
			List<LiftData> liftData = GetLiftData((List<LiftManagedObject>)data);
			
			PersistBinaryData<LiftData>(assetManager, liftData, LiftDataLoaderBinarySingleFile.filename);
			
			// If storing a local package, also store as xml
			if (assetManager.IsLocalData()) {
				PersistXmlData<List<LiftData>>(assetManager, liftData, LiftDataLoaderBinarySingleFile.filename);
			}
		}

		#endregion

		#region IImportExport Members

		/// <summary>
		/// Builds a new ModelLineData for each lift with exactly two lines: Line at index 0 and
		/// DigitisedLine at index 1. The lift's Content object is attached as it is, and an empty
		/// input gives an empty list.
		/// </summary>
		public List<LiftData> GetLiftData(List<LiftManagedObject> lmos)
		{
			List<LiftData> liftData = new List<LiftData>();
			foreach (LiftManagedObject lmo in lmos)
			{
				LiftData data = new LiftData();
				ModelLineData modelLineData = new ModelLineData();
				List<Line> lines = new List<Line>();
				lines.Add(lmo.Line);
				lines.Add(lmo.DigitisedLine);
				modelLineData.Lines = lines;              
				data.ModelLineData = modelLineData;
				data.Content = lmo.Content;
				liftData.Add(data);
			}
			return liftData;
		}

		public string GetFilePath(AssetManager assetManager)
		{
			// Points at the source map objects folder, not the folder LoadAll reads lifts.bytes
			// from.
			return assetManager.GetSelectedAreaSourceMapObjectsPath() + "/lifts.tsv";
		}

		public void ExportLiftContentToTsvFile(string path, List<LiftData> data, FPArea area)
		{
			stopwatch = new Stopwatch();
			stopwatch.Start();
			
			// Backs up any existing file before the StreamWriter below overwrites it, since append
			// is false.
			DataHelper.BackupFile(path);
			
			using (StreamWriter writer = new StreamWriter(path, false, Encoding.Unicode))
			{
				StringBuilder builder = new StringBuilder();
				
				// Column headers
				builder.Append("Id").Append('\t');
				builder.Append("Filename").Append('\t');
				builder.Append("LiftType").Append('\t');
				// For each language in order, the import expects a name column followed by a short
				// description column.
				DataHelper.WriteTabDelimitedMultiLanguageColumnHeaders(new string[] {"Name", "Short Description"}, languages, ref builder);
				builder.Append("Area Id").Append('\t');
				builder.Append("Sub-Area").Append('\t');
				builder.Append("Source").Append('\t');
				builder.Append("Source Type").Append('\t');
				builder.Append("Capacity").Append('\t');
				builder.Append("UpliftCapacity").Append('\t');
				builder.Append("DateOpened").Append('\t');
				builder.Append("Duration");
				writer.WriteLine(builder.ToString());

				foreach (LiftData liftData in data)
				{
					builder = new StringBuilder();
					
					builder.Append(liftData.Content.Id).Append('\t');
					builder.Append(liftData.Content.Filename).Append('\t');
					builder.Append(liftData.Content.LiftType.ToString()).Append('\t');
					WriteMultiLanguageStringValues(liftData.Content, ref builder);
					builder.Append(liftData.Content.AreaId).Append('\t');
					// Writes the sub-area name; the import maps it back to the SubAreaId.
					builder.Append(DataHelper.GetSubAreaName(area, liftData.Content.SubAreaId)).Append('\t');
					builder.Append(liftData.Content.Source).Append('\t');
					builder.Append(liftData.Content.SourceType).Append('\t');
					builder.Append(liftData.Content.Capacity).Append('\t');
					builder.Append(liftData.Content.UpliftCapacity).Append('\t');
					builder.Append(liftData.Content.DateOpened).Append('\t');
					builder.Append(liftData.Content.Duration);
					writer.WriteLine(builder.ToString());
				}
			}
			
			stopwatch.Stop();
			UnityEngine.Debug.Log(string.Format("ExportPisteToTsvFile: Time elapsed = {0}ms", stopwatch.ElapsedMilliseconds));
		}
		
		public void ImportLiftContentFromTsvFile(string path, ref List<LiftData> data, FPArea area, bool deleteMissingLifts)
		{
			using (StreamReader reader = new StreamReader(path, Encoding.Unicode))
			{
				bool firstLine = true;
				
				while (!reader.EndOfStream)
				{
					string line = reader.ReadLine();
					
					// Skip first line (the header)
					if (firstLine)
					{
						firstLine = false;
						continue;
					}
					
					// Tab delimited
					string[] properties = line.Split('\t');
					
					const int nonLanguageProperties = 11;
					const int languageFields = 2;
					// With two languages this is 11 + 2 * 2 = 15 fields. A row with any other
					// count, a blank line included, is logged and skipped without touching data.
					int total = nonLanguageProperties + languageFields * languages.Length;
					if (properties.Length != total)
					{
						UnityEngine.Debug.LogError(string.Format("ImportLiftContentFromTsvFile failed: wrong number of properties in file ({0}): Expected {1}, Actual {2}", path, total, properties.Length));
						continue;
					}
					
					// Enum.Parse below is case-sensitive and throws on an unknown or empty
					// LiftType name. That ends the whole import rather than skipping the row.
					LiftContent content = new LiftContent();
					
					// Id
					content.Id = properties[0];
					
					// Filename
					content.Filename = properties[1];
					
					// LiftType
					content.LiftType = (LiftType) Enum.Parse(typeof(LiftType), properties[2]);
					
					// Languages
					int languageCharIndex;
					// Fills Name and ShortDescription and returns 2 * language count as the offset
					// for the later columns. With two languages it returns 4, so AreaId is read
					// from index 7 and Duration from index 14.
					ReadMultiLanguageStringValues(properties, languageFields, 3, ref content, out languageCharIndex);
					
					// AreaId
					content.AreaId = properties[languageCharIndex + 3];
					
					// SubAreaId
					content.SubAreaId = DataHelper.GetSubAreaId(area, properties[languageCharIndex + 4]);
					
					// Source
					content.Source = properties[languageCharIndex + 5];
					
					// SourceType
					content.SourceType = properties[languageCharIndex + 6];
					
					// Capacity
					content.Capacity = DataHelper.ConvertStringToNullableInt(properties[languageCharIndex + 7]);

					// UpliftCapacity
					content.UpliftCapacity = DataHelper.ConvertStringToNullableInt(properties[languageCharIndex + 8]);
					
					// DateOpened
					content.DateOpened = properties[languageCharIndex + 9];

					// Duration
					content.Duration = properties[languageCharIndex + 10];

					// The optional removal below drops every entry whose Content.Modified is
					// false; contents set here go through SetModified first.
					content.SetModified();
					
					// Find this lift in the data
					LiftData liftData = data.Find(item => item.Content.Filename == content.Filename);
					// Matching is by Filename only. A later row with the same Filename replaces
					// the content an earlier row set, and for a new entry only Content is assigned
					// here.
					if (liftData == null)
					{
						// Create a new lift object
						liftData = new LiftData();
						data.Add(liftData);
					}

					// Store the lift
					liftData.Content = content;
				}

				// Delete any old lifts not in the file
				if (deleteMissingLifts)
				{
					// Walks backwards so RemoveAt never shifts an entry still to be checked. With
					// an empty file, every entry whose content is unmodified is removed.
					for(int i = data.Count-1; i >= 0; i--)
					{
						if (data[i].Content.Modified == false)
						{
							data.RemoveAt(i);
						}
					}
				}
			}
		}

		void WriteMultiLanguageStringValues(LiftContent content, ref StringBuilder sb)
		{
			SymbolDataLoaderBinarySingleFile.WriteMultiLanguageStringValues(sb,
			                                                        languages,
			                                                        content.Name,
			                                                        null,
			                                                        content.ShortDescription);
		}
		
		void ReadMultiLanguageStringValues(string[] line, int numProperties, int index, ref LiftContent content, out int total)
		{
			// Counts fields: numProperties for each language.
			total = numProperties * languages.Length;

			for (int i = 0 ; i < languages.Length ; i++)
			{
				// Language i starts at index + i * numProperties. With index 3 and two fields,
				// language 0 uses columns 3 and 4 and language 1 uses columns 5 and 6. Keys are
				// upper-cased language codes, and only the short description passes through
				// ConvertTextFromDalvolixFormat.
				int localIndex = i * numProperties;
				
				// name
				content.Name.SetTranslation(languages[i].ToUpper(), line[index+localIndex]);
				
				// short description
				content.ShortDescription.SetTranslation(languages[i].ToUpper(), DataHelper.ConvertTextFromDalvolixFormat(line[index+localIndex+1]));
			}
		}
		#endregion
	}
}
