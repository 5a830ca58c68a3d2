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
	static readonly DateTime Published = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>A user of the Parse store with a stored session, as a previous start left it.</summary>
	static void SignedUpUser()
	{
		var user = new ParseUser { Username = "ann@example.com", Password = "secret1", Email = "ann@example.com" };
		user["DisplayName"] = "Ann Lee";
		user["loginWfb"] = false;
		user.SignUpAsync().Wait();
	}

	static void Save(params ParseObject[] rows)
	{
		ParseObject.SaveAllAsync(rows).Wait();
	}

	/// <summary>Sign up, log out, log in again, and a wrong password is refused: the sign-in page over FPUserManager and the Parse store.</summary>
	[Fact]
	public void SignUpLogOutLogInAndAWrongPasswordIsRefused()
	{
		using (var world = new TestWorld())
		{
			ParseUtils.MaxRetries = 0;
			var s = StartupScene.Build(world, "http://127.0.0.1:1");
			Assert.True(StartupScene.RunUntil(() => s.signIn.IsShowing()));

			s.signIn.inputEmail.value = " Ann@Example.com ";
			s.signIn.inputPassword.value = "secret1";
			s.signIn.inputPasswordConfirm.value = "secret1";
			s.signIn.inputName.value = "Ann Lee";
			s.signIn.OnButtonPressRegister();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser != null && s.areaList.IsShowing()));
			Assert.Equal("ann@example.com", ParseUser.CurrentUser.Username);
			Assert.Equal("Ann Lee", FPUserManager.Instance.GetUserDisplayName());

			s.signIn.OnButtonPressLogout();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser == null && s.signIn.IsShowing()));

			s.signIn.inputEmail.value = "ann@example.com";
			s.signIn.inputPassword.value = "wrong";
			s.signIn.OnButtonPressLogin();
			Assert.True(StartupScene.RunUntil(() => s.signIn.labelMessage.text == LocalizationUtils.ErrorMessageLoginFailed));
			Assert.Null(ParseUser.CurrentUser);

			s.signIn.inputPassword.value = "secret1";
			s.signIn.OnButtonPressLogin();
			Assert.True(StartupScene.RunUntil(() => ParseUser.CurrentUser != null && s.areaList.IsShowing()));
			Assert.Equal(LocalizationUtils.MessageLoginSuccess, s.signIn.labelMessage.text);
		}
	}

	/// <summary>
	/// A stored session skips the sign-in page; the area list fills from the catalogue in Parse
	/// (active areas only, coming-soon last); picking an area that is not downloaded asks a user
	/// without premium to upgrade and starts no download.
	/// </summary>
	[Fact]
	public void TheCatalogueListsTheActiveAreasAndPickingOneWithoutPremiumAsksForAnUpgrade()
	{
		using (var world = new TestWorld())
		{
			ParseUtils.MaxRetries = 0;
			SignedUpUser();
			var update = new ParseObject("TableUpdate");
			update["Name"] = "Area";
			update["LastUpdated"] = Published;
			var soon = StartupScene.AreaRow("Sampleland", "Hill", "Hill");
			soon["PreviewText"] = "Next winter";
			var old = StartupScene.AreaRow("Sampleland", "Old", "Old");
			old["Active"] = "Version < 2.0";
			Save(update, StartupScene.AreaRow("Sampleland", "Valley", "Valley"), StartupScene.AreaRow("Sampleland", "Alp", "Alp"), soon, old);

			var s = StartupScene.Build(world, "http://127.0.0.1:1");
			Func<ListItemControllerResortSelectionMenu[]> rows = () => s.areaList.listItemsContainerGO.GetComponentsInChildren<ListItemControllerResortSelectionMenu>();
			Assert.True(StartupScene.RunUntil(() => s.areaList.IsShowing() && rows().Length == 3));
			Assert.False(s.signIn.IsShowing());
			Assert.Equal(new[] { "ALP", "VALLEY", "HILL" }, rows().Select(r => r.labelText.text));

			rows()[0].HandleListItemClick();
			Engine.Tick(0.1f);
			Assert.True(s.popup.IsShowing());
			Assert.Equal(LocalizationUtils.MessageUpgradePremium, s.popup.labelTitle.text);
			Assert.Same(rows()[0].area, UIMainController.instance.chosenArea);
			Assert.Equal(ModelDataManager.DownloadStatus.ReadyToDownload, rows()[0].area.DownloadStatus);
			Assert.False(Directory.Exists(Path.Combine(world.Folder, "Data", "Packages")));
		}
	}
}
