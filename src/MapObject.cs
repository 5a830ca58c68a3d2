using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

/// <summary>
/// Row with an eye toggle for one path type. Its state sets how the on and off eye icons are
/// tinted.
/// </summary>
public class MapObject : MonoBehaviour
{
	public enum State
	{
		On,
		Mixed,
		Off
	}
	
	public State state;
	
	public PathType type;
	public bool useSpecificType = true;
	public MenuControllerMapObjects.LineType lineType = MenuControllerMapObjects.LineType.Other;
	public int indentationLevel;
	public bool canCollapse = true;
	public bool hasNextPage;
	public bool hasSymbol;
	
	public List<MapObject> objectsToUpdate;
	public List<MapObject> collapseToUpdate;
	public Transform indentedContent;
	public Transform rightArrow; // If the type has >1 values, display the next page arrow
	public Transform collapseIcon; // The up/down icon to either collapse or expand lists
	public Transform symbol; // The colored square that displays the type color
	public UIToggle eyeSwitch; // The little eyeball/eye icon
	public AnimatedColor eyeIconOn; // The eye icon on
    public AnimatedColor eyeIconOff; // The eye icon off
	public BoxCollider fullItemCollider;
	
	private void Start() 
	{
		// Shifts the content right by half the eye collider's width per level. For example, level
		// 2 with a 0.4-wide collider moves it 0.4 units.
		indentedContent.position += new Vector3(indentationLevel * 0.5f * eyeSwitch.GetComponent<Collider>().bounds.size.x, 0, 0);
		rightArrow.gameObject.SetActive(hasNextPage);
		collapseIcon.gameObject.SetActive(canCollapse);
		symbol.gameObject.SetActive(hasSymbol);
		
		if (useSpecificType)
			symbol.GetComponent<UISprite>().color = CurrentApplicationInfo.GetAppSkin().GetPathColor(type);
		
		// If there is an assigned fullItemCollider, auto-fit the eyebutton
		if (useSpecificType && fullItemCollider != null)
		{
			BoxCollider c = (eyeSwitch.GetComponent<Collider> () as BoxCollider);
			c.size = fullItemCollider.size;
			c.center = fullItemCollider.center;
		}

	}
	
	private void OnEnable()
	{
		// This item is evaluated before the items it updates.
		UpdatePathVisibility(this);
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
			foreach (MapObject obj in objectsToUpdate)
				MenuControllerMapObjects.SetLineVisible(obj.lineType, obj.useSpecificType, obj.type, on);
		}
		else
		{
			MenuControllerMapObjects.SetLineVisible(lineType, useSpecificType, type, on);
		}
		UpdatePathVisibility(this);
		UpdateVisibility();
	}
	
	public void UpdateVisibility()
	{
		foreach (MapObject obj in objectsToUpdate)
			UpdatePathVisibility(obj);
	}
	
	// This gets called when the actual parent/main list is changed
	public static void UpdatePathVisibility(MapObject obj)
	{
		int value = MenuControllerMapObjects.GetLineVisibility(obj.lineType, obj.useSpecificType, obj.type);
		// A group row takes the state of its sub-rows: all on, all off, or mixed.
		if (value < 0)
		{
			var subValues = new List<int>();
			foreach (MapObject sub in obj.objectsToUpdate)
				subValues.Add(MenuControllerMapObjects.GetLineVisibility(sub.lineType, sub.useSpecificType, sub.type));
			value = MenuControllerMapObjects.GetGroupVisibility(subValues);
		}
		obj.ToggleValue(value);
	}
	
	public void RefreshCollapseIcon()
	{
		if (collapseIcon == null || !canCollapse)
			return;
	
		// Reads UIToggle.current, so this must run inside a toggle change notification. The nested
		// items below reuse that same toggle value.
		collapseIcon.eulerAngles = new Vector3(0, 0, UIToggle.current.value ? 90 : 0);
		
		if (fullItemCollider != null)
			fullItemCollider.GetComponent<UIToggle>().value = UIToggle.current.value;
		
		foreach (MapObject obj in collapseToUpdate)
			obj.RefreshCollapseIcon();
	}

	private void ToggleValue(int value)
	{
		// The int is mapped explicitly, not cast, so this enum's order does not matter: 1 is On, 0
		// is Off, and anything else is Mixed.
		state = value == 1 ? State.On : value == 0 ? State.Off : State.Mixed;
		
		// A value of 2 gives Mixed with the on icon fully shown in the light color. A negative
		// value is also Mixed, but shows the off icon.
		float alpha = value > 0 ? 1f : 0f;
		FMColorSchemeBase colorScheme = CurrentApplicationInfo.GetColorScheme<FMColorSchemeBase>();
		Color c = state == State.Mixed ? colorScheme.GetPrimaryLight() : colorScheme.GetPrimary();
		eyeIconOn.color = SetColorA(c, alpha);
		eyeIconOff.color = SetColorA(c, 1f-alpha);
	}
	
	private Color SetColorA(Color color, float alpha)
	{
		return new Color(color.r, color.g, color.b, alpha);
	}
	
}
