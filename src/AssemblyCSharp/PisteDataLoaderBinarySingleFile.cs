/*
 * Converts piste or off-piste managed objects into one list of PisteData and saves it as a single
 * binary asset, with XML for local packages. Every save also rewrites a UTF-16 tab-separated
 * export of the content in the source map objects folder. The constructor flag picks the base
 * name, offpistes or pistes, used alike for the .bytes, XML and .tsv files. Export and import
 * share one layout: Id, Filename, PisteType, then a name, description and short description per
 * language, then 25 fixed columns. That makes 28 plus three per language in all. Import merges
 * rows into an existing list by Filename and can drop entries not marked modified.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Linq;
using System.Diagnostics;

namespace AssemblyCSharp
{
	public class PisteDataLoaderBinarySingleFile : DataLoaderBinarySingleFile, IDataLoader
	{
		// Filled in constructor
		bool isFreeride;

		/// <summary>
		/// Taken from Terrascope.Languages at construction; its length sets the field count and the
		/// index of every column after PisteType.
		/// </summary>
		string[] languages;

		/// <summary>
		/// Recreated on each export and used only for the elapsed-time log.
		/// </summary>
		Stopwatch stopwatch;
		
		public PisteDataLoaderBinarySingleFile(bool IsFreerideLines) : base()
		{
			isFreeride = IsFreerideLines;
			languages = Terrascope.Languages;
		}

		#region IDataLoader Getting and Setting

		/// <summary>
		/// Loads data from all files of type of relevant type (piste).
		/// </summary>
		/// <returns>The data of type Piste.</returns>
		public object LoadAll(AssetManager assetManager)
		{
			// Stored in the main bundle
			List<PisteData> pisteData = AssetManager.LoadBinarySerializedAsset<List<PisteData>>(assetManager.GetSelectedAreaMapObjectsPath() + "/" + GetFilename() + ".bytes", LogLevel.Warning);
			// When the loader returns null, an empty list is returned instead, so the result is
			// never null.
			if (pisteData == null)
			{
				// Just in case no piste data is available, we must not return a null value
				pisteData = new List<PisteData>();
			}
			return pisteData;
		}
		
		public void SaveAll(AssetManager assetManager, object data)
		{
			List<PisteData> pisteData = GetPisteData((List<PisteManagedObject>)data);

			// Binary is always written; the XML copy below only for local packages.
			PersistBinaryData<PisteData>(assetManager, pisteData, GetFilename());
			
			// If storing a local package, also store as xml
			if (assetManager.IsLocalData()) {
				PersistXmlData<List<PisteData>>(assetManager, pisteData, GetFilename());
			}

			// Also export the content to the source tsv file
			string tsvPath = assetManager.GetSelectedAreaSourceMapObjectsPath() + "/" + GetFilename() + ".tsv";
			// Runs on every save and targets the same path GetFilePath returns, so each save also
			// backs up and rewrites the source .tsv using FPManager's current area.
			ExportPisteContentToTsvFile(tsvPath, pisteData, FPManager.Instance.CurrentArea);
		}
		
		public void Save()
		{
		}
		#endregion

		#region IImportExport Members

		public List<PisteData> GetPisteData(List<PisteManagedObject> pmos)
		{
			List<PisteData> pisteData = new List<PisteData>();
			foreach (PisteManagedObject pmo in pmos)
			{
				PisteData data = new PisteData();
				ModelLineData modelLineData = new ModelLineData();
				// ToList copies the lines into a new list, so adding or removing lines on the
				// managed object later does not change the saved data. Topology and Content are
				// attached as they are.
				modelLineData.Lines = pmo.Lines.ToList();
				modelLineData.Topology = pmo.topology;              
				data.ModelLineData = modelLineData;
				data.Content = pmo.Content;
				pisteData.Add(data);
			}
			return pisteData;
		}

		public string GetFilePath(AssetManager assetManager)
		{
			return assetManager.GetSelectedAreaSourceMapObjectsPath() + "/" + GetFilename() + ".tsv";
		}

		public void ExportPisteContentToTsvFile(string path, List<PisteData> data, FPArea area)
		{
			stopwatch = new Stopwatch();
			stopwatch.Start();
			
			if (File.Exists(path))
			{
				// An existing file is copied to a sibling named with its base name, an underscore
				// and the local time to the second, as in pistes_yyyyMMdd_HHmmss.tsv, then
				// deleted. File.Copy here does not overwrite, so a second export within the same
				// second throws.
				string backupPath = System.IO.Path.GetDirectoryName(path) + "/" + System.IO.Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + System.IO.Path.GetExtension(path);
				File.Copy(path, backupPath);
				File.Delete(path);
			}

			using (StreamWriter writer = new StreamWriter(path, false, Encoding.Unicode))
			{
				StringBuilder builder = new StringBuilder();
				
				// Column headers
				builder.Append("Id").Append('\t');
				builder.Append("Filename").Append('\t');
				builder.Append("PisteType").Append('\t');
				// Three header cells per language; the import reads each language's columns in the
				// order name, description, short description.
				DataHelper.WriteTabDelimitedMultiLanguageColumnHeaders(new string[] {"Name", "Description", "Short Description"}, languages, ref builder);
				builder.Append("Area Id").Append('\t');
				builder.Append("Sub-Area").Append('\t');
				builder.Append("Lifts").Append('\t');
				builder.Append("Source").Append('\t');
				builder.Append("Source Type").Append('\t');
				builder.Append("Number").Append('\t');
				builder.Append("GroomingStatus").Append('\t');
				builder.Append("Rating").Append('\t');
				builder.Append("Access").Append('\t');
				builder.Append("Aspect").Append('\t');
				builder.Append("SnowCannon").Append('\t');
				builder.Append("Glacier").Append('\t');
				builder.Append("Sun").Append('\t');
				builder.Append("MaxGradient").Append('\t');
				builder.Append("DalvolixUrl").Append('\t');
				builder.Append("Difficulty").Append('\t');
				builder.Append("Seriousness").Append('\t');
				builder.Append("Route-Finding").Append('\t');
				builder.Append("Grade").Append('\t');
				builder.Append("Exposure").Append('\t');
				builder.Append("Terrain").Append('\t');
				builder.Append("WalkRequired").Append('\t');
				builder.Append("TimeRequired").Append('\t');
				builder.Append("Equipment").Append('\t');
				builder.Append("Risks");
				writer.WriteLine(builder.ToString());

				foreach (PisteData pisteData in data)
				{
					builder = new StringBuilder();
					
					builder.Append(pisteData.Content.Id).Append('\t');
					builder.Append(pisteData.Content.Filename).Append('\t');
					builder.Append(pisteData.Content.PisteType.ToString()).Append('\t');
					WriteMultiLanguageStringValues(pisteData.Content, ref builder);
					builder.Append(pisteData.Content.AreaId).Append('\t');
					// SubAreaId is written as stored and read back unchanged, unlike the lift
					// export, which writes a sub-area name.
					builder.Append(pisteData.Content.SubAreaId).Append('\t');

					// Join the lift ids with commas
					string liftIds = string.Empty;
					// Joins lift ids with commas and no spaces, so ids A and B give A,B and an
					// empty list gives an empty cell.
					foreach (string liftId in pisteData.Content.LiftIds)
					{
						if (!string.IsNullOrEmpty(liftIds)) {
							liftIds += ",";
						}
						liftIds += liftId;
					}
					builder.Append(liftIds).Append('\t');
					builder.Append(pisteData.Content.Source).Append('\t');
					builder.Append(pisteData.Content.SourceType).Append('\t');
					builder.Append(pisteData.Content.Number.ToString()).Append('\t');
					// Enum values are written with ToString so the Enum.Parse calls in the import
					// can read them back.
					builder.Append(pisteData.Content.GroomingStatus.ToString()).Append('\t');
					builder.Append(pisteData.Content.Rating.ToString()).Append('\t');
					builder.Append(pisteData.Content.Access).Append('\t');
					builder.Append(pisteData.Content.Aspect).Append('\t');
					builder.Append(pisteData.Content.SnowCannon.ToString()).Append('\t');
					builder.Append(pisteData.Content.Glacier.ToString()).Append('\t');
					builder.Append(pisteData.Content.Sun).Append('\t');
					builder.Append(pisteData.Content.MaxGradient.ToString()).Append('\t');
					builder.Append(pisteData.Content.DalvolixUrl).Append('\t');
					builder.Append(pisteData.Content.Difficulty.ToString()).Append('\t');
					builder.Append(pisteData.Content.Seriousness.ToString()).Append('\t');
					builder.Append(pisteData.Content.RouteFinding.ToString()).Append('\t');
					builder.Append(pisteData.Content.Grade).Append('\t');
					builder.Append(pisteData.Content.Exposure.ToString()).Append('\t');
					builder.Append(pisteData.Content.Terrain).Append('\t');
					builder.Append(pisteData.Content.WalkRequired.ToString()).Append('\t');
					builder.Append(pisteData.Content.TimeRequired).Append('\t');
					builder.Append(pisteData.Content.Equipment).Append('\t');
					builder.Append(pisteData.Content.Risks);
					writer.WriteLine(builder.ToString());
				}
			}
			
			stopwatch.Stop();
			UnityEngine.Debug.Log(string.Format("ExportPisteToTsvFile: Time elapsed = {0}ms", stopwatch.ElapsedMilliseconds));
		}
		
		public void ImportPisteContentFromTsvFile(string path, ref List<PisteData> data, FPArea area, bool deleteMissingPistes)
		{
			using (StreamReader reader = new StreamReader(path, Encoding.Unicode))
			{
				// The first line is always skipped as the header, whatever it contains.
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
					
					const int nonLanguageProperties = 28;
					const int languageFields = 3;
					// With two languages this is 28 + 3 * 2 = 34 fields, and Risks is the last, at
					// index 33. Rows with any other count, blank lines included, are logged and
					// skipped.
					int total = nonLanguageProperties + languageFields * languages.Length;
					if (properties.Length != total)
					{
						UnityEngine.Debug.LogError(string.Format("ImportPisteContentFromTsvFile failed: wrong number of properties in file ({0}): Expected {1}, Actual {2}", path, total, properties.Length));
						continue;
					}
					
					// Each Enum.Parse below is case-sensitive and throws on an unknown or empty
					// name, which ends the whole import. Rows read before it are already merged
					// into data.
					PisteContent content = new PisteContent();
					
					// Id
					content.Id = properties[0];
					
					// Filename
					content.Filename = properties[1];
					
					// PisteType
					content.PisteType = (PisteType) Enum.Parse(typeof(PisteType), properties[2]);
					
					// Languages
					int totalLanguageChars;
					// Returns 3 * language count as the offset for all later columns; with two
					// languages it is 6, so AreaId is read from index 9.
					ReadMultiLanguageStringValues(properties, languageFields, 3, ref content, out totalLanguageChars);

					// AreaId
					content.AreaId = properties[totalLanguageChars + 3];
					
					// SubAreaId
					content.SubAreaId = properties[totalLanguageChars + 4];

					// LiftIds
					string liftIdString = properties[totalLanguageChars + 5].Replace("\"", string.Empty);
					// Quotes are stripped before splitting. An empty cell leaves LiftIds as a new
					// PisteContent sets it. Otherwise each comma-separated id is trimmed, so "A,
					// B" gives A and B.
					if (!string.IsNullOrEmpty(liftIdString))
					{
						List<string> liftIds = liftIdString.Split(',').ToList();
						for (int i = 0; i < liftIds.Count; i++) {
							liftIds[i] = liftIds[i].Trim();
						}
						content.LiftIds = liftIds;
					}

					// Source
					content.Source = properties[totalLanguageChars + 6];
					
					// SourceType
					content.SourceType = properties[totalLanguageChars + 7];
					
					// Number
					content.Number = DataHelper.ConvertStringToNullableInt(properties[totalLanguageChars + 8]);
					
					// GroomingStatus
					content.GroomingStatus = (GroomingStatus) Enum.Parse(typeof(GroomingStatus), properties[totalLanguageChars + 9]);
					
					// Rating
					content.Rating = DataHelper.ConvertStringToNullableInt(properties[totalLanguageChars + 10]);
					
					// Access
					content.Access = properties[totalLanguageChars + 11];
					
					// Aspect
					content.Aspect = properties[totalLanguageChars + 12];
					
					// SnowCannon
					content.SnowCannon = DataHelper.ConvertStringToNullableBool(properties[totalLanguageChars + 13]);
					
					// Glacier
					content.Glacier = DataHelper.ConvertStringToNullableBool(properties[totalLanguageChars + 14]);
					
					// Sun
					content.Sun = properties[totalLanguageChars + 15];

					// MaxGradient
					content.MaxGradient = DataHelper.ConvertStringToNullableInt(properties[totalLanguageChars + 16]);
					
					// DalvolixUrl
					content.DalvolixUrl = properties[totalLanguageChars + 17];
					
					// Difficulty
					content.Difficulty = (SkiDifficulty)Enum.Parse(typeof(SkiDifficulty), properties[totalLanguageChars + 18]);
					
					// Seriousness
					content.Seriousness = (SkiSeriousness) Enum.Parse(typeof(SkiSeriousness), properties[totalLanguageChars + 19]);
					
					// RouteFinding
					content.RouteFinding = (RouteFinding) Enum.Parse(typeof(RouteFinding), properties[totalLanguageChars + 20]);
					
					// Grade
					content.Grade = properties[totalLanguageChars + 21];
					
					// Exposure
					content.Exposure = (Exposure) Enum.Parse(typeof(Exposure), properties[totalLanguageChars + 22]);
					
					// Terrain
					content.Terrain = properties[totalLanguageChars + 23];
					
					// WalkRequired
					content.WalkRequired = DataHelper.ConvertStringToNullableBool(properties[totalLanguageChars + 24]);
					
					// TimeRequired
					content.TimeRequired = properties[totalLanguageChars + 25];
					
					// Equipment
					content.Equipment = properties[totalLanguageChars + 26];
					
					// Risks
					content.Risks = properties[totalLanguageChars + 27];

					// The optional removal below drops every entry whose Content.Modified is
					// false; contents set here go through SetModified first.
					content.SetModified();
					
					// Find this piste in the data
					var pisteData = data.Find(item => item.Content.Filename == content.Filename);
					// Matching is by Filename only. A later row with the same Filename overwrites
					// the earlier row's content, and for a new entry only Content is assigned
					// here.
					if (pisteData == null)
					{
						// Create a new piste object
						pisteData = new PisteData();
						data.Add(pisteData);
					}

					// Store the piste
					pisteData.Content = content;
				}

				// Delete any old pistes not in the file
				if (deleteMissingPistes)
				{
					// Iterates backwards so RemoveAt never shifts an entry still to be checked.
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

		string GetFilename()
		{
			return isFreeride ? "offpistes" : "pistes";
		}

		void WriteMultiLanguageStringValues(PisteContent content, ref StringBuilder sb)
		{
			SymbolDataLoaderBinarySingleFile.WriteMultiLanguageStringValues(sb,
			                                                        languages,
			                                                        content.Name,
			                                                        content.Description,
			                                                        content.ShortDescription);
		}
		
		void ReadMultiLanguageStringValues(string[] line, int numProperties, int index, ref PisteContent content, out int total)
		{
			// Counts fields: numProperties for each language.
			total = numProperties * languages.Length;
			for (int i = 0 ; i < languages.Length ; i++)
			{
				// Language i starts at index + i * numProperties. With index 3 and three fields,
				// language 0 fills columns 3 to 5 and language 1 fills columns 6 to 8. Keys are
				// upper-cased language codes. The name is stored as read, while both descriptions
				// pass through ConvertTextFromDalvolixFormat.
				int localIndex = i * numProperties;
				
				// name
				content.Name.SetTranslation(languages[i].ToUpper(), line[index+localIndex]);
				
				// description
				content.Description.SetTranslation(languages[i].ToUpper(), DataHelper.ConvertTextFromDalvolixFormat(line[index+localIndex+1]));

				// short description
				content.ShortDescription.SetTranslation(languages[i].ToUpper(), DataHelper.ConvertTextFromDalvolixFormat(line[index+localIndex+2]));
			}
		}
		#endregion
	}
}
