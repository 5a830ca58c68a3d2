/*
 * Backs a list menu of managed objects: sets up a list row, supplies config colors, and filters
 * items by numeric filters, loved or done flags, subarea and search text.
 */
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

public interface IManagerUIProxy
{
    void InitListItem(Transform t, IManagedObjectUIProxy managedObject, MenuControllerPistesMenu menu, IManagedObjectUIProxy selected);
    List<ConfigColor> GetConfigColors();
    
    ConfigColor colorFreerideExtreme { get; }
    List<IManagedObjectUIProxy> FilteredItems(List<int> filters, bool onlyLovedIt, bool onlyDoneIt, string subAreaId, string searchTerm);
}
