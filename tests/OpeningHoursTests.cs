using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>Opening hours: the openings feed at the controller's address gives the lifts' and pistes' hours and states.</summary>
public class OpeningHoursTests
{
	const string kFeed = "{\"lift_openings\":["
		+ "{\"lft_uuid\":\"L1\",\"lft_name\":\"Summit Express\",\"lft_state\":\"O\",\"lft_start_time\":\"08:30\",\"lft_end_time\":\"16:05\"},"
		+ "{\"lft_uuid\":\"L2\",\"lft_name\":\"Valley Drag\",\"lft_state\":\"P\",\"lft_start_time\":\"09:00\",\"lft_end_time\":\"bad\"},"
		+ "{\"lft_uuid\":\"L3\",\"lft_name\":\"Odd\",\"lft_state\":\"X\"}],"
		+ "\"track_openings\":[{\"trk_uuid\":\"T1\",\"trk_name\":\"Valley Way\",\"trk_state\":\"HP\",\"trk_start_time\":\"08:00\",\"trk_end_time\":\"17:00\"}]}";

	[Fact]
	public void OpeningsFeedGivesHoursAndStates()
	{
		using (var server = new LocalHttpServer((string method, string path, string body, out string json, IDictionary<string, string> headers) => { json = kFeed; return 200; }))
		{
			// TordeLor's map reads the test's feed: pointed there as its map UI loads, before the controller starts.
			MapApp.WhileScenesLoad(name =>
			{
				foreach (var c in Object.FindObjectsOfType<TordelorOpeningsInfoController>()) c.addressDevelopment = server.Address + "openings.json";
			}, () =>
			{
				using (var run = new AppVariantTests.HostRun(AssemblyCSharp.ApplicationType.TordeLor, "France/Pellatia", o => o.Downloaded = true))
				{
					PlayerPrefs.SetString("TordeLorDownloadProgressUI.DownloadTime", System.DateTime.Now.Ticks.ToString());
					TordelorOpeningsInfoController openings = null;
					bool open;
					int minutes;
					Assert.True(run.RunUntil(() => (openings = Object.FindObjectOfType<TordelorOpeningsInfoController>()) != null && openings.GetLiftStatus("L1", out open, out minutes)));
					Assert.Equal("08:30 - 16:05", openings.GetLiftWorkHours("L1"));
					Assert.True(openings.GetLiftStatus("L1", out open, out minutes));
					Assert.True(open);
					Assert.Equal(-1, minutes);
					// Opening soon without a start time shows closed, and hours that don't parse show "-".
					Assert.True(openings.GetLiftStatus("L2", out open, out minutes));
					Assert.False(open);
					Assert.Equal(-1, minutes);
					Assert.Equal("-", openings.GetLiftWorkHours("L2"));
					// An entry of unknown state is left out, as is an id the feed doesn't name.
					Assert.False(openings.GetLiftStatus("L3", out open, out minutes));
					Assert.Equal("-", openings.GetLiftWorkHours("L9"));
					Assert.True(openings.GetPisteStatus("T1", out open, out minutes));
					Assert.False(open);
					Assert.Single(server.Requests);
				}
			});
		}
	}
}
