/*
 * Drives eye toggles in the symbols menu. Symbol and Label rows mirror symbol-type and label
 * visibility, and a Main row shows the combined state of its rows.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp;

public class MapObjectSymbol : MapObjectBase {
		
	public enum ButtonType
	{
		Main,
		Symbol,
		Label
	}
	
	public ButtonType buttonType;
	public SymbolType symbolType;
	public ListItemControllerSymbolsMenu symbolsController;
	
	public List<MapObjectSymbol> objectsToUpdate;

	public void OnEnable()
	{
		if (buttonType == ButtonType.Symbol) ToggleValue(Terrascope.Instance.SymbolManager.Visibility.IsTypeVisible(symbolType));
		else if (buttonType == ButtonType.Label) ToggleValue(Terrascope.Instance && Terrascope.Instance.LabelManager.Enabled);
	}
	
	public void OnClick()
	{		
		// On switches to off; Off or Mixed switch to on.
		ToggleValue(!(state == State.On));
		UpdateVisibility();
	}
	
	private void UpdateVisibility()
	{
		// Only reevaluate button toggles and not the entire MapObjectsGroup button itself
		foreach (MapObjectSymbol obj in objectsToUpdate)
		{
			if (obj.buttonType == ButtonType.Main)
				obj.SetCalculatedVisibility();
			else
				obj.ToggleValue(!(state == State.Off));
		}
	}
	
	private void SetCalculatedVisibility()
	{
		int num = 0;
		
		foreach (MapObjectSymbol obj in objectsToUpdate)
			num += obj.state == State.On ? 1 : 0;
	
		// Counts the rows that are On. None gives 0 (Off), all gives 1 (On), and anything else
		// gives 2 (Mixed); for example, 2 of 5 on gives Mixed, and an empty list gives Off.
		ToggleValue(num == 0 ? 0 : num == objectsToUpdate.Count ? 1 : 2);
	}
	
	public override void ToggleValue(int value)
	{
		base.ToggleValue (value);
		
		// Mixed counts as pressed, since any value above zero passes true.
		if (symbolsController != null)
			symbolsController._HandleEyeTogglePress(value > 0 ? true : false);
	}
	
}
