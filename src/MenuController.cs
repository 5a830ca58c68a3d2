/*
 * Drives one menu panel's showing, hiding and animated slide and fade in or out. Show and Hide
 * toggle the panel object and the isShowing flag. Each Scroll method cancels the tweens running on
 * this object, then starts two LeanTween value tweens: one feeds the anchor pixel offset through
 * OnPanelXScrollInOutUpdate or OnPanelYScrollInOutUpdate, and the other feeds panel alpha. When
 * the position tween completes it calls OnScrolledIn, which re-enables and refreshes the scroll
 * view, or OnScrolledOut, which hides the panel. hasToBeResetToBasePos is set by Show and Hide, so
 * the next left, top or bottom scroll-in first jumps off screen before tweening back to offset 0.
 * Update asks the main controller to check swipes only for menus configured for them.
 */
using UnityEngine;

public class MenuController : MenuControllerBase
{
	public bool
		usePageSwitcher;

	public UIScrollView
		myScrollView;

	public UIAnchor
		panelMainAnchor;

	public UIWidget
		popupPositioningWidget;

	public MenuController
		menuControllerPreviousMenu;

	/// <summary>
	/// Set true by Show and Hide and cleared by the left, top and bottom scroll-ins. While it is
	/// true, the next such scroll-in starts from the off-screen offset even when
	/// resetToOffscreenPosFirst is false.
	/// </summary>
	private bool hasToBeResetToBasePos = true;

	/// <summary>
	/// Duration in seconds of the slide tweens. Alpha tweens run over this divided by 1.2 when
	/// scrolling out and by 1.1 when scrolling in, about 0.333 s and 0.364 s.
	/// </summary>
	private float scrollTime = 0.4f;

	//new panel movement vars
	private float panelTargetXPos;
	private float panelTargetYPos;
	/// <summary>
	/// Last value written by OnPanelXScrollInOutUpdate. Horizontal tweens start from it, so it must
	/// match the anchor offset when a tween begins.
	/// </summary>
	[HideInInspector]
	public float panelCurrentXPos;
	/// <summary>
	/// Last value written by OnPanelYScrollInOutUpdate, used as the start of vertical tweens.
	/// </summary>
	[HideInInspector]
	public float panelCurrentYPos;
	/// <summary>
	/// Starts at alphaMin, a tiny non-zero value. It is the faded-out level for left scroll-outs
	/// and the starting alpha for scroll-ins.
	/// </summary>
	private float panelCurrentAlpha = alphaMin;

	public UIPanel mainPanel;

	private bool isShowing;

	private const float alphaMin = 0.00525f;
	public const float alphaMinForScrollOut = 0.00525f;

	public bool swipeInFromLeft=false;
	public bool swipeOutToTop=false;
	public bool swipeOutToLeft=false;
	public bool swipeOutToBottom=false;

	public UIPanel myScrollViewPanel;

	public UIToggle myToggle;

	public bool showSplitPaneViewOnLargeScreens = true;
	public bool isLeftPanePanelInSplitview = true;

	/// <summary>
	/// Makes Show nudge the scroll view's drag amount to 1 and back to 0, but only the first time
	/// the menu is shown.
	/// </summary>
	private bool firstShowingBase = true;
	/// <summary>
	/// While true, every Y offset update pins the vertical scroll bar value to 0. OnScrolledIn
	/// clears it after the first completed scroll-in.
	/// </summary>
	private bool firstScrollingInBase = true;

	private void SetIsShowing(bool targetValue)
	{
		Debug.Log ("SetIsShowing(): " + targetValue);
		isShowing = targetValue;
	}

