/*
 * Fills one freeride piste row in the pistes menu from a PisteManagedObject. It sets the labels,
 * the loved-it and skied-it icons, the rating stars, the enabled slider and the selection state.
 * Every component listed in the four colour arrays is tinted with the piste's colour. The owner
 * and managedObject fields come from the SelectableListItem base class, and myPisteManagedObject
 * reads back the same object. InitItem must run before the row shows meaningful data.
 */
using UnityEngine;
using AssemblyCSharp;

public class ListItemControllerPistesFreerideMenu : SelectableListItem<PisteManagedObject> {
	
	[Header("ListItem FreeridePiste")]
	public RatingStarsController ratingStarsController;
	public UIWidget canvas;
	public UIPanel mainPanel;
	public string pisteName;

	//Generic color components, can be used for any PisteType 
	public UISprite[] spritesToBeColoredInPistedColor;
	public UIButton[] buttonsToBeColoredInPistedColor;
	public AnimatedColor[] AnimatedColorCompsToBeColoredInPistedColor;
	public UILabel[] LabelsToBeColoredInPisteColor;
	
	public UIToggle sliderToggle;
	public UIButton upgradeButton;	
	
	public UISprite icon;
	public UISprite icon_ratingStar1;
	public UISprite icon_ratingStar2;
	public UISprite icon_ratingStar3;
	public UISprite arrowIcon;
	
	public UILabel labelNameHeader;
	public UILabel labelNameValue;
	public UILabel labelCompoundGradeValue;
	public UILabel labelGradeHeader;
	public UILabel labelGradeValue;
	public UILabel labelOrientationValue;
	public UILabel labelLengthHeader;
	public UILabel labelLengthValue;
	public UILabel labelVerticalHeader;
	public UILabel labelVerticalValue;
	public UILabel labelLiftHeader;
	public UILabel labelLiftValue;
	public UILabel labelStartHeader;
	public UILabel labelStartValue;
	public UILabel labelFinishHeader;
	public UILabel labelFinishValue;
	public UILabel labelDescription;
	
	public UISprite iconLovedIt;
	public UISprite iconSkiedIt;
	
	public string targetSpriteName = string.Empty;
	private string filledInHeartSpriteName = "FM_Heart_ON_@2x_psd";
	private string outlineHeartSpriteName = "FM_Heart_OFF_@2x_psd";
	private string filledInMountainSpriteName = "FM_ISkiedIt_ON";
	private string outlineMountainSpriteName = "FM_ISkiedIt_OFF";	
	
	public PisteManagedObject myPisteManagedObject
	{
		get { return managedObject; }
	}
	
	public void InitItem(MenuControllerPistesFreerideMenu owner_, PisteManagedObject managedObject_, bool selected){
		// Invalid data is only reported, and only in the map scene. The row is still filled in
		// afterwards, so missing content fields show up as unchanged labels.
		bool isInitialized = DataValidation.IsValidPisteData(managedObject_);
		if(!isInitialized && UIMainController.instance.IsInMapScene())
		{
			Debug.LogWarning("ListItemControllerPistesFreerideMenu: No valid data for item!!!");
		}
		
		owner = owner_;
		managedObject = managedObject_;
	
		pisteName = managedObject.Content.Name;
		// The check is on Content.Name, but the text shown is Display_Name_UpperCase, cut to 17
		// characters by AbbreviateTextAsNeeded.
		if(pisteName != null)
		{
			labelNameValue.text = UIMainController.AbbreviateTextAsNeeded(managedObject.Display_Name_UpperCase, 17);
		}
	
		if(managedObject.Display_FreerideCompoundGrade != null){
			labelCompoundGradeValue.text = managedObject.Display_FreerideCompoundGrade;
		}
	
		// Lifts take precedence. If they are null, the free-text Access value is shown instead. If
		// both are null, the label keeps its previous text.
		if(managedObject.Content.Lifts != null){
			labelLiftValue.text = managedObject.Display_Lifts_UpperCase;
		}else if(managedObject.Content.Access != null){
			labelLiftValue.text = managedObject.Content.Access;
		}
	
		labelLengthValue.text = managedObject.Display_CompoundStats;
		
		labelDescription.text = managedObject.Content.ShortDescription;
	
		// Each flag chooses between the filled and the outline sprite, so a reused row always gets
		// one of the two.
		if(myPisteManagedObject.LovedIt){
			iconLovedIt.spriteName = filledInHeartSpriteName;
		}else{
			iconLovedIt.spriteName = outlineHeartSpriteName;
		}
		
		if(myPisteManagedObject.SkiedIt){
			iconSkiedIt.spriteName = filledInMountainSpriteName;
		}else{
			iconSkiedIt.spriteName = outlineMountainSpriteName;
		}

		// A null rating shows as zero stars. Stars use GetMenuColor, while the other components
		// use GetColour.
		ratingStarsController.Init((myPisteManagedObject.Content.Rating == null) ? 0 : (int)myPisteManagedObject.Content.Rating, managedObject_.GetMenuColor());
	
		Color targetColor = managedObject_.GetColour();
	
	
	
		//Loop after all the sprites in array
		for(int tempCompCounter = 0; tempCompCounter < spritesToBeColoredInPistedColor.Length; tempCompCounter++){
			spritesToBeColoredInPistedColor[tempCompCounter].color = targetColor;
		}
		//Loop after all the buttons in array
		for(int tempCompCounter = 0; tempCompCounter < buttonsToBeColoredInPistedColor.Length; tempCompCounter++){
			buttonsToBeColoredInPistedColor[tempCompCounter].defaultColor = targetColor;
			buttonsToBeColoredInPistedColor[tempCompCounter].pressed = targetColor;
			buttonsToBeColoredInPistedColor[tempCompCounter].defaultColor = targetColor;
			buttonsToBeColoredInPistedColor[tempCompCounter].hover = targetColor;
			// UpdateColor(true) applies the new colours at once, without waiting for a hover or
			// press transition.
			buttonsToBeColoredInPistedColor[tempCompCounter].UpdateColor(true);
		}
		
		//Loop after all the animatedcolors where overlay to keep its base alpha
		for(int tempCompCounter = 0; tempCompCounter < AnimatedColorCompsToBeColoredInPistedColor.Length; tempCompCounter++){
			// Only RGB is replaced. For example, an overlay at alpha 0.3 stays at 0.3 in the piste
			// colour.
			AnimatedColorCompsToBeColoredInPistedColor[tempCompCounter].color = new Color(
				targetColor.r,
				targetColor.g,
				targetColor.b,
				AnimatedColorCompsToBeColoredInPistedColor[tempCompCounter].color.a//Mantains the original AnimatedColor alpha
			);
		}
		
		//Loop after all the labels in array
		for(int tempCompCounter = 0; tempCompCounter < LabelsToBeColoredInPisteColor.Length; tempCompCounter++){
			LabelsToBeColoredInPisteColor[tempCompCounter].color = targetColor;
		}
	
		sliderToggle.value = managedObject.Enabled;
	
		// Called last, so the base class's selection styling is applied on top of the colours set
		// above.
		SetSelected(selected);
	}
	
}
