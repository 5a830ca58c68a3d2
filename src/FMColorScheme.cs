/*
 * Maps colour roles to Inspector-set colours for one theme, and the primary, light, dark and
 * secondary roles switch on CurrentApplicationInfo.IsSummer. The generic base lets callers ask by
 * plain int: GetColor turns it into the enum and forwards to GetColorByEnum, so the enum's numeric
 * values are part of the contract.
 */
using System;
using UnityEngine;

public abstract class FMColorSchemeBase : AppColorBase
{
    public abstract Color GetPrimary();
    public abstract Color GetPrimaryLight();
    public abstract Color GetPrimaryDark();
    public abstract Color GetSecondary();
    public abstract Color GetDarkGrey();
    
    protected FMColorSchemeBase()
    {
    }
}

public abstract class FMColorSchemeBase<T> : FMColorSchemeBase where T : IConvertible
{
    public abstract Color GetColorByEnum(T color);

    protected FMColorSchemeBase()
    {
    }

    /// <summary>
    /// The int is boxed and unboxed as T, which succeeds when T is an enum backed by int; for
    /// example, 8 becomes ColorType.ButtonPrimary.
    /// </summary>
    public override Color GetColor(int color)
    {
        return GetColorByEnum((T)(object)color);
    }

    public override Type GetColorEnumType()
    {
        return typeof(T);
    }

	
}

public class FMColorScheme : FMColorSchemeBase<FMColorScheme.ColorType>
{
	[Header("DALVOLIX colors")]
	public Color winterPrimary = Color.white;
	public Color winterLight = Color.white;
	public Color winterDark = Color.white;
	
	public Color summerPrimary = Color.white;
    public Color summerLight = Color.white;
    public Color summerDark = Color.white;
    
    public Color freeridePrimary = new Color(1, 0.8f, 0);

    public Color darkGrey = Color.grey;
    public Color comingSoon = Color.grey;
    
    public Color background = Color.white;
    public Color buttonPrimary = Color.white;
    public Color buttonSecondary = Color.white;

    /// <summary>
    /// Values run Primary=0, then PrimaryLight=5 and up by one to FreeridePrimary=16. Ints 1 to 4
    /// match no member and reach the default case, and inserting a member shifts every later value
    /// that GetColor sees.
    /// </summary>
    public enum ColorType
    {
        // use trail winter and summer colours for these
        Primary,
        PrimaryLight = 5,
        Secondary,
        
        // ignores winter/summer setting, always this colour
        ButtonWhite,
        ButtonPrimary,
        ButtonSecondary,
        Background,
        DarkGrey,
		PrimaryDark,
        ComingSoon,
        WinterPrimary,
        SummerPrimary,
        FreeridePrimary,
    }

    /// <summary>
    /// Keeps the role's RGB and replaces alpha, so Background with 0.5 gives the background colour
    /// at half opacity.
    /// </summary>
    public Color GetColorByEnum(ColorType color, float alpha)
    {
        Color baseColor = GetColorByEnum(color);
        return new Color(baseColor.r, baseColor.g, baseColor.b, alpha);
    }
    
    public override Color GetColorByEnum(ColorType color)
    {
        switch (color)
        {
        case ColorType.Primary:
            return GetPrimary();
        case ColorType.PrimaryLight:
            return GetPrimaryLight();
		case ColorType.PrimaryDark:
            return GetPrimaryDark();
        case ColorType.Secondary:
            return GetSecondary();
        
        case ColorType.ButtonWhite:
            return Color.white;
        case ColorType.ButtonPrimary:
            return buttonPrimary;
        case ColorType.ButtonSecondary:
            return buttonSecondary;
        case ColorType.WinterPrimary:
            return winterPrimary;
        case ColorType.SummerPrimary:
            return summerPrimary;
        
        case ColorType.Background:
            return background;
        case ColorType.DarkGrey:
            return darkGrey;
        case ColorType.ComingSoon:
            return comingSoon;
        
        case ColorType.FreeridePrimary:
            return freeridePrimary;
        
        
        // An unmatched value logs an error against this object and falls back to white instead of
        // throwing.
        default:
            Debug.LogError("Unknown ColorType: " + color, this);
            return Color.white;
        }
    }

    public override Color GetPrimary()
    {
        return CurrentApplicationInfo.IsSummer ? summerPrimary : winterPrimary;
    }

    public override Color GetPrimaryLight()
    {
        return CurrentApplicationInfo.IsSummer ? summerLight : winterLight;
    }

    public override Color GetPrimaryDark()
    {
        return CurrentApplicationInfo.IsSummer ? summerDark : winterDark;
    }

    /// <summary>
    /// The other season's primary: in summer this returns winterPrimary, in winter summerPrimary.
    /// </summary>
    public override Color GetSecondary()
    {
        return CurrentApplicationInfo.IsSummer ? winterPrimary : summerPrimary;
    }

    public override Color GetDarkGrey()
    {
        return darkGrey;
    }
}
