using UnityEngine;

public class MenuControllerConfirmDeleteAreaDataPanel : MenuController
{
	public UILabel labelTitle;
	public UILabel labelText;

	protected static MenuControllerConfirmDeleteAreaDataPanel _instance;

	private ListItemControllerResortSelectionMenu listItem;

	/// <summary>
	/// Found in the scene on first access; logs and stays null when there is none.
	/// </summary>
	public static MenuControllerConfirmDeleteAreaDataPanel instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MenuControllerConfirmDeleteAreaDataPanel)) as MenuControllerConfirmDeleteAreaDataPanel;
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerConfirmDeleteAreaDataPanel in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Shows the question for the row's area; confirming makes the row delete its data.
	/// </summary>
	public void ShowWithText(string title, string text, ListItemControllerResortSelectionMenu item)
	{
		if (labelTitle != null)
		{
			labelTitle.text = title ?? string.Empty;
		}
		if (labelText != null)
		{
			labelText.text = text ?? string.Empty;
		}
		listItem = item;
		Show();
	}

	/// <summary>
	/// The cancel button.
	/// </summary>
	public void OnButtonPressCancel()
	{
		listItem = null;
		Hide();
	}

	/// <summary>
	/// The delete button.
	/// </summary>
	public void OnButtonPressConfirm()
	{
		ListItemControllerResortSelectionMenu item = listItem;
		listItem = null;
		Hide();
		if (item != null)
		{
			item.TriggerDeleteAreaData();
		}
	}
}
