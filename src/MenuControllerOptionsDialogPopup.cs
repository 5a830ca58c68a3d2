using UnityEngine;

public class MenuControllerOptionsDialogPopup : MenuController
{
	/// <summary>
	/// confirmChosen is true for the confirm button, false for cancel.
	/// </summary>
	public delegate void DialogCallback(bool confirmChosen);

	public UILabel labelTitle;
	public UILabel labelText;
	public UILabel labelCancel;
	public UILabel labelConfirm;
	public GameObject buttonCancel;
	public GameObject buttonConfirm;

	private DialogCallback callback;

	protected static MenuControllerOptionsDialogPopup _instance;

	/// <summary>
	/// Found in the scene on first access; logs and stays null when there is none.
	/// </summary>
	public static MenuControllerOptionsDialogPopup instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(MenuControllerOptionsDialogPopup)) as MenuControllerOptionsDialogPopup;
				if (_instance == null)
				{
					Debug.Log("Warning: there should always be an instance of MenuControllerOptionsDialogPopup in the scene.");
				}
			}
			return _instance;
		}
	}

	/// <summary>
	/// Shows the dialog; the callback gets the answer once, when a button is pressed. Either
	/// button can be left out.
	/// </summary>
	public void ShowWithText(string title, string text, string cancelText, string confirmText, DialogCallback dialogCallback, bool hideCancelButton, bool hideConfirmButton)
	{
		SetLabel(labelTitle, title);
		SetLabel(labelText, text);
		SetLabel(labelCancel, cancelText);
		SetLabel(labelConfirm, confirmText);
		if (buttonCancel != null)
		{
			buttonCancel.SetActive(!hideCancelButton);
		}
		if (buttonConfirm != null)
		{
			buttonConfirm.SetActive(!hideConfirmButton);
		}
		callback = dialogCallback;
		Show();
	}

	/// <summary>
	/// The cancel button.
	/// </summary>
	public void OnButtonPressCancel()
	{
		Answer(false);
	}

	/// <summary>
	/// The confirm button.
	/// </summary>
	public void OnButtonPressConfirm()
	{
		Answer(true);
	}

	private void Answer(bool confirmChosen)
	{
		DialogCallback answer = callback;
		callback = null;
		Hide();
		if (answer != null)
		{
			answer(confirmChosen);
		}
	}

	private static void SetLabel(UILabel label, string text)
	{
		if (label != null)
		{
			label.text = text ?? string.Empty;
		}
	}
}
