/*
 * Shows a map pop-up with the details of one symbol: its name, location, capacity, price,
 * description, rating, service icons, a comment bubble and, for webcam symbols, a downloaded
 * image. Init or Format stores the symbol in managedSymbol, which almost every other method then
 * dereferences without checking, so one of them must run before Show or the scroll methods. Show
 * activates the object, registers it as the current page, calls Format with the stored target
 * point and symbol, and starts LoadInWebCamImage by name so that Hide can stop it by name. Update
 * polls the screen size each frame and refits a loaded webcam image when the size changes. The
 * webcam URL, texture and load time stay in fields between shows and act as a cache.
 */
using UnityEngine;
using AssemblyCSharp;
using System.Collections;
using System.Collections.Generic;

public class SymbolPopUp : MenuController, IPopUp
{
	[Header("SymbolPopUp")]
	public HeaderIconController headerIconController;
	public RatingStarsController ratingStarsController;
	/// <summary>
	/// Recomputed by ToggleMoreInfoButtonAsNeeded on every successful Format.
	/// </summary>
	bool shouldShowMoreInfoButton = false;
	public GameObject moreInfoButtonGO;
	/// <summary>
	/// Always set to the opposite of moreInfoButtonGO, so exactly one of the two close-bar layouts
	/// is active.
	/// </summary>
	public GameObject closePanelBarNoInfoButtonVersion;
	#region WebCam
	public UITexture webcamImageTexture;
	/// <summary>
	/// The three webcam fields are a single-image cache that outlives Hide, so reopening the same
	/// webcam soon after reuses the texture.
	/// </summary>
	string lastLoadedWebcamImageUrl = string.Empty;
	Texture lastLoadedWebcamImageTexture;
	float lastWebcamImageLoadTime;
	#endregion
	public UISprite panelCanvasAreaSprite;
	public UIWidget subHeaderBarWidget;

	public GameObject availableServicesIconsContainer;
	public UITexture serviceIconBarSnacks;
	public UITexture serviceIconSelfService;
	public UITexture serviceIconTableService;
	public UITexture serviceIconOutdoorSeating;
	public UITexture serviceIconAlcohol;
	public UITexture serviceIconHotFood;

	/// <summary>
	/// Set by Init and Format.
	/// </summary>
	SymbolManagedObject managedSymbol;

	/// <summary>
	/// Written only by Format and handed back to Format by Show.
	/// </summary>
	Vector3 target;

	public UIToggle LovedItToggleButton;

	#region screen resize
	public float screenEdgeOffsetX { get; set; }
	public float screenEdgeOffsetY { get; set; }
	#endregion
	
	public GameObject widgetsContainerGO;
	/// <summary>
	/// Reset to 40 by InitialiseLayoutVariables and raised by 14 for each of the three text labels
	/// in Format, ending at 82.
	/// </summary>
	float topOffset;
	float labelVerticalSpacing;

	#region Highlighting and Colors
	public Color iconColorDefault;
	public Color iconColorFreeride;
	#endregion

	public UISprite icon_ratingStar1;
	public UISprite icon_ratingStar2;
	public UISprite icon_ratingStar3;
	public UISprite backgroundSprite;
	public UISprite icon;
	public UILabel labelNameValue;
	public UILabel labelLocationValue;
	public UILabel labelCapacityValue;
	public UILabel labelShortDescriptionValue;
	public UILabel labelPriceValue;

	/// <summary>
	/// These start at 0, so the first Update always sees a change and runs the resize handling
	/// once.
	/// </summary>
	float storedScreenWidth;
	float storedScreenHeight;

	public bool IsActive { get { return gameObject.activeSelf; } }

	public UIPanel subHeaderPanel;
	public UIWidget subHeaderBarContainerWidget;
	public SocialBarControllerSpeechBubble socialBarControllerSpeechBubble;

