using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>Live status: the feed at the controller's address sets the lifts' and pistes' status icons.</summary>
public class LiveStatusTests
{
	static OccludedBillboardRenderer Icons()
	{
		return GameObject.Find("OccludedBillboardRenderer-LiveStatusRenderer").GetComponent<OccludedBillboardRenderer>();
	}

	/// <summary>
	/// The map opened from the start reads the sample's feed that the host serves (data/bucket/status): the lifts' and
	/// pistes' statuses, and the lifts' icons; turning live status off takes them away.
	/// </summary>
	[Fact]
	public void TheServedFeedGivesTheMapsLiftsAndPistesTheirStatus()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var controller = Terrascope.Instance.LiveStatusController;
			Assert.True(MapApp.RunUntil(() => controller.IsDataRetrieved()));

			Assert.Equal(LiveStatusController.ServerRequestStatus.Success, controller.RequestStatus);
			Assert.True(controller.IsLiveStatusAvailable());
			Assert.Equal("8:30 - 16:30", controller.GetLiftInfo("21").GetFormattedWorkingHours());
			Assert.Equal(LiveStatusUtils.LiveStatus.Closed, controller.GetLiftInfo("22").status);
			Assert.Equal(LiveStatusUtils.LiveStatus.Closed, controller.GetPisteInfo("13").status);
			var lines = Terrascope.Instance.LiftManager.Lifts.Select(l => l.Line.Uid).ToList();
			Assert.Equal(2, lines.Count);
			Assert.All(lines, uid => Assert.True(Icons().ItemExists(uid)));

			// Turning live status off takes the icons away.
			controller.LiveStatusEnabled = false;
			Assert.All(lines, uid => Assert.False(Icons().ItemExists(uid)));
		}
	}

	[Fact]
	public void ServerAnswersWithoutStatusStopPollingAndBadFeedsAreRetried()
	{
		int calls = 0;
		using (var world = new TestWorld())
		using (var server = new LocalHttpServer((string method, string path, string body, out string json, IDictionary<string, string> headers) =>
		{
			calls++;
			if (path.Contains("Sampleland"))
			{
				// The first answers are not JSON; then the server says the area has no live status.
				json = calls < 3 ? "<html>" : "";
				if (calls < 3) return 200;
				headers["ERROR-TYPE"] = "DALVOLIX::NoLiveStatus";
				return 400;
			}
			json = "";
			return 404;
		}))
		{
			// The map's feed is the test's server: pointed there as the map scene loads, before its controller starts.
			var statuses = new List<LiveStatusController.ServerRequestStatus>();
			MapApp.WhileScenesLoad(name =>
			{
				var c = Object.FindObjectOfType<LiveStatusController>();
				if (name != Host.Scenes.Map || c == null) return;
				c.addressDevelopment = server.Address + "status/{0}.json";
				c.dataUpdateDelegates += s => statuses.Add(s);
			}, () =>
			{
				MapApp.Start(world);
				Assert.True(MapApp.Open());
			});
			var controller = Terrascope.Instance.LiveStatusController;
			Assert.True(MapApp.RunUntil(() => controller.IsDataRetrieved()));

			// Two bad feeds are retried (after 2 and 4 s) without telling the listeners; the
			// definite answer ends the cycle.
			Assert.Equal(3, calls);
			Assert.Equal(new[] { LiveStatusController.ServerRequestStatus.Success }, statuses);
			Assert.False(controller.IsLiveStatusAvailable());
			Assert.All(Terrascope.Instance.LiftManager.Lifts, l => Assert.False(Icons().ItemExists(l.Line.Uid)));
			Engine.Run(120f, 0.5f);
			Assert.Equal(3, calls);
		}
	}
}
