/*
 * Flips showingMenu on every click that NGUI sends to OnClick.
 */
using UnityEngine;

public class ToolbarClickHandler : MonoBehaviour 
{
	bool showingMenu;
	private void OnClick() 
	{
		showingMenu = !showingMenu;

		if(showingMenu)
		{
		}
	}
}
