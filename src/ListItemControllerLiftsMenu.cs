/*
 * Fills and drives one row of the lifts menu for a single lift object. InitMenuItem stores the
 * owner and lift, sets the name label and separator, then fills one of two widget groups by
 * application type: text labels plus a loaded texture for Ski, Torlelin and PrisaZo, or a coloured
 * status label, atlas sprite and live-opening component for TordeLor. Any other type only logs an
 * error. It ends by calling SetSelected, which highlights the lift through Terrascope when
 * selected and clears it otherwise, so both methods depend on managedObject having been set first.
 */
using UnityEngine;
using AssemblyCSharp;

public class ListItemControllerLiftsMenu : SelectableToggleListItem<LiftManagedObject>
{
	
	[Header("Generic")]
	public UILabel labelNameValue;
	public UISprite separator;

	[Header("DalvoLix (Ski/Hike)")]
	public UITexture iconTexture;
	public UILabel typeValue;
	public UILabel distanceValue;
	public UILabel durationValue;
	public UILabel capacityValue;
	public UILabel otherProperties;
	
	[Header("WelraVel")]
	public UILabel labelStatus;
	public UILabel labelOpenTime;
	public UISprite iconSprite;
	/// <summary>
	/// When false, the separator widget is never touched, whatever useSeparator says.
	/// </summary>
	public bool hasSeparator = true;

	/// <see cref="SelectableListItem{T}.SetSelected"/>
	public override void SetSelected(bool selected)
	{	
		base.SetSelected(selected);
		if (selected)
		{
			// Selecting goes through Terrascope so the map highlight happens without a popup.
			Terrascope.Instance.HighlightLiftWithoutPopUp(managedObject);
		}
		else
		{
			// Deselecting clears only this lift's own highlight.
			managedObject.Highlight(false);
		}
	}

	/// <summary>
	/// Always moves the view to the lift, but only TordeLor also highlights it and closes the menu.
	/// </summary>
	public void HandleLocationArrowButtonPress()
	{
		managedObject.SnapToStandardView();

		ApplicationType type = CurrentApplicationInfo.GetApplicationType();
		if (type == ApplicationType.TordeLor)
		{
			Terrascope.Instance.HighlightLiftWithoutPopUp(managedObject);
			PageSwitcher.instance.CloseMenu();
		}
	}

	/// <see cref="SelectableListItem{T}.InitMenuItem"/>
	public void InitMenuItem(MenuControllerLiftsMenu owner_, LiftManagedObject obj, bool useSeparator, bool selected)
	{
		owner = owner_;
		managedObject = obj;

		LiftContent lift = obj.Content;

		labelNameValue.text = lift.Name.ToUpper();
		if (hasSeparator)
		{
			separator.gameObject.SetActive(useSeparator);
		}

		ApplicationType type = CurrentApplicationInfo.GetApplicationType();
		if (type == ApplicationType.Ski || type == ApplicationType.Torlelin || type == ApplicationType.PrisaZo)
		{
			typeValue.text = LocalizationUtils.LiftTypeDisplayText(lift.LiftType).ToUpper();
			// Vertical and length are joined by two spaces and a bar, for example "300m  | 1200m".
			distanceValue.text = obj.Display_Vertical2 + "  | " + obj.Display_Length;
			
			// A null duration leaves the label's previous text, while an empty string shows
			// UNKNOWN.
			if (lift.Duration != null)
			{
				durationValue.text = (lift.Duration.Length > 0) ? lift.Duration : "UNKNOWN";
			}
			
			capacityValue.text = lift.Capacity.ToString();
			otherProperties.text = LocalizationUtils.LabelLiftsItemUplift + " [b]" + lift.UpliftCapacity.ToString() + "[/b]";

			// Add opening time if we can
			if (CurrentApplicationInfo.GetGO().usesLiftOpenHours)
			{
				// Opening hours are appended only when live info exists and its working hours did
				// not fail; otherwise only the uplift line shows.
				LiveStatusUtils.LiveStatusInfo info = Terrascope.Instance.LiveStatusController.GetLiftInfo(lift.Id);
				if (info != null && !info.isWorkingHoursFailed)
				{
					otherProperties.text += string.Format("\n{0} [b]{1}[/b]", LocalizationUtils.LabelPistesItemOpen, info.GetFormattedWorkingHours());
				}
			}

			iconTexture.mainTexture = GetLiftIconTexture(managedObject.Content.LiftType);
		}
		else if (type == ApplicationType.TordeLor)
		{
			TordelorColorScheme vdiScheme = CurrentApplicationInfo.GetColorScheme<TordelorColorScheme>();
			labelStatus.color = lift.IsOpened ? vdiScheme.statusOpen : vdiScheme.statusClosed;
			labelStatus.text = LocalizationUtils.Status(lift.IsOpened);

			// The sprite is set to its native pixel size, and then that scale is halved.
			SetIcon(iconSprite, lift.LiftType);
			iconSprite.MakePixelPerfect();
			iconSprite.transform.localScale *= 0.5f;

			// Add live status check
			GetComponent<TordelorOpeningUI>().SetId(lift.Id);
		}
		else
		{
			Debug.LogError("Not Implemented for current app: " + type);
		}

		SetSelected(selected);
	}

	private void SetIcon(UISprite sprite, LiftType type)
	{
		// The name is "Lift" plus the enum name, so LiftType.Gondola gives "LiftGondola".
		string spriteName = "Lift" + type.ToString();

		// This checks the atlas of the iconSprite field, not the passed sprite; the log appears
		// only in debug builds, and the name is assigned either way.
		if (iconSprite.atlas.GetSprite(spriteName) == null && Debug.isDebugBuild)
		{
			Debug.LogError("There is no icon for current lift type: " + spriteName);
		}

		sprite.spriteName = spriteName;
	}

	public static Texture GetLiftIconTexture(LiftType liftType)
	{
		// Cases append a file name to this folder, so Chair loads
		// "Textures/Icons/popup_Icon_Lift_ChairLift_@2x".
		string path = "Textures/Icons/";

		switch (liftType)
		{
			case LiftType.Button:
				path += "popup_Icon_Lift_Button_@2x";
				break;
			case LiftType.CableCar:
				path += "popup_Icon_Lift_CableCar_@2x";
				break;
			case LiftType.Carpet:
				path += "popup_Icon_Lift_Carpet_@2x";
				break;
			case LiftType.Chair:
				path += "popup_Icon_Lift_ChairLift_@2x";
				break;
			case LiftType.Drag:
				path += "popup_Icon_Lift_Drag_@2x";
				break;
			case LiftType.ExpressChair:
				path += "popup_Icon_Lift_ChairExpress_@2x";
				break;
			case LiftType.Funicular:
				path += "popup_Icon_Lift_Funicular_@2x";
				break;
			case LiftType.Gondola:
				path += "popup_Icon_Lift_Gondola_@2x";
				break;
			case LiftType.Rope:
				path += "popup_Icon_Lift_Rope_@2x";
				break;
			case LiftType.TBar:
				path += "popup_Icon_Lift_TBar_@2x";
				break;
			default:
				// An unknown type keeps the bare folder path, which then goes to Resources.Load.
				Debug.LogError("Unknown lift type: " + liftType);
				break;
		}
		Texture texture = Resources.Load(path) as Texture;
		if (texture == null)
		{
			Debug.LogError("Failed to load texture for lift " + liftType + " at path: " + path);
		}

		// This can be null when loading fails, and InitMenuItem assigns it to the texture
		// unchecked.
		return texture;
	}
}
