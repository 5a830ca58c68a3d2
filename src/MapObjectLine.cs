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
	
	/// <summary>
	/// On turns everything off, Off and Mixed turn everything on: this row's lines, or for a group
	/// row (LineType.Other) the lines of its sub-rows.
	/// </summary>
	public void OnClick()
	{
		bool on = state != State.On;
		if (lineType == MenuControllerMapObjects.LineType.Other)
		{
			foreach (MapObjectLine obj in objectsToUpdate)
				MenuControllerMapObjects.SetLineVisible(obj.lineType, obj.useSpecificType, obj.specificType, on);
		}
		else
		{
			MenuControllerMapObjects.SetLineVisible(lineType, useSpecificType, specificType, on);
		}
		UpdateObjectVisibility(this);
		UpdateVisibility();
	}
	
	public void UpdateVisibility()
	{
		foreach (MapObjectLine obj in objectsToUpdate)
			UpdateObjectVisibility(obj);
	}
	
	// This gets called when the actual parent/main list is changed
	public static void UpdateObjectVisibility(MapObjectLine obj)
	{
		int value = MenuControllerMapObjects.GetLineVisibility(obj.lineType, obj.useSpecificType, obj.specificType);
		// A group row takes the state of its sub-rows: all on, all off, or mixed.
		if (value < 0)
		{
			var subValues = new List<int>();
			foreach (MapObjectLine sub in obj.objectsToUpdate)
				subValues.Add(MenuControllerMapObjects.GetLineVisibility(sub.lineType, sub.useSpecificType, sub.specificType));
			value = MenuControllerMapObjects.GetGroupVisibility(subValues);
		}
		obj.ToggleValue(value);
	}
}