	/// <summary>
	/// Hides the bar by near-zero alpha and a 1-pixel height rather than deactivating it, so the
	/// panel stays active. When enabled, the height is 54.
	/// </summary>
	private void SetSubHeaderbarEnabled(bool shouldBe)
	{
		subHeaderPanel.alpha = shouldBe ? 1 : 0.001f;
		subHeaderBarContainerWidget.height = shouldBe ? 54 : 1;
	}

	public void HandleButtonPressShowCommentsMenu()
	{
		TriggerCommentsMenu();
	}

	protected override void Start()
	{
	}
	
	/// <summary>
	/// Uses the overload that counts huts, so the button shows for restaurants, cafes, bars and
	/// huts.
	/// </summary>
	void ToggleMoreInfoButtonAsNeeded()
	{
		shouldShowMoreInfoButton = false;

		if(managedSymbol != null)
		{
			if(HasListedPlaces(managedSymbol.Content.SymbolType))
				shouldShowMoreInfoButton = true;
		}
		else
			shouldShowMoreInfoButton = false;

		SetMoreInfoButtonEnabled(shouldShowMoreInfoButton);
	}

	void SetMoreInfoButtonEnabled(bool shouldShowMoreInfoButton)
	{
		moreInfoButtonGO.SetActive(shouldShowMoreInfoButton);
		closePanelBarNoInfoButtonVersion.SetActive(!shouldShowMoreInfoButton);
	}

	/// <summary>
	/// The switch runs first and closes this pop-up, and only then is the comments menu filled for
	/// the symbol. With no symbol, nothing happens.
	/// </summary>
	public void TriggerCommentsMenu()
	{
		if (managedSymbol != null)
		{
			SwitchToMenuFromSummary(MenuControllerCommentsMenu.instance);
			(MenuControllerCommentsMenu.instance).InitMenuItems(new SymbolCommentableProxy(managedSymbol));
		}
	}

	/// <summary>
	/// UIToggle.current is set by NGUI only while a toggle's change event is running, so this must
	/// be wired as that callback.
	/// </summary>
	public void LovedItToggleButtonPressed()
	{
		managedSymbol.LovedIt = UIToggle.current.value;
	}

	/// <summary>
	/// On phones the target menu slides in from the right; on other devices it slides in from the
	/// left. In both cases this pop-up is closed after the slide starts.
	/// </summary>
	void SwitchToMenuFromSummary(MenuController menuToSwitchTo)
	{
		if(DisplayManager.instance.Device == DisplayManager.DeviceType.Phone)
		{
			menuToSwitchTo.ScrollInFromRight();
			HandleClosePopupButtonClick();
		}
		else
		{
			menuToSwitchTo.ScrollInFromLeft(true);
			HandleClosePopupButtonClick();
		}
	}
	#region Screen Resizes

	void OnScreenResize()
	{
		AdaptUIToScreenSize();
	}

	#endregion
	

