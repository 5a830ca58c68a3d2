using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Lives for the whole run. Holds the area being viewed, which scene is up, every menu that
/// registered itself, and the one page that is open now; menus open, close and go back through it.
/// </summary>
public class UIMainController : MonoBehaviour
{
	/// <summary>
	/// The area picked in the download scenes; the map scenes load this one.
	/// </summary>
	[HideInInspector]
	public FPArea chosenArea;

	/// <summary>
	/// Set when the user leaves the map, so the download scenes know they were reached from it.
	/// </summary>
	[HideInInspector]
	public bool comingFromMap;

	public SceneType scene = SceneType.None;

	/// <summary>
	/// Every menu adds itself here in its Start; destroyed ones are dropped by
	/// RemoveUnusedControllers.
	/// </summary>
	[HideInInspector]
	public List<MenuController> AllMenuControllers = new List<MenuController>();

	/// <summary>
	/// Default length for AbbreviateTextAsNeeded.
	/// </summary>
	public const int kDefaultMaxTextLength = 20;

	/// <summary>
	/// A swipe must cover this part of the screen width (or height) and end within swipeMaxTime.
	/// </summary>
	public float swipeMinScreenFraction = 0.15f;
	public float swipeMaxTime = 0.6f;
	/// <summary>
	/// A swipe that opens a menu must start this close to the left edge (part of the screen width).
	/// </summary>
	public float swipeInEdgeFraction = 0.1f;

	protected static UIMainController _instance;

	private MenuController currentPage;

	// Swipe tracking, updated once a frame.
	private bool swipeTracking;
	private Vector2 swipeStartPosition;
	private float swipeStartTime;
	private Vector2 swipeDelta;
	private int swipeEndFrame = -1;
	private bool swipeUsed;

	private int lastTrackedFrame = -1;

	// Whether the press being held (or just ended) began over the overlay UI.
	private bool pressStartedOnOverlayUI;

