// Open an area and see its terrain; the LOD reading of AdvancedHeightmapData it rests on.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;
using Xunit;

public class TerrainTests
{
	static int[] MaxLODs(BigMap bigMap)
	{
		return bigMap.GetSortedTiles().OrderBy(t => t.x).ThenBy(t => t.z).Select(t => t.tile.GetMaxActiveLODLevel()).ToArray();
	}

	/// <summary>The terrain meshes shown (one per leaf quad).</summary>
	static int Meshes(BigMap bigMap)
	{
		return bigMap.GetSortedTiles().Sum(t => t.tile.GetComponentsInChildren<MeshRenderer>().Count(r => r.enabled && r.gameObject.activeInHierarchy && r.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0));
	}

	static string TerrainMaterial(BigMap bigMap)
	{
		return bigMap.GetTile(0, 0).GetComponentsInChildren<MeshRenderer>().Where(r => r.enabled).Select(r => r.sharedMaterial.name).Distinct().Single();
	}

	/// <summary>
	/// The sample's map opened from the app: BigMap loads its 2x2 tiles, the quadtrees build coarse meshes for a far
	/// camera and finer ones near it, altitude and raycasts answer from the heightmaps, and the zone layers switch
	/// the terrain's material and geometry.
	/// </summary>
	[Fact]
	public void OpeningTheSampleShowsItsTerrainInMoreDetailNearTheCamera()
	{
		using (var world = new TestWorld())
		{
			MapApp.Start(world);
			Assert.True(MapApp.Open());
			var terrain = TerrainFacade.Instance;
			var bigMap = terrain.GetComponent<BigMap>();
			Assert.Equal(4, bigMap.GetSortedTiles().Count);

			// From 60 km up every tile is one coarse quad; 1 km above tile A1 it is split to the finest level.
			CameraController.instance.SetupCamera(new Vector3(2000, 60000, 2000), new Vector3(90, 0, 0));
			// The levels are read on threads: no bound in frames.
			Assert.True(MapApp.RunUntil(() => MaxLODs(bigMap).All(l => l == 0) && Meshes(bigMap) == 4));
			CameraController.instance.SetupCamera(new Vector3(600, 1500, 600), new Vector3(60, 45, 0));
			Assert.True(MapApp.RunUntil(() => bigMap.GetTile(0, 0).GetMaxActiveLODLevel() == 3 && Meshes(bigMap) > 10));
			Assert.True(bigMap.GetTile(0, 0).GetAdvancedHeightmap().HasLOD(3));

			// The peak of the sample stands about 2600 m high, the valley floor about 1100 m; a ray down hits the surface there.
			float peak = terrain.GetAltitude(2100, 2300);
			Assert.InRange(peak, 2550f, 2650f);
			Assert.InRange(terrain.GetAltitude(300, 3700), 1050f, 1250f);
			Vector3 hit;
			Assert.True(terrain.Raycast(new Ray(new Vector3(2100, 5000, 2300), Vector3.down), out hit));
			Assert.Equal(peak, hit.y, 0);

			var zones = Terrascope.Instance.ZoneManager;
			zones.ShowZones(ZoneType.Altitude);
			Assert.True(MapApp.RunUntil(() => TerrainMaterial(bigMap).StartsWith("AltitudeMaterial"), 50));
			Assert.Equal(BigMap.TerrainType.DSM, terrain.GetTerrainType());
			zones.ShowZones(ZoneType.Gradient);
			Assert.True(MapApp.RunUntil(() => TerrainMaterial(bigMap).StartsWith("GradientMaterial"), 50));
			zones.ShowZones(ZoneType.Aspect);
			Assert.True(MapApp.RunUntil(() => TerrainMaterial(bigMap).StartsWith("TexturedAspectMaterial"), 50));
			zones.ShowZones(ZoneType.None);
			// The satellite layer shows the bare ground model (DTM) once the geometry switch is through.
			Assert.True(MapApp.RunUntil(() => TerrainMaterial(bigMap).StartsWith("TexturedTerrainMaterial") && terrain.GetTerrainType() == BigMap.TerrainType.DTM, 100));
		}
	}

