/*
 * BigMapGrid holds a 2D boolean occupancy grid of map tiles, a world-space rectangle covering the
 * whole grid and a square tile size taken from tile (0,0). Occupied tiles are listed column by
 * column (x outer, z inner) with consecutive indices. The same order is used when saving the grid
 * to a small text file, and Load rebuilds the grid from that file. Tile coordinates convert to and
 * from world XZ positions through the bounds origin and tileSize. LoadingTimer adds up real-time
 * spans between Start and End calls and logs them every printStep-th End.
 */
using System;
using System.Collections.Generic;

using System;
using System.Collections;
using UnityEngine;
using System.IO;

public class BigMapGrid : IEnumerable<BigMapGrid.Tile>
{
    public class Tile
    {
        public int x;
        public int z;

        public int index;

                public string Filename
        {
            get { return BigMap.GetFileAddress(x, z); }
        }
    }

    bool[,] grid;
    int tileCount;
    Rect bounds;
    float tileSize;

    const string kVersion = "v1";

    public BigMapGrid()
    { }

    /// <summary>
    /// tile00Bounds is the rectangle of tile (0,0). Its width becomes tileSize, and the bounds grow
    /// to cover every column and row. For example, a 100-wide tile on a 4 by 3 grid gives bounds
    /// 400 by 300 from the same origin.
    /// </summary>
    public BigMapGrid(bool[,] grid_, Rect tile00Bounds)
    {
        grid = grid_;
        CalculateTileCount();

        bounds = tile00Bounds;
        tileSize = bounds.width;
        bounds.width *= GetLengthX();
        bounds.height *= GetLengthZ();
    }

