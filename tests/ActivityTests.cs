using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>Activities of summer maps: the selection menu, its toggles, and Terrascope's current activity.</summary>
public class ActivityTests
{
	/// <summary>A summer map of the given activities: Terrascope (held before its map load), the blocker, the activity menu.</summary>
	static ActivitySelectionMenu OpenMap(params MapActivity[] activities)
	{
		Variants.RegisterApplicationInfo(ApplicationType.Ski);
		UserSettings.CurrentSeason = MapSeason.Summer;
		ActivitySelectionMenu menu = null;
		Engine.Build(() =>
		{
			var ui = new GameObject("Managers").AddComponent<UIMainController>();
			ui.chosenArea = new FPArea { Name = "Valley", Activities = activities.ToList() };
			ui.gameObject.AddComponent<AnalyticsController>();
			var blocker = new GameObject("Blocker").AddComponent<BlockerPanel>();
			blocker.panel = new GameObject("Panel");
			var terrascope = new GameObject("Terrascope").AddComponent<Terrascope>();
			terrascope.enabled = false;
			menu = new GameObject("ActivitySelection").AddComponent<ActivitySelectionMenu>();
			menu.mainPanel = new GameObject("Panel");
			menu.mainPanel.transform.SetParent(menu.transform, false);
			menu.table = Variants.Child<UITable>(menu.mainPanel, "Table");
			menu.dialogTitle = Variants.Child<UILabel>(menu.table.gameObject, "Title").gameObject;
			var toggle = Variants.Child<ActivityToggle>(menu.table.gameObject, "Template");
			toggle.icon = Variants.Child<UISprite>(toggle.gameObject, "Icon");
			toggle.icon2 = Variants.Child<UISprite>(toggle.gameObject, "Icon2");
			toggle.label1 = Variants.Child<UILabel>(toggle.gameObject, "Label1");
			toggle.label2 = Variants.Child<UILabel>(toggle.gameObject, "Label2");
			toggle.toggle = toggle.gameObject.AddComponent<UIToggle>();
			menu.activityToggleTemplate = toggle.gameObject;
		});
		Engine.Tick(0.1f);
		return menu;
	}

	[Fact]
	public void ChoosingAnActivityInTheMenuSetsItForTheMapAndClosesTheMenu()
	{
		using (new TestWorld())
		{
			var menu = OpenMap(MapActivity.Hike, MapActivity.Bike);
			var changes = new List<MapActivity?>();
			Terrascope.Instance.OnActivityChange += a => changes.Add(a);
			Assert.True(menu.mainPanel.activeSelf);
			var toggles = menu.GetComponentsInChildren<ActivityToggle>().Where(t => t.gameObject.activeSelf).ToList();
			Assert.Equal(2, toggles.Count);

			toggles[1].toggle.value = true;
			Assert.Equal(MapActivity.Bike, Terrascope.Instance.CurrentActivity);
			Assert.Equal(MapActivity.Bike, UserSettings.CurrentActivity);
			Assert.Equal(new MapActivity?[] { MapActivity.Bike }, changes);
			Engine.Run(2.5f, 0.1f);
			Assert.False(menu.mainPanel.activeSelf);
		}
	}

	[Fact]
	public void TheMenuStaysClosedForOneActivityOrAChosenOne()
	{
		using (new TestWorld())
		{
			// One activity is chosen without asking.
			var menu = OpenMap(MapActivity.Climb);
			Assert.False(menu.mainPanel.activeSelf);
			Assert.Equal(MapActivity.Climb, Terrascope.Instance.CurrentActivity);
		}
		using (new TestWorld())
		{
			// An activity chosen on an earlier visit stays.
			UserSettings.CurrentActivity = MapActivity.Bike;
			var menu = OpenMap(MapActivity.Hike, MapActivity.Bike);
			Assert.False(menu.mainPanel.activeSelf);
			Assert.Equal(MapActivity.Bike, Terrascope.Instance.CurrentActivity);
		}
	}
}
