using System.Collections;
using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// The email is the account's user name. Each button checks the fields, runs FPUserManager's
/// coroutine behind the blocker panel and shows its message; a log-in or sign-up that succeeds
/// goes on to the data scene through CompleteLogin.
/// </summary>
public class MenuControllerStartupUserSignIn : MenuController
{
	public UIInput inputEmail;
	public UIInput inputPassword;
	/// <summary>
	/// Register only: the password again, and an optional display name (the email when empty).
	/// </summary>
	public UIInput inputPasswordConfirm;
	public UIInput inputName;
	public UILabel labelMessage;

	/// <summary>
	/// Ends the start-up sign-in and hands over to the scene's download controller.
	/// alreadyLoggedIn is true when a stored session skipped the page.
	/// </summary>
	public static void CompleteLogin(bool alreadyLoggedIn)
	{
		Debug.Log("CompleteLogin (already logged in: " + alreadyLoggedIn + ")");
		MonoBehaviourSingleton<BackgroundController>.Instance.ShowWithText(LocalizationUtils.MessageHi, FPUserManager.Instance.GetUserDisplayName());
		MonoBehaviourSingleton<DownloadDataUIController>.Instance.OnLoginSuccess();
	}

	public void OnButtonPressLogin()
	{
		if (CheckEmailAndPassword())
		{
			StartCoroutine(LoginCo());
		}
	}

	public void OnButtonPressRegister()
	{
		if (!CheckEmailAndPassword())
		{
			return;
		}
		if (inputPasswordConfirm != null && inputPasswordConfirm.value != inputPassword.value)
		{
			SetMessage(LocalizationUtils.ErrorMessagePasswordMatch);
			return;
		}
		StartCoroutine(RegisterCo());
	}

	public void OnButtonPressResetPassword()
	{
		if (!IsValidEmail(Email))
		{
			SetMessage(LocalizationUtils.ErrorMessageInvalidEmail);
			return;
		}
		StartCoroutine(ResetPasswordCo());
	}

	private IEnumerator LoginCo()
	{
		var success = new CoroutineResult<bool>();
		var message = new CoroutineResult<string>();
		SetMessage(LocalizationUtils.MessageLoggingIn);
		BlockerPanel.Instance.SetActivityIndicatorEnabled(true);
		yield return StartCoroutine(FPUserManager.Instance.LoginWithParse(Email, inputPassword.value, success, message));
		BlockerPanel.Instance.SetActivityIndicatorEnabled(false);
		FinishSignIn(success.val, message.val);
	}

	private IEnumerator RegisterCo()
	{
		var success = new CoroutineResult<bool>();
		var message = new CoroutineResult<string>();
		SetMessage(LocalizationUtils.MessageRegistering);
		BlockerPanel.Instance.SetActivityIndicatorEnabled(true);
		string displayName = inputName != null ? inputName.value.Trim() : string.Empty;
		yield return StartCoroutine(FPUserManager.Instance.SignUpWithParse(Email, inputPassword.value, Email, displayName, success, message));
		BlockerPanel.Instance.SetActivityIndicatorEnabled(false);
		FinishSignIn(success.val, message.val);
	}

	private IEnumerator ResetPasswordCo()
	{
		var success = new CoroutineResult<bool>();
		var message = new CoroutineResult<string>();
		BlockerPanel.Instance.SetActivityIndicatorEnabled(true);
		yield return StartCoroutine(FPUserManager.Instance.ResetPassword(Email, success, message));
		BlockerPanel.Instance.SetActivityIndicatorEnabled(false);
		SetMessage(message.val);
	}

	private void FinishSignIn(bool success, string message)
	{
		SetMessage(message);
		if (success)
		{
			inputPassword.value = string.Empty;
			if (inputPasswordConfirm != null)
			{
				inputPasswordConfirm.value = string.Empty;
			}
			CompleteLogin(false);
		}
	}

	private string Email
	{
		get { return inputEmail.value.Trim().ToLowerInvariant(); }
	}

	/// <summary>
	/// Sets the message for a bad email or a password with spaces; true when both are fine.
	/// </summary>
	private bool CheckEmailAndPassword()
	{
		if (!IsValidEmail(Email))
		{
			SetMessage(LocalizationUtils.ErrorMessageInvalidEmail);
			return false;
		}
		if (string.IsNullOrEmpty(inputPassword.value) || inputPassword.value.Contains(" "))
		{
			SetMessage(LocalizationUtils.ErrorMessagePasswordSpaces);
			return false;
		}
		return true;
	}

	/// <summary>
	/// One "@" with a name before it and a dotted domain after it.
	/// </summary>
	private static bool IsValidEmail(string email)
	{
		int at = email.IndexOf('@');
		return at > 0 && at == email.LastIndexOf('@') && email.IndexOf('.', at) > at + 1 && !email.EndsWith(".") && !email.Contains(" ");
	}

	private void SetMessage(string text)
	{
		if (labelMessage != null)
		{
			labelMessage.text = text ?? string.Empty;
		}
	}
}