	#region Services
	/// <summary>
	/// All six icons are first faded, then each listed service brightens its icon, so icons from a
	/// previous symbol never carry over. Service types without an icon are ignored, and duplicates
	/// are harmless. For example, the services [Alcohol, HotFood] leave those two icons at alpha 1
	/// and the other four at 0.1. A null or empty list hides the whole container again at the end.
	/// </summary>
	void ShowAvailableServices(bool active)
	{
		if(availableServicesIconsContainer == null)
			return;

		availableServicesIconsContainer.SetActive(active);

		if(!active)
			return;

		ShowServiceAvailable(serviceIconAlcohol,false);
		ShowServiceAvailable(serviceIconBarSnacks,false);
		ShowServiceAvailable(serviceIconSelfService,false);
		ShowServiceAvailable(serviceIconTableService,false);
		ShowServiceAvailable(serviceIconOutdoorSeating,false);
		ShowServiceAvailable(serviceIconHotFood,false);

		if(managedSymbol != null && managedSymbol.Content != null && managedSymbol.Content.Services != null)
		{
			for(int i = 0; i < managedSymbol.Content.Services.Count;i++)
			{
				ServiceType serviceType = managedSymbol.Content.Services[i];
				Debug.Log("serviceType:" + serviceType);
				
				switch(serviceType)
				{
					case ServiceType.Alcohol:
						ShowServiceAvailable(serviceIconAlcohol,true);
					break;
					case ServiceType.BarSnack:
						ShowServiceAvailable(serviceIconBarSnacks,true);
					break;
					case ServiceType.SelfService:
						ShowServiceAvailable(serviceIconSelfService,true);
					break;
					case ServiceType.TableService:
						ShowServiceAvailable(serviceIconTableService,true);
					break;
					case ServiceType.OutdoorSeating:
						ShowServiceAvailable(serviceIconOutdoorSeating,true);
					break;
					case ServiceType.HotFood:
						ShowServiceAvailable(serviceIconHotFood,true);
					break;
				}
			}
		}

		if(managedSymbol.Content.Services == null || managedSymbol.Content.Services.Count == 0)
		{
			availableServicesIconsContainer.SetActive(false);
			return;
		}
	}
	/// <summary>
	/// Unavailable services stay visible but faded to alpha 0.1; available ones use alpha 1.
	/// </summary>
	void ShowServiceAvailable(UITexture targetIcon,bool isAvailable)
	{
		if(isAvailable)
			targetIcon.color = new Color(255f,255f,255f,1f);
		else
			targetIcon.color = new Color(255f,255f,255f,0.1f);
	}
	#endregion

