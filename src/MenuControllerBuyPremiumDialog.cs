/*
 * Runs the premium purchase dialog. On Show it fills the yearly and monthly price labels from the
 * purchase manager and logs an analytics event. Each buy button first checks in-app billing
 * support, then starts a purchase whose callback raises a static success event, hides the dialog
 * and toggles the map's bottom bar. While the dialog is visible, Update rescales the background
 * every frame so it covers the screen area.
 */
using AssemblyCSharp;
using UnityEngine;

public class MenuControllerBuyPremiumDialog : MenuController
{
    [Header("BuyPremiumDialog")]
    public UILabel labelPriceMonthly;
    public UILabel labelPriceYearly;

    public UIWidget background;
    public UIWidget screenSize;
    
    public delegate void PurchaseCompleteAction();
    /// <summary>
    /// Static, so subscribers are shared across instances; OnComplete checks it for null before
    /// raising it.
    /// </summary>
    public static event PurchaseCompleteAction OnPurchaseSuccess;
    protected static MenuControllerBuyPremiumDialog _instance;

    public override void Show()
	{
		base.Show ();

        FPStorePurchase yearlyPurchase = FPPurchaseManager.Instance.GetStorePurchase(FPPurchaseManager.PurchaseType.YearlyNew);
        FPStorePurchase monthlyPurchase = FPPurchaseManager.Instance.GetStorePurchase(FPPurchaseManager.PurchaseType.Monthly);
        labelPriceYearly.text = yearlyPurchase.FormattedPrice;
        labelPriceMonthly.text = monthlyPurchase.FormattedPrice;

        MonoBehaviourSingleton<AnalyticsController>.Instance.LogEvent("PurchaseLoadPage");
    }

    /// <summary>
    /// The monthly button starts the PurchaseHoliday flow on the purchase manager.
    /// </summary>
    public void BuyMonthlySubscription()
    {
        if (CanPurchase())
        {
            FPPurchaseManager.Instance.PurchaseHoliday(OnComplete);
        }
	}
	
	public void BuyYearlySubscription()
    {
        if (CanPurchase())
        {
            FPPurchaseManager.Instance.PurchaseYearly(OnComplete); 
        }
	}

    /// <summary>
    /// When billing is unsupported, a localized error popup is shown and no purchase starts.
    /// </summary>
    private bool CanPurchase()
    {
        var isIABSupported = FPPurchaseManager.Instance.IsIABSupported();
        if (!isIABSupported )
        {
            MenuControllerCenterPopup.instance.ShowWithText(LocalizationUtils.ErrorMessagePurchaseNotSupportedTitle, LocalizationUtils.ErrorMessagePurchaseNotSupportedText);
            return false;
        }

        return true;
    }
    
    /// <summary>
    /// On failure only the log line runs, and the dialog stays open.
    /// </summary>
    private void OnComplete(bool success)
	{
		Debug.Log(string.Format("MenuControllerBuyPremiumDialog::OnComplete() success={0}", success));
        
        if (success)
        {
            if (OnPurchaseSuccess != null)
                OnPurchaseSuccess();
            Hide();

            // The UnityEngine.Object check skips the toggle when no map controller exists.
            if (FMMapUIController.instance)
            {
                FMMapUIController.instance.ToggleBottomNavBar();
            }
        }
    }

    public static MenuControllerBuyPremiumDialog instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = (MenuControllerBuyPremiumDialog)GameObject.FindObjectOfType(typeof(MenuControllerBuyPremiumDialog));
                if (_instance == null)
                {
                    Debug.Log("Warning: there should always be an instance of MenuControllerBuyPremiumDialog in the scene.");
                }
            }
			
            return _instance;
        }
    }


    protected override void Start()
    {
        base.Start();
    }


    /// <summary>
    /// Does not call base.Awake; the panel only starts hidden.
    /// </summary>
    public override void Awake()
    {
        MainMenuPanelGO.SetActive(false);
    }

    protected override void Update()
    {
        base.Update();
        OnScreenResize();
    }

    /// <summary>
    /// The scale is reset to one first so the bounds are measured unscaled. Each edge's ratio of
    /// screen-area position to background position is taken, and the largest wins. For example,
    /// min.x ratios of -600 / -500 = 1.2 against other edges of 1.1 give 1.2, and 1.2 * 1.05 =
    /// 1.26.
    /// </summary>
    public void OnScreenResize()
    {
        if (!MainMenuPanelGO.activeInHierarchy)
        {
            return;
        }

        background.transform.localScale = Vector3.one;

        Bounds backgroundWorldBounds = NGUIMath.CalculateRelativeWidgetBounds(background.transform, true);
        // These are the screenSize widget's bounds expressed in the background's local space.
        Bounds canvasAreaBounds = NGUIMath.CalculateRelativeWidgetBounds(background.transform, screenSize.transform, true, false);
        float newScale = CalculateScale(canvasAreaBounds.min.x, backgroundWorldBounds.min.x);

        newScale = Mathf.Max(newScale, CalculateScale(canvasAreaBounds.min.y, backgroundWorldBounds.min.y));
        newScale = Mathf.Max(newScale, CalculateScale(canvasAreaBounds.max.x, backgroundWorldBounds.max.x));
        newScale = Mathf.Max(newScale, CalculateScale(canvasAreaBounds.max.y, backgroundWorldBounds.max.y));

        // scale slightly larger to prevent sizing issues
        background.transform.localScale = Vector3.one * newScale * 1.05f;
    }

    /// <summary>
    /// Returns v1 / v2.
    /// </summary>
    private static float CalculateScale(float v1, float v2)
    {
        return v1 / v2;
    }

}
