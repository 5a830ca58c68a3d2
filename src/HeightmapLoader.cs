/*
 * Holds an inspector-serialized grid of tile columns, each tile flagged as existing or not, plus a
 * selected area index.
 */
using System;
using UnityEngine;

public class HeightmapLoader : MonoBehaviour {
    [Serializable]
    public class Tile {
        public bool exists;
    }

    [Serializable]
    public class GridCol {
        public Tile[] tiles;
        public Tile this[int index] {
            get { return tiles[index]; }
            set { tiles[index] = value; }
        }
    }

    public int selectedArea;

    public GridCol[] grid;
}
