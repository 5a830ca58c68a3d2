// The single-file loaders: all pistes, off-piste lines or lifts of an area in one file each, saved and loaded back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>PisteDataLoaderBinarySingleFile and LiftDataLoaderBinarySingleFile through SaveAll and LoadAll.</summary>
public class SingleFileStoreTests
{
	[Fact]
	public void PistesOffPistesAndLiftsRoundTripThroughTheirSingleFiles()
	{
		using (var world = new TestWorld())
		{
			AssetManager am = MapObjectStoreTests.SampleMap(world);
			// The editors' source folder sits beside the project (dataPath/../..), here in the test's folder.
			string dataPath = Application.dataPath;
			Application.dataPath = Path.Combine(world.Folder, "project", "Assets");
			am.ResetLocalPath();
			try
			{
				Directory.CreateDirectory(am.GetSelectedAreaSourceMapObjectsPath());
				var pistes = new PisteDataLoaderBinarySingleFile(false);
				var offPistes = new PisteDataLoaderBinarySingleFile(true);
				pistes.SaveAll(am, new List<PisteManagedObject> { MapObjectStoreTests.Piste("p1", "Summit Run", PisteType.Red), MapObjectStoreTests.Piste("p2", "Valley Way", PisteType.Blue) });
				offPistes.SaveAll(am, new List<PisteManagedObject> { MapObjectStoreTests.Piste("o1", "Couloir", PisteType.OffPiste) });

				var back = (List<PisteData>)pistes.LoadAll(am);
				Assert.Equal(new[] { "Summit Run", "Valley Way" }, back.Select(p => (string)p.Content.Name));
				Assert.Equal(PisteType.Blue, back[1].Content.PisteType);
				Assert.Equal(new Vector3(50, 110, 40), back[0].ModelLineData.Lines[0].Points[1]);
				Assert.Equal(new[] { "o1" }, ((List<PisteData>)offPistes.LoadAll(am)).Select(p => p.Content.Id));
				Assert.True(File.Exists(pistes.GetFilePath(am)));

				var lifts = new LiftDataLoaderBinarySingleFile();
				lifts.SaveAll(am, new List<LiftManagedObject> { MapObjectStoreTests.Lift() });
				LiftData liftBack = Assert.Single((List<LiftData>)lifts.LoadAll(am));
				Assert.Equal(LiftType.Chair, liftBack.Content.LiftType);
				// The lift line first, then the digitised line.
				Assert.Equal(500f, liftBack.ModelLineData.Lines[1].Points[0].x);
			}
			finally
			{
				Application.dataPath = dataPath;
				am.ResetLocalPath();
			}
		}
	}
}
