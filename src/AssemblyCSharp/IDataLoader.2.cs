namespace AssemblyCSharp
{
    public interface IDataLoader
    {
        /// <summary>
        /// Returns object, so callers must cast it to the loader's concrete data type.
        /// </summary>
        object LoadAll(AssetManager assetManager);
        void SaveAll(AssetManager assetManager, object data);
    }
}
