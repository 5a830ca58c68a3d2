/*
 * Maps route grades to line, filter and border colours, a texture, a width and a used flag.
 * Lookups take the first entry with a matching grade.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;


public class RouteColorsConfig : MonoBehaviour {
	
	public RouteColor[] colors;

	[Serializable]
	public class RouteColor : ConfigColor {
		public RouteGrade grade;

		public bool used;

		public Color borderColor;

		public Texture lineTexture;
		public float lineWidth = 100f;

		public override int type
		{
			get
			{
				return (int) grade;
			}
		}

		public override string filterBgIcon
		{
			get
			{
				// The icon depends on the current activity, not on the grade.
				return UITools.GetMapActivityIconName(Terrascope.Instance.CurrentActivity.Value);
			}
		}

		public override string GetFilterName()
		{
			return LocalizationUtils.FilterName(grade);
		}
		
		public override Color FilterNameColor(bool on)
		{
			// Dashed styles and the Severe grade get white or black text; other grades get dark
			// grey when on and their filter colour when off.
			bool isDark = colorType == ColorType.Dashed || grade == RouteGrade.Severe;
			
			FMColorScheme colorScheme = CurrentApplicationInfo.GetColorScheme<FMColorScheme>();
			return isDark ? (on ? Color.white : Color.black) : (on ? colorScheme.GetColorByEnum(FMColorScheme.ColorType.DarkGrey) : filterColor);
		}
		
		public void CopyFrom(RouteColor pf)
		{
			colorType = pf.colorType;
			lineColor = pf.lineColor;
			filterColor = pf.filterColor;
			grade = pf.grade;
			used = pf.used;
			borderColor = pf.borderColor;
			lineWidth = pf.lineWidth;
			lineTexture = pf.lineTexture;
		}
	}

	public List<RouteColor> GetUsedColors() {

		return colors.Where(x => x.used).ToList();
	}

	public RouteColor GetByGrade(RouteGrade grade)
	{
		// First throws InvalidOperationException when no entry has this grade.
		return colors.First( c => c.grade == grade);
	}
	
	public Color GetUIColor(RouteContent content) {
		// Route UI colour is the line colour, not the filter colour that pistes use.
		return GetByGrade(content.Grade).lineColor;
	}

	public Color GetUILightColor(RouteContent content) {
		return PisteColorsConfig.MakeLightColor(GetUIColor(content));
	}

	public string GetFilterBgIcon(RouteContent content) {
		return colors.First(c => c.grade == content.Grade).filterBgIcon;
	}
}
