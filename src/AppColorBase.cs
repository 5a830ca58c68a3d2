using System;
using UnityEngine;

/// <summary>
/// One scheme per app sits on the ApplicationInfo prefab; CurrentApplicationInfo hands it out and
/// reads the colour sets from it.
/// </summary>
public abstract class AppColorBase : MonoBehaviour
{
	public PisteColorsConfig pisteColorsUSA;
	public PisteColorsConfig pisteColorsEU;
	public PathColorsConfig pathColors;
	public RouteColorsConfig routeColors;

	/// <summary>
	/// The colour for a value of the scheme's colour enum, given as int.
	/// </summary>
	public abstract Color GetColor(int color);

	/// <summary>
	/// The scheme's colour enum, which GetColor's numbers belong to.
	/// </summary>
	public abstract Type GetColorEnumType();
}
