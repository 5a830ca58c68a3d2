using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
	/// <summary>
	/// A data loader for loading and saving lift data from files.
	/// </summary>
	public class LiftDataLoaderBinaryMultipleFiles : IDataLoader
	{
		// Whether local xml content should be loaded. This should only be true when converting the app data.
		bool loadContentFromXml = false;

		const string folder = "Lifts";

		public LiftDataLoaderBinaryMultipleFiles ()
		{
		}

		/// <summary>
		/// Loads data from all files of type of relevant type (lift).
		/// </summary>
		/// <returns>The data of type Lift.</returns>
		public object LoadAll (AssetManager assetManager)
		{ 
			// One entry per file in the lifts folder, in the order the files are returned; an
			// empty folder gives an empty list.
			List<LiftData> liftData = new List<LiftData>();

			// Now load the new serialized files
			string pathToLifts = assetManager.GetSelectedAreaMapObjectsPath() + "/" + folder;
			string[] files = AssetManager.GetFiles(pathToLifts, LogLevel.Warning);
			foreach (string file in files)
			{
				// The content is paired with the geometry by the file name without extension, so
				// both must be saved under the same name.
				liftData.Add(LoadFromFile(assetManager, folder, file));
			}

			return liftData;
		}

		/// <summary>
		/// Saves lift data to files.
		/// </summary>
		public void SaveAll(AssetManager assetManager, object data)
		{
			// First delete all lifts in the folder.
			PisteDataLoaderBinaryMultipleFiles.DeleteAll(assetManager, folder, false);

			// The caller must pass List<LiftManagedObject>; any other type throws on this cast.
			List<LiftManagedObject> liftManagedObjects = (List<LiftManagedObject>)data;
			foreach (LiftManagedObject lmo in liftManagedObjects) 
			{
				// Make a fresh filename
				lmo.Content.Filename = PathFormatting.FormatContentFilename(lmo.Content.Filename);
				
				// Persist the data as binary...
				PersistBinaryLiftData(assetManager, lmo);

				// ..and if storing a local package, also as xml
				if (assetManager.IsLocalData()) {
					PersistXmlLiftData(assetManager, lmo);
				}
				
				// Finally persist the content.
				PersistLiftContent(assetManager, lmo);
			}
		}

		#region Internal

		LiftData LoadFromFile(AssetManager assetManager, string folder, string filePath)
		{
			LiftData data = new LiftData();
			
			// Load from the asset bundle
			ModelLineData modelLineData = AssetManager.LoadBinarySerializedAsset<ModelLineData>(filePath, LogLevel.Error);

			string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
			LiftContent content = null;
			// Xml content is read only for local data and only while loadContentFromXml is
			// switched on; otherwise the packaged content asset is used.
			if (assetManager.IsLocalData() && loadContentFromXml) {
				content = assetManager.LoadXmlContentAsset<LiftContent>(folder, fileName, LogLevel.Error);
			}
			else {
				content = assetManager.LoadContentAsset<LiftContent>(folder, fileName, LogLevel.Error);
			}

			data.ModelLineData = modelLineData;
			data.Content = content;
			
			return data;
		}

		/// <summary>
		/// Stores two lines: the lift line from the constructor, then the digitised line appended
		/// after it.
		/// </summary>
		void PersistBinaryLiftData(AssetManager assetManager, LiftManagedObject lmo)
		{
			// The binary data is always for a list of lines ;(
			ModelLineData modelLineData = new ModelLineData(lmo.Line);
			modelLineData.Lines.Add(lmo.DigitisedLine);

			assetManager.SaveMapObjectBinary<ModelLineData>(modelLineData, folder, lmo.Content.Filename);
		}

		void PersistXmlLiftData(AssetManager assetManager, LiftManagedObject lmo)
		{
			// The WorldLineData data is for a list of ModelLineData's ;(
			ModelLineData modelLineData = new ModelLineData(lmo.Line);
			modelLineData.Lines.Add(lmo.DigitisedLine);
			WorldLineData worldLineData = modelLineData.GetWorldLineData();

			// The name was already formatted in SaveAll; the xml must land under the same name as
			// the binary for the pair to match.
			lmo.Content.Filename = PathFormatting.FormatContentFilename(lmo.Content.Filename);
			assetManager.SaveMapObjectXml<WorldLineData>(worldLineData, folder, lmo.Content.Filename);
		}

		void PersistLiftContent(AssetManager assetManager, LiftManagedObject lmo)
		{
			assetManager.SaveContent<LiftContent>(lmo.Content, folder, lmo.Content.Filename, true);
		}

		#endregion
	}
}
