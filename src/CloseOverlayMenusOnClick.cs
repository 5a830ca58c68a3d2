/*
 * Closes the open overlay menu, hides the freeride menu if present, then deactivates its own game
 * object; OnClick and OnMouseDown both lead here.
 */
using UnityEngine;
using AssemblyCSharp;

public class CloseOverlayMenusOnClick : MonoBehaviour {
	protected static CloseOverlayMenusOnClick _instance;

	public static CloseOverlayMenusOnClick instance
	{
		get {
			// The lookup repeats on every access until an instance is found, since a miss leaves
			// the field null.
			if (_instance == null) {
                _instance = FindObjectOfType(typeof(CloseOverlayMenusOnClick)) as CloseOverlayMenusOnClick;
				
				if (_instance == null) {
					Debug.Log( "Warning: there should always be an instance of CloseOverlayMenusOnClick in the scene." );
				}
			}
			
			return _instance;
		}
	}

    public void OnClick()
    {
        Debug.Log("OnClick()");
        CloseOpenMenuAndSelf();
    }

    void OnMouseDown()
    {
        Debug.Log("OnMouseDown()");
        CloseOpenMenuAndSelf();
    }

    public void CloseOpenMenuAndSelf()
    {
		UIMainController.instance.CloseOpenMenu(false);
        if ( MenuControllerFreerideMenu.instance  )
        {
            MenuControllerFreerideMenu.instance.Hide();
        }
        gameObject.SetActive(false);
    }
}
