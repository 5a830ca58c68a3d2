using System;
using System.Globalization;
using UnityEngine;

namespace AssemblyCSharp
{
	/// <summary>
	/// Converts metre and metre-per-second values to the user's units and formats them with their
	/// unit labels. The choice is kept in PlayerPrefs.
	/// </summary>
	public static class UnitConverter
	{
		public enum Type
		{
			Metric = 0,
			Imperial = 1,
		}

		/// <summary>
		/// Names of the unit systems by their length unit, comparable with CurrentUnits.
		/// </summary>
		public static class Units
		{
			public const Type Meters = Type.Metric;
			public const Type Feet = Type.Imperial;
		}

		/// <summary>
		/// Length scales: metres or feet for altitudes and heights, kilometres or miles for distances.
		/// </summary>
		public enum LengthUnits
		{
			m_ft,
			km_mi,
		}

		public enum SpeedUnits
		{
			km_mi_perHour,
		}

		public const float kFeetPerMeter = 3.2808399f;
		public const float kMetersPerMile = 1609.344f;
		public const float kKmhPerMps = 3.6f;
		public const float kMphPerMps = 2.23693629f;

		private const string kPrefsKey = "UnitConverter.CurrentUnits";

		private static Type? currentUnits;

		/// <summary>
		/// The user's unit system. Until one is chosen it follows the device country: imperial in
		/// the US, Liberia and Myanmar, metric elsewhere.
		/// </summary>
		public static Type CurrentUnits
		{
			get
			{
				if (!currentUnits.HasValue)
				{
					if (PlayerPrefs.HasKey(kPrefsKey))
					{
						currentUnits = PlayerPrefs.GetInt(kPrefsKey) == (int)Type.Imperial ? Type.Imperial : Type.Metric;
					}
					else
					{
						string country = GetCountryCode();
						currentUnits = (country == "US" || country == "LR" || country == "MM") ? Type.Imperial : Type.Metric;
					}
				}
				return currentUnits.Value;
			}
			set
			{
				currentUnits = value;
				PlayerPrefs.SetInt(kPrefsKey, (int)value);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Two-letter ISO country code of the device's region, upper case ("GB" when unknown).
		/// </summary>
		public static string GetCountryCode()
		{
			try
			{
				string code = RegionInfo.CurrentRegion.TwoLetterISORegionName;
				// "IV" is the invariant culture's region, i.e. none.
				return string.IsNullOrEmpty(code) || code.Length != 2 || code == "IV" ? "GB" : code.ToUpperInvariant();
			}
			catch (ArgumentException)
			{
				return "GB";
			}
		}

		/// <summary>
		/// An altitude or height in metres, as whole metres or feet.
		/// </summary>
		public static string ConvertToString(float meters, bool appendUnit = true, bool appendSpaces = false, bool localize = false)
		{
			return ConvertToString(meters, LengthUnits.m_ft, "0", appendUnit, appendSpaces, localize);
		}

		/// <summary>
		/// A length in metres in the given scale, formatted with the numeric format (e.g. "0.0").
		/// appendSpaces puts a space between number and unit; localize uses the current culture's
		/// number format instead of the invariant one.
		/// </summary>
		public static string ConvertToString(float meters, LengthUnits units, string format, bool appendUnit = true, bool appendSpaces = false, bool localize = false)
		{
			return Format(Convert(meters, units), format, appendUnit ? UnitsToString(units, false) : null, appendSpaces, localize);
		}

		/// <summary>
		/// A speed in metres per second as km/h or mph.
		/// </summary>
		public static string ConvertToString(float metersPerSecond, SpeedUnits units, string format, bool appendUnit = true, bool appendSpaces = false, bool localize = false)
		{
			return Format(Convert(metersPerSecond, units), format, appendUnit ? UnitsToString(units) : null, appendSpaces, localize);
		}

		/// <summary>
		/// The unit label of a length scale in the current units ("m", "ft", "km", "mi"), with a
		/// leading space when asked.
		/// </summary>
		public static string UnitsToString(LengthUnits units, bool leadingSpace)
		{
			bool metric = CurrentUnits == Type.Metric;
			string label;
			switch (units)
			{
				case LengthUnits.km_mi:
					label = metric ? "km" : "mi";
					break;
				default:
					label = metric ? "m" : "ft";
					break;
			}
			return leadingSpace ? " " + label : label;
		}

		/// <summary>
		/// The speed label in the current units ("km/h" or "mph").
		/// </summary>
		public static string UnitsToString(SpeedUnits units)
		{
			return CurrentUnits == Type.Metric ? "km/h" : "mph";
		}

		private static float Convert(float meters, LengthUnits units)
		{
			bool metric = CurrentUnits == Type.Metric;
			switch (units)
			{
				case LengthUnits.km_mi:
					return metric ? meters / 1000f : meters / kMetersPerMile;
				default:
					return metric ? meters : meters * kFeetPerMeter;
			}
		}

		private static float Convert(float metersPerSecond, SpeedUnits units)
		{
			return CurrentUnits == Type.Metric ? metersPerSecond * kKmhPerMps : metersPerSecond * kMphPerMps;
		}

		private static string Format(float value, string format, string unit, bool appendSpaces, bool localize)
		{
			string text = value.ToString(format, localize ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture);
			if (unit == null)
			{
				return text;
			}
			return appendSpaces ? text + " " + unit : text + unit;
		}
	}
}
