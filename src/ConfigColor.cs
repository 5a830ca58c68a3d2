/*
 * Serializable colour entry for a line and its filter, with virtual hooks that derived colour
 * configs override; the base returns type 0, empty strings and black.
 */
using System;
using UnityEngine;

[Serializable]
public class ConfigColor
{
  public enum ColorType
  {
    Simple,
    Dashed
  }

  public ColorType colorType;
  public Color lineColor;
  public Color filterColor;

  public virtual int type { get { return 0; } }
  public virtual string filterBgIcon { get { return string.Empty; } }
  public virtual Color FilterNameColor(bool on) { return Color.black; }
  public virtual string GetFilterName() { return string.Empty; }

  /// <summary>
  /// Copies only the three base fields, so any state held by a subclass is left unchanged.
  /// </summary>
  public void CopyFrom(ConfigColor cc)
  {
    colorType = cc.colorType;
    lineColor = cc.lineColor;
    filterColor = cc.filterColor;
  }
}
