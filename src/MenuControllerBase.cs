/*
 * Base for NGUI menu panels: it resolves its panel references lazily, shows and hides the main
 * panel GameObject, and slides the panel with LeanTween, optionally fading it too. Scroll cancels
 * running tweens on this object and tweens the panel's local position to zero when scrolling in or
 * to a screen-sized offset when scrolling out. Completion hides the menu after an out scroll,
 * clears isMoving and invalidates the child panels one frame later. Show also adjusts the top
 * anchor to match the shared status-bar setting.
 */
using System.Collections;
using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;


public class MenuControllerBase : MonoBehaviour
{
	public enum ScrollAction { In, Out }
    public enum ScrollDirection { Horizontal, Verical }

	public GameObject MainMenuPanelGO;
	
	/// <summary>
	/// The panel that is moved and faded; while it is null, InitMainMenuRef has not yet resolved
	/// the references.
	/// </summary>
	private UIPanel offsetPanel;
	
	public UIWidget canvasAreaSprite;

    private List<UIPanel> internalPanels;

	private LTDescr tweener;

	public GameObject cover = null;

	private bool _isMoving;

	public bool isMoving { get { return _isMoving; } }
	
	public virtual void Awake()
    {
        InitMainMenuRef();
    }

	/// <summary>
	/// Called from Awake and again from Scroll, so subclasses whose Awake skips the base still
	/// resolve references before animating. MainMenuPanelGO falls back to this GameObject, and the
	/// panel falls back to one on this object.
	/// </summary>
	private void InitMainMenuRef()
    {
        if (offsetPanel == null)
        {
            if (MainMenuPanelGO == null)
            {
                MainMenuPanelGO = gameObject;
            }

            offsetPanel = MainMenuPanelGO.GetComponent<UIPanel>();

            if (offsetPanel == null)
            {
                offsetPanel = GetComponent<UIPanel>();
            }

            UIScrollView[] scrollers = gameObject.GetComponentsInChildren<UIScrollView>(true);

            if (scrollers.Length > 0 && scrollers.Length > 1)
            {
                Debug.LogWarning("More than one scrollview is not supported");
            }

            // Includes inactive child panels; PostRefresh invalidates each of these after a
            // scroll.
            internalPanels = new List<UIPanel>(MainMenuPanelGO.GetComponentsInChildren<UIPanel>(true));
        }

        // Menus that are not MenuController locate their canvas area in a child named
        // "Background", which may be inactive.
        if (! (this is MenuController) && canvasAreaSprite == null)
        {
            Transform temp = Radical.FindChildIncludingDeactivated(gameObject.transform, "Background");
            if (temp == null)
            {
                Debug.LogError("Failed to find Background child object");
            }
            canvasAreaSprite = temp.GetComponent<UIWidget>();
            if (canvasAreaSprite == null)
            {
                Debug.LogError("Background doesn't have UIWidget component");
            }
        }
    }

	public virtual void Show()
    {
        MainMenuPanelGO.SetActive(true);
        if (cover != null)
        {
            cover.SetActive(false);
        }
        AdjustToTopHeader();
    }

	public virtual void Hide()
	{
		MainMenuPanelGO.SetActive(false);
	}