	public override void Show ()
	{
		PrepMainPanelRef();

		AdjustToTopHeader();

		hasToBeResetToBasePos = true;
		
		// Cancelling tweens here stops a running scroll-out from reaching OnScrolledOut and hiding
		// the panel that is being shown.
		LeanTween.cancel(gameObject);
		
		isShowing = true;
		
		if (myScrollView)
			myScrollView.enabled = true;
		
		MainMenuPanelGO.SetActive (true);
		
		PrepMainPanelRef();
		// Resets the horizontal anchor offset to 0, so a panel left off screen by a scroll-out
		// reappears in place.
		OnPanelXScrollInOutUpdate(0);

		if (firstShowingBase)
		{
			if (myScrollView)
			{
				myScrollView.SetDragAmount(0, 1, true);
				myScrollView.SetDragAmount(0, 0, true);
			}
		
			firstShowingBase = false;
		}

		if (myScrollView)
		{
			// Returns the scroll view content to its start and resyncs the scroll bar with it.
			myScrollView.ResetPosition ();
			myScrollView.UpdatePosition ();
			myScrollView.OnScrollBar ();
				
		}
	}

	void PrepMainPanelRef()
	{
		// Takes the UIPanel from MainMenuPanelGO when none was assigned. Every scroll method
		// dereferences mainPanel after this call.
		if(mainPanel == null)
		{
			mainPanel = MainMenuPanelGO.GetComponent<UIPanel>();
		}
	}

	public override void Hide ()
	{
		hasToBeResetToBasePos = true;
		
		LeanTween.cancel(gameObject);
		
		isShowing = false;

		// Only the panel object is deactivated. Show later resets just the X offset, while the
		// scroll-in methods also reset alpha.
		MainMenuPanelGO.SetActive (false);
	}

	protected virtual void Start()
	{
		// Registers this menu in the main controller's list of all menus.
		UIMainController.instance.AllMenuControllers.Add (this);

		AdjustToTopHeader();

		// Falls back to the UIPanel on the scroll view's own object, which
		// RefreshScrollviewClippingArea uses.
		if (myScrollViewPanel == null && myScrollView)
			myScrollViewPanel = myScrollView.gameObject.GetComponent<UIPanel> ();
	}

	protected virtual void Update()
	{

		if(UIMainController.instance.IsInMapScene())
		{
			// A showing menu is checked only if it can swipe out, and a hidden one only if it can
			// swipe in from the left.
			bool swipeOutForThisMenu = (IsShowing() && (swipeOutToTop ||swipeOutToLeft ||swipeOutToBottom));
			bool swipeInForThisMenu = (IsShowing()==false && swipeInFromLeft);
			
			if(swipeInForThisMenu  || swipeOutForThisMenu)
			{
				UIMainController.instance.CheckMenuSwipe(this);
			}
		}
	}

	void SetListemsNotSelected()
	{
	}

	public void OnPanelXScrollInOutUpdate (float newVal)
	{
		// The anchor gets the floored value, for example 12.7 becomes 12. panelCurrentXPos keeps
		// the unrounded value, so the tween keeps progressing smoothly.
		if (panelMainAnchor)
			panelMainAnchor.pixelOffset.x = Mathf.FloorToInt (newVal);
		// No Nan checking or floats in duh NGUI, so force ints or it breaks on iOS
		
		panelCurrentXPos = newVal;
	}

	public void OnPanelAlphaInOutUpdate (float newVal)
	{
		
		// Alpha is recorded even when mainPanel is null, so the stored value always reflects the
		// last requested alpha.
		if (mainPanel != null)
			mainPanel.alpha = newVal;

		panelCurrentAlpha = newVal;
	}

	public void OnButonPressClose()
	{
		// A phone held in portrait closes by sliding right. Every other device or orientation
		// slides left from the current offset, without first resetting it.
		if(DisplayManager.instance.Device == DisplayManager.DeviceType.Phone && Screen.height>Screen.width)
		{
			ScrollOutToRight();
		}
		else
		{
			ScrollOutToLeft(false);
		}
	}

