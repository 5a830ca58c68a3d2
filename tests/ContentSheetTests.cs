// Content exported to the editors' TSV sheets and imported back by the single-file loaders and MapLabelLoader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>The sheets' column rules: languages, sub-areas by name, rows matched, added, dropped or refused.</summary>
public class ContentSheetTests
{
	/// <summary>An area whose configuration names two sub-areas.</summary>
	static FPArea AreaWithSubAreas(TestWorld world)
	{
		// SampleMap sets up the sample area in world, and the configuration with the two sub-areas
		// is saved at that area's config path. The loaders are handed an FPArea with the same
		// country and area, and the lift and symbol tests show them translating between sa1/sa2
		// and North Side/South Side.
		AssetManager am = MapObjectStoreTests.SampleMap(world);
		var config = new AreaConfiguration();
		config.SubAreas.Add(new SubArea { Id = "sa1", Name = "North Side" });
		config.SubAreas.Add(new SubArea { Id = "sa2", Name = "South Side" });
		AssetManager.SaveAsXml(config, am.GetAreaConfigPath());
		return new FPArea { Country = am.SelectedCountry, Name = am.SelectedArea };
	}

	/// <summary>
	/// Sets the id, the file name and the English name to name, and the French name to french. It
	/// returns the same object so each test can build content inline. A null id is stored as given,
	/// and the last test relies on that.
	/// </summary>
	static T Named<T>(T content, string id, string name, string french) where T : DalvolixContent
	{
		content.Id = id;
		content.Filename = name;
		content.Name.SetTranslation("EN", name);
		content.Name.SetTranslation("FR", french);
		return content;
	}

	/// <summary>
	/// One piste, p1, is exported and then imported over a list holding only p9. The list ends with
	/// exactly one entry carrying p1's content: French name, multi-line description, lift ids in
	/// order, type, snow cannon flag and number. Rating is never set, so it must still be null
	/// after the round trip.
	/// </summary>
	[Fact]
	public void PisteSheetReimportsItsContentAndDropsPistesLeftOut()
	{
		using (var world = new TestWorld())
		{
			FPArea area = AreaWithSubAreas(world);
			string path = Path.Combine(world.Folder, "pistes.tsv");
			var piste = Named(new PisteContent(), "p1", "Summit Run", "Piste du Sommet");
			piste.PisteType = PisteType.Red;
			piste.Description.SetTranslation("EN", "Steep at the top" + Environment.NewLine + "then wide");
			piste.LiftIds = new List<string> { "l1", "l2" };
			piste.SnowCannon = true;
			piste.Number = 7;
			var loader = new PisteDataLoaderBinarySingleFile(false);
			loader.ExportPisteContentToTsvFile(path, new List<PisteData> { new PisteData { Content = piste } }, area);

			var stale = new PisteData { Content = Named(new PisteContent(), "p9", "Old Run", "Vieille") };
			var data = new List<PisteData> { stale };
			// The last argument is true here. With it, p9, which is absent from the sheet, does
			// not survive the import.
			loader.ImportPisteContentFromTsvFile(path, ref data, area, true);

			PisteContent back = Assert.Single(data).Content;
			Assert.Equal("Piste du Sommet", back.Name.GetTranslation("FR"));
			// The line break inside the description survives, although a TSV sheet gives each row
			// its own line.
			Assert.Equal("Steep at the top" + Environment.NewLine + "then wide", back.Description.GetTranslation("EN"));
			Assert.Equal(new[] { "l1", "l2" }, back.LiftIds);
			Assert.Equal(PisteType.Red, back.PisteType);
			Assert.True(back.SnowCannon);
			Assert.Equal(7, back.Number);
			Assert.Null(back.Rating);
		}
	}

	/// <summary>
	/// Export writes the lift's sub-area by name, so "South Side" appears between tabs rather than
	/// sa2. Import turns the name back into sa2. It fills the existing entry in place, which
	/// Assert.Same checks, taking the French name and capacity from the sheet.
	/// </summary>
	[Fact]
	public void LiftSheetNamesTheSubAreaAndTheImportTurnsItBackIntoItsId()
	{
		using (var world = new TestWorld())
		{
			FPArea area = AreaWithSubAreas(world);
			string path = Path.Combine(world.Folder, "lifts.tsv");
			var lift = Named(new LiftContent(), "l1", "Summit Express", "Télésiège du Sommet");
			lift.LiftType = LiftType.Chair;
			lift.SubAreaId = "sa2";
			lift.Capacity = 4;
			var loader = new LiftDataLoaderBinarySingleFile();
			loader.ExportLiftContentToTsvFile(path, new List<LiftData> { new LiftData { Content = lift } }, area);
			// The sheet is read as UTF-16 (Encoding.Unicode), and the appended row below uses the
			// same encoding so the file stays consistent.
			Assert.Contains("\tSouth Side\t", File.ReadAllText(path, Encoding.Unicode));

			// A row with a column too many is refused; the other rows still come in.
			File.AppendAllText(path, string.Join("\t", Enumerable.Repeat("x", 20)) + Environment.NewLine, Encoding.Unicode);
			// Matched to the sheet's row by id l1. Its empty French name must be replaced by the
			// sheet's.
			var existing = new LiftData { Content = Named(new LiftContent(), "l1", "Summit Express", "") };
			var data = new List<LiftData> { existing };
			loader.ImportLiftContentFromTsvFile(path, ref data, area, false);

			Assert.Same(existing, Assert.Single(data));
			Assert.Equal("sa2", existing.Content.SubAreaId);
			Assert.Equal("Télésiège du Sommet", existing.Content.Name.GetTranslation("FR"));
			Assert.Equal(4, existing.Content.Capacity);
		}
	}

