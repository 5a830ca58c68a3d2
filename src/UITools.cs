/*
 * Static NGUI helpers for button colours, activity icon names, and showing chosen children of a
 * transform.
 */
using AssemblyCSharp;
using System.Collections.Generic;
using UnityEngine;

public class UITools
{
  public static void SetButtonColors(UIButton button, Color col, bool instant)
  {
    // The pressed colour is the base colour moved 30% toward black, keeping the original alpha.
    // For example, (1, 0.5, 0) becomes (0.7, 0.35, 0).
    Color color = Color.Lerp(col, Color.black, 0.3f);
    color.a = col.a;
    button.defaultColor = button.hover = col;
    button.pressed = color;
    button.UpdateColor(instant);
  }

  public static string GetMapActivityIconName(MapActivity activity)
  {
    return "MapActivity" + activity;
  }

  public static void EnableChild(Transform tr, string child)
  {
    UITools.EnableChildren(tr, new List<string>() { child });
  }

  /// <summary>
  /// Activates children whose names are listed or start with "On_" and deactivates the rest. Found
  /// names are removed from the caller's list, and any names left afterwards are logged as errors.
  /// </summary>
  public static void EnableChildren(Transform tr, List<string> children)
  {
    foreach (Transform transform in tr)
    {
      bool flag = children.Contains(transform.name);
      transform.gameObject.SetActive(flag || transform.name.StartsWith("On_"));
      if (flag)
        children.Remove(transform.name);
    }
    if (children.Count <= 0)
      return;
    foreach (string child in children)
      Debug.LogError("UITools.EnableChildren error: Cannot find proper GameObject to enable: " + child);
  }
}
