using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

/// <summary>
/// Row for one path type. Its symbol is tinted with the skin's color for specificType.
/// </summary>
public class MapObjectLine : MapObjectBase {
		
	public PathType specificType;
	public bool useSpecificType = true;
	public MenuControllerMapObjects.LineType lineType = MenuControllerMapObjects.LineType.Other;
	
	public List<MapObjectLine> objectsToUpdate;
	
	/// <summary>
	/// This hides the base Start rather than overriding it. The base must run first so indentation
	/// and part visibility are set before tinting.
	/// </summary>
	public new void Start()
	{
		base.Start();
		
		// symbol must be assigned whenever useSpecificType is true.
		if (useSpecificType)
			symbol.GetComponent<UISprite>().color = CurrentApplicationInfo.GetAppSkin().GetPathColor(specificType);
	}
	
	public void OnEnable()
	{
		UpdateObjectVisibility(this);
		UpdateVisibility();
	}
	
	public void OnClick()
	{
		Debug.LogError("NOT IMPLEMENTED");
	}
	
	public void UpdateVisibility()
	{
		foreach (MapObjectLine obj in objectsToUpdate)
			UpdateObjectVisibility(obj);
	}
	
	// This gets called when the actual parent/main list is changed
	public static void UpdateObjectVisibility(MapObjectLine obj)
	{
		Debug.LogError("NOT IMPLEMENTED");
	}
}
