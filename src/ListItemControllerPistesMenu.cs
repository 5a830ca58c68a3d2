/*
 * Fills one generic row of the pistes menu from an IManagedObjectUIProxy. Which widgets are used
 * depends on CurrentApplicationInfo.GetApplicationType(). One group of application types shows a
 * description, the eye, heart and mountain icons and an enabled slider. Another type shows a
 * length label, an opening-hours component and a heart toggle. Any other type only logs an error.
 * The heart toggle writes back to the managed object through OnClickHeart.
 */
using System;
using AssemblyCSharp;
using UnityEngine;

public class ListItemControllerPistesMenu : SelectableListItem<IManagedObjectUIProxy>
{
	[Header("Generic Properties")]
	public Color mainColor;
	public UILabel labelNameValue;
	public UILabel labelTitleProperties;
	public UILabel labelDescription;
	
	[Header("DalvoLix (Ski/Hike)")]
	public UIToggle sliderToggle;
	public UISprite iconSkiedIt;
	public UISprite iconLovedIt;
	public AnimatedColor eyeOnSprite;
	public AnimatedColor eyeOffSprite;
	
	[Header("Val d'Sellavan")]
	public UIToggle toggleLovedIt;
	
	private string filledInMountainSpriteName = "FM_ISkiedIt_ON";
	private string outlineMountainSpriteName = "FM_ISkiedIt_OFF";
	private string heartSpriteOn = "FM_Heart_ON_@2x_psd";
	private string heartSpriteOff = "FM_Heart_OFF_@2x_psd";
	
	public int maxTitleLength = 13;

	public void InitItem(MenuControllerPistesMenu owner_, IManagedObjectUIProxy obj, bool selected)
	{
		owner = owner_;
		managedObject = obj;

		mainColor = managedObject.MenuColor;

		// Names longer than maxTitleLength (13 by default) are cut by AbbreviateTextAsNeeded.
		labelNameValue.text = UIMainController.AbbreviateTextAsNeeded(managedObject.Name.ToUpper(), maxTitleLength);
		
		labelTitleProperties.text = managedObject.TitleProperties;


		ApplicationType desiredApplicationType = CurrentApplicationInfo.GetApplicationType();

		if(desiredApplicationType == ApplicationType.Ski ||
		   desiredApplicationType == ApplicationType.Torlelin ||
			desiredApplicationType == ApplicationType.PrisaZo)
		{
			// The description label is hidden when the app does not use descriptions. The
			// background's bottom anchor then moves to the properties label, so the row ends at
			// the last visible text.
			labelDescription.gameObject.SetActive(CurrentApplicationInfo.GetGO().usesDescriptions);
			if(CurrentApplicationInfo.GetGO().usesDescriptions)
			{
				labelDescription.text = managedObject.ShortDescription;
				background.bottomAnchor.target = labelDescription.transform;
			}
			else
			{
				background.bottomAnchor.target = labelTitleProperties.transform;
			}

			// The eye sprites take the menu colour but keep their own alpha, so their relative
			// fading is kept.
			eyeOnSprite.color = new Color(mainColor.r, mainColor.g, mainColor.b, eyeOnSprite.color.a);
			eyeOffSprite.color = new Color(mainColor.r, mainColor.g, mainColor.b, eyeOffSprite.color.a);
			iconLovedIt.color = iconSkiedIt.color = mainColor;
			iconSkiedIt.spriteName = obj.DoneIt ? filledInMountainSpriteName : outlineMountainSpriteName;
			iconLovedIt.spriteName = obj.LovedIt ? heartSpriteOn : heartSpriteOff;

			sliderToggle.value = obj.Enabled;
		}
		else if(desiredApplicationType == ApplicationType.TordeLor)
		{
			labelDescription.text = LocalizationUtils.LengthOfPiste(obj.Length);
			// Needs a TordelorOpeningUI on the same GameObject. Without one, GetComponent returns
			// null and the SetId call throws.
			GetComponent<TordelorOpeningUI>().SetId(managedObject.Id);
			toggleLovedIt.value = obj.LovedIt;
		}
		else
		{
			Debug.LogError("Not Implemented for current app: "+desiredApplicationType);
		}

		// Runs for every application type, including the error case.
		SetSelected(selected);
	}

	public void OnClickHeart()
	{
		// Copies the heart toggle's state onto the managed object. This only takes effect where
		// toggleLovedIt is wired up.
		managedObject.LovedIt = toggleLovedIt.value;
	}
}