	static string SampleTile()
	{
		return Path.Combine(MapScene.DataFolder, "downloaded", "Data", "Packages", Host.SampleArea.Country, Host.SampleArea.Area,
			"Heightmaps", "Heightmaps", "Heightmap_A1.bytes");
	}

	/// <summary>
	/// Levels are asked for counted from the coarsest: a read of LOD 0 alone fills only the last slot and skips the finer
	/// levels, and a later read of LOD 2 adds that level with the heights a full read gives.
	/// </summary>
	[Fact]
	public void ALodReadFillsOnlyTheAskedLevelsCountedFromTheCoarsest()
	{
		var buffer = new HeightmapData.Buffer();
		var full = new AdvancedHeightmapData();
		full.ReadBinary(SampleTile(), false, buffer, null, true);
		var partial = new AdvancedHeightmapData();
		partial.ReadBinary(SampleTile(), false, buffer, new List<int> { 0 }, true);

		Assert.Equal(4, partial.GetLevelCount());
		Assert.Equal(new[] { true, false, false, false }, Enumerable.Range(0, 4).Select(partial.HasLOD).ToArray());
		Assert.Equal(full.GetHeightmapFromLOD(0).GetHeightI(3, 5), partial.GetHeightmapFromLOD(0).GetHeightI(3, 5));
		Assert.Equal(full.resolution, partial.resolution);

		partial.ReadBinary(SampleTile(), false, buffer, new List<int> { 2 }, true);
		Assert.True(partial.HasLOD(2));
		Assert.False(partial.HasLOD(3));
		Assert.Equal(full.GetHeightmapFromLOD(2).GetHeightI(10, 7), partial.GetHeightmapFromLOD(2).GetHeightI(10, 7));
		Assert.Equal(full.GetQuadSplitDirections(2), partial.GetQuadSplitDirections(2));
	}

	/// <summary>
	/// A level read on its own (the pool's per-LOD files): the job takes the allocated level out of the heightmap while its
	/// thread reads, so the level is not used half-filled, and hands it back filled.
	/// </summary>
	[Fact]
	public void ALevelReadByItselfIsWithheldWhileReadAndHandedBackFilled()
	{
		var buffer = new HeightmapData.Buffer();
		var full = new AdvancedHeightmapData();
		full.ReadBinary(SampleTile(), false, buffer, null, true);
		string lodFile = Path.Combine(Path.GetTempPath(), "lod-" + Path.GetRandomFileName());
		using (var writer = new BinaryWriter(File.Create(lodFile)))
		{
			full.GetHeightmapFromLOD(1).WriteBinary(writer);
			byte[] splits = full.GetQuadSplitDirections(1);
			writer.Write(splits.Length);
			writer.Write(splits);
		}

		var hd = new AdvancedHeightmapData();
		hd.ReadBinary(SampleTile(), false, buffer, new List<int> { 0 }, true);
		hd.AllocateHeightmap(1);
		var job = new AdvancedHeightmapData.ReadLodJob(hd, hd.GetLevelCount() - 1 - 1, lodFile, false, buffer, null, true);
		job.Preprocess();
		Assert.False(hd.HasLOD(1));
		Assert.False(hd.ReadyForLOD(0));
		job.Run();
		Assert.False(hd.HasLOD(1));
		job.Postprocess();
		File.Delete(lodFile);

		Assert.True(hd.ReadyForLOD(0));
		HeightmapData level = hd.GetHeightmapFromLOD(1);
		Assert.Equal(full.GetHeightmapFromLOD(1).resolution, level.resolution);
		Assert.Equal(full.GetHeightmapFromLOD(1).GetHeightI(12, 20), level.GetHeightI(12, 20));
		Assert.Equal(full.GetQuadSplitDirections(1), hd.GetQuadSplitDirections(1));
	}
}
