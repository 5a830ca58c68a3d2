using System;
using UnityEngine;

/// <summary>
/// Call Show from OnGUI every frame; it draws the box and returns the chosen index.
/// </summary>
public class ComboBox
{
	private readonly Rect rect;
	private readonly GUIContent[] listContent;
	private readonly string buttonStyle;
	private readonly string boxStyle;
	private readonly GUIStyle listStyle;
	private GUIContent buttonContent;
	private int selectedItemIndex;
	private bool isListOpen;

	/// <summary>
	/// buttonContent is the item shown at first (one of listContent). The style names pick styles
	/// of the current skin; listStyle draws the items.
	/// </summary>
	public ComboBox(Rect rect, GUIContent buttonContent, GUIContent[] listContent, string buttonStyle, string boxStyle, GUIStyle listStyle)
	{
		this.rect = rect;
		this.buttonContent = buttonContent;
		this.listContent = listContent ?? new GUIContent[0];
		this.buttonStyle = buttonStyle;
		this.boxStyle = boxStyle;
		this.listStyle = listStyle;
		selectedItemIndex = Math.Max(0, Array.IndexOf(this.listContent, buttonContent));
	}

	public int Show()
	{
		if (GUI.Button(rect, buttonContent, buttonStyle))
		{
			isListOpen = !isListOpen;
		}

		if (isListOpen)
		{
			Rect listRect = new Rect(rect.x, rect.y + rect.height, rect.width, rect.height * listContent.Length);
			GUI.Box(listRect, string.Empty, boxStyle);

			for (int i = 0; i < listContent.Length; i++)
			{
				Rect itemRect = new Rect(listRect.x, listRect.y + rect.height * i, rect.width, rect.height);
				if (GUI.Button(itemRect, listContent[i], listStyle))
				{
					selectedItemIndex = i;
					buttonContent = listContent[i];
					isListOpen = false;
				}
			}
		}

		return selectedItemIndex;
	}
}
