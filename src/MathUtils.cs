using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Numeric, colour and vector helpers.
/// </summary>
public static class MathUtils
{
	/// <summary>
	/// Linear interpolation from a to b; t is not clamped.
	/// </summary>
	public static float Lerp(float a, float b, float t)
	{
		return a + (b - a) * t;
	}

	public static double Sqr(double value)
	{
		return value * value;
	}

	/// <summary>
	/// True when a and b differ by no more than epsilon.
	/// </summary>
	public static bool Approximately(float a, float b, float epsilon)
	{
		return Math.Abs(a - b) <= epsilon;
	}

	/// <summary>
	/// Parses "RRGGBB" or "RRGGBBAA" (an optional leading '#' is skipped); null or empty gives white.
	/// Throws FormatException on any other text.
	/// </summary>
	public static Color HexToColor(string hex)
	{
		if (string.IsNullOrEmpty(hex))
		{
			return Color.white;
		}
		if (hex.StartsWith("#"))
		{
			hex = hex.Substring(1);
		}
		if (hex.Length != 6 && hex.Length != 8)
		{
			throw new FormatException("Not a hex colour: " + hex);
		}
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		byte a = hex.Length == 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) : (byte)255;
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	/// <summary>
	/// The colour as "RRGGBB" (alpha is left out).
	/// </summary>
	public static string ColorToHex(Color color)
	{
		return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") + ToByte(color.b).ToString("X2");
	}

	/// <summary>
	/// A ground-plane vector: (v.x, 0, v.y).
	/// </summary>
	public static Vector3 FromVectorXZ(Vector2 v)
	{
		return new Vector3(v.x, 0f, v.y);
	}

	private static int ToByte(float channel)
	{
		return (int)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);
	}
}
