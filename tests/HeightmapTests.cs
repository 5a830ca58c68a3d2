using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The heightmap rules the terrain rests on: the binary format, sampling and raycasts.</summary>
public class HeightmapTests
{
	/// <summary>A 11x11 grid over 100x100 m whose height rises 2 m per metre east: h = 2x.</summary>
	static HeightmapData Slope()
	{
		var hd = new HeightmapData(11);
		hd.SetBounds(new Bounds(new Vector3(50, 100, 50), new Vector3(100, 200, 100)));
		for (int x = 0; x < 11; x++)
			for (int z = 0; z < 11; z++)
				hd.SetHeight(x, z, x * 20f);
		return hd;
	}

	[Fact]
	public void WrittenHeightmapReadsBackAndSamplesBilinearly()
	{
		string path = Path.Combine(Path.GetTempPath(), "hm-" + Path.GetRandomFileName());
		Slope().WriteBinary(path);
		var read = new HeightmapData();
		read.ReadBinary(path, new HeightmapData.Buffer());
		File.Delete(path);

		Assert.Equal(11, read.resolutionX);
		Assert.Equal(20f, read.GetHeightI(1, 5));
		Assert.Equal(90f, read.GetHeight(45f, 33f), 3);
		// Outside the bounds the edge cells are used.
		Assert.Equal(200f, read.GetHeight(150f, 50f), 3);
	}

	[Fact]
	public void RaycastsHitTheSurfaceAndMissAboveIt()
	{
		var hd = Slope();
		Vector3 hit;
		Assert.True(hd.Raycast(new Ray(new Vector3(35, 500, 62), Vector3.down), out hit));
		Assert.Equal(70f, hit.y, 1);

		var cache = new HeightmapData.RaycastResultCache();
		Assert.True(hd.Raycast(new Vector3(35, 500, 62), new Vector3(0, -1000, 0), ref cache));
		Assert.Same(hd, cache.heightmap);
		Assert.Equal(3, cache.triangleX);
		Assert.Equal(6, cache.triangleZ);

		// A ray that passes beside the terrain does not hit, and leaves the cache cleared.
		Assert.False(hd.Raycast(new Vector3(-50, 500, 62), new Vector3(0, -1000, 0), ref cache));
		Assert.Null(cache.heightmap);

		// A slanting segment that ends under the slope meets it two thirds of the way, in the next cell.
		Assert.True(hd.Raycast(new Vector3(5, 30, 8), new Vector3(10, -10, 10), ref cache));
		Assert.Equal(1, cache.triangleX);

		// A ray beside the cached cell of the east edge is answered by the cell west of it.
		Assert.True(hd.Raycast(new Vector3(95, 500, 62), new Vector3(0, -1000, 0), ref cache));
		Assert.True(hd.Raycast(new Vector3(85, 500, 62), new Vector3(0, -1000, 0), ref cache));
		Assert.Equal(8, cache.triangleX);
	}
}
