/*
 * Moves route and symbol map objects between in-memory managed objects and files under the
 * selected area's map-objects path. The route and symbol loaders write one geometry file per item
 * plus a content asset under the item's normalized filename. They read these back by pairing each
 * geometry file with the content asset of the same base name. Saving first clears the target
 * folders, then for each item writes geometry, then world-coordinate XML when data is local, then
 * content. The single-file symbol loader keeps all symbols in one binary asset and exports or
 * imports their content as a tab-separated table.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace AssemblyCSharp
{    
    /// <summary>
    /// Loads every file in the area's Routes folder as a route and saves route managed objects back
    /// there; LoadAll returns a List&lt;RouteData&gt; while SaveAll casts its input to
    /// List&lt;RouteManagedObject&gt;, so the two directions use different element types.
    /// </summary>
    public  class RouteDataLoaderBinaryMultipleFiles : IDataLoader
    {
        private bool loadContentFromXml;

        public  const   string      kFolder = "Routes";

        public  RouteDataLoaderBinaryMultipleFiles()
        {
        }

        
        public object LoadAll(AssetManager assetManager)
        {
            List<RouteData> routeDataList = new List<RouteData>();

            // Only the relative kFolder is passed on to LoadFromFile, so content lookup happens in
            // the same Routes subfolder as the geometry file.
            string folderPath   = assetManager.GetSelectedAreaMapObjectsPath() + "/" + kFolder;

            string[] files      = AssetManager.GetFiles(folderPath, LogLevel.Warning);
            foreach (var file in files)
            {
                routeDataList.Add(LoadFromFile(assetManager, kFolder, file));
            }

            return routeDataList;
        }

        public void SaveAll(AssetManager assetManager, object data)
        {
            // Existing files are removed before writing, so routes missing from data do not
            // survive a save.
            PisteDataLoaderBinaryMultipleFiles.DeleteAll(assetManager, kFolder, false);

            List<RouteManagedObject> routes = (List<RouteManagedObject>)data;

            foreach (var route in routes)
            {
                // The normalized filename is stored back on the content before anything is
                // written, so the binary, XML and content files all use the same name and
                // LoadFromFile can pair them later.
                route.Content.Filename = PathFormatting.FormatContentFilename(route.Content.Filename);

                PersistBinaryRouteData(assetManager, route);

                // The XML copy in world coordinates is written only for local data; binary
                // geometry and content are written in both cases.
                if (assetManager.IsLocalData())
                {
                    PersistXmlRouteData(assetManager, route);
                }
                PersistRouteContent(assetManager, route);
            }
        }
    
        /// <summary>
        /// Reads line geometry from filePath, then fetches content by that file's name without
        /// extension from the same folder; for example, a geometry file named ridge plus an
        /// extension in Routes pairs with the content asset ridge in Routes.
        /// </summary>
        private RouteData LoadFromFile(AssetManager assetManager, string folder, string filePath)
        {
            RouteData routeData = new RouteData();

            ModelLineData modelLineData = AssetManager.LoadBinarySerializedAsset<ModelLineData>(filePath, LogLevel.Error);

            string assetName            = Path.GetFileNameWithoutExtension(filePath);
            RouteContent content        = null;
            
            // XML content is read only when data is local and loadContentFromXml is set; in every
            // other case the regular content asset loader is used.
            if(assetManager.IsLocalData() && loadContentFromXml)
            {
                content   = assetManager.LoadXmlContentAsset<RouteContent>(folder, assetName, LogLevel.Error);
            }
            else
            {
                content   = assetManager.LoadContentAsset<RouteContent>(folder, assetName, LogLevel.Error);
            }

            routeData.ModelLineData = modelLineData;
            routeData.Content       = content;

            return routeData;
        }
        
		private void PersistBinaryRouteData(AssetManager assetManager, RouteManagedObject rmo)
		{
            // smoothed: true is passed whenever saving.
            ModelLineData modelLineData     = rmo.GetModelLineData(smoothed: true);

            // Binary geometry is keyed by the same Content.Filename that PersistRouteContent uses.
            assetManager.SaveMapObjectBinary(modelLineData, kFolder, rmo.Content.Filename);
		}

		private void PersistXmlRouteData(AssetManager assetManager, RouteManagedObject rmo)
        {
            WorldLineData worldLineData = rmo.GetWorldLineData();

            assetManager.SaveMapObjectXml(worldLineData, kFolder, rmo.Content.Filename);
        }

		private void PersistRouteContent(AssetManager assetManager, RouteManagedObject rmo)
		{
            RouteContent content    = rmo.Content;

            // Content is saved through its concrete type; any RouteContent that is neither
            // HikeRoute nor BikeRoute throws, which ends SaveAll after the folder was already
            // cleared and earlier routes were written.
            if (content is HikeRoute)
                assetManager.SaveContent((HikeRoute)rmo.Content, kFolder, rmo.Content.Filename);
            else if (content is BikeRoute)
                assetManager.SaveContent((BikeRoute)rmo.Content, kFolder, rmo.Content.Filename);
            else
                throw new Exception("Ynhandled Route type");
		}
    }

    /// <summary>
    /// Stores symbols in one subfolder per SymbolType, named Symbols/ followed by the type name,
    /// and reads and writes each symbol through that subfolder.
    /// </summary>
    public  class SymbolDataLoaderBinaryMultipleFiles : BaseDataLoader<SymbolManagedObject, SymbolData>
    {
        private bool loadContentFromXml;

        public  const   string      kSymbolsFolder = "Symbols";
        
        public  SymbolDataLoaderBinaryMultipleFiles()
        {
        }
        
        public override List<SymbolData> Load(AssetManager assetManager)
        {
            List<SymbolData> dataList   = new List<SymbolData>();

            // Walks SymbolType by index; Enum.GetName with i relies on the enum's values running
            // from 0 to count-1, so that each index names a member and matches the ToString output
            // GetFolderName uses when saving.
            for (int i = 0; i < System.Enum.GetNames(typeof(SymbolType)).Length; ++i)
            {
                string typeName         = System.Enum.GetName(typeof(SymbolType), i);

                string relativePath     = kSymbolsFolder + "/" + typeName;

                string folderPath       = assetManager.GetSelectedAreaMapObjectsPath() + "/" + relativePath;

                string[] files          = AssetManager.GetFiles(folderPath, LogLevel.Warning);

                foreach (string file in files)
                {
                    // The relative path, not the full folder path, is passed so that content is
                    // looked up in the same per-type subfolder.
                    dataList.Add(LoadFromFile(assetManager, relativePath, file));
                }
            }

            return dataList;
        }
        
        public override void Save(AssetManager assetManager, List<SymbolManagedObject> smos)
        {
            // Clears every per-type folder first, so symbols that were removed or whose type
            // changed leave no stale files behind.
            DeleteAll(assetManager);
            
            foreach (var smo in smos)
            {
                // Normalizing the filename first keeps the binary, XML and content files under one
                // shared name.
                smo.Content.Filename = PathFormatting.FormatContentFilename(smo.Content.Filename);

                PersistBinarySymbolData(assetManager, smo);

                if (assetManager.IsLocalData())
                {
                    PersistXmlSymbolData(assetManager, smo);
                }
                PersistSymbolContent(assetManager, smo);
            }
        }
        
		private void DeleteAll(AssetManager assetManager)
		{
            for (int i = 0; i < System.Enum.GetNames(typeof(SymbolType)).Length; ++i)
            {
                string typeName = System.Enum.GetName(typeof(SymbolType), i);
                string folder   = kSymbolsFolder + "/" + typeName;

                PisteDataLoaderBinaryMultipleFiles.DeleteAll(assetManager, folder, false);
            }
		}

        /// <summary>
        /// Same pairing as the route loader: point geometry comes from the binary file, and content
        /// comes from the asset with the file's base name in the given per-type folder.
        /// </summary>
        private SymbolData LoadFromFile(AssetManager assetManager, string folder, string filePath)
        {
            SymbolData sd = new SymbolData();

            ModelPointData modelPointData   = AssetManager.LoadBinarySerializedAsset<ModelPointData>(filePath, LogLevel.Error);

            string assetName                = Path.GetFileNameWithoutExtension(filePath);
            SymbolContent content           = null;

            if (assetManager.IsLocalData() && loadContentFromXml)
            {               
                content = assetManager.LoadXmlContentAsset<SymbolContent>(folder, assetName, LogLevel.Error);
            }   
            else
            {
                content = assetManager.LoadContentAsset<SymbolContent>(folder, assetName, LogLevel.Error);
            }

            
            sd.ModelPointData = modelPointData;
            sd.Content        = content;

            return sd;
        }
        
		private void PersistBinarySymbolData(AssetManager assetManager, SymbolManagedObject smo)
		{
			// Only the symbol's model-space location goes into the binary file.
			ModelPointData mpd         = new ModelPointData(smo.Location);

            assetManager.SaveMapObjectBinary(mpd, GetFolderName(smo.Content.SymbolType), smo.Content.Filename);
		}

		private void PersistXmlSymbolData(AssetManager assetManager, SymbolManagedObject smo)
		{
			// The XML copy holds the location converted to world coordinates.
			WorldPoint wp         = CoordinateGeometry.ModelToWorld(smo.Location);

			assetManager.SaveMapObjectXml(wp, GetFolderName(smo.Content.SymbolType), smo.Content.Filename);
		}
        
		private void PersistSymbolContent(AssetManager assetManager, SymbolManagedObject smo)
		{
			assetManager.SaveContent(smo.Content, GetFolderName(smo.Content.SymbolType), smo.Content.Filename);
		}
        
        /// <summary>
        /// All three writes pick the folder from the symbol's own type, so each file lands in the
        /// folder Load scans for that type.
        /// </summary>
        private string GetFolderName(SymbolType type)
        {
            return kSymbolsFolder + "/" + type.ToString();
        }
    }
    
    /// <summary>
    /// Keeps all symbols in one binary asset and moves symbol content to and from a TSV table;
    /// languages, taken from Terrascope.Languages at construction, sets which language columns
    /// exist and in what order.
    /// </summary>
    public class SymbolDataLoaderBinarySingleFile : DataLoaderBinarySingleFile, IDataLoader
    {
		private const string filename = "symbols";
		private string[] languages;
		private System.Diagnostics.Stopwatch stopwatch;
		
		public SymbolDataLoaderBinarySingleFile()
		{
			languages = Terrascope.Languages;
		}
		
        public object LoadAll(AssetManager assetManager)
        {
            // Reads symbols.bytes directly from the map-objects path, while SaveAll writes through
            // the inherited PersistBinaryData under the name "symbols".
            string loadPath = assetManager.GetSelectedAreaMapObjectsPath() + "/symbols.bytes";
            return AssetManager.LoadBinarySerializedAsset<List<SymbolData>>(loadPath, LogLevel.Warning);
        }
        
        public void SaveAll(AssetManager assetManager, object data)
        {
            // Each managed object is reduced to its location and content before persisting.
            List<SymbolData> symbols = GetSymbolData((List<SymbolManagedObject>)data);

            PersistBinaryData(assetManager, symbols, filename);

            if(assetManager.IsLocalData())
			{
				this.PersistXmlData(assetManager, symbols, filename);
			}
        }
        
		public List<SymbolData> GetSymbolData(List<SymbolManagedObject> smos)
		{
			List<SymbolData> symbols = new List<SymbolData>();

			foreach (SymbolManagedObject smo in smos)
			{
		        SymbolData sd              = new SymbolData();
				ModelPointData mpd         = new ModelPointData(smo.Location);

                sd.ModelPointData = mpd;
				sd.Content = smo.Content;

				symbols.Add(sd);
			}

			return symbols;
		}

		/// <summary>
		/// The TSV table lives in the area's source map-objects folder.
		/// </summary>
		public string GetFilePath(AssetManager assetManager)
		{
			return assetManager.GetSelectedAreaSourceMapObjectsPath() + "/symbols.tsv";
		}

		public void ExportSymbolContentToTsvFile(string path, List<SymbolData> data, FPArea area)
		{
			stopwatch = new System.Diagnostics.Stopwatch();
			stopwatch.Start();
			
			// The existing file is backed up before the writer truncates it.
			DataHelper.BackupFile(path);

			using (TSVFileWriter file = new TSVFileWriter(path))
			{
				file.Write("Id");
				file.Write("Filename");
				file.Write("SymbolType");
				// Headers are grouped by language; for languages en and de the order is Name (EN),
				// Description (EN), Short Description (EN), Name (DE) and so on. Row values below
				// and the importer use the same language-major order.
				file.WriteMultiLanguageHeaders(new string[] { "Name", "Description", "Short Description" }, languages);
				file.Write("Area Id");
				file.Write("Sub-Area");
				file.Write("Source");
				file.Write("Source Type");
				file.Write("Rating");
				file.Write("Price");
				file.Write("Services");
				file.Write("Capacity");
				file.Write("Url");
				file.WriteLine();

				// Each row holds the 12 fixed columns plus three per language, in header order;
				// the importer's column-count check depends on exactly this layout.
				foreach (SymbolData sd in data)
				{
					SymbolContent content = sd.Content;
					file.Write(content.Id);
					file.Write(content.Filename);
					file.Write(content.SymbolType.ToString());
					file.Write(new MultiLangString[] {content.Name, content.Description, content.ShortDescription}, languages);
					file.Write(content.AreaId);
					// The sub-area is written as a name and turned back into an id by GetSubAreaId
					// on import.
					file.Write(DataHelper.GetSubAreaName(area, content.SubAreaId));
					file.Write(content.Source);
					file.Write(content.SourceType);
					file.Write(content.Rating);
					file.Write(content.Price);
					// The services list is flattened into one cell; GetServicesListFromString
					// reverses this on import.
					file.Write(SymbolContent.GetServicesAsString(content.Services));
					file.Write(content.Capacity);
					file.Write(content.Url);
					file.WriteLine();
				}
			}

			stopwatch.Stop();
			UnityEngine.Debug.Log(string.Format("ExportPisteToTsvFile: Time elapsed = {0}ms", stopwatch.ElapsedMilliseconds));
		}

		/// <summary>
		/// Rows are matched to existing items by Content.Id. A row with a new Id adds a new
		/// SymbolData to data.
		/// </summary>
		public void ImportSymbolContentFromTsvFile(string path, ref List<SymbolData> data, FPArea area)
		{
			// Passing true skips the header row that the exporter writes.
			using (TSVFileReader file = new TSVFileReader(path, true))
			{
				while (file.Next())
				{
					// Expected width is 12 fixed columns plus 3 per language; with 2 languages a
					// row needs 12 + 3*2 = 18 fields. Rows of any other width are logged and
					// skipped, and later rows are still imported.
					int fileNonLanguageDependentPropertyCount = 12;
					int fileLanguageDependentPropertyCount = 3;
					int filePropertyCount = fileNonLanguageDependentPropertyCount + (fileLanguageDependentPropertyCount * languages.Length);
					
					if (file.PropertyCount != filePropertyCount)
					{
						UnityEngine.Debug.LogError(string.Format("ImportSymbolContentFromTsvFile failed: wrong number of properties in file ({0}): Expected {1}, Actual {2}", path, filePropertyCount, file.PropertyCount));
						continue;
					}

					// A fresh content object is built for every row, so any field not present in
					// the table is left at its default.
					SymbolContent content = new SymbolContent();
					content.Id                  = file.ReadString();
					content.Filename            = file.ReadString();
					content.SymbolType          = file.ReadEnum<SymbolType>();
					// Translations are read in the same language-major order the exporter wrote
					// them.
					file.ReadMultiLangStrings(new MultiLangString[] { content.Name, content.Description, content.ShortDescription }, languages);
					content.AreaId              = file.ReadString();
					content.SubAreaId           = DataHelper.GetSubAreaId(area, file.ReadString());
					content.Source              = file.ReadString();
					content.SourceType          = file.ReadString();
					content.Rating              = file.ReadNullableInt();
					content.Price               = file.ReadNullableInt();
					content.Services            = SymbolContent.GetServicesListFromString(file.ReadString());
					content.Capacity            = file.ReadNullableInt();
					content.Url                 = file.ReadString();

					// If several entries share an Id, only the first one found is updated; its
					// whole Content is replaced by the row, while other SymbolData fields are
					// kept.
					SymbolData sd = data.Find(item => item.Content.Id == content.Id);
					if (sd == null)
					{
						sd = new SymbolData();
						data.Add(sd);
					}
					
					sd.Content = content;
				}
			}
		}

		/// <summary>
		/// Appends the name, optional description and short description for each language in
		/// language-major order, each followed by a tab, so the builder ends with a trailing tab; a
		/// null description drops that column for every language.
		/// </summary>
		public static void WriteMultiLanguageStringValues(System.Text.StringBuilder sb, string[] languages, MultiLangString name, MultiLangString description, MultiLangString shortDescription)
		{
			foreach (string language in languages)
			{
				WriteMultiLanguageStringValue(sb, language, name);
				
				if (description != null)
				{
					WriteMultiLanguageStringValue(sb, language, description);
				}
				
				WriteMultiLanguageStringValue(sb, language, shortDescription);
			}
		}
		
		private static void WriteMultiLanguageStringValue(System.Text.StringBuilder sb, string language, MultiLangString value)
		{
			string stringInLanguage;
			// A missing translation becomes an empty cell, so the columns stay aligned.
			if (!value.TryGetTranslation(language, out stringInLanguage))
			{
				stringInLanguage = string.Empty;
			}
			sb.Append(DataHelper.ConvertTextToDalvolixFormat(stringInLanguage)).Append('\t');
		}
	}
}
