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
			// The skin names the area's zone types and the unreliable-data zones the manager counts, as the app's skin does.
			TrackImportTests.Map(world, () => CurrentApplicationInfo.GetAppSkin().contourZones = new[]
			{
				new AppSkin.ContourZone { zoneType = ZoneType.Moguls },
				new AppSkin.ContourZone { zoneType = ZoneType.OutOfBounds },
				new AppSkin.ContourZone { zoneType = ZoneType.UnreliableData },
			});
			LabelManager labels = Terrascope.Instance.LabelManager;
			ZoneManager zones = Terrascope.Instance.ZoneManager;
			Assert.Equal(new[] { "Closed Cliffs", "Moguls Bowl" }, zones.ManagedZones.Keys.OrderBy(k => k));
			Vector3 bowl = zones.GetZoneByName("Moguls Bowl").Content.ModelPolygon.Points[3];

			// An editor renames a label and a zone and removes one of each.
			labels.ManagedLabels["Sample Peak"].Content.Name = "Great Peak";
			labels.RefreshLabelNames();
			labels.UnloadLabel(labels.ManagedLabels["West Ridge"]);
			zones.GetZoneByName("Moguls Bowl").Content.Name = "Mogul Field";
			zones.RefreshZoneNames();
			zones.UnloadZone(zones.GetZoneByName("Closed Cliffs"));
			labels.SaveLabelData(AssetManager.Instance);
			zones.SaveZoneData(AssetManager.Instance);

			// Built again from the files as the map builds them.
			labels.UnloadAll();
			zones.UnloadAll();
			labels.BuildObjects();
			zones.BuildObjects();
			Assert.Equal(new[] { "Great Peak", "Sample Village" }, labels.ManagedLabels.Keys.OrderBy(k => k));
			Assert.Equal(1, labels.ManagedLabels["Great Peak"].Content.Importance);
			ZoneManagedObject field = Assert.Single(zones.ManagedZones.Values);
			Assert.Equal("Mogul Field", field.Content.Name);
			Assert.Equal(ZoneType.Moguls, field.Content.ZoneType);
			Assert.Equal(bowl, field.Content.ModelPolygon.Points[3]);
		}
	}
}
