using UnityEngine;

public class MenuControllerCenterPopup : MenuController
{
	public UILabel labelTitle;
	public UILabel labelText;

	protected static MenuControllerCenterPopup _instance;

	/// <summary>
	/// Found in the scene on first access; logs and stays null when there is none.
	/// </summary>
	public static MenuControllerCenterPopup instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MenuControllerCenterPopup)) as MenuControllerCenterPopup;
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerCenterPopup in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Shows the popup with these texts; an empty title hides the title line.
	/// </summary>
	public void ShowWithText(string title, string text)
	{
		if (labelTitle != null)
		{
			labelTitle.text = title ?? string.Empty;
			labelTitle.gameObject.SetActive(!string.IsNullOrEmpty(title));
		}
		if (labelText != null)
		{
			labelText.text = text ?? string.Empty;
		}
		Debug.Log("Popup: " + title + " - " + text);
		Show();
	}

	/// <summary>
	/// The OK button.
	/// </summary>
	public void OnButtonPressOK()
	{
		Hide();
	}
}
