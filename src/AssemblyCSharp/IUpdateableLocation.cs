/*
 * Exposes a world location and accepts updates to it.
 */
namespace AssemblyCSharp
{
	public interface IUpdateableLocation
    {
        WorldLocation Location { get; }
        void UpdateLocation(WorldLocation location);
    }
}
