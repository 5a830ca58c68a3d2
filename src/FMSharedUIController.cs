/*
 * Keeps the shared status bar inactive from Awake, reports that state through StatusBarEnabled,
 * and reapplies color on every ApplyColor beneath it, inactive ones included.
 */
using UnityEngine;

public class FMSharedUIController : MonoBehaviourSingleton<FMSharedUIController> {
	public GameObject statusBar;
	private bool statusBarEnabled = false;

	public bool StatusBarEnabled {
		get {
			return this.statusBarEnabled;
		}
	}

	protected override void Awake ()
	{
		base.Awake ();
		statusBar.SetActive (statusBarEnabled);
	}

	public void RefreshStatusBar ()
	{
		ApplyColor[] applyColors = MonoBehaviourSingleton<FMSharedUIController>.Instance.statusBar.GetComponentsInChildren<ApplyColor> (true);
		foreach (ApplyColor applyColor in applyColors) {
			applyColor.DoApplyColor ();
		}
	}
}
