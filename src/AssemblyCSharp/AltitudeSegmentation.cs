/*
 * Describes evenly spaced altitude limits, a lowest limit plus a fixed step (1500, 2500 and so on
 * for six intervals by default). It converts them for display in the current unit system and
 * clamps the interval count to the colors available.
 */
using UnityEngine;
using System;

namespace AssemblyCSharp
{
  [Serializable]
  public class AltitudeSegmentation
  {
    public const int kSegmentCountMajor = 10;
    public const int kSegmentCountMinor = 5;
    private const int kMetersToFeet = 3;

    public AltitudeSegmentation()
    {
      LowestInterval = 1500;
      IntervalSize = 1000;
      NumIntervals = 6;
    }

    public float LowestInterval { get; set; }
    public float IntervalSize { get; set; }
    public int NumIntervals { get; set; }

    /// <summary>
    /// Limit i is LowestInterval + i*IntervalSize; with the defaults, index 2 gives 1500 + 2*1000 =
    /// 3500.
    /// </summary>
    private float GetLimitValue(int limitIndex) { return LowestInterval + limitIndex*IntervalSize; }

    public float GetDisplay_IntervalSize() { return (GetLimitValue(1) - GetLimitValue(0))*GetDisplayFactor(); }

    public string GetDisplay_LimitValue(int limitIndex)
    {
      return Mathf.RoundToInt(GetLimitValue(limitIndex)*GetDisplayFactor()).ToString();
    }

    /// <summary>
    /// Meters use factor 1 and any other unit uses 3, so limit 3500 displays as "10500" after
    /// rounding, and the interval size 1000 displays as 3000.
    /// </summary>
    private static int GetDisplayFactor()
    {
      return UnitConverter.CurrentUnits == UnitConverter.Units.Meters ? 1 : kMetersToFeet;
    }

    public float GetScaled_LimitValue(int limitIndex)
    {
      // Non-meter units scale by 0.9144 rather than by the display factor, so limit 3500 becomes
      // 3200.4.
      return GetLimitValue(limitIndex)*(UnitConverter.CurrentUnits == AssemblyCSharp.UnitConverter.Units.Meters ? 1 : 0.9144f);
    }

    public void Validate(Color[] colors)
    {
      // N intervals need N+1 colors. With 6 intervals and 5 colors, NumIntervals drops to 4; an
      // empty array sets it to -1.
      if (NumIntervals + 1 > colors.Length) {
        Debug.LogWarning("Altititude segmentation for current area has more intervals (" + NumIntervals + " + 1) than colors in AppSkin (" + colors.Length + ")");
        NumIntervals = colors.Length - 1;
      }
    }
  }
}
