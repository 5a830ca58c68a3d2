/*
 * Closes the menu when a drag moves the pointer down from the position saved at drag start.
 */
using UnityEngine;

/// <summary>
/// Handles pulling map out and inside
/// </summary>
public class CloseMenuButton : MonoBehaviour 
{
	#region Private Fields

    Vector3 mousePos = Vector3.zero;

	#endregion
	
	#region Input Event Handlers
	
	void OnDragStart()
	{
        mousePos = Input.mousePosition;
	}

    void OnDrag(Vector2 delta)
	{
        // Screen y grows upward, so this means more than 30 pixels lower.
        if (mousePos.y - Input.mousePosition.y > 30)
            PageSwitcher.instance.CloseMenu();
	}
	
	#endregion
}
