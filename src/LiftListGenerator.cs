using System.Collections.Generic;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// Rows are recycled by ScrollListGenerator; each gets its lift when it comes into view. Without
/// an owner set, rows report their clicks to the lifts menu.
/// </summary>
public class LiftListGenerator : SelectableScrollListGenerator<LiftManagedObject, MenuControllerLiftsMenu>
{
	private List<LiftManagedObject> lifts = new List<LiftManagedObject>();

	public void Generate(List<LiftManagedObject> _lifts)
	{
		// Stored before Initialize, which calls SetData for the first rows.
		lifts = _lifts;
		Initialize(lifts.Count);
	}

	public override void SetData(Transform t, int index)
	{
		ListItemControllerLiftsMenu row = t.GetComponent<ListItemControllerLiftsMenu>();
		MenuControllerLiftsMenu menu = owner != null ? owner : MenuControllerLiftsMenu.instance;
		LiftManagedObject lift = lifts[index];
		// The last row has no separator below it.
		row.InitMenuItem(menu, lift, index < lifts.Count - 1, lift == selectedItem);
	}
}