	/// <summary>
	/// Found in the scene on first access; logs and stays null when there is none.
	/// </summary>
	public static UIMainController instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(UIMainController)) as UIMainController;
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of UIMainController in the scene.");
				}
			}
			return _instance;
		}
	}

	void Awake()
	{
		// A duplicate stays inert; the first one keeps the state.
		if (_instance != null && _instance != this)
		{
			Debug.LogWarning("A second UIMainController is disabled");
			enabled = false;
			return;
		}
		_instance = this;

		// The shared AssetManager exists from app start: the download and map scenes point it at an area.
		if (!AssetManager.HasInstance())
		{
			AssetManager.Init(false);
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	void Update()
	{
		TrackPressOncePerFrame();
	}

	public bool IsInMapScene()
	{
		return scene == SceneType.Map;
	}

	public bool IsInDownloadDataScene()
	{
		return scene == SceneType.DownloadData;
	}

	/// <summary>
	/// Gives touches that hit no widget back to the map.
	/// </summary>
	public void enableMapInput()
	{
		if (Terrascope.Instance != null)
		{
			UICamera.fallThrough = Terrascope.Instance.gameObject;
		}
	}

	/// <summary>
	/// Closes the open page and brings the given menu in; the page that was open becomes its
	/// previous menu.
	/// </summary>
	public void SwitchToMenu(MenuController menu)
	{
		if (menu == null)
		{
			Debug.LogWarning("SwitchToMenu: no menu");
			return;
		}

		if (currentPage != null && currentPage != menu)
		{
			if (currentPage.IsShowing())
			{
				menu.menuControllerPreviousMenu = currentPage;
			}
			CloseOpenMenu(false);
		}

		currentPage = menu;
		if (!menu.IsShowing())
		{
			menu.ScrollInFromLeft(true);
		}
	}

	public void SetCurrentPage(MenuController page)
	{
		currentPage = page;
	}

	/// <summary>
	/// Closes the page that is open now: the map UI closes the menus it owns, any other page
	/// slides out (or hides at once when instant).
	/// </summary>
	public void CloseOpenMenu(bool instant = false)
	{
		MenuController page = currentPage;
		currentPage = null;

		if (page == null)
		{
			return;
		}

		if (IsInMapScene() && FMMapUIController.instance != null && FMMapUIController.instance.CloseMenu(page, instant))
		{
			return;
		}

		if (!page.IsShowing())
		{
			return;
		}

		if (instant)
		{
			page.Hide();
		}
		else
		{
			page.ScrollOutToLeft(false);
		}
	}

	public bool IsAnyMenuShowing()
	{
		foreach (MenuController menu in AllMenuControllers)
		{
			if (menu != null && menu.IsShowing())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Slides the current menu out to the right and the previous one in from the left; with no
	/// previous menu the current one just closes.
	/// </summary>
	public void GoBackToPreviousMenu(MenuController current, MenuController previous)
	{
		if (previous == null)
		{
			if (current == currentPage)
			{
				CloseOpenMenu(false);
			}
			else if (current != null)
			{
				current.ScrollOutToLeft(false);
			}
			return;
		}

		if (current != null)
		{
			current.ScrollOutToRight();
		}
		previous.ScrollInFromLeft(true);
		currentPage = previous;
	}

	/// <summary>
	/// Called every frame by a menu that can be swiped: a quick swipe that ended this frame closes a
	/// showing menu in the directions it allows, or opens a hidden one when it starts at the left
	/// edge. One swipe moves one menu.
	/// </summary>
	public void CheckMenuSwipe(MenuController menu)
	{
		TrackPressOncePerFrame();
		if (menu == null || swipeUsed || swipeEndFrame != Time.frameCount)
		{
			return;
		}

		float minX = Screen.width * swipeMinScreenFraction;
		float minY = Screen.height * swipeMinScreenFraction;
		bool horizontal = Mathf.Abs(swipeDelta.x) >= Mathf.Abs(swipeDelta.y);

		if (menu.IsShowing())
		{
			if (menu.swipeOutToLeft && horizontal && swipeDelta.x < -minX)
			{
				swipeUsed = true;
				if (currentPage == menu)
				{
					currentPage = null;
				}
				menu.ScrollOutToLeft(false);
			}
			else if (menu.swipeOutToTop && !horizontal && swipeDelta.y > minY)
			{
				swipeUsed = true;
				if (currentPage == menu)
				{
					currentPage = null;
				}
				menu.ScrollOutToTop(false);
			}
			else if (menu.swipeOutToBottom && !horizontal && swipeDelta.y < -minY)
			{
				swipeUsed = true;
				if (currentPage == menu)
				{
					currentPage = null;
				}
				menu.ScrollOutToBottom(false);
			}
		}
		else if (menu.swipeInFromLeft && horizontal && swipeDelta.x > minX &&
			swipeStartPosition.x <= Screen.width * swipeInEdgeFraction)
		{
			swipeUsed = true;
			SwitchToMenu(menu);
		}
	}

	/// <summary>
	/// The screen width in UI pixels: how far a panel moves to leave the screen sideways.
	/// </summary>
	public float GetScreenBoundsTRConvertedInPixels()
	{
		return GetScreenSizeInUIPixels().x;
	}

	public Vector2 GetScreenSizeInUIPixels()
	{
		float ratio = UIPixelsPerScreenPixel();
		return new Vector2(Screen.width * ratio, Screen.height * ratio);
	}

	/// <summary>
	/// True when the current (or last) press began on a widget of the overlay UI rather than on
	/// the map, so map objects ignore it.
	/// </summary>
	public bool WasPressStartedOnOverlayUI()
	{
		TrackPressOncePerFrame();
		return pressStartedOnOverlayUI;
	}

	/// <summary>
	/// Drops menus destroyed with their scenes.
	/// </summary>
	public void RemoveUnusedControllers()
	{
		AllMenuControllers.RemoveAll(menu => menu == null);
		// A destroyed page compares equal to null; drop the reference itself too.
		if (currentPage == null)
		{
			currentPage = null;
		}
	}

	/// <summary>
	/// Shows the no-connection popup; the message is added below the standard text when given.
	/// </summary>
	public void ShowNoInternetConnectionMessage(string message)
	{
		string text = LocalizationUtils.ErrorMessageText(FPErrorType.NoInternetConnection);
		if (!string.IsNullOrEmpty(message))
		{
			text = string.IsNullOrEmpty(text) ? message : text + "\n" + message;
		}
		if (MenuControllerCenterPopup.instance != null)
		{
			MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.ErrorMessageNoInternetTitle, text);
		}
	}

	/// <summary>
	/// Cuts text longer than maxLength to maxLength characters and adds "..."; a negative
	/// maxLength keeps the text whole.
	/// </summary>
	public static string AbbreviateTextAsNeeded(string text, int maxLength = kDefaultMaxTextLength)
	{
		if (text == null || maxLength < 0 || text.Length <= maxLength)
		{
			return text;
		}
		return text.Substring(0, maxLength).TrimEnd() + "...";
	}

	private static float UIPixelsPerScreenPixel()
	{
		DisplaySize displaySize = DisplaySize.instance;
		if (displaySize != null && displaySize.ratio > 0)
		{
			return displaySize.ratio;
		}
		return 1f;
	}

	/// <summary>
	/// Menus may ask before this object's Update runs; the press is read once a frame, whoever
	/// asks first.
	/// </summary>
	private void TrackPressOncePerFrame()
	{
		if (lastTrackedFrame == Time.frameCount)
		{
			return;
		}
		lastTrackedFrame = Time.frameCount;
		TrackPress();
	}

	/// <summary>
	/// Follows one finger (or the mouse): where and when a press began, whether it began over a
	/// widget, and the movement when it ended.
	/// </summary>
	private void TrackPress()
	{
		bool began = false;
		bool ended = false;
		Vector2 position = Vector2.zero;

		if (Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch(0);
			position = touch.position;
			began = touch.phase == TouchPhase.Began;
			ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
			if (Input.touchCount > 1)
			{
				// Pinches and rotations are no swipes.
				swipeTracking = false;
			}
		}
		else
		{
			position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			began = Input.GetMouseButtonDown(0);
			ended = Input.GetMouseButtonUp(0);
		}

		if (began)
		{
			swipeTracking = true;
			swipeStartPosition = position;
			swipeStartTime = Time.realtimeSinceStartup;
			swipeUsed = false;
			GameObject hovered = UICamera.hoveredObject;
			pressStartedOnOverlayUI = hovered != null && hovered != UICamera.fallThrough;
		}

		if (ended && swipeTracking)
		{
			swipeTracking = false;
			if (Time.realtimeSinceStartup - swipeStartTime <= swipeMaxTime)
			{
				swipeDelta = position - swipeStartPosition;
				swipeEndFrame = Time.frameCount;
			}
		}
	}
}
