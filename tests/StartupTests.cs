// The jobs of the start-up screens (issue 9): sign-in, the area catalogue, area downloads, update checks and deletes.
using System;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using Parse;
using UnityEngine;
using Xunit;

public class StartupTests
{
	static void Type(UIInput input, string text)
	{
		input.value = text;
	}

	/// <summary>Sign up, log out, log in again, and a wrong password is refused: the sign-in page over FPUserManager and the Parse store.</summary>
	[Fact]
	public void SignUpLogOutLogInAndAWrongPasswordIsRefused()
	{
		using (var world = new TestWorld())
		{
			ParseUtils.MaxRetries = 0;
			var s = StartupScene.Build(world, "http://127.0.0.1:1");
			Engine.Tick(0.1f);
			PageSwitcher.instance.OpenPage(s.signIn, true);

			Type(s.signIn.inputEmail, " Ann@Example.com ");
			Type(s.signIn.inputPassword, "secret1");
			Type(s.signIn.inputPasswordConfirm, "secret1");
			Type(s.signIn.inputName, "Ann Lee");
			s.signIn.OnButtonPressRegister();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser != null && s.areaList.IsShowing()));
			Assert.Equal("ann@example.com", ParseUser.CurrentUser.Username);
			Assert.Equal("Ann Lee", FPUserManager.Instance.GetUserDisplayName());

			s.signIn.OnButtonPressLogout();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser == null && s.signIn.IsShowing()));

			Type(s.signIn.inputEmail, "ann@example.com");
			Type(s.signIn.inputPassword, "wrong");
			s.signIn.OnButtonPressLogin();
			Assert.True(StartupScene.RunUntil(() => s.signIn.labelMessage.text == LocalizationUtils.ErrorMessageLoginFailed));
			Assert.Null(ParseUser.CurrentUser);

			Type(s.signIn.inputPassword, "secret1");
			s.signIn.OnButtonPressLogin();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser != null && s.areaList.IsShowing()));
			Assert.Equal(LocalizationUtils.MessageLoginSuccess, s.signIn.labelMessage.text);
		}
	}
}