    /// <summary>
    /// Only occupied cells are yielded, with index counting 0 to tileCount - 1 in x-outer, z-inner
    /// order. A new Tile object is created for each step.
    /// </summary>
    public IEnumerator<Tile> GetEnumerator()
    {
        int index = 0;
        for (int x = 0; x < GetLengthX(); ++x)
            for (int z = 0; z < GetLengthZ(); ++z)
                if (grid[x, z])
                {
                    Tile t = new Tile();
                    t.x = x;
                    t.z = z;
                    t.index = index;
                    index++;
                    yield return t;
                }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private void CalculateTileCount()
    {
        tileCount = 0;
        foreach (bool value in grid)
            tileCount += value ? 1 : 0;
    }

    public int GetLengthX()
    {
        return grid.GetLength(0);
    }

    public int GetLengthZ()
    {
        return grid.GetLength(1);
    }

    public Rect GetBounds()
    {
        return bounds;
    }

    public Rect GetTrimmedBounds()
    {
        // The origin moves past empty leading columns and rows. For example, with tileSize 100 and
        // the first occupied column 2, x grows by 200 and width shrinks by 200. Trailing empty
        // columns and rows stay inside the rectangle.
        float left = tileSize * GetFirstXIndex();
        float top = tileSize * GetFirstZIndex();

        Rect rect = bounds;
        rect.x += left;
        rect.y += top;
        rect.width -= left;
        rect.height -= top;

        return rect;
    }

    public float GetTileSize()
    {
        return tileSize;
    }

    public int GetTileCount()
    {
        return tileCount;
    }

    public bool this[int x, int z]
    {
        get { return grid[x, z]; }
    }

    public bool HasTile(int x, int z)
    {
        // Unlike the indexer, this returns false for out-of-range coordinates instead of throwing.
        return x >= 0 && x < GetLengthX() && z >= 0 && z < GetLengthZ() && grid[x, z];
    }

    public void GetTileCoordinate(float x, float z, out int tileX, out int tileZ)
    {
        // Floor keeps positions before the origin negative. With bounds.x 0 and tileSize 100, x
        // 250 maps to column 2 and x -1 maps to column -1. Callers can check the result with
        // HasTile.
        tileX = Mathf.FloorToInt((x - bounds.x) / tileSize);
        tileZ = Mathf.FloorToInt((z - bounds.y) / tileSize);
    }

    public int GetFirstZIndex()
    {
        for (int z = 0; z < GetLengthZ(); ++z)
        {
            bool found = false;
            for (int x = 0; x < GetLengthX() && !found; ++x)
                found = found || grid[x, z];

            if(found)
                return z;
        }

        // An empty grid also returns 0, the same as one whose first row is occupied.
        return 0;
    }

    public int GetFirstXIndex()
    {
        for (int x = 0; x < GetLengthX(); ++x)
        {
            bool found = false;
            for (int z = 0; z < GetLengthZ() && !found; ++z)
                found = found || grid[x, z];

            if (found)
                return x;
        }

        return 0;
    }

    static public void GetFirstTile(bool[,] grid, out int firstTileX, out int firstTileZ)
    {
        for (int x = 0; x < grid.GetLength(0); ++x)
            for (int z = 0; z < grid.GetLength(1); ++z)
            {
                if (grid[x, z])
                {
                    firstTileX = x;
                    firstTileZ = z;
                    return;
                }
            }
        Debug.LogError("Grid has no tiles");
        // Both outputs are -1 when no tile is set.
        firstTileX = firstTileZ = -1;
    }

    public void GetFirstTile(out int firstTileX, out int firstTileZ)
    {
        GetFirstTile(grid, out firstTileX, out firstTileZ);
    }


    public void Save(string fileName)
    {
        using (StreamWriter sw = new StreamWriter(fileName))
        {
            // The format is: a version line, then the grid size and tile count, then the bounds
            // and tileSize, then one "x z" line for each occupied tile.
            sw.WriteLine(kVersion);
            sw.WriteLine(grid.GetLength(0) + " " + grid.GetLength(1) + " " + tileCount);
            // Floats are written here, and parsed in Load, using the current culture's number
            // format.
            sw.WriteLine(bounds.x + " " + bounds.y + " " + bounds.width + " " + bounds.height + " " + tileSize);

            for (int x = 0; x < grid.GetLength(0); ++x)
                for (int z = 0; z < grid.GetLength(1); ++z)
                    if (grid[x, z])
                        sw.WriteLine(x + " " + z);
        }
    }

    public void Load(string fileName)
    {
        string[] lines = File.ReadAllLines(fileName);
        if (lines == null || lines.Length == 0)
        {
            Debug.LogError("File " + fileName + " is empty! Can not read grid.");
            return;
        }

        // On a version mismatch the method returns early and the current grid, bounds and tileSize
        // stay unchanged.
        if (lines[0] != kVersion)
        {
            Debug.LogError("Grid version mismatch (v1 != " + lines[0] + ")");
            return;
        }

        string[] args;

        args = lines[1].Split(' ');
        // The stored tile count is not read back. It is recomputed from the listed tiles at the
        // end.
        grid = new bool[int.Parse(args[0]), int.Parse(args[1])];

        args = lines[2].Split(' ');
        bounds = new Rect();
        bounds.x = float.Parse((args[0]));
        bounds.y = float.Parse(args[1]);
        bounds.width = float.Parse(args[2]);
        bounds.height = float.Parse(args[3]);
        tileSize = float.Parse(args[4]);

        // Each remaining line sets one cell. A coordinate outside the stored grid size throws.
        for (int i = 3; i < lines.Length; ++i)
        {
            args = lines[i].Split(' ');
            grid[int.Parse(args[0]), int.Parse(args[1])] = true;
        }       

        CalculateTileCount();
    }

    public Vector3 GetTileCenter(int x, int z)
    {
        Vector3 position = new Vector3(bounds.x, 0, bounds.y);
        // The half-tile offset gives the center. With origin 0 and tileSize 100, tile 2 is
        // centered at 250.
        position.x += tileSize * x + tileSize / 2;
        position.z += tileSize * z + tileSize / 2;

        return position;
    }

    public Bounds GetTileBorder(int x, int z)
    {
        // The box has zero height, so it only describes the tile's XZ footprint.
        return new Bounds(GetTileCenter(x, z), new Vector3(tileSize, 0, tileSize));
    }
}

public class LoadingTimer
{
    float totalTime = 0.0f;
    int counter = 0;
    public string timerMessage;
    int printStep;

    float startTime;

    public LoadingTimer(string timerMessage_, int printStep_ = 1)
    {
        timerMessage = timerMessage_;
        printStep = printStep_;
    }

    public void Reset()
    {
        // The clock and the counter restart, but totalTime is not cleared.
        Start();
        counter = 0;
    }

    public void Start()
    {
        // Unscaled real time is used, so it does not change with Time.timeScale.
        startTime = Time.realtimeSinceStartup;
    }

    public void End(bool printLast = true, bool printTotal = true, bool printAverage = false)
    {
      
        float now = Time.realtimeSinceStartup;
        float measurement = now - startTime;
        totalTime += measurement;
        ++counter;

        // Only every printStep-th call logs. For example, with printStep 10 the log appears on
        // calls 10, 20 and so on, while the totals still include every measurement.
        if(counter % printStep == 0)
            Debug.Log("[Timer] " + timerMessage + ":" + (printLast ? " last: " + measurement : string.Empty) + (printTotal ? " total: " + totalTime : string.Empty) + (printAverage ? " average: " + (totalTime/counter) : string.Empty) + " Frame: " + Time.frameCount);
    }
}
