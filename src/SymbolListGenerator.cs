/*
 * Lists the app's symbol types. Start loads them from settings and sizes the scroll list. SetData
 * fills each row with the localized name, the type's current visibility, and whether the row is
 * the last one.
 */
using AssemblyCSharp;
using System.Collections.Generic;
using UnityEngine;

public class SymbolListGenerator : ScrollListGenerator
{
  private List<SymbolType> symbols;

  public void Start()
  {
    this.symbols = CurrentApplicationInfo.GetSettings().GetSymbols();
    this.Initialize(this.symbols.Count);
  }

  public override void SetData(Transform t, int index)
  {
    SymbolType symbolType = this.symbols[index];
    ListItemControllerSymbolsMenu component = t.GetComponent<ListItemControllerSymbolsMenu>();
    string itemName = LocalizationUtils.SymbolTypeText(symbolType, false);
    bool shown = Terrascope.Instance.SymbolManager.Visibility.IsTypeVisible(symbolType);
    component.InitItem(itemName, false, symbolType, shown, index == this.symbols.Count - 1, null);
  }
}
