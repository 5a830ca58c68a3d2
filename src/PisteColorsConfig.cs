using System;
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;
using Vectrosity;

/// <summary>
/// Maps piste types to configured line and filter colours, a dashed style, an icon and a used flag.
/// An extreme off-piste takes colorFreerideExtreme instead of the colors array; every other lookup
/// goes through GetPisteColors.
/// </summary>
public class PisteColorsConfig : MonoBehaviour {

	public PisteColor[] colors;

	public PisteColor colorFreerideExtreme;
	
	[Serializable]
	public class PisteColor : ConfigColor {
		public PisteType pisteType;

		public bool used;

		public override int type
        {
            get
            {
                return (int) pisteType;
            }
        }

		public override string filterBgIcon
		{
			get
			{
				return "icon_skiier_@2x";
			}
		}

		public override string GetFilterName()
		{
			// Filter names follow the map's region: US naming for Region.USA, EU naming for every
			// other region.
			return Terrascope.Instance.TerrainManager.MapMetaData.Region == Region.USA ?
				    LocalizationUtils.FilterNameUS(pisteType) :
			    	LocalizationUtils.FilterNameEU(pisteType);
		}
		
		public override Color FilterNameColor(bool on)
		{
			// Dashed styles and black pistes count as dark: white text when on, black when off.
			// Other types use the scheme's dark grey when on and their own filter colour when off.
			bool isDark = colorType == ColorType.Dashed || pisteType == PisteType.Black;
			
			FMColorSchemeBase colorScheme = CurrentApplicationInfo.GetColorScheme<FMColorSchemeBase>();
			return isDark ? (on ? Color.white : Color.black) : (on ? colorScheme.GetDarkGrey() : filterColor);
		}
		
		/// <summary>
		/// Copies every field set here, including the inherited colour fields.
		/// </summary>
		public void CopyFrom(PisteColor pc)
		{
			colorType = pc.colorType;
			lineColor = pc.lineColor;
			filterColor = pc.filterColor;
			pisteType = pc.pisteType;
			used = pc.used;
		}
	}

	public List<PisteColor> GetUsedColors(bool includeOffPistes) {

		List<PisteColor> colorList = new List<PisteColor>();

		foreach (PisteColor colors in this.colors) {

			// Off-pistes are dropped only when includeOffPistes is false; entries must also be
			// marked used.
			if (!includeOffPistes && colors.pisteType == PisteType.OffPiste) {
				continue;
			}

			if (colors.used) {
				colorList.Add(colors);
			}
		}

		return colorList;
	}


	public Color GetUIColor(PisteContent content) {
		return GetUIColor(content.PisteType, content.IsExtreme);
	}

	public Color GetUILightColor(PisteContent content) {
		return GetUILightColor(content.PisteType, content.IsExtreme);
	}

	public Color GetLineColor(PisteContent content) {
		return GetLineColor(content.PisteType, content.IsExtreme);
	}

	public bool IsDashed(PisteContent content) {
		return IsDashed(content.PisteType, content.IsExtreme);
	}

	public bool IsUsed(PisteContent content) {
		return IsUsed(content.PisteType, content.IsExtreme);
	}

	public string GetFilterBgIcon(PisteContent content)
	{
		return GetFilterBgIcon(content.PisteType, content.IsExtreme);
	}

	public Color GetUIColor(PisteType type, bool isExtreme) {
		if (type == PisteType.OffPiste && isExtreme) {
			return colorFreerideExtreme.filterColor;
		}
		return GetPisteColors(type).filterColor;
	}

	public Color GetUILightColor(PisteType type, bool isExtreme) {
		return MakeLightColor(GetUIColor(type, isExtreme));
	}

	public static Color MakeLightColor(Color c) {
		// Moves the colour 30% toward white, e.g. pure blue (0,0,1) becomes (0.3,0.3,1).
		return Color.Lerp(c, Color.white, 0.3f);
	}

	public Color GetLineColor(PisteType type, bool isExtreme) {
		if (type == PisteType.OffPiste && isExtreme) {
			return colorFreerideExtreme.lineColor;
		}
		return GetPisteColors(type).lineColor;
	}

	public bool IsDashed(PisteType type, bool isExtreme) {
		if (type == PisteType.OffPiste && isExtreme) {
			return colorFreerideExtreme.colorType == ConfigColor.ColorType.Dashed;
		}
		return GetPisteColors(type).colorType == ConfigColor.ColorType.Dashed;
	}

	public bool IsUsed(PisteType type, bool isExtreme) {
		if (type == PisteType.OffPiste && isExtreme) {
			return colorFreerideExtreme.used;
		}
		return GetPisteColors(type).used;
	}

	public string GetFilterBgIcon(PisteType type, bool isExtreme)
	{
		if (type == PisteType.OffPiste && isExtreme) {
			return colorFreerideExtreme.filterBgIcon;
		}
		
		return GetPisteColors(type).filterBgIcon;
	}

	private PisteColor GetPisteColors(PisteType type) {
		PisteColor foundColor = null;

		// The loop does not stop at a match, so with duplicate entries for a type the last one
		// wins.
		foreach (PisteColor color in colors) {
			if (color.pisteType == type) {
				foundColor = color;
			}
		}

		// A missing type returns null after logging; an unused type is still returned after a
		// warning.
		if (foundColor == null) {
			Debug.LogError("Couldn't find piste type you want: " + type.ToString());
		}
		else if (!foundColor.used) {
			Debug.LogError("Piste Type is not used! Expect wrong piste colors. " + type.ToString());
		}

		return foundColor;
	}


}
