/*
 * Fills one row of the restaurant, café and bar list from a SymbolManagedObject and passes
 * switch-on clicks to the menu controller. InitItem clears isInitialized at the start and sets it
 * again at the end. Toggle events raised while it resets listItemToggle are therefore dropped by
 * HandleListItemToggleClick. The name, price, description, rating stars and heart icon come from
 * the object's Content and from app-wide values read through CurrentApplicationInfo.
 */
using AssemblyCSharp;
using UnityEngine;

public class ListItemControllerRestaurantCafeBarMenu : MonoBehaviour
{

	public RatingStarsController ratingStarsController;
	public HeaderIconController headerIconController;
	public UIWidget canvas;
	public string pisteName;
	public UIToggle listItemToggle;
	public UISprite listItemBg;
	public UIToggle sliderToggle;
	public UIButton upgradeButton;

	public UISprite icon;
	public UISprite iconLovedIt;
	public UISprite icon_ratingStar1;
	public UISprite icon_ratingStar2;
	public UISprite icon_ratingStar3;
	public UISprite arrowIcon;
	public UILabel labelNameHeader;
	public UILabel labelNameValue;

	public UILabel labelPriceValue;
	public UILabel labelLiftValue;
	public UILabel labelDistanceFromMeValue;

	public UILabel labelDescription;

	public bool hasToBeBought;
	public Color listItemSelectedBgColor;
	public Color listItemDefaultColor;
	public Color listItemDisabledColor;
	public int listItemIndex;
	public SymbolManagedObject myManagedObject;
	public GameObject isPreviouslySelectedItemIndicatorBg;

	bool isInitialized = false;

	private string filledInHeartSpriteName = "FM_Heart_ON_@2x_psd";
	private string outlineHeartSpriteName = "FM_Heart_OFF_@2x_psd";

	public string targetSpriteName = string.Empty; 
	
	private void Start ()
	{
		// Lets every toggle in the group be off at once, so a selected row can be switched off
		// again.
		listItemToggle.optionCanBeNone = true;
	}

	public void HandleListItemToggleClick()
	{
		if( isInitialized == false){
			return;
		}
		// Only a switch to on reaches the menu controller; switching off does nothing here.
		if(UIToggle.current.value)
		{
			MenuControllerRestaurantCafeBarMenu.instance.HandleRestaurantMenuItemToggleOnPress(this);
		}

	}

	public void InitItem(SymbolManagedObject listMenuItemData)
	{
		isInitialized = false;

		listItemToggle.value = false;

		myManagedObject = listMenuItemData;

		headerIconController.Init(myManagedObject);

		icon_ratingStar1.gameObject.SetActive(false);
		icon_ratingStar2.gameObject.SetActive(false);
		icon_ratingStar3.gameObject.SetActive(false);

		bool showFull = CurrentApplicationInfo.DynamicInfo.ShowRestaurantListItemFullLength;
		// Full-length mode passes -1 as the length. Otherwise the configured length caps the
		// upper-cased name. In full-length mode the label width is also doubled so the longer text
		// fits.
		int titleLength = showFull ? -1 : CurrentApplicationInfo.DynamicInfo.RestaurantListItemTitleLength;
		labelNameValue.text = UIMainController.AbbreviateTextAsNeeded(listMenuItemData.Content.Name.ToUpper(), titleLength);
		if( showFull)
			labelNameValue.width *= 2;
		if(myManagedObject.Content != null && myManagedObject.Display_Price != null)
		{
			// Without Content or a display price, the price label is left empty rather than
			// showing a formatted blank.
			labelPriceValue.text = LocalizationUtils.LabelPrice(myManagedObject.Display_Price);
		}
		else{
			labelPriceValue.text = string.Empty;
		}

		labelLiftValue.text = string.Empty;
		labelDistanceFromMeValue.text = string.Empty;

		// The description label is hidden or shown by the app-wide flag, and its text is filled
		// only when shown.
		labelDescription.gameObject.SetActive(CurrentApplicationInfo.GetGO().usesDescriptions);
		if (CurrentApplicationInfo.GetGO().usesDescriptions)
		{
			labelDescription.text = listMenuItemData.Content.Description;
		}

		if(myManagedObject != null && myManagedObject.Content != null)
		{
			// Stars
			int symbolRating = myManagedObject.Content.Rating.HasValue ? myManagedObject.Content.Rating.Value : 0;
			ratingStarsController.Init(symbolRating, CurrentApplicationInfo.GetAppSkin().SymbolColorForMenus);
			
			// The heart sprite is changed only when this symbol type has listed places. Otherwise
			// iconLovedIt keeps its previous sprite, but its color is still set below.
			bool listedInMyPlaces = SymbolPopUp.HasListedPlaces(myManagedObject.Content.SymbolType);
			if (listedInMyPlaces)
			{
				if(myManagedObject.LovedIt)
				{
					iconLovedIt.spriteName = filledInHeartSpriteName;
				}
				else{
					iconLovedIt.spriteName = outlineHeartSpriteName;
				}
			}
			
			iconLovedIt.color = CurrentApplicationInfo.GetColorScheme<FMColorSchemeBase>().GetPrimary();
		}
		
		isInitialized = true;
	}
}
