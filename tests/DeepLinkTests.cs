// TordeLor's deep links: a link sent by the native app before the map is up opens the map and then its page.
using System.Collections.Generic;
using System.IO;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class DeepLinkTests
{
	const string kFeed = "{\"lift_openings\":[],\"track_openings\":[{\"trk_uuid\":\"12\",\"trk_name\":\"Valley Way\",\"trk_state\":\"O\",\"trk_start_time\":\"08:00\",\"trk_end_time\":\"17:00\"}]}";

	/// <summary>
	/// TordeLor with its area fully downloaded: HighlightPiste, called through TordeLorNative while the download
	/// page is up, is kept, takes the app straight to the map, then highlights the piste and opens its details
	/// page with the opening status of the feed. A link to a piste the map lacks is dropped after its wait.
	/// </summary>
	[Fact]
	public void APisteLinkSentBeforeTheMapOpensTheMapAndThePistesDetails()
	{
		using (var run = new AppVariantTests.HostRun(ApplicationType.TordeLor, "France/Pellatia",
			o => Host.Program.Copy(Path.Combine(MapScene.DataFolder, "downloaded"), o.WorkFolder, "Sampleland/SampleValley", "France/Pellatia")))
		using (var server = new LocalHttpServer((string method, string path, string body, out string json, IDictionary<string, string> headers) => { json = kFeed; return 200; }))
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
	}
}
