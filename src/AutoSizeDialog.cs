using UnityEngine;

public class AutoSizeDialog : MonoBehaviour
{
	/// <summary>
	/// The table holding the rows; the first one under the dialog when not set.
	/// </summary>
	public UITable table;

	/// <summary>
	/// Resized to the rows plus the border; may be null.
	/// </summary>
	public UIWidget background;

	public Vector2 border = new Vector2(8f, 8f);

	/// <summary>
	/// Lays the active rows out again and resizes the background. The dialog shows only while it
	/// has an active row (the inactive row templates don't count).
	/// </summary>
	public void Reposition()
	{
		if (table == null)
		{
			table = GetComponentInChildren<UITable>(true);
		}
		if (table == null)
		{
			return;
		}

		bool hasRows = false;
		for (int i = 0; i < table.transform.childCount; ++i)
		{
			hasRows |= table.transform.GetChild(i).gameObject.activeSelf;
		}
		gameObject.SetActive(hasRows);
		if (!hasRows)
		{
			return;
		}

		// Laid out after showing, so the widgets' bounds count.
		table.Reposition();
		if (background != null)
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, table.transform, false);
			background.width = Mathf.RoundToInt(bounds.size.x + border.x * 2f);
			background.height = Mathf.RoundToInt(bounds.size.y + border.y * 2f);
		}
	}
}
