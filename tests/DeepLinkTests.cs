// TordeLor's deep links: a link sent by the native app before the map is up opens the map and then its page; the list links open TordeLor's lists.
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class DeepLinkTests
{
	const string kFeed = "{\"lift_openings\":[],\"track_openings\":[{\"trk_uuid\":\"12\",\"trk_name\":\"Valley Way\",\"trk_state\":\"O\",\"trk_start_time\":\"08:00\",\"trk_end_time\":\"17:00\"}]}";

	/// <summary>
	/// TordeLor with its area fully downloaded: HighlightPiste, called through TordeLorNative while the download
	/// page is up, is kept, takes the app straight to the map (opened once: the link does not open it again while it
	/// waits behind the start's scenes), with the user's "Me" marker and no people manager, then highlights the piste
	/// and opens its details page with the opening status of the feed. A link to a piste the map lacks is dropped
	/// after its wait.
	/// </summary>
	[Fact]
	public void APisteLinkSentBeforeTheMapOpensTheMapAndThePistesDetails()
	{
		int loads = 0;
		System.Action<string, int, bool> count = (name, index, additive) => loads += name == Host.Scenes.Map ? 1 : 0;
		Engine.SceneLoaded += count;
		using (var run = new AppVariantTests.HostRun(ApplicationType.TordeLor, "France/Pellatia", o => o.Downloaded = true))
		using (var server = new LocalHttpServer((string method, string path, string body, out string json, IDictionary<string, string> headers) => { json = kFeed; return 200; }))
		try
		{
			PlayerPrefs.SetString("TordeLorDownloadProgressUI.DownloadTime", System.DateTime.Now.Ticks.ToString());

			Assert.True(run.RunUntil(() => Object.FindObjectOfType<TordeLorNative>() != null));
			Assert.NotEqual(Host.Scenes.Map, Engine.LoadedSceneName);
			TordeLorNative.Instance.HighlightPiste("12");
			Assert.True(DeepLinksController.Instance.haveDeepLink);

			// The openings feed is pointed at the local server as the map scene comes in.
			TordelorOpeningsInfoController openings = null;
			Assert.True(run.RunUntil(() =>
			{
				if (openings == null && (openings = Object.FindObjectOfType<TordelorOpeningsInfoController>()) != null)
					openings.addressDevelopment = server.Address + "openings.json";
				return !DeepLinksController.Instance.haveDeepLink;
			}));
			Assert.Equal(1, loads);
			Assert.NotNull(GameObject.Find("People/Person_Me"));
			Assert.True(Terrascope.Instance.PeopleManager == null);
			Assert.True(FMMapUIController.instance.recordMenuToggle.optionCanBeNone);
			Assert.Equal(Host.Scenes.Map, Engine.LoadedSceneName);
			var details = DeepLinksController.Instance.pisteDetailsPage;
			Assert.True(details.MainMenuPanelGO.activeInHierarchy);
			Assert.Equal("VALLEY WAY", details.labelTitle.text);
			var piste = Terrascope.Instance.PisteManager.GetPisteById("12", false);
			Assert.True(piste.Highlighted);
			// The language table's text with the piste's length in it.
			Assert.Equal("Length " + piste.Display_Length, details.labelInfo.text);

			var status = details.MainMenuPanelGO.GetComponent<TordelorOpeningUI>().labelStatus;
			Assert.True(run.RunUntil(() => status.text == LocalizationUtils.Status(true)));

			// A piste the map doesn't hold is waited for, then dropped.
			DeepLinksController.Instance.pisteLinkTimeout = 1f;
			TordeLorNative.Instance.HighlightPiste("99");
			Engine.Run(0.5f, 0.1f);
			Assert.True(DeepLinksController.Instance.haveDeepLink);
			Assert.True(run.RunUntil(() => !DeepLinksController.Instance.haveDeepLink));
			Assert.Equal("VALLEY WAY", details.labelTitle.text);
		}
		finally
		{
			Engine.SceneLoaded -= count;
		}
	}

	/// <summary>
	/// TordeLor's list links, from the host's start with its area downloaded: the lifts list shows TordeLor's rows (the
	/// lift type's icon, the openings feed's status: the Valley Drag closed), the pistes list its rows (the feed's status),
	/// the points of interest a row per symbol TordeLor reports, whose toggle hides that symbol
	/// on the map; nothing logs an error.
	/// </summary>
	[Fact]
	public void TheListLinksOpenTordeLorsListsWithItsRows()
	{
		using (var run = new AppVariantTests.HostRun(ApplicationType.TordeLor, "France/Pellatia", o => o.Downloaded = true))
		{
			PlayerPrefs.SetString("TordeLorDownloadProgressUI.DownloadTime", System.DateTime.Now.Ticks.ToString());
			Assert.True(run.RunUntil(() => Terrascope.Instance != null && !SceneLoader.Instance.IsLaunchingScenes()));
			var links = DeepLinksController.Instance;
			var errors = new List<string>();
			Application.LogCallback log = (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(text); };
			Application.logMessageReceived += log;
			try
			{
				TordeLorNative.Instance.OpenLiftsPage();
				Assert.True(run.RunUntil(() => links.liftsPage.IsShowing()));
				var lift = links.liftsPage.GetComponentsInChildren<ListItemControllerLiftsMenu>().Single(r => r.managedObject.Content.Name == "Valley Drag");
				Assert.Equal("Lift" + lift.managedObject.Content.LiftType, lift.iconSprite.spriteName);
				Assert.True(run.RunUntil(() => lift.labelStatus.text == LocalizationUtils.Status(false)));

				TordeLorNative.Instance.OpenPistesPage();
				Assert.True(run.RunUntil(() => links.pistesPage.IsShowing()));
				var piste = links.pistesPage.GetComponentsInChildren<ListItemControllerPistesMenu>().Single(r => r.managedObject.Id == "13");
				Assert.True(run.RunUntil(() => piste.GetComponent<TordelorOpeningUI>().labelStatus.text == LocalizationUtils.Status(false)));

				TordeLorNative.Instance.OpenPOIPage();
				ListItemControllerSymbolsMenu[] places = null;
				Assert.True(run.RunUntil(() => (places = links.poiPage.GetComponentsInChildren<ListItemControllerSymbolsMenu>()).Length > 0));
				Assert.Equal(CurrentApplicationInfo.GetSettings().GetSymbols().Count, places.Length);
				var restaurants = places.Single(r => r.icon.spriteName == "SymbolRestaurant");
				Host.User.Click(restaurants.listItemToggle.gameObject);
				Assert.False(Terrascope.Instance.SymbolManager.Visibility.IsTypeVisible(SymbolType.Restaurant));
				Assert.Equal(CurrentApplicationInfo.GetColorScheme<TordelorColorScheme>().buttonNormal, restaurants.labelName.color);
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Empty(errors);
		}
	}
}
