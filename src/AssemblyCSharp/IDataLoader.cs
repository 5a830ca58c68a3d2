namespace AssemblyCSharp
{
	/// <summary>
	/// Data loader interface
	/// </summary>
    public interface IDataLoader
    {
		/// <summary>
		/// Loads the data.  
		/// Returns object, so callers must cast it to the loader's concrete data type.
			/// </summary>
        /// <returns>The data as a list of content objects</returns>
        /// <param name="assetManager">Asset manager for locating folder etc</param>
        object LoadAll(AssetManager assetManager);
 
		/// <summary>
		/// Saves the data.
		/// </summary>
		/// <param name="assetManager">Asset manager for saving data</param>
		/// <param name="data">The data to save</param>
        void SaveAll(AssetManager assetManager, object data);
    }
}
