/*
 * A colour scheme that maps named colour slots to colours set in the inspector, through
 * GetColorByEnum and the base getters.
 */
using UnityEngine;

public class TorlelinColorScheme : FMColorSchemeBase<TorlelinColorScheme.ColorType> 
{
	#region Data
	public enum ColorType
	{
		/// <summary>
		/// The values are not contiguous and 4 is unused. Uknown or any unlisted value falls to the
		/// default branch.
		/// </summary>
		Secondary = 0,
		ButtonWhite = 2,
		HeaderBackground = 3,

		Primary = 1,
		PrimaryLight = 5,
		TextWhite = 6,

		Uknown = 1000,
	}
	#endregion

	#region inspector variables
	
	[Header("Torlelin Club Colors")]
	public Color primary = Color.white;
	public Color primaryLight = Color.white;
	public Color secondary = Color.white;
	/// <summary>
	/// Reachable only through GetDarkGrey; no ColorType slot returns it.
	/// </summary>
	public Color darkGrey = Color.grey;
	public Color headerBackground = Color.white;
	public Color textWhite = Color.white;

	#endregion

	#region Setup function
	public override Color GetColorByEnum (ColorType color)
	{
		switch (color) {
			case ColorType.Primary: return GetPrimary();			
			case ColorType.PrimaryLight: return GetPrimaryLight();			
			case ColorType.Secondary: return GetSecondary();			
			case ColorType.ButtonWhite: return Color.white;
			case ColorType.HeaderBackground: return headerBackground;
			case ColorType.TextWhite: return textWhite;
			// Unmapped slots log an error and fall back to white instead of throwing.
			default: 
				Debug.LogError("Unknown ColorType: " + color, this);
				return Color.white;
		}
	}
	#endregion
	
	#region Public functions
	public override Color GetPrimary()
	{
		return primary;
	}

	public override Color GetPrimaryLight()
	{
		return primaryLight;
	}

	/// <summary>
	/// Ignores the inspector colours and always returns white.
	/// </summary>
	public override Color GetPrimaryDark()
	{
		return Color.white;
	}

	public override Color GetSecondary()
	{
		return secondary;
	}

	public override Color GetDarkGrey()
	{
		return darkGrey;
	}

	#endregion
}
