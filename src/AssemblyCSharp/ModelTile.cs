using System;
using System.Linq;
using UnityEngine;

namespace AssemblyCSharp
{
    [System.Serializable()]
    public class ModelTile
    {

        public ModelTile()
        {
        }

        /// <summary>
        /// Gets or sets the height of the grid of tiles.
        /// </summary>
        /// <value>
        /// The height of the grid of tiles.
        /// </value>
        public int GridHeight { get; set; }

        /// <summary>
        /// Gets or sets the width of the grid of tiles.
        /// </summary>
        /// <value>
        /// The width of the grid of tile.
        /// </value>
        public int GridWidth { get; set; }

        /// <summary>
        /// Gets or sets the tile height.
        /// </summary>
        /// <value>
        /// The tile height.
        /// </value>
        public float TileHeight { get; set; }

        /// <summary>
        /// Gets or sets the tile width.
        /// </summary>
        /// <value>
        /// The tile width.
        /// </value>
        public float TileWidth { get; set; }

        /// <summary>
        /// Gets or sets the horizontal offset in metres, as measured from the Map Origin.
        /// </summary>
        /// <value>
        /// Horizontal offset in metres.
        /// </value>
        public float OffsetX { get; set; }

        /// <summary>
        /// Gets or sets the vertical offset in metres, as measured from the Map Origin.
        /// </summary>
        /// <value>
        /// Vertical offset in metres.
        /// </value>
        public float OffsetZ { get; set; }

        /// <summary>
        /// Gets or sets the maximum elevation.
        /// </summary>
        /// <value>
        /// The maximum elevation.
        /// </value>
        public float MaxElevation { get; set; }

        /// <summary>
        /// Gets or sets the minimum elevation.
        /// </summary>
        /// <value>
        /// The minimum elevation.
        /// </value>
        public float MinElevation { get; set; }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public int Row { get; set; }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>
        /// The column.
        /// </value>
        public int Column { get; set; }

        /// <summary>
        /// Gets or sets the name of the unity object.
        /// </summary>
        /// <value>
        /// The name of the unity object.
        /// </value>
        public string UnityObjectName { get; set; }

        /// <summary>
        /// Gets the tile coordinates in x,y from a value address in meters.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>Vector2 of coordinates within the tile</returns>
        public Vector2 GetTileCoordinates(float x, float y) {
            // The result is relative to the tile origin, measured in the same units as the
            // offsets.
            float tileX = x - this.OffsetX;
            float tileY = y - this.OffsetZ;
            Vector2 tileCoord = new Vector2(tileX, tileY);

            return tileCoord;
        }

        /// <summary>
        /// Gets the normalized coordinates (range 0 … 1).
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="tileWidth">Width of the tile.</param>
        /// <param name="tileHeight">Height of the tile.</param>
        /// <returns></returns>
        public Vector2 GetNormalizedTileCoordinates(float x, float y, float tileWidth, float tileHeight) {
            Vector2 tileCoordinates = this.GetTileCoordinates(x, y);
            // Divided by the tile size that is passed in, not by the stored TileWidth and
            // TileHeight; a zero size gives infinity or NaN.
            Vector2 normalizedCoordinates = new Vector2(tileCoordinates.x / tileWidth, tileCoordinates.y / tileHeight);
            return normalizedCoordinates;
        }
    }
}