    public void Scroll(bool resetPositionFirst, ScrollDirection direction, float dir, ScrollAction action, bool fullScreenWidth, bool blend)
    {
        // Stops any slide or fade still running on this object so the new tweens don't compete
        // with it.
        LeanTween.cancel(gameObject);

        InitMainMenuRef();

        // The alpha is read before Show so the fade starts from the panel's current alpha.
        var toAlpha = offsetPanel.alpha;
        
        if (action == ScrollAction.In)
        {
            Show();
        }
        
        offsetPanel.anchorOffset = true;

        Vector2 screenSizeInUIPixels = UIMainController.instance.GetScreenSizeInUIPixels();

        // For a horizontal move with fullScreenWidth false and dir -1 the offset is (-320, 0, 0);
        // with full width on a 1080-unit screen it is (-1080, 0, 0). A vertical move uses the
        // screen height.
        var scrollingValue = direction == ScrollDirection.Horizontal
                                ? new Vector3((fullScreenWidth ? screenSizeInUIPixels.x : 320.0f) * dir, 0.0f, 0.0f)
                                : new Vector3(0.0f, screenSizeInUIPixels.y * dir, 0.0f);

        
        
        var to = action == ScrollAction.In ? Vector3.zero : scrollingValue;

        // For an in scroll the panel jumps to 0 - offset (for example -320) and then tweens to 0;
        // for an out scroll it jumps to 0 and then tweens to the offset.
        if (resetPositionFirst)
            OnPanelScrollInOutUpdate(to - scrollingValue);

        tweener = 
            LeanTween.value
            (
                gameObject, 
                OnPanelScrollInOutUpdate, 
                offsetPanel.transform.localPosition, 
                to, 
                0.5f
            )
            .setEase(LeanTweenType.easeInOutQuad)
            // use time-scale-independent :)
            .setUseEstimatedTime(true);
        
        // Both completion handlers clear this flag.
        _isMoving = true;
        
        if (action == ScrollAction.Out)
        {
            tweener.setOnComplete(OnPanelScrollOutComplete);
        }
        else
        {
            tweener.setOnComplete(EnableScrollView);
        }

        if (blend)
        {
            // for some reason the remaining alpha is ~0.005
            var toAlphaValue = action == ScrollAction.In? 1.0f: 0.00525f;
            // The fade has no completion callback; it shares the slide's 0.5 s duration.
            LeanTween.value
                (
                    gameObject, 
                    OnPanelAlphaInOutUpdate, 
                    toAlpha,
                    toAlphaValue, 
                    0.5f
                )
                .setEase(LeanTweenType.easeInOutQuad)
                // use time-scale-independent :)
                .setUseEstimatedTime(true);
        }
    }

    private void OnPanelAlphaInOutUpdate(float val)
    {
        offsetPanel.alpha = val;
    }

    private void OnPanelScrollInOutUpdate(Vector3 newVal)
    {
        offsetPanel.transform.localPosition = newVal;
    }

    /// <summary>
    /// Hides first, then schedules the child panel refresh and clears the moving flag.
    /// </summary>
    private void OnPanelScrollOutComplete()
    {        
        Hide();

        EnableScrollView();

        _isMoving = false;
    }

	private void EnableScrollView()
	{
        StartCoroutine(PostRefresh());

        _isMoving = false;
	}

    /// <summary>
    /// Waits one frame, then invalidates each cached child panel and its children.
    /// </summary>
    private IEnumerator PostRefresh()
    {
        yield return null;

        foreach (UIPanel uiPanel in internalPanels)
        {
            uiPanel.Invalidate(true);
        }
    }
	
	/// <summary>
	/// Returns false whenever a parent is inactive, even if the panel itself is active.
	/// </summary>
	public virtual bool IsShowing()
    {
        return MainMenuPanelGO.activeInHierarchy;
    }

	public virtual void GoBackToPreviousMenu()
    {
        PageSwitcher.instance.GoBack();
    }

    protected void AdjustToTopHeader()
    {
        // The status bar adjustment is skipped for the TordeLor application type.
        if (CurrentApplicationInfo.GetApplicationType() != ApplicationType.TordeLor)
        {
            // Passes the shared controller's status-bar flag as hasHeader.
            AdjustToTopHeader(MonoBehaviourSingleton<FMSharedUIController>.Instance.StatusBarEnabled);
        }
    }

    /// <summary>
    /// With no header, the canvas area's top anchor gets an absolute offset of 1; with a header the
    /// anchor is left as it is.
    /// </summary>
    protected virtual void AdjustToTopHeader(bool hasHeader)
    {
        if (!hasHeader && canvasAreaSprite != null)
        {
            canvasAreaSprite.topAnchor.absolute = 1;
        }
    }


}
