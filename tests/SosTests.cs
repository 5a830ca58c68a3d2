using System.IO;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>The SOS page's rescue numbers: from the area's configuration file, else the area's own numbers.</summary>
public class SosTests
{
	/// <summary>The downloaded SampleValley area with its AreaConfig.xml, chosen on the area list.</summary>
	static FPArea ChooseArea(TestWorld world, AreaConfiguration config)
	{
		Variants.RegisterApplicationInfo(ApplicationType.Ski);
		AssetManager.Init(false);
		var area = new FPArea { Country = "Sampleland", Name = "SampleValley", PistePatrolDisplayNumber = "+41 27 000 00 01", PistePatrolCallNumber = "0041270000001" };
		Engine.Build(() =>
		{
			var managers = new GameObject("Managers");
			managers.AddComponent<UIMainController>().chosenArea = area;
			managers.AddComponent<FPManager>();
		});
		var am = new AssetManager();
		am.SetArea(area.Country, area.Name);
		Directory.CreateDirectory(Path.GetDirectoryName(am.GetAreaConfigPath()));
		AssetManager.SaveAsXml(config, am.GetAreaConfigPath());
		return area;
	}

	[Fact]
	public void TheAreaConfigurationsNumbersComeFirst()
	{
		using (var world = new TestWorld())
		{
			var config = new AreaConfiguration();
			config.SOSInfoList.Add(new SOSInfo("Air rescue", "Helicopter", "1414", "1414"));
			ChooseArea(world, config);

			var rows = MenuControllerSOSMenu.sosMenuItemsData;
			Assert.Single(rows);
			Assert.Equal("AIR RESCUE", rows[0].labelHeader);
			Assert.Equal("1414", rows[0].phoneNrToCall);
		}
	}

	[Fact]
	public void WithoutConfiguredNumbersThePatrolAndMountainRescueRowsShowTheAreasNumbers()
	{
		using (var world = new TestWorld())
		{
			ChooseArea(world, new AreaConfiguration());
			var rows = MenuControllerSOSMenu.sosMenuItemsData;
			Assert.Equal(2, rows.Count);
			Assert.Equal("+41 27 000 00 01", rows[0].labelPhoneNr);
			Assert.Equal("0041270000001", rows[0].phoneNrToCall);
			Assert.Equal(LocalizationUtils.MessageNoNumber, rows[1].phoneNrToCall);
		}
	}
}
