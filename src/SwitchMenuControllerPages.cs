/*
 * Toggle callback that swaps two menu pages when the toggle turns on, sliding the next page in
 * from the right on a portrait phone and from the left otherwise.
 */
using UnityEngine;
using AssemblyCSharp;


public class SwitchMenuControllerPages : MonoBehaviour {


	public MenuController currentPage;
	public MenuController nextPage;

	public void SwitchPages () {
		
		if (!UIToggle.current.value)
			return;
		
		if (DisplayManager.instance.Device == DisplayManager.DeviceType.Phone && Screen.height > Screen.width)
		{
			nextPage.ScrollInFromRight();
			currentPage.ScrollOutToLeft(true);
		}
		else
		{
			nextPage.ScrollInFromLeft(true);
			currentPage.ScrollOutToLeft(true);
		}
		nextPage.menuControllerPreviousMenu = currentPage;
	}
}
