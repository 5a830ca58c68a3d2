// Labels and zones of the sample area edited on the map scene, saved by their managers and built again from the files.
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>LabelManager.SaveLabelData and ZoneManager.SaveZoneData, reloaded through the managers' BuildObjects.</summary>
public class MapEditsTests
{
	[Fact]
	public void RenamedAndRemovedLabelsAndZonesAreSavedAndReloaded()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			LabelManager labels = Terrascope.Instance.LabelManager;
			ZoneManager zones = Terrascope.Instance.ZoneManager;
			// The skin outlines the sample's cliffs (a contour zone); its moguls bowl is a fill of the terrain's zones.
			Assert.Equal("Closed Cliffs", Assert.Single(zones.ManagedZones.Keys));
			Vector3 cliffs = zones.GetZoneByName("Closed Cliffs").Content.ModelPolygon.Points[3];

			// An editor renames a label and the zone and removes a label; the zone's old file goes with the save.
			labels.ManagedLabels["Sample Peak"].Content.Name = "Great Peak";
			labels.RefreshLabelNames();
			labels.UnloadLabel(labels.ManagedLabels["West Ridge"]);
			zones.GetZoneByName("Closed Cliffs").Content.Name = "Cliff Band";
			zones.RefreshZoneNames();
			labels.SaveLabelData(AssetManager.Instance);
			zones.SaveZoneData(AssetManager.Instance);

			// Built again from the files as the map builds them.
			labels.UnloadAll();
			zones.UnloadAll();
			labels.BuildObjects();
			zones.BuildObjects();
			Assert.Equal(new[] { "Great Peak", "Sample Village" }, labels.ManagedLabels.Keys.OrderBy(k => k));
			Assert.Equal(1, labels.ManagedLabels["Great Peak"].Content.Importance);
			ZoneManagedObject band = Assert.Single(zones.ManagedZones.Values);
			Assert.Equal("Cliff Band", band.Content.Name);
			Assert.Equal(ZoneType.Cliffs, band.Content.ZoneType);
			Assert.Equal(cliffs, band.Content.ModelPolygon.Points[3]);
		}
	}
}
