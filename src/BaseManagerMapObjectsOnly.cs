using AssemblyCSharp;

/// <summary>
/// Utility class that can be used by managers with data only saved in MapObjects module (pictures, videos and waypoints)
/// </summary>

public abstract class BaseManagerMapObjectsOnly<MT, CT> : BaseManager<MT, CT, CT>
	where MT : IEditableObject, IHasContent<CT>, IShow where CT : class
{
	protected BaseManagerMapObjectsOnly() {}
	
	/// <summary>
	/// Unloading only hides these objects and drops them from the list; the objects themselves
	/// remain.
	/// </summary>
	protected override void Destroy(MT item) {
		// We shouldn't destroy this type of data, only set hidden
		item.Show(false);
	}
	
	/// <summary>
	/// Every item is kept and shown.
	/// </summary>
	protected override bool Create(CT content, out MT item, out bool show) {
		item = Create(content);
		show = true;
		return true;
	}
	
	/// <summary>
	/// Make sure not to load height map before loading these types
	/// </summary>
	public override bool NeedsHeightmapData {
		get { return false; }
	}
	
	protected abstract MT Create(CT content);
}
