using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

//
// Behaviour: Owns and manages heightmap data & material for terrain
//
// Operation:
//  - Reads heightmap data and applies the additive heightmap to it
//  - Material and mesh tiles are assigned and rendered ( TerrainQuadTree class )
//

public class MegaTile : MonoBehaviour {
    private AdvancedHeightmapData heightmap;
    public TerrainQuadTree quadTree;

    public AdvancedHeightmapData GetAdvancedHeightmap () {
        return heightmap;
    }

    public void InitHeightmap (BinaryReader readerHeightmap, BinaryReader readerDeltaHeightmap, HeightmapData.Buffer buffer) {
        heightmap = new AdvancedHeightmapData (new HeightmapData ());
        AdvancedHeightmapData.Combined.Read (readerHeightmap, heightmap, buffer);
        // The delta heights are added on top of the loaded data, giving the surface-with-objects
        // heights.
        AdvancedHeightmapData.Combined.ReadAndApplyAdditiveHeightmapData (readerDeltaHeightmap, heightmap, true);
    }

    public void InitHeightmap (string heightmapFilePath, string deltaHeightmapFilePath, bool useEncryption, HeightmapData.Buffer buffer, bool readAllHeightmaps) {
        // Read combined heightmap. No need to read new Additive geometry each frame - do it here and now
        List<int> lodsToChange = readAllHeightmaps ? null : new List<int> { 0, 1 };
        heightmap = new AdvancedHeightmapData (new HeightmapData ());
        heightmap.ReadBinary (heightmapFilePath, useEncryption, buffer, lodsToChange, true);

        heightmap.ReadAndApplyAdditiveHeightmapData (deltaHeightmapFilePath, true, lodsToChange);
    }

    public void InitQuadTree (
        BigMapSettings settings,
        AdvancedHeightmapData neighbourX1,
        AdvancedHeightmapData neighbourZ1,
        AdvancedHeightmapData neighbourX2,
        AdvancedHeightmapData neighbourZ2,
        BorderSettings.TileBorders tileBorders,
        float shrinkBorder,
        Material initialTerrainMaterial,
        TerrainQuadPool quadPool) {
            // Neighbours must be set before the quad tree is built from this heightmap.
            heightmap.SetNeighbouringHeightmaps (neighbourX1, neighbourZ1, neighbourX2, neighbourZ2);
            quadTree = new TerrainQuadTree (settings, heightmap, tileBorders, shrinkBorder, initialTerrainMaterial, transform, quadPool);
    }

    public int GetMaxActiveLODLevel () {
        // Throws if InitQuadTree has not run yet.
        return quadTree.GetMaxActiveLODLevel ();
    }

    void OnDrawGizmos () {
        if (quadTree != null) {
            quadTree.DrawGizmos ();
        }
    }
}
