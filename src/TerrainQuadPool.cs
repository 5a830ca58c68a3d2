/*
 * Recycles quad objects, kept in two lists chosen by whether IsSubdividable holds for the LOD
 * level. GetQuad reuses the first quad in the matching list whose CanChangeOwner is true. If none
 * qualifies, it constructs a new quad and appends it. Quads are never removed, so GetMemoryUsed
 * multiplies fixed per-quad costs by the total count.
 */
using UnityEngine;
using System.Collections.Generic;

public class TerrainQuadPool
{
	List <TerrainQuadTree.Quad> quadsChildCount1 = new List <TerrainQuadTree.Quad> ();
	List <TerrainQuadTree.Quad> quadsChildCount4 = new List <TerrainQuadTree.Quad> ();

	public TerrainQuadTree.Quad GetQuad (BigMapSettings settings, int startX, int startZ, int size, int step, int lodLevel, AdvancedHeightmapData heightmap, TerrainQuadTree.Quad parent, Bounds initialBounds, Material initialMaterial)
	{
		List <TerrainQuadTree.Quad> quads = TerrainQuadTree.Quad.IsSubdividable (settings, lodLevel) ? quadsChildCount4 : quadsChildCount1;
		for (int i = 0; i < quads.Count; i ++)
		{
			TerrainQuadTree.Quad quad = quads [i];
			if (quad.CanChangeOwner ())
			{
				quad.SetOwner (parent, startX, startZ, size, step, lodLevel, heightmap, initialBounds);
				// Moving the reused quad to the end puts it last in later scans.
				quads.RemoveAt (i);
				quads.Add (quad);
				
				return quad;
			}
		}

		TerrainQuadTree.Quad newQuad = new TerrainQuadTree.Quad (settings, this, startX, startZ, size, step, lodLevel, heightmap, parent, initialBounds, initialMaterial);
		quads.Add (newQuad);
		return newQuad;
	}

	static int kMemoryPerQuad
	{
		get { return 92; }
	}

	static int kMemoryPerGameObject
	{
		get { return 1700; }
	}

	public void GetMemoryUsed (out int mem, out int quadCount)
	{
		quadCount = quadsChildCount1.Count + quadsChildCount4.Count;
		// For example, 10 quads give (92 + 1700) * 10 = 17920.
		mem = (kMemoryPerQuad + kMemoryPerGameObject) * quadCount;
	}
}
