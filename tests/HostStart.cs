// The host started as the program starts, over the repository's data/ and the test's own Parse store.
using System.IO;
using System.Linq;
using AssemblyCSharp;
using Parse;

/// <summary>
/// The host's start for one app type: data/ as it is (settings, the bucket the host serves, the billing store's
/// products), the test's Parse store holding data/parse's catalogue and the test's own rows, and a user signed up
/// earlier (the stored session skips the sign-in page).
/// </summary>
static class HostStart
{
	public static void Start(TestWorld world, ApplicationType app, params ParseObject[] rows)
	{
		string data = MapScene.DataFolder;
		Directory.CreateDirectory(ParseClient.StoreFolder);
		foreach (string file in Directory.GetFiles(Path.Combine(data, "parse")))
			File.Copy(file, Path.Combine(ParseClient.StoreFolder, Path.GetFileName(file)));
		ParseObject.SaveAllAsync(rows).Wait();
		var user = new ParseUser { Username = "ann@example.com", Password = "secret1", Email = "ann@example.com" };
		user["loginWfb"] = false;
		user.SignUpAsync().Wait();
		Host.Program.Start(new Host.Options { AppType = app, DataFolder = data, WorkFolder = world.Folder });
	}

	/// <summary>The rows of the area list once it shows; null before.</summary>
	public static ListItemControllerResortSelectionMenu[] AreaRows()
	{
		var page = UnityEngine.Object.FindObjectOfType<MenuControllerStartupResortSelection>();
		return page != null && page.IsShowing() ? page.listItemsContainerGO.GetComponentsInChildren<ListItemControllerResortSelectionMenu>() : null;
	}

	public static void Click(MenuControllerBase page, string button)
	{
		page.MainMenuPanelGO.transform.Find(button).gameObject.SendMessage("OnClick");
	}
}
