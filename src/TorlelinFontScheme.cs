/*
 * Font scheme with a single header slot. Any other font type logs an error and returns null.
 */
using UnityEngine;

public class TorlelinFontScheme : AppFontScheme<TorlelinFontScheme.FontType> 
{
	#region Data
	public enum FontType
	{
		Header = 1
	}
	#endregion

	#region inspector variables
	public Font header;
	#endregion

	#region Functions
	protected override Font GetFontInternal(FontType font)
	{
		switch(font) {
			case FontType.Header: return header;
		}
		Debug.LogError("Unknown FontType: " + font, this);
		return null;
	}
	#endregion
}
