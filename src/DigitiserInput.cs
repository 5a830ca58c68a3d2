using UnityEngine;

public class DigitiserInput : MonoBehaviour
{
	public UILabel Label;

	// Only the input the row's template carries is set; the others stay null.
	public UIInput TextInput;
	public UIPopupList ListInput;
	public UIToggle ToggleInput;

	/// <summary>
	/// Hides or shows the row and lays out the panel it sits in again.
	/// </summary>
	public void Show(bool visible)
	{
		gameObject.SetActive(visible);

		AutoSizeDialog dialog = GetComponentInParent<AutoSizeDialog>(true);
		if (dialog != null)
		{
			dialog.Reposition();
		}
	}

	/// <summary>
	/// A disabled row still shows its value but takes no input; its caption is dimmed.
	/// </summary>
	public void Enable(bool enable)
	{
		if (TextInput != null) TextInput.enabled = enable;
		if (ListInput != null) ListInput.enabled = enable;
		if (ToggleInput != null) ToggleInput.enabled = enable;

		Collider[] colliders = GetComponentsInChildren<Collider>(true);
		foreach (Collider c in colliders)
		{
			c.enabled = enable;
		}

		if (Label != null)
		{
			Label.alpha = enable ? 1f : 0.5f;
		}
	}
}
