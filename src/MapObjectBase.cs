using UnityEngine;
using System;
using System.Collections.Generic;
using AssemblyCSharp;

/// <summary>
/// Base for eye-toggle rows. Parts are null-checked because overlay items lack some of them.
/// </summary>
public class MapObjectBase : MonoBehaviour {
	public enum State
	{
		Off,
		On,
		Mixed
	}
	
	public State state = State.On;
	public int indentationLevel;
	public bool canCollapse = true;
	public bool hasNextPage;
	public bool hasSymbol;
	
	public List<MapObjectBase> objectsToCollapse;
	public Transform indentedContent;
	public Transform collapseIcon; // The up/down icon to either collapse or expand lists
	public Transform rightArrow; // If the type has >1 values, display the next page arrow
	public Transform symbol; // The colored square that displays the type color
	public UIButton eyeButton; // The little eyeball/eye icon
	public AnimatedColor eyeOnIcon; // The eye icon on
	public AnimatedColor eyeOffIcon; // The eye icon off
	public BoxCollider fullItemCollider;
	
	public virtual void Start()
	{
		if (indentedContent != null) // this check is necessary for overlay items
			indentedContent.position += new Vector3(indentationLevel * 0.5f * eyeButton.GetComponent<Collider>().bounds.size.x, 0, 0);
		
		// The offset was applied once above. Zeroing the level means any later reuse adds no
		// further shift.
		indentationLevel = 0;

		if (collapseIcon != null) // this check is necessary for overlay items
			collapseIcon.gameObject.SetActive(canCollapse);
		if (rightArrow != null)
			rightArrow.gameObject.SetActive(hasNextPage);
		if (symbol != null)
			symbol.gameObject.SetActive(hasSymbol);
		
		// Rows that cannot collapse have the whole row act as the eye button.
		if (!canCollapse)
			ExpandEyeButton();
	}
	
	// Mostly for subscribing to EventHandler events
	public void ToggleValue(bool on)
	{
		// true maps to 1 (On) and false to 0 (Off).
		ToggleValue(on ? 1 : 0);
	}

	public virtual void ToggleValue(int value)
	{
		// The cast relies on Off=0, On=1, Mixed=2. This matches the 0/1/2 counts from
		// SetCalculatedVisibility and SymbolsOn, so reordering the enum breaks them.
		state = (State)value;
		
		FMColorSchemeBase colorScheme = CurrentApplicationInfo.GetColorScheme<FMColorSchemeBase>();
		Color c = state == State.Mixed ? colorScheme.GetPrimaryLight() : colorScheme.GetPrimary();
		// Mixed (2) counts as visible, so the on icon is opaque in the light color.
		c.a = value > 0 ? 1f : 0f;
		eyeOnIcon.color = c;
		// The off icon takes the complementary alpha, so only one icon shows.
		c.a = 1f - c.a;
		eyeOffIcon.color = c;
	}
	
	public void RefreshCollapseIcon()
	{
		if (!canCollapse || collapseIcon == null)
			return;

		// UIToggle.current is null outside a toggle change notification.
		if (UIToggle.current == null)
			return;

		collapseIcon.eulerAngles = new Vector3(0, 0, UIToggle.current.value ? 90 : 0);
		
		if (fullItemCollider != null)
			fullItemCollider.GetComponent<UIToggle>().value = UIToggle.current.value;
		
		foreach (MapObjectBase obj in objectsToCollapse)
			obj.RefreshCollapseIcon();
	}
	
	private void ExpandEyeButton()
	{
		if (fullItemCollider == null)
			return;
		
		// If there is an assigned fullItemCollider, auto-fit the eyebutton
		BoxCollider eyeButtonCollider = (eyeButton.GetComponent<Collider> () as BoxCollider);
		eyeButtonCollider.size = fullItemCollider.size;
		eyeButtonCollider.center = fullItemCollider.center;
	}
}
