/*
 * Reads map data via AssetManager, builds objects, reports whether heightmap data is needed.
 */
namespace AssemblyCSharp
{
	public interface IMapDataLoader
	{
		void ReadData(AssetManager assetManager);
		bool NeedsHeightmapData { get; }
		void BuildObjects();
	}
}
