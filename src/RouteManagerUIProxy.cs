/*
 * Connects the route manager to the pistes menu list. FilteredItems asks the manager for routes
 * matching the grade, loved-it and done-it filters, sorts them by type and name, applies the
 * optional text search, and wraps each route in a proxy for the menu. InitListItem sets up one row
 * and marks it selected when its proxy is the selected one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

public class RouteManagerUIProxy : IManagerUIProxy
{
    private RouteManager manager;
    private List<RouteManagedObject> list;

    public RouteManagerUIProxy(RouteManager _manager)
    {
        manager = _manager;
    }
 
    public void InitListItem(Transform t, IManagedObjectUIProxy managedObject, MenuControllerPistesMenu menu, IManagedObjectUIProxy selected)
    {
        ListItemControllerPistesMenu itemController = t.GetComponent<ListItemControllerPistesMenu>();
        // The row counts as selected only when it is the same proxy instance as selected.
        itemController.InitItem(menu, managedObject, (managedObject == selected));  
    }

    public void SetSelectedItem(RouteManagedObject route)
    {
    }
    public List<ConfigColor> GetConfigColors()
    {
        return CurrentApplicationInfo.GetRouteColors().GetUsedColors().ConvertAll(x => (ConfigColor) x);
    }
    public ConfigColor colorFreerideExtreme { get { return null; } }
    public List<IManagedObjectUIProxy> FilteredItems(List<int> filters, bool onlyLovedIt, bool onlyDoneIt, string subAreaId, string searchTerm)
    {
        // The menu sends grades as integers, and these are cast straight to RouteGrade values.
        List<RouteGrade> routeFilter = filters.ConvertAll(x => (RouteGrade)x);
        List<RouteManagedObject> newPisteList = manager.FilterItemsByGrade(routeFilter, onlyLovedIt, onlyDoneIt);
        newPisteList.Sort(RouteManagedObject.SortByTypeAndName);

        // A null search term skips the text search, so only the grade and flag filters apply.
        if (searchTerm != null)
        {
            newPisteList = RouteManager.SearchList(newPisteList, searchTerm);
        }

        return newPisteList.ConvertAll(x => (IManagedObjectUIProxy)new RouteManagedObjectProxy(x));
    }
}
