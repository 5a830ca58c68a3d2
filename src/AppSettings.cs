/*
 * Stores per-symbol settings configured on a Unity component and answers lookups by SymbolType:
 * which symbols are used, their icons, their initial values and their display order. Every lookup
 * scans the symbols array linearly and takes the first entry whose symbol matches, so duplicate
 * entries after the first are ignored. The component also chooses a line width by device type.
 */
using AssemblyCSharp;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AppSettings : MonoBehaviour {

  [Serializable]
  public class SymbolSettingsBase {
    /// <summary>
    /// Sentinel index for entries never given a position; because it is so negative, such entries
    /// sort ahead of any indexed symbol.
    /// </summary>
    public const int kUninitializedIndex = -10000;

    public bool used = false;
    public Texture icon;
    public int index = kUninitializedIndex;
    public bool initValue = true; // used for settings

    protected void CopyFrom(SymbolSettingsBase ss) {
      used = ss.used;
      index = ss.index;
      initValue = ss.initValue;
      icon = ss.icon;
    }
  }

  [Serializable]
  public class SymbolSettings : SymbolSettingsBase {
    public SymbolType symbol;

    public void CopyFrom(SymbolSettings ss) {
      base.CopyFrom(ss);
      symbol = ss.symbol;
    }
  }


	public GameObject symbolPrefab;
  [HideInInspector]
  public SymbolSettings[] symbols;
  [HideInInspector]
  public SymbolSettingsBase mapLabel;

  /// <summary>
  /// Ascending comparison by index for List.Sort; that sort is unstable, so entries with equal
  /// index may come out in any order.
  /// </summary>
  static int SortByIndex(SymbolSettings a, SymbolSettings b) {
    return a.index < b.index ? -1 : a.index == b.index ? 0 : 1;
  }

  public float lineWidthPhone = 0.0045f;
  public float lineWidthTablet = 0.002f;

  public float lineWidth {
    // Phone devices use lineWidthPhone, and every other device type uses the tablet width.
    get { return DisplayManager.instance.Device == DisplayManager.DeviceType.Phone ? lineWidthPhone : lineWidthTablet; }
  }

  public bool IsSymbolUsed(SymbolType symbol) {
    var settings = GetSymbolSettings(symbol);
    return settings != null && settings.used;
  }

  /// <summary>
  /// Requires the symbol to exist in symbols: for an unknown symbol GetSymbolSettings returns null,
  /// and reading initValue then throws NullReferenceException.
  /// </summary>
  public bool GetSymbolInitValue(SymbolType symbol) { return GetSymbolSettings(symbol).initValue; }

  public List<SymbolType> GetSymbols() {
    return GetSymbols(true);
  }

  /// <summary>
  /// Sorts a copy, so the serialized array keeps its order, then keeps the symbols whose used flag
  /// equals the argument. For example, entries indexed 3, 1 and 2, with 3 and 1 used, give the
  /// symbol at 1 followed by the symbol at 3.
  /// </summary>
  private List<SymbolType> GetSymbols(bool used) {
    var tmpList = new List<SymbolSettings>(symbols);
    tmpList.Sort(SortByIndex);
    var anyList = new List<SymbolType>();
    foreach (var ss in tmpList) {
      if (IsSymbolUsed(ss.symbol) == used) {
        anyList.Add(ss.symbol);
      }
    }
    return anyList;
  }

  public Texture GetSymbolIcon(SymbolType symbol) {
    var icon = GetSymbolSettings(symbol).icon;
    if (icon == null) {
      Debug.LogError("Icon is not set for symbol " + symbol, this);
    }
    return icon;
  }

  /// <summary>
  /// Logs an error and returns null when no entry matches; callers other than IsSymbolUsed read
  /// fields of the result directly.
  /// </summary>
  private SymbolSettings GetSymbolSettings(SymbolType symbol) {
    foreach (var symbolSettings in symbols) {
      if (symbolSettings.symbol == symbol) {
        return symbolSettings;
      }
    }
    Debug.LogError("Unknown symbol " + symbol, this);
    return null;
  }
}
