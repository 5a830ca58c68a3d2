using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
	/// <summary>
	/// Stores each piste or off-piste line as its own set of files, in a folder chosen by the
	/// freeride flag.
	/// </summary>
	public class PisteDataLoaderBinaryMultipleFiles : IDataLoader
	{
		// Whether local xml content should be loaded. This should only be true when converting the app data.
		bool loadContentFromXml = false;

		// Filled in constructor
		bool isFreeride;
		
		public PisteDataLoaderBinaryMultipleFiles(bool IsFreerideLines)
		{
			isFreeride = IsFreerideLines;
		}

		/// <summary>
		/// Loads data from all files of type of relevant type (piste).
		/// </summary>
		/// <returns>The data of type Piste.</returns>
		public object LoadAll (AssetManager assetManager)
		{ 
			List<PisteData> pisteData = new List<PisteData>();

			// Load the new serialized files
			string pathToPistes = assetManager.GetSelectedAreaMapObjectsPath() + "/" + GetFolderName();
			string[] files = AssetManager.GetFiles(pathToPistes, LogLevel.Warning);
			foreach (string file in files)
			{
				// Content is paired with the geometry by file name without extension.
				pisteData.Add(LoadFromFile(assetManager, GetFolderName(), file));
			}
			
			return pisteData;
		}

		/// <summary>
		/// Saves piste data to files.
		/// </summary>
		public void SaveAll(AssetManager assetManager, object data)
		{	
			string folderName = GetFolderName();

			// First delete all pistes in the folder.
			DeleteAll(assetManager, folderName);

			List<PisteManagedObject> pisteManagedObjects = (List<PisteManagedObject>)data;
			foreach (PisteManagedObject pmo in pisteManagedObjects) 
			{
				// Make a fresh filename
				pmo.Content.Filename = PathFormatting.FormatContentFilename(pmo.Content.Filename);
				
				// Persist the data as binary...
				PersistBinaryPisteData(assetManager, pmo, folderName);

				// ..and if storing a local package, also as xml
				if (assetManager.IsLocalData()) {
					PersistXmlPisteData(assetManager, pmo, folderName);
				}
				
				// Finally persist the content.
				PersistPisteContent(assetManager, pmo, folderName);
			}
		}

		/// <summary>
		/// Clears the folder under map objects and content, and under the OSM zip paths only when
		/// deleteOSM is set.
		/// </summary>
		public static void DeleteAll(AssetManager assetManager, string folder, bool deleteOSM = false)
		{
			DeleteAll(assetManager.IsLocalData(),
			          assetManager.GetSelectedAreaSourceMapObjectsPath() + "/" + folder,
			          assetManager.GetSelectedAreaLocalMapObjectsPath() + "/" + folder,
			          assetManager.GetSelectedAreaMapObjectsPath(false) + "/" + folder,
			          assetManager.GetSelectedAreaSourceXmlMapObjectsPath() + "/" + folder);
			
			// Delete any associated content:
			DeleteAll(assetManager.IsLocalData(),
			          assetManager.GetSelectedAreaSourceContentPath() + "/" + folder,
			          assetManager.GetSelectedAreaLocalContentPath() + "/" + folder,
			          assetManager.GetSelectedAreaContentPath(false) + "/" + folder,
			          assetManager.GetSelectedAreaSourceXmlContentPath() + "/" + folder);
			
			// Delete any associated osm:
			if (deleteOSM) {
				DeleteAll(assetManager.IsLocalData(),
				          assetManager.GetSelectedAreaSourceZipPath(BigMapResources.ZipType.OSM) + "/" + folder,
				          assetManager.GetSelectedAreaLocalZipPath(BigMapResources.ZipType.OSM) + "/" + folder,
				          assetManager.GetSelectedAreaZipPath(BigMapResources.ZipType.OSM, false) + "/" + folder,
				          null);
			}
		}

		/// <summary>
		/// The source, package and xml folders are cleared only for local data; the runtime
		/// persistent folder always is. A null xmlFolder is skipped.
		/// </summary>
		static void DeleteAll(bool isLocalData, string sourceFolder, string packagesFolder, string persistenDataFolder, string xmlFolder)
		{
			if (isLocalData)
			{
				// Database data source.
				DeleteAllFromPath(sourceFolder);

				// Package store data folder.
				DeleteAllFromPath(packagesFolder);

				if (xmlFolder != null) {
					DeleteAllFromPath(xmlFolder);
				}
			}
			
			// Runtime persisten data folder.
			DeleteAllFromPath(persistenDataFolder);
		}

		/// <summary>
		/// Deletes files recursively but leaves the directories themselves, empty, in place.
		/// </summary>
		static void DeleteAllFromPath(string path)
		{
			// A missing folder counts as already empty.
			if (!System.IO.Directory.Exists(path))
			{
				return;
			}
			
			// Delete all files
			string[] files = System.IO.Directory.GetFiles(path);
			foreach(var filepath in files)
			{
				System.IO.File.Delete(filepath);
			}
			
			// Delete all sub-folders
			string[] directories = System.IO.Directory.GetDirectories(path);
			foreach(var dir in directories)
			{
				DeleteAllFromPath(dir);
			}
		}

		#region Internal

		PisteData LoadFromFile(AssetManager assetManager, string folder, string filePath)
		{
			PisteData data = new PisteData();

			// Load from the asset bundle
			ModelLineData modelLineData = AssetManager.LoadBinarySerializedAsset<ModelLineData>(filePath, LogLevel.Error);

			string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
			PisteContent content = null;
			// Xml content is read only for local data and only while loadContentFromXml is
			// switched on.
			if (assetManager.IsLocalData() && loadContentFromXml) {
				content = assetManager.LoadXmlContentAsset<PisteContent>(folder, fileName, LogLevel.Error);
			}
			else {
				content = assetManager.LoadContentAsset<PisteContent>(folder, fileName, LogLevel.Error);
			}

			data.ModelLineData = modelLineData;
			data.Content = content;

			return data;
		}
		
		void PersistBinaryPisteData(AssetManager assetManager, PisteManagedObject pmo, string folderName)
		{
			ModelLineData modelLineData = pmo.GetModelLineData(true);
			assetManager.SaveMapObjectBinary<ModelLineData>(modelLineData, folderName, pmo.Content.Filename);
		}
		
		void PersistXmlPisteData(AssetManager assetManager, PisteManagedObject pmo, string folderName)
		{
			WorldLineData worldLineData = pmo.GetWorldLineData();
			assetManager.SaveMapObjectXml<WorldLineData>(worldLineData, folderName, pmo.Content.Filename);
		}
		
		void PersistPisteContent(AssetManager assetManager, PisteManagedObject pmo, string folderName)
		{
			assetManager.SaveContent<PisteContent>(pmo.Content, folderName, pmo.Content.Filename, true);
		}

		string GetFolderName()
		{
			// Folder names are on disk; renaming one orphans existing saved data.
			return isFreeride ? "Off-Piste Lines" : "Pistes";
		}

		#endregion
	}
}