	/// <summary>
	/// The base update runs first, and then a change to either screen dimension triggers the resize
	/// handling once.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		if(storedScreenWidth != Screen.width || storedScreenHeight != Screen.height)
		{
			storedScreenWidth = Screen.width;
			storedScreenHeight = Screen.height;
			OnScreenResize();
		}
	}

	public void ScrollOutAndHide()
	{
		managedSymbol.Highlight(false);
		ScrollOutToTop(true);
	}

	/// <summary>
	/// The cast throws if dataObject is not a SymbolManagedObject. Init then logs the symbol's type
	/// and name as an analytics event.
	/// </summary>
	public void Init (object dataObject)
	{
		managedSymbol = (SymbolManagedObject)dataObject;

		//Analytics
		mixpanel.Value eventParams = new mixpanel.Value();
		eventParams["Type"] = managedSymbol.Content.SymbolType.ToString();
		eventParams["Name"] = managedSymbol.Content.Name.Value;
		AnalyticsController.Instance.LogAreaEvent( "PageOpenedSymbolPopup", eventParams );

	}

	/// <summary>
	/// The stars are hidden first so that they stay hidden when validation fails. On invalid data,
	/// only the more-info button is hidden, and the other widgets keep whatever they last showed.
	/// </summary>
	public void Format (Vector3 modelPoint, object dataObject)
	{
		icon_ratingStar1.gameObject.SetActive(false);
		icon_ratingStar2.gameObject.SetActive(false);
		icon_ratingStar3.gameObject.SetActive(false);

		managedSymbol = (SymbolManagedObject)dataObject;
		bool hasData = DataValidation.IsValidSymbolData(managedSymbol, false);

		if(!hasData)
		{
			SetMoreInfoButtonEnabled(false);
			return;
		}
		
		ToggleMoreInfoButtonAsNeeded();

		// Huts count toward showing the speech bubble, but the services row and the location
		// offset ignore them, because the overload here excludes huts.
		bool isHut = managedSymbol.Content.SymbolType == SymbolType.Hut;

		bool symbolHasListedPlaces = HasListedPlaces(managedSymbol.Content.SymbolType, false);

		socialBarControllerSpeechBubble.gameObject.SetActive(symbolHasListedPlaces || isHut);
		socialBarControllerSpeechBubble.InitItem (new SymbolCommentableProxy(managedSymbol));

		ShowAvailableServices(symbolHasListedPlaces);

		// Moves the location label down to y = -130 to leave room for the services row, or up to
		// -52 when that row is hidden.
		int locationLabelHeight = symbolHasListedPlaces ? -130 : -52;
		labelLocationValue.gameObject.transform.localPosition = new Vector3(labelLocationValue.gameObject.transform.localPosition.x,locationLabelHeight,0f);

		labelPriceValue.text = string.Empty;

		if(managedSymbol.Display_Price != null && managedSymbol.Display_Price != string.Empty)
		{
			labelPriceValue.text = LocalizationUtils.PropPrice("[b]" + managedSymbol.Display_Price +"[/b]");

			labelPriceValue.gameObject.transform.localScale = new Vector3(0.5f,0.5f,1f);
		}
		else
			labelPriceValue.gameObject.transform.localScale = new Vector3(0.5f,0.5f,1f);

		target = modelPoint;

		InitialiseLayoutVariables();

		//NAME

		name = string.Format("{0} Pop-Up Info - {1}", managedSymbol.Content.SymbolType, managedSymbol.Content.Filename);

		headerIconController.Init(managedSymbol);
		icon.color = icon_ratingStar3.color = icon_ratingStar2.color = icon_ratingStar1.color = iconColorDefault;
		// An empty name falls back to the symbol type, so an unnamed Cafe shows "CAFE".
		string nameUpperCase = (string.IsNullOrEmpty(managedSymbol.Content.Name) ? managedSymbol.Content.SymbolType.ToString() : managedSymbol.Content.Name.Value).ToUpper();
		labelNameValue.text = nameUpperCase;
		topOffset += labelVerticalSpacing;

		string LocationWithMarkup = "[b]" + managedSymbol.Display_CompoundLocation + "[/b]";
		labelLocationValue.text = LocalizationUtils.PropLocation(LocationWithMarkup);
		topOffset += labelVerticalSpacing;

		labelCapacityValue.text = managedSymbol.Display_Capacity;
		topOffset += labelVerticalSpacing;
		
		// Whether descriptions are shown depends on the application settings. When they are
		// enabled but the text is empty, a y scale of 0.01 collapses the label.
		labelShortDescriptionValue.gameObject.SetActive( CurrentApplicationInfo.GetGO().usesDescriptions );
		
		labelShortDescriptionValue.text = string.Empty;
		
		if( CurrentApplicationInfo.GetGO().usesDescriptions )
		{
			if(!string.IsNullOrEmpty(managedSymbol.Content.Description))
			{
				labelShortDescriptionValue.text = managedSymbol.Content.Description;
				labelShortDescriptionValue.gameObject.transform.localScale = new Vector3(0.5f,0.5f,1f);
			}
			else
				labelShortDescriptionValue.gameObject.transform.localScale = new Vector3(0.5f,0.01f,1f);
		}

		// Rating is nullable, and the stars are cumulative: a rating of 2 shows stars 1 and 2,
		// while null or 0 shows none.
		if(managedSymbol.Content.Rating != null && managedSymbol.Content.Rating > 0)
		{
			icon_ratingStar1.gameObject.SetActive(true);
		}
		if(managedSymbol.Content.Rating != null && managedSymbol.Content.Rating > 1)
		{
			icon_ratingStar2.gameObject.SetActive(true);
		}
		if(managedSymbol.Content.Rating != null && managedSymbol.Content.Rating > 2)
		{
			icon_ratingStar3.gameObject.SetActive(true);
		}

		// The sub-header bar, with the loved-it toggle and the rating stars, appears only for
		// places that include huts. A null rating is passed as 0.
		bool shouldShowSubbar = HasListedPlaces(managedSymbol.Content.SymbolType);
		SetSubHeaderbarEnabled(shouldShowSubbar);
		
		if(shouldShowSubbar)
		{
			LovedItToggleButton.value = managedSymbol.LovedIt;
			ratingStarsController.Init(managedSymbol.Content.Rating == null ?  0 : managedSymbol.Content.Rating.Value,Color.white);
		}
	}
	
	
	/// <summary>
	/// Hides the pop-up, scrolls this panel out if it is still showing, and then opens the
	/// restaurant detail menu from the left with its back button hidden.
	/// </summary>
	public void OnButtonPressInfo()
	{
		Terrascope.Instance.HidePopUp();
		
		if(IsShowing())
			ScrollOutToTop();

		MenuControllerRestaurantDetailMenu.instance.initMenuData(managedSymbol);
		MenuControllerRestaurantDetailMenu.instance.ScrollInFromLeft(true);
		MenuControllerRestaurantDetailMenu.instance.SetButtonBackToPreviousMenuVisible(false);
	}

	/// <summary>
	/// Closes any open menu first, then highlights the symbol on the map before scrolling in.
	/// </summary>
	public override void ScrollInAndShow()
	{
		UIMainController.instance.CloseOpenMenu(false);

		managedSymbol.Highlight(true);
		ScrollInFromTop(false);
	}

	/// <summary>
	/// Every scroll-out removes the map highlight before the base class animates.
	/// </summary>
	public override void ScrollOutToTop( bool resetToOffscreenPosFirst = true)
	{
		managedSymbol.Highlight(false);
		base.ScrollOutToTop( resetToOffscreenPosFirst );
	}

	/// <summary>
	/// The webcam image is collapsed before any load starts, so an image from a previous symbol
	/// does not flash while the new one downloads.
	/// </summary>
	public override void Show()
	{
		base.Show();

		gameObject.SetActive(true);

		FMMapUIController.instance.HideAllKeys();

		UIMainController.instance.SetCurrentPage(this);

		Format(target,managedSymbol);

		SetWebCamImageEnabled(false);

		if(managedSymbol != null && managedSymbol.Content.SymbolType == SymbolType.WebCam)
		{
			if(managedSymbol.Content != null && managedSymbol.Content.Url != null && managedSymbol.Content.Url != string.Empty)
			{
				Debug.Log("webcam url:" + managedSymbol.Content.Url + "!");
				
				StartCoroutine("LoadInWebCamImage",managedSymbol.Content.Url);
			}
		}
	}

	/// <summary>
	/// Downloads again when the URL differs from the cached one, no texture is cached, or the cache
	/// is more than 30 seconds old. Otherwise it waits one frame and reuses the texture. For
	/// example, reopening the same webcam 10 seconds after a load uses the cache, while at 31
	/// seconds it fetches again.
	/// </summary>
	IEnumerator LoadInWebCamImage(string targetUrl)
	{
		if(targetUrl != lastLoadedWebcamImageUrl || lastLoadedWebcamImageTexture == null || Time.time > lastWebcamImageLoadTime + 30f)//re-download image if its over 30 seconds old
		{
			lastLoadedWebcamImageUrl = targetUrl;
			WWW www = new WWW(targetUrl);
			
			yield return www;
			
			lastLoadedWebcamImageTexture = www.texture;
			lastWebcamImageLoadTime = Time.time;
		}
		else//use cached tex
			yield return null;

		// A null texture ends the coroutine here, so the image area stays collapsed.
		if(lastLoadedWebcamImageTexture == null)
			yield break;

		// Hides the sub-header bar, sets the widget to the texture's native size, then shrinks it
		// to fit before making it opaque.
		subHeaderBarWidget.gameObject.SetActive(false);
		webcamImageTexture.mainTexture = lastLoadedWebcamImageTexture;
		webcamImageTexture.width = lastLoadedWebcamImageTexture.width;
		webcamImageTexture.height = lastLoadedWebcamImageTexture.height;
		SizeWebCamImageToFitToScreen();
		webcamImageTexture.color = new Color(255f,255f,255f,1f);
	}

	/// <summary>
	/// Fits the image inside the panel minus a 10-pixel width margin and a 110-pixel height margin,
	/// checking width first and then height, and keeping the aspect ratio. For example, a 1280x720
	/// image in a 650x500 panel has room for 640x390: the width step gives a scale of 50 and a size
	/// of 640x360, and since 360 is within 390 the height step does nothing. If the width already
	/// fits, the height check uses the native size.
	/// </summary>
	void SizeWebCamImageToFitToScreen()
	{
		if(lastLoadedWebcamImageTexture == null)
			return;

		//LAYOUT		
		//scale image to available width
		float panelAvailableWidth = panelCanvasAreaSprite.width - 10;
		float panelAvailableHeight = panelCanvasAreaSprite.height - 110;

		float desiredWidth = lastLoadedWebcamImageTexture.width;
		float desiredHeight = lastLoadedWebcamImageTexture.height;

		//scale width to fit to screen
		if(lastLoadedWebcamImageTexture.width > panelAvailableWidth)
		{
			float webcamImageWidthAsPercentOfInitialWidth = ((float)desiredWidth / 100f);
			float scaleBy = panelAvailableWidth / webcamImageWidthAsPercentOfInitialWidth;

			webcamImageTexture.width = Mathf.FloorToInt(panelAvailableWidth);
			webcamImageTexture.height = Mathf.FloorToInt((float)lastLoadedWebcamImageTexture.height / 100f * scaleBy);

			desiredWidth = webcamImageTexture.width;
			desiredHeight = webcamImageTexture.height;
		}

		if(desiredHeight > panelAvailableHeight)
		{
			float webcamImageHeightAsPercentOfInitialHeight = ((float)desiredHeight / 100f);
			float scaleBy = panelAvailableHeight / webcamImageHeightAsPercentOfInitialHeight;

			webcamImageTexture.height = Mathf.FloorToInt(panelAvailableHeight);
			webcamImageTexture.width = Mathf.FloorToInt((float)desiredWidth / 100f * scaleBy);
		}
	}

	/// <summary>
	/// Disabling shrinks the image to 2 pixels high, fades it to the inherited scroll-out minimum
	/// alpha and brings back the sub-header bar.
	/// </summary>
	void SetWebCamImageEnabled(bool shouldBeEnabled)
	{
		if(!shouldBeEnabled)
		{
			webcamImageTexture.height = 2;
			subHeaderBarWidget.gameObject.SetActive(true);
			webcamImageTexture.color = new Color(255f,255f,255f,alphaMinForScrollOut);
		}
		else
			subHeaderBarWidget.gameObject.SetActive(false);
	}

	/// <summary>
	/// Only a webcam symbol with a loaded texture needs refitting when the screen size changes.
	/// </summary>
	void AdaptUIToScreenSize()
	{
		if(managedSymbol.Content.SymbolType == SymbolType.WebCam && lastLoadedWebcamImageTexture != null)
		{
			SizeWebCamImageToFitToScreen();
		}
	}
	
	/// <summary>
	/// Stops any pending download by name, collapses the image and deactivates the object. The
	/// cache fields are kept.
	/// </summary>
	public override void Hide()
	{
		base.Hide();
		StopCoroutine("LoadInWebCamImage");

		SetWebCamImageEnabled(false);

		gameObject.SetActive(false);
	}	

	public void HandleClosePopupButtonClick()
	{
		ScrollOutAndHide();
		Terrascope.Instance.HidePopUp();
	}

	/// <summary>
	/// Counts huts as having listed places.
	/// </summary>
	public static bool HasListedPlaces(SymbolType symbol)
	{
		return HasListedPlaces(symbol,true);
	}
	/// <summary>
	/// Restaurant, Cafe and Bar always count; Hut counts only when includeHuts is true.
	/// </summary>
	public static bool HasListedPlaces(SymbolType symbol,bool includeHuts)
	{
		bool shouldIncludeHuts = includeHuts ? symbol == SymbolType.Hut : false;
		return 
			symbol == SymbolType.Restaurant || 
			symbol == SymbolType.Cafe || 
			symbol == SymbolType.Bar || shouldIncludeHuts;
	}

	/// <summary>
	/// Sets the starting layout values that Format then builds on.
	/// </summary>
	private void InitialiseLayoutVariables()
	{
		this.topOffset = 40f;
		this.labelVerticalSpacing = 14f;
	}
}
