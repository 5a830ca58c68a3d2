using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>Live status: the feed at the controller's address sets the lifts' and pistes' status icons.</summary>
public class LiveStatusTests
{
	static LiveStatusController Map(TestWorld world, string address)
	{
		LiveStatusController controller = null;
		MapScene.Load(world, () =>
		{
			var managers = new GameObject("Managers");
			managers.AddComponent<FPManager>();
			var main = managers.AddComponent<UIMainController>();
			main.chosenArea = new FPArea { Country = "Sampleland", Name = "SampleValley" };
			controller = Object.FindObjectOfType<LiveStatusController>();
			controller.addressDevelopment = address + "status/{0}.json";
		});
		return controller;
	}

	static LiftManagedObject Lift(string id, string name)
	{
		var line = new Line(new[] { new Vector3(1300, 1200, 950), new Vector3(2080, 2400, 2260) });
		var content = new LiftContent { Id = id };
		content.Name.SetTranslation("EN", name);
		return Terrascope.Instance.LiftManager.LoadLift(new ModelLineData(line), content);
	}

	static OccludedBillboardRenderer Icons()
	{
		return GameObject.Find("OccludedBillboardRenderer-LiveStatusRenderer").GetComponent<OccludedBillboardRenderer>();
	}

	[Fact]
	public void LiftStatusIconsFollowTheFeed()
	{
		string feed = "{\"lifts\":[{\"id\":101,\"status\":\"open\",\"opening_time\":\"08:30\",\"closing_time\":\"16:05\"},{\"id\":102,\"status\":\"closed\"}],\"pistes\":[],\"resort_link_connections\":[]}";
		using (var world = new TestWorld())
		using (var server = new LocalHttpServer((string method, string path, string body, out string json, IDictionary<string, string> headers) => { json = feed; return 200; }))
		{
			var controller = Map(world, server.Address);
			var open = Lift("101", "Summit Express");
			var closed = Lift("102", "Valley Drag");
			var unlisted = Lift("103", "Old Chair");
			controller.ForceRetrieveLiveStatus();
			Assert.True(MapScene.RunUntil(() => controller.IsDataRetrieved()));

			Assert.Contains("GET /status/Sampleland-SampleValley.json", server.Requests);
			Assert.Equal(LiveStatusController.ServerRequestStatus.Success, controller.RequestStatus);
			Assert.True(controller.IsLiveStatusAvailable());
			Assert.Equal("8:30 - 16:05", controller.GetLiftInfo("101").GetFormattedWorkingHours());
			Assert.Equal(LiveStatusUtils.LiveStatus.Closed, controller.GetLiftInfo("102").status);
			Assert.True(Icons().ItemExists(open.Line.Uid));
			Assert.True(Icons().ItemExists(closed.Line.Uid));
			Assert.False(Icons().ItemExists(unlisted.Line.Uid));

			// Turning live status off takes the icons away.
			controller.LiveStatusEnabled = false;
			Assert.False(Icons().ItemExists(open.Line.Uid));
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
			var controller = Map(world, server.Address);
			var lift = Lift("101", "Summit Express");
			var statuses = new List<LiveStatusController.ServerRequestStatus>();
			controller.dataUpdateDelegates += s => statuses.Add(s);
			controller.ForceRetrieveLiveStatus();
			Assert.True(MapScene.RunUntil(() => controller.IsDataRetrieved(), 0.25f));

			// Two bad feeds are retried (after 2 and 4 s) without telling the listeners; the
			// definite answer ends the cycle.
			Assert.Equal(3, calls);
			Assert.Equal(new[] { LiveStatusController.ServerRequestStatus.Success }, statuses);
			Assert.False(controller.IsLiveStatusAvailable());
			Assert.False(Icons().ItemExists(lift.Line.Uid));
			Engine.Run(120f, 0.5f);
			Assert.Equal(3, calls);
		}
	}
}
