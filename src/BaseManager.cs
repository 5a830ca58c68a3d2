using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AssemblyCSharp;

/// <summary>
/// The structure in this class is created to solve two problems:
/// 1) We need some universal structure to go through all managers
///    in order to save, load, clear, etc, while not knowing the actual type T, which
///    usually differs among different managers
/// 2) Dictionary<ID,T> does not inherit from IEnumerable<T>, so we can not have a generic
///    structure neither with Dictionary<ID,T> nor List<T>
///    
/// It should also be possible to simplify the structure using reflection; then all types
/// of manager objects could be in one IDictionary.
/// </summary>

public abstract class BaseManager<MT, DT, CT> : MonoBehaviour, IMapDataLoader, IManager<MT, DT>
	where MT : IEditableObject, IHasContent<CT>, IShow where CT : class
{
	private List<DT> data;
	
	/// <summary>
	/// Holds only items whose Create returned true, so data count and item count can differ.
	/// </summary>
	private List<MT> items = new List<MT>();
	
	protected BaseManager() { }
	
	public void ReadData(AssetManager assetManager) {
		if (ShouldLoadData) {
			// data stays null when loading is skipped; BuildObjects checks the same flag before
			// reading it.
			data = Loader.Load(assetManager);
		}
	}
	
	public virtual void BuildObjects() {
		if (ShouldLoadData) {
			foreach (DT content in data) {
				Load(content);
			}
		}
	}
	
	public IEnumerable<MT> Items {
		get { return items; }
	}
	
	// Audio managers are an exception from the rest
	// For those managers, it must be able to skip adding a MT item
	// to items list.
	public MT Load(DT content) {
		MT item;
		bool show;
		if (Create(content, out item, out show)) {
			items.Add(item);
			// Visibility comes from Create, so an item may be loaded but hidden.
			item.Show(show);
		}
		// When Create returns false the item is returned but neither tracked nor shown.
		return item;
	}
	
	public void Unload(MT item) {
		if (item != null) {
			// The subclass cleans up before the item leaves the list.
			Destroy(item);
			items.Remove(item);
		}
	}
	
	public void UnloadAll() {
		// Iterates a copy because Unload removes from the list.
		foreach(var item in this.Items.ToArray()) {
			Unload(item);
		}
	}
	
	public virtual void Save(AssetManager assetManager, IEnumerable<MT> items) {
		if (items == null) {
			// Null means save everything.
			items = Items; // all items if nothing specified
		}
		Loader.Save(assetManager, items.ToList());
	}
	
	public void SaveAll(AssetManager assetManager) {
		Save(assetManager, Items);
	}
	
	public void ShowAll(bool show) {
		foreach (var item in items) {
			item.Show(show);
		}
	}
	
	/// <summary>
	/// Subclasses should return an object that is used for loading data
	/// </summary>
	protected abstract BaseDataLoader<MT, DT> Loader {
		get;
	}

	/// <summary>
	/// Creates a new object based on the data either loaded or set by user
	/// </summary>
	/// <param name="content">
	/// Data to create the new object based on
	/// </param>
	/// <returns>
	/// The object
	/// </returns>
	protected abstract bool Create(DT content, out MT item, out bool show);
	
	/// <summary>
	/// The opposite for Create method
	/// </summary>
	/// <param name="item">
	/// Item to be destroyed
	/// </param>
	protected abstract void Destroy(MT item);
	
	/// <summary>
	/// Check if this manager should try to load data
	/// </summary>
	/// <returns>
	/// True if a manager should try to load data, false otherwise
	/// </returns>
	protected abstract bool ShouldLoadData {
		get;
	}

	/// <summary>
	/// Flag indicating if the manager needs height map data to be loaded before construction
	/// </summary>
	public abstract bool NeedsHeightmapData { get; }
}