	/// <summary>
	/// Two symbols are exported, but only s1 is in the list given to the import. s1 is updated in
	/// place and s2 is added after it, giving the order s1, s2. Sub-area, services and rating come
	/// back for the hut, and type and French name come back for the new cafe.
	/// </summary>
	[Fact]
	public void SymbolSheetUpdatesKnownSymbolsAndAddsNewOnes()
	{
		using (var world = new TestWorld())
		{
			FPArea area = AreaWithSubAreas(world);
			string path = Path.Combine(world.Folder, "symbols.tsv");
			var hut = Named(new SymbolContent(), "s1", "Summit Hut", "Refuge");
			hut.SymbolType = SymbolType.Restaurant;
			hut.SubAreaId = "sa1";
			hut.Services = new List<ServiceType> { ServiceType.SelfService, ServiceType.OutdoorSeating };
			hut.Rating = 4;
			var cafe = Named(new SymbolContent(), "s2", "Valley Cafe", "Café");
			cafe.SymbolType = SymbolType.Cafe;
			var loader = new SymbolDataLoaderBinarySingleFile();
			loader.ExportSymbolContentToTsvFile(path, new List<SymbolData> { new SymbolData { Content = hut }, new SymbolData { Content = cafe } }, area);

			// Only the hut is known: the cafe's row adds a symbol.
			var known = new SymbolData { Content = Named(new SymbolContent(), "s1", "Summit Hut", "") };
			var data = new List<SymbolData> { known };
			loader.ImportSymbolContentFromTsvFile(path, ref data, area);

			Assert.Equal(new[] { "s1", "s2" }, data.Select(d => d.Content.Id));
			Assert.Same(known, data[0]);
			Assert.Equal("sa1", data[0].Content.SubAreaId);
			// The services list comes back in the order it was exported.
			Assert.Equal(new[] { ServiceType.SelfService, ServiceType.OutdoorSeating }, data[0].Content.Services);
			Assert.Equal(4, data[0].Content.Rating);
			Assert.Equal(SymbolType.Cafe, data[1].Content.SymbolType);
			Assert.Equal("Café", data[1].Content.Name.GetTranslation("FR"));
			// The cafe's rating was never set, so it stays null, while the hut's 4 comes back.
			Assert.Null(data[1].Content.Rating);
		}
	}

	/// <summary>
	/// The labels are exported twice to the same path, and the import then replaces the whole list.
	/// "Gone" is not in the sheet and disappears, and the single label read back keeps its type,
	/// second caption and importance.
	/// </summary>
	[Fact]
	public void MapLabelSheetReplacesTheLabels()
	{
		using (var world = new TestWorld())
		{
			string path = Path.Combine(world.Folder, "MapLabels.tsv");
			var peak = new MapLabel { LabelType = MapLabelType.Summit, Name = "Sample Peak", Id = "peak", Caption = "Sample Peak", Caption2 = "2600 m", Importance = 1 };
			MapLabelLoader.ExportToTsvFile(path, new List<MapLabel> { peak });
			// Exporting again keeps the earlier sheet as a backup beside it.
			MapLabelLoader.ExportToTsvFile(path, new List<MapLabel> { peak });
			// Two files match the pattern, the current sheet and the backup the second export kept
			// beside it. Any other file named MapLabels*.tsv in the folder would change this
			// count.
			Assert.Equal(2, Directory.GetFiles(world.Folder, "MapLabels*.tsv").Length);

			var labels = new List<MapLabel> { new MapLabel { Name = "Gone" } };
			MapLabelLoader.ImportFromTsvFile(path, labels);
			MapLabel back = Assert.Single(labels);
			Assert.Equal(MapLabelType.Summit, back.LabelType);
			Assert.Equal("2600 m", back.Caption2);
			Assert.Equal(1, back.Importance);
		}
	}

	/// <summary>
	/// A symbol whose id is null still exports. Importing into an empty list yields one symbol with
	/// its French name intact.
	/// </summary>
	[Fact]
	public void SymbolWithoutAnIdComesBackFromTheSheet()
	{
		using (var world = new TestWorld())
		{
			FPArea area = AreaWithSubAreas(world);
			string path = Path.Combine(world.Folder, "symbols.tsv");
			var loader = new SymbolDataLoaderBinarySingleFile();
			var cafe = Named(new SymbolContent(), null, "Valley Cafe", "Café");
			loader.ExportSymbolContentToTsvFile(path, new List<SymbolData> { new SymbolData { Content = cafe } }, area);
			var data = new List<SymbolData>();
			loader.ImportSymbolContentFromTsvFile(path, ref data, area);
			Assert.Equal("Café", Assert.Single(data).Content.Name.GetTranslation("FR"));
		}
	}
}
