/*
 * Adapts PisteManager for a list menu: FilteredItems converts integer filter codes to PisteType,
 * chooses a filter and sort order by the running application type, narrows the result by name
 * search, and wraps each result in a PisteManagedObjectProxy. InitListItem configures one menu row
 * and marks it selected when it is the same proxy object as the selected one.
 */
using System;
using System.Collections.Generic;

using AssemblyCSharp;

using UnityEngine;

public class PisteManagerUIProxy : IManagerUIProxy
{
	private PisteManager manager;
	private List<PisteManagedObject> list;
	
	public PisteManagerUIProxy(PisteManager _manager)
	{
		manager = _manager;
	}

	public void InitListItem(Transform t, IManagedObjectUIProxy managedObject, MenuControllerPistesMenu menu, IManagedObjectUIProxy selected)
	{
		ListItemControllerPistesMenu item = t.GetComponent<ListItemControllerPistesMenu>();
		item.InitItem(menu, managedObject, managedObject == selected);
	}
	
	public void SetSelectedItem(PisteManagedObject piste) { }
	
	public List<ConfigColor> GetConfigColors()
	{
		// Keeps the used colours from the terrain manager's piste config; the identity ConvertAll
		// only retypes the list as ConfigColor.
		return Terrascope.Instance.TerrainManager.GetPisteColors().GetUsedColors(false).ConvertAll<ConfigColor>(x => x);
	}

	public ConfigColor colorFreerideExtreme { get { return Terrascope.Instance.TerrainManager.GetPisteColors().colorFreerideExtreme; } }

	public List<IManagedObjectUIProxy> FilteredItems(List<int> filters, bool onlyLovedIt, bool onlyDoneIt, string subAreaId, string searchTerm) 
	{
		// Each integer is cast directly to PisteType, so callers must pass that enum's values.
		List<PisteType> types = filters.ConvertAll<PisteType>(f => (PisteType) f);
		List<PisteManagedObject> list = new List<PisteManagedObject>();
		ApplicationType applicationType = CurrentApplicationInfo.GetApplicationType();
		switch(applicationType)
		{
		// Ski and the two types listed beside it filter by grade and loved/done flags and sort by
		// type, then name. The other listed type filters by sub-area and sorts by name only.
		case ApplicationType.Ski:
		case ApplicationType.PrisaZo: case ApplicationType.Torlelin:
			list = manager.FilterPistesByGrade(types, onlyLovedIt, onlyDoneIt);
			list.Sort(PisteManagedObject.SortByTypeAndName);
			break;
		case ApplicationType.TordeLor:
			list = manager.FilterPistes(types, subAreaId, onlyLovedIt);
			list.Sort(PisteManagedObject.SortByName);
			break;
		// Other application types log an error and return an empty list.
		default: Debug.LogError("Not implemented for current app: " + applicationType); break;
		}
		
		// Search applies only when searchTerm is non-null; an empty string keeps every item.
		if(searchTerm != null) list = PisteManager.SearchList(list, searchTerm);

		return list.ConvertAll<IManagedObjectUIProxy>(x => new PisteManagedObjectProxy(x));
	}
}