	public void OnPanelYScrollInOutUpdate (float newVal)
	{
		if (panelMainAnchor)
		{
			panelMainAnchor.pixelOffset.y = Mathf.FloorToInt (newVal);
		}
		// No Nan checking or floats in duh NGUI, so force ints or it breaks on iOS
		
		panelCurrentYPos = newVal;

		// Until the first scroll-in completes, each Y update forces the vertical scroll bar value
		// to 0.
		if (firstScrollingInBase && myScrollView != null && myScrollView.verticalScrollBar != null)
		{
			myScrollView.verticalScrollBar.value = 0;
		}
	}
	
	public float GetTargetPanelWidth ()
	{
		// The screen bounds from the main controller, converted to pixels. The vertical scroll
		// methods also use this width as their travel distance.
		return UIMainController.instance.GetScreenBoundsTRConvertedInPixels();
	}
	public float GetTargetPanelHeight ()
	{
		
		// Half the height of the widget bounds under the main panel. Only ScrollInFromBottom uses
		// it, as the start of its tween.
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds (mainPanel.gameObject.transform);
		return bounds.size.y/2;
	}

	public virtual void ScrollOutToLeftQuickly(bool resetToOffscreenPosFirst = true)
	{
		PrepMainPanelRef();

		LeanTween.cancel(gameObject);

		// The target is one panel width to the left; for a width of 1080 it is -1080.
		panelTargetXPos = -GetTargetPanelWidth ();
		
		
		if (resetToOffscreenPosFirst)
			OnPanelXScrollInOutUpdate(0);

		if (myScrollView)
			myScrollView.enabled = false;

		isShowing = false;

		// A 0.01 s slide and a fade of about 0.0083 s make this effectively immediate, while still
		// ending in OnScrolledOut.
		float scrollTimeToUse=0.01f;
		LeanTween.value (gameObject, OnPanelXScrollInOutUpdate, panelCurrentXPos, panelTargetXPos, scrollTimeToUse).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledOut).setUseEstimatedTime (true);

