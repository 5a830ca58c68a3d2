/*
 * Shows one place's details and lets the user mark it loved, find it on the map or read its
 * comments. initMenuData stores the symbol and fills the header, name, price, stars, properties,
 * description, toggle and speech bubble, and the handlers then act on that stored symbol. Show
 * adds the close and back listeners once, and it registers this menu as the current page every
 * time.
 */
using System.Collections.Generic;
using System.Text;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Filled by initMenuData, from the restaurants list or the place's pop-up.
/// </summary>
public class MenuControllerRestaurantDetailMenu : MenuController
{
	[Header("RestaurantDetailMenu")]
	public HeaderIconController headerIconController;
	public RatingStarsController ratingStarsController;
	public UILabel labelNameValue;
	public UILabel labelPriceValue;
	public UILabel labelProperties;
	public UILabel labelDescription;
	public UIToggle toggleLovedIt;
	public SocialBarControllerSpeechBubble speechBubble;
	public UIButton buttonCloseMenu;
	public UIButton buttonBackToPreviousMenu;

	private SymbolManagedObject managedSymbol;
	/// <summary>
	/// True while initMenuData sets the loved-it toggle, so the toggle's change event is not
	/// written back to the symbol.
	/// </summary>
	private bool isSettingData;
	private bool isFirstShowingEver = true;

	protected static MenuControllerRestaurantDetailMenu _instance;

	public static MenuControllerRestaurantDetailMenu instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (MenuControllerRestaurantDetailMenu)GameObject.FindObjectOfType(typeof(MenuControllerRestaurantDetailMenu));
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerRestaurantDetailMenu in the scene.");
				}
			}
			return _instance;
		}
	}

	public override void Awake()
	{
		base.Awake();
		MainMenuPanelGO.SetActive(false);
	}

	public void initMenuData(SymbolManagedObject symbol)
	{
		// Stored before the check, so a symbol with no content still drives the buttons while the
		// widgets keep their old values.
		managedSymbol = symbol;
		if (symbol == null || symbol.Content == null)
			return;

		isSettingData = true;
		SymbolContent content = symbol.Content;
		if (headerIconController)
			headerIconController.Init(symbol);
		if (labelNameValue)
			labelNameValue.text = content.Name.ToUpper();
		// A place with no price gets an empty label, not the previous place's price.
		if (labelPriceValue)
			labelPriceValue.text = symbol.Display_Price != null ? LocalizationUtils.LabelPrice(symbol.Display_Price) : string.Empty;
		// A missing rating shows zero stars, drawn in the skin's symbol colour.
		if (ratingStarsController)
			ratingStarsController.Init(content.Rating ?? 0, CurrentApplicationInfo.GetAppSkin().SymbolColorForMenus);
		if (labelProperties)
			labelProperties.text = FormatProperties(symbol.DetailsPageOptionalDisplayProperties);
		if (labelDescription)
		{
			// The text is set even when the app hides descriptions.
			labelDescription.gameObject.SetActive(CurrentApplicationInfo.GetGO().usesDescriptions);
			labelDescription.text = content.Description;
		}
		if (toggleLovedIt)
			toggleLovedIt.value = symbol.LovedIt;
		if (speechBubble)
			speechBubble.InitItem(new SymbolCommentableProxy(symbol));
		isSettingData = false;
	}

	/// <summary>
	/// Skips properties with empty values and puts a newline only between entries. Labels are
	/// optional, and each value is wrapped in NGUI bold markup. Example: (Seats, 40), (no label,
	/// Terrace), (Phone, empty) gives Seats: [b]40[/b], a newline, then [b]Terrace[/b].
	/// </summary>
	static string FormatProperties(List<DisplayProperty> props)
	{
		if (props == null)
			return string.Empty;
		StringBuilder sb = new StringBuilder();
		foreach (DisplayProperty p in props)
		{
			if (string.IsNullOrEmpty(p.value))
				continue;
			if (sb.Length > 0)
				sb.Append('\n');
			if (!string.IsNullOrEmpty(p.label))
				sb.Append(p.label).Append(": ");
			sb.Append("[b]").Append(p.value).Append("[/b]");
		}
		return sb.ToString();
	}

	public void SetButtonBackToPreviousMenuVisible(bool visible)
	{
		if (buttonBackToPreviousMenu)
			buttonBackToPreviousMenu.gameObject.SetActive(visible);
	}

	public override void Show()
	{
		base.Show();
		if (isFirstShowingEver)
		{
			if (buttonCloseMenu)
				buttonCloseMenu.onClick.Add(new EventDelegate(this, "OnButonPressClose"));
			if (buttonBackToPreviousMenu)
				buttonBackToPreviousMenu.onClick.Add(new EventDelegate(this, "GoBackToPreviousMenu"));
			isFirstShowingEver = false;
		}
		UIMainController.instance.SetCurrentPage(this);
	}

	public void OnLovedItToggled()
	{
		if (!isSettingData && managedSymbol != null && toggleLovedIt)
			managedSymbol.LovedIt = toggleLovedIt.value;
	}

	public void OnButtonPressLocation()
	{
		if (managedSymbol == null)
			return;
		// The menu is closed before the view snaps to the place and highlights it without its
		// pop-up.
		UIMainController.instance.CloseOpenMenu(false);
		managedSymbol.SnapToStandardView();
		Terrascope.Instance.HighlightSymbolWithoutPopUp(managedSymbol);
	}

	public void OnButtonPressComments()
	{
		if (managedSymbol == null || MenuControllerCommentsMenu.instance == null)
			return;
		MenuControllerCommentsMenu.instance.InitMenuItems(new SymbolCommentableProxy(managedSymbol));
		UIMainController.instance.SwitchToMenu(MenuControllerCommentsMenu.instance);
	}
}
