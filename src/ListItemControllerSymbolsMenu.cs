/*
 * Drives one row of the symbol list. The row shows a symbol's name and icon, and its eye toggle
 * changes map visibility for that symbol type, or for all labels. InitItem picks the widgets to
 * fill by ApplicationType. Ski, Torlelin and PrisaZo rows use a texture, the eye toggle and an
 * optional handler, while TordeLor rows use an atlas sprite and a separator. isInitialized is set
 * only at the end of InitItem, so toggle events raised while initial states are set are dropped.
 */
using AssemblyCSharp;
using UnityEngine;

public class ListItemControllerSymbolsMenu : MonoBehaviour
{
	/// <summary>
	/// Receives the row's symbol type and the toggle's new state.
	/// </summary>
	public delegate void ListItemToggled( SymbolType symbol, bool toggledOn);
	private ListItemToggled onListItemToggled;

	[Header("Generic")]
	public UILabel labelName;
	public UIToggle listItemToggle;

	[Header("DalvoLix (Ski/Hike/Torlelin)")]
	public UITexture iconTex;
	public UIToggle eyeToggle;
	public UISprite arrowIcon;
	
	[Header("Val d'Isere")]
	public UISprite icon;
	public GameObject separator;
	
	/// <summary>
	/// Marks the row that stands for map labels as a whole rather than for one symbol type.
	/// </summary>
	private bool labelSymbol = false; 
	
	private SymbolType targetSymbolType;

	private bool isInitialized = false;
	
	/// <summary>
	/// Only the DalvoLix, Torlelin and PrisaZo branch stores the toggle handler; TordeLor rows
	/// never raise onListItemToggled.
	/// </summary>
	public void InitItem(string targetName, bool labelSymbol_, SymbolType symbolType, bool isEyeOn, bool isLast, ListItemToggled listItemToggledHandler = null)
	{
		targetSymbolType = symbolType;
		labelName.text = UIMainController.AbbreviateTextAsNeeded(targetName.ToUpper());

		labelSymbol = labelSymbol_;

		AppSettings settings = CurrentApplicationInfo.GetGO().settings;

		ApplicationType app = CurrentApplicationInfo.GetApplicationType();
		if (app == ApplicationType.Ski ||
		    app == ApplicationType.Torlelin ||
		    app == ApplicationType.PrisaZo)
		{
			// Renames this GameObject to the display name.
			name = targetName;
			eyeToggle.value = isEyeOn;
			onListItemToggled = listItemToggledHandler;
			// The arrow is shown only when a handler was passed.
			arrowIcon.gameObject.SetActive(listItemToggledHandler != null);
			// A label row takes the map-label icon from settings, and a symbol row takes the icon
			// for its type.
			ChangeTexture(labelSymbol ? settings.mapLabel.icon : settings.GetSymbolIcon(symbolType));
		}
		else if (app == ApplicationType.TordeLor)
		{
			// The sprite name is "Symbol" plus the enum name, e.g. a value X gives "SymbolX". The
			// icon is then scaled by 0.5.
			ChangeIcon(GetSymbolSpriteName(symbolType), 0.5f);
			// startsActive sets the toggle's initial state, and the separator is hidden under the
			// last row.
			listItemToggle.startsActive = isEyeOn;
			separator.SetActive(!isLast);
		}
		else
		{
			Debug.LogError("Unknown app: " + app);
		}

		isInitialized = true;
	}

	public static string GetSymbolSpriteName(SymbolType symbol)
	{
		return ("Symbol" + symbol.ToString());
	}

	public void HandleListItemTogglePress () 
	{
		if(! isInitialized){ // OnPress event also sent when InitItem() sets item's original check state, disregard that event
			return;
		}
		if (onListItemToggled != null)
		{
			onListItemToggled(targetSymbolType, UIToggle.current.value);
		}
	}

	public void HandleEyeTogglePress ()
	{
		_HandleEyeTogglePress(UIToggle.current.value);
	}

	public void _HandleEyeTogglePress(bool toggledOn)
	{
		if( isInitialized == false){ // OnPress event also sent when InitItem() sets item's original check state, disregard that event
			return;
		}

		if (! labelSymbol)
		{
			// A symbol row changes visibility for its own type, while the label row switches the
			// whole label manager on or off.
			Terrascope.Instance.SymbolManager.Visibility.SetTypeVisible(targetSymbolType, toggledOn);
		}
		else if(Terrascope.Instance)
		{
			Terrascope.Instance.LabelManager.Enabled = toggledOn;
		}

		ApplicationType app = CurrentApplicationInfo.GetApplicationType();

		if(app == ApplicationType.TordeLor)
		{
			// Only TordeLor rows recolor the label and icon and send an analytics event for the
			// symbol.
			ToggleButtonColor(toggledOn);
			
			// Analytic event
			TordeLorNative.GoogleAnalyticsSymbolEvent(targetSymbolType);
		}
	}

	void Start ()
	{
		ApplicationType app = CurrentApplicationInfo.GetApplicationType();
		if (app == ApplicationType.Ski ||
			app == ApplicationType.Torlelin ||
			app == ApplicationType.PrisaZo)
		{
			// On phones the toggle may be switched off with no row in its group selected.
			if(DisplayManager.instance.Device == DisplayManager.DeviceType.Phone){
				listItemToggle.optionCanBeNone = true;
			}
		}
	}

	private void ToggleButtonColor(bool toggledOn)
	{
		TordelorColorScheme colorScheme = CurrentApplicationInfo.GetColorScheme<TordelorColorScheme>();
		// Pressed and normal colors come from the TordeLor color scheme, and both the label and
		// the icon receive the same color.
		Color newColor = toggledOn ? colorScheme.buttonPressed : colorScheme.buttonNormal;
		labelName.color = newColor;
		icon.color = newColor;
	}
	
	private void ChangeTexture(Texture tex)
	{
		if(tex == null)
		{
			Debug.LogError("Texture is null");
		}
		iconTex.mainTexture = tex;
	}
	
	private void ChangeIcon(string iconName, float scale)
	{
		// A missing sprite is logged only in debug builds. The name is still applied unless it is
		// empty.
		if (icon.atlas.GetSprite(iconName) == null && Debug.isDebugBuild)
		{
			Debug.LogError ("There is no icon for current symbol type: " + iconName);
		}

		if( iconName == "") return;

		icon.spriteName = iconName;
		icon.MakePixelPerfect();

		// This multiplies the transform's current scale, so 0.5 halves it.
		icon.transform.localScale *= scale;

	}

	public void OnToggle()
	{
		if (onListItemToggled != null)
		{
			onListItemToggled(targetSymbolType, UIToggle.current.value);
			// After the handler runs, pages are switched through a SwitchMenuControllerPages on
			// the same GameObject, and only when a handler is set.
			GetComponent<SwitchMenuControllerPages>().SwitchPages();
		}
	}
}