		// Alpha is read back from the panel, so the fade starts from what is on screen rather than
		// from the last tween value.
		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, alphaMin, scrollTimeToUse/1.2f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);

	}


	public virtual void ScrollOutToLeft (bool resetToOffscreenPosFirst = true)
	{
		PrepMainPanelRef();
		
		LeanTween.cancel(gameObject);
		
		panelTargetXPos = -GetTargetPanelWidth ();
		
		
		if (resetToOffscreenPosFirst)
			OnPanelXScrollInOutUpdate(0);
		
		if (myScrollView)
			myScrollView.enabled = false;
		
		isShowing = false;
		
		// Only the position tween has a completion callback. It ends in OnScrolledOut, which calls
		// Hide and deactivates the panel.
		LeanTween.value (gameObject, OnPanelXScrollInOutUpdate, panelCurrentXPos, panelTargetXPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledOut).setUseEstimatedTime (true);
		
		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, alphaMin, scrollTime/1.2f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);
		
	}

	
	public virtual void ScrollOutToTop(bool resetToOffscreenPosFirst = true)
	{
		PrepMainPanelRef();
		
		LeanTween.cancel(gameObject);
		
		// The top exit uses the positive width as its Y target and the bottom exit uses the
		// negative. Both fade to 0 rather than to alphaMin.
		panelTargetYPos = GetTargetPanelWidth ();
		
		if (resetToOffscreenPosFirst)
			OnPanelYScrollInOutUpdate(0);
		
		if (myScrollView)
			myScrollView.enabled = false;
		
		isShowing = false;
		
		LeanTween.value (gameObject, OnPanelYScrollInOutUpdate, panelCurrentYPos, panelTargetYPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledOut).setUseEstimatedTime (true);
		
		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, 0, scrollTime/1.2f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);
		
	}
	
	public virtual void ScrollOutToBottom(bool resetToOffscreenPosFirst = true)
	{
		PrepMainPanelRef();
		
		LeanTween.cancel(gameObject);
		
		panelTargetYPos = -GetTargetPanelWidth ();
		
		if (resetToOffscreenPosFirst)
			OnPanelYScrollInOutUpdate(0);
		
		if (myScrollView)
			myScrollView.enabled = false;
		
		isShowing = false;
		
		LeanTween.value (gameObject, OnPanelYScrollInOutUpdate, panelCurrentYPos, panelTargetYPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledOut).setUseEstimatedTime (true);
		
		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, 0, scrollTime/1.2f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);
		
	}

	public virtual void ScrollOutToRight ()
	{
		PrepMainPanelRef();

		LeanTween.cancel(gameObject);
		
		panelTargetXPos = GetTargetPanelWidth ();
		// Unlike the other scroll-outs, this one always resets the X offset to 0 before sliding
		// right.
		OnPanelXScrollInOutUpdate(0);

		isShowing = false;
		if (myScrollView)
			myScrollView.enabled = false;

		LeanTween.value (gameObject, OnPanelXScrollInOutUpdate, panelCurrentXPos, panelTargetXPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledOut).setUseEstimatedTime (true);

		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, 0, scrollTime/1.2f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);

	}
	

	public virtual void ScrollInAndShow()
	{
		Show ();
	}

	public virtual void ScrollInFromRight()
	{
		PrepMainPanelRef();

		LeanTween.cancel(gameObject);
		
		if (!IsShowing ())
		{
			
			Show ();
		}

		// Starts one panel width to the right and fades from alphaMin to 1 while sliding to 0. It
		// does not consult hasToBeResetToBasePos.
		mainPanel.alpha = alphaMin;
		OnPanelXScrollInOutUpdate (GetTargetPanelWidth ());
		MainMenuPanelGO.SetActive (true);
		OnPanelXScrollInOutUpdate (GetTargetPanelWidth ());

		LeanTween.cancel(gameObject);

		OnPanelXScrollInOutUpdate (GetTargetPanelWidth ());
		
	
		panelTargetXPos = 0;
		LeanTween.value (gameObject, OnPanelXScrollInOutUpdate, panelCurrentXPos, panelTargetXPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledIn).setUseEstimatedTime (true);

		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, 1, scrollTime/1.1f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);

	}



	public virtual void ScrollInFromLeft(bool resetToOffscreenPosFirst = true)
	{

		LeanTween.cancel(gameObject);

		if(myScrollView)
			myScrollView.enabled = false;

		LeanTween.cancel(gameObject);

		PrepMainPanelRef();
		mainPanel.alpha = alphaMin;
		MainMenuPanelGO.SetActive (true);

		// Show activates the panel and resets the X offset to 0, so the reset blocks below must
		// run after it to move the panel back off screen.
		if (!IsShowing ())
		{
			
			Show ();
		}

		mainPanel.alpha = alphaMin;

		// Without a reset, the tween starts from the anchor's current offset. That happens only
		// when the menu was already showing, because Show sets hasToBeResetToBasePos.
		panelCurrentXPos = panelMainAnchor.pixelOffset.x;
		panelTargetXPos = 0;


		//set to -GetTargetPanelWidth immediately if the flag is true, or if hasToBeResetToBasePos (that means it jsut did a scroll out)
		if (resetToOffscreenPosFirst || hasToBeResetToBasePos)
		{
			panelCurrentXPos= -GetTargetPanelWidth();
			OnPanelXScrollInOutUpdate(-GetTargetPanelWidth ());
			panelCurrentXPos = panelMainAnchor.pixelOffset.x;
		}
			
		MainMenuPanelGO.SetActive (true);

		//reset pos only if we are going to need to do a scroll- otherwise the next one will tween
		if (resetToOffscreenPosFirst || hasToBeResetToBasePos)
		{
			OnPanelXScrollInOutUpdate(-GetTargetPanelWidth ());
			panelCurrentXPos = panelMainAnchor.pixelOffset.x;
			OnPanelXScrollInOutUpdate(-GetTargetPanelWidth ());
			// The tween start is the exact negative width rather than the floored anchor value,
			// for example -540.6 rather than -541.
			panelCurrentXPos = -GetTargetPanelWidth ();
		}




		Debug.Log ("resetToOffscreenPosFirst:" + resetToOffscreenPosFirst + ",hasToBeResetToBasePos:" + hasToBeResetToBasePos + ",panelMainAnchor.pixelOffset.x:" + panelMainAnchor.pixelOffset.x); 

		// Cleared before tweening, so a repeated call while the menu is showing continues from the
		// current offset.
		hasToBeResetToBasePos = false;

		LeanTween.cancel(gameObject);

		LeanTween.value (gameObject, OnPanelXScrollInOutUpdate, panelCurrentXPos, panelTargetXPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledIn).setUseEstimatedTime (true);

		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, 1, scrollTime/1.1f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);
	}

	

	public virtual void ScrollInFromTop(bool resetToOffscreenPosFirst = true)
	{
		
		PrepMainPanelRef();
		
		LeanTween.cancel(gameObject);
		
		LeanTween.cancel(gameObject);

		if (!IsShowing ())
		{
			Show ();
		}
		
		mainPanel.alpha = alphaMin;
		
		panelCurrentYPos = panelMainAnchor.pixelOffset.y;
		
		panelTargetYPos = 0;
		
		//set to -GetTargetPanelWidth immediately if the flag is true, or if hasToBeResetToBasePos (that means it jsut did a scroll out)
		if (resetToOffscreenPosFirst || hasToBeResetToBasePos)
		{
			// The top scroll-in starts one panel width above, at positive Y, mirroring
			// ScrollOutToTop's target.
			panelCurrentYPos = GetTargetPanelWidth();
			OnPanelYScrollInOutUpdate(GetTargetPanelWidth ());
			panelCurrentYPos = panelMainAnchor.pixelOffset.y;
		}
		
		MainMenuPanelGO.SetActive (true);
		
		//reset pos only if we are going to need to do a scroll- otherwise the next one will tween
		if (resetToOffscreenPosFirst || hasToBeResetToBasePos)
		{
			OnPanelYScrollInOutUpdate(GetTargetPanelWidth ());
			panelCurrentYPos = panelMainAnchor.pixelOffset.y;
			OnPanelYScrollInOutUpdate(GetTargetPanelWidth ());
			panelCurrentYPos = GetTargetPanelWidth ();
		}
		
		hasToBeResetToBasePos = false;
		
		LeanTween.cancel(gameObject);
		
		LeanTween.value (gameObject, OnPanelYScrollInOutUpdate, panelCurrentYPos, panelTargetYPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledIn).setUseEstimatedTime (true);
		
		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, 1, scrollTime/1.1f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);
	}
	
	public virtual void ScrollInFromBottom(bool resetToOffscreenPosFirst = true)
	{
		
		PrepMainPanelRef();

		LeanTween.cancel(gameObject);
		Debug.Log ("ScrollInFromBottom()");
		
		LeanTween.cancel(gameObject);

		if (!IsShowing ())
		{
			Show ();
		}

		mainPanel.alpha = alphaMin;

		panelCurrentYPos = panelMainAnchor.pixelOffset.y;

		panelTargetYPos = 0;

		//set to -GetTargetPanelWidth immediately if the flag is true, or if hasToBeResetToBasePos (that means it jsut did a scroll out)
		if (resetToOffscreenPosFirst || hasToBeResetToBasePos)
		{
			panelCurrentYPos = -GetTargetPanelWidth ();
			OnPanelYScrollInOutUpdate(-GetTargetPanelWidth ());
			panelCurrentYPos = panelMainAnchor.pixelOffset.y;
		}
		
		MainMenuPanelGO.SetActive (true);

		//reset pos only if we are going to     need to do a scroll- otherwise the next one will tween
		if (resetToOffscreenPosFirst || hasToBeResetToBasePos)
		{
			OnPanelYScrollInOutUpdate(-GetTargetPanelWidth ());
			panelCurrentYPos = panelMainAnchor.pixelOffset.y;
			OnPanelYScrollInOutUpdate(-GetTargetPanelWidth ());
			// The tween starts at minus GetTargetPanelHeight, half the panel's height, so its
			// first update moves the anchor from minus the width to that value.
			panelCurrentYPos = -GetTargetPanelHeight ();
		}
				
		Debug.Log ("resetToOffscreenPosFirst:" + resetToOffscreenPosFirst + ",hasToBeResetToBasePos:" + hasToBeResetToBasePos + ",panelMainAnchor.pixelOffset.y:" + panelMainAnchor.pixelOffset.y); 

		hasToBeResetToBasePos = false;
		
		LeanTween.cancel(gameObject);
		
		LeanTween.value (gameObject, OnPanelYScrollInOutUpdate, panelCurrentYPos, panelTargetYPos, scrollTime).setEase (LeanTweenType.easeOutCubic).setOnComplete (OnScrolledIn).setUseEstimatedTime (true);
		
		panelCurrentAlpha = mainPanel.alpha;
		LeanTween.value (gameObject, OnPanelAlphaInOutUpdate, panelCurrentAlpha, 1, scrollTime/1.1f).setEase (LeanTweenType.easeOutCubic).setUseEstimatedTime (true);
	}

	public virtual void GoBackToPreviousMenu()
	{
		// Menus using the page switcher go back through it. Others hand this menu and
		// menuControllerPreviousMenu to the main controller.
		if(usePageSwitcher)
		{
			PageSwitcher.instance.GoBack ();
		}
		else
		{
			UIMainController.instance.GoBackToPreviousMenu (this, menuControllerPreviousMenu);
		}
	}


	public override bool IsShowing()
	{
		return isShowing;
	}



	void RefreshScrollviewClippingArea()
	{
		//the scrollvew needs to be refreshed when it's enabled, so fix the issue where NGUI doesn't know where the clipping area starts
		
		if (myScrollView != null)
		{
			PrepMainPanelRef();
			// mainPanel alpha is forced to 1 for the refresh and restored afterwards, so the
			// visible fade level is left unchanged.
			float panelAlphaBeforeHack = mainPanel.alpha;
			mainPanel.alpha = 1;
			
			
			if (myScrollView.verticalScrollBar != null)
			{
				myScrollView.SetDragAmount(0, 0, true);            
				// Each value is moved away and back, 1 then 0 for the bar and 0.9 then 1 for the
				// panel, so a change registers even when the value already held its final state.
				myScrollView.verticalScrollBar.value = 1;
				myScrollView.verticalScrollBar.value = 0;
				
				if (myScrollViewPanel != null)
				{
					myScrollViewPanel.alpha = 0.9f;
					myScrollViewPanel.alpha = 1;
				}
			}
			
			mainPanel.alpha = panelAlphaBeforeHack;
			
		}
	}

	public virtual void OnScrolledIn()
	{
		
		// If the menu is not marked showing, Show activates it and resets the X offset to 0 before
		// the panel is made opaque.
		if (!IsShowing ())
		{
			
			Show ();
		}

		

		// After the first completed scroll-in, Y offset updates stop forcing the scroll bar to 0.
		firstScrollingInBase = false;

		PrepMainPanelRef();
		mainPanel.alpha = 1;

		if (myScrollView)
			myScrollView.enabled=true;
		
		RefreshScrollviewClippingArea ();

		
	}


	private void DisablePanelGO()
	{
		Hide ();
	}

	public void OnScrolledOut()
	{
		// Reached as the completion of every scroll-out position tween.
		DisablePanelGO();

	}

	protected override void AdjustToTopHeader(bool hasHeader)
	{
		base.AdjustToTopHeader(hasHeader);

		if (popupPositioningWidget)
		{
			// With a header the popup positioning widget sits at local Y -23, otherwise at 1; its
			// X and Z are kept.
			Vector3 labelPosition = popupPositioningWidget.gameObject.transform.localPosition;
			if (hasHeader)
			{
				labelPosition.y = -23;
			}
			else
			{
				labelPosition.y = 1;
			}
			popupPositioningWidget.gameObject.transform.localPosition = labelPosition;
		}

	}
}
