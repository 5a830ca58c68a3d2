/*
 * Master eye toggle for all symbols and labels. A click writes the new visibility into the symbol
 * manager, the symbols group button and the label manager, then reads the state back from them.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

public class MapObjectsAll : MapObjectBase {
	
	public UIToggle toggle;
	public MapObjectSymbol symbolsGroupButton;
	public MapObjectSymbol labelButton;
	
	public List<MapObjectSymbol> symbols;
	
	private void OnEnable()
	{
		ToggleValue(GetMapObjectsState());
	}
	
	/// <summary>
	/// On turns the symbols and labels off; Off and Mixed turn them all on.
	/// </summary>
	public void OnClick()
	{
		UpdateSymbols(state != State.On);
		ToggleValue(GetMapObjectsState());
	}
	
	private void UpdateSymbols(bool toggledOn)
	{
		
		SymbolManager symbolMan = Terrascope.Instance.SymbolManager;
			
		foreach (MapObjectSymbol obj in symbols)
		{
			if (obj.buttonType == MapObjectSymbol.ButtonType.Symbol)
				symbolMan.Visibility.SetTypeVisible(obj.symbolType, toggledOn);
		}

		// The group button is set directly, because its own click path is not run here.
		symbolsGroupButton.ToggleValue(toggledOn);
		Terrascope.Instance.LabelManager.Enabled = toggledOn;

	}

	private int GetMapObjectsState()
	{
		return SymbolsOn();
	}
	
	private int SymbolsOn()
	{
		SymbolManager symbolMan = Terrascope.Instance.SymbolManager;

		int numSymbolsOn = 0;
		
		foreach (MapObjectSymbol obj in symbols)
		{
			
			if (obj.buttonType == MapObjectSymbol.ButtonType.Symbol)
				numSymbolsOn += symbolMan.Visibility.IsTypeVisible(obj.symbolType) ? 1 : 0;
			
			else if (obj.buttonType == MapObjectSymbol.ButtonType.Label)
				numSymbolsOn += Terrascope.Instance.LabelManager.Enabled ? 1 : 0;

		}
		
		// No visible entries gives 0 (Off), every entry gives 1 (On), and anything between gives 2
		// (Mixed); with 4 entries and 2 visible, the result is Mixed.
		return numSymbolsOn == 0 ? 0 : numSymbolsOn == symbols.Count ? 1 : 2;
	}
}
