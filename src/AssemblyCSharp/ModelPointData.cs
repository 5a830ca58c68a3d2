/*
 * A single serializable model-space point, built from a world point or a vector. ApplyShift moves
 * it horizontally by shift2D, with its y moving z, and places it back through
 * terrain.PlaneToModel.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
    [System.Serializable()]
    public class ModelPointData
    {
        public ModelPointData()
        {
        }

		public ModelPointData(WorldPoint worldPoint, TerrainHeightmap heightmap, MapMetaData mapMetaData)
        {
			Point = CoordinateGeometry.WorldToModel(worldPoint, true, heightmap, mapMetaData);
        }

        public ModelPointData(Vector3 point)
        {
            this.Point = point;
        }

        public void ApplyShift(Vector2 shift2D, TerrainHeightmap terrain)
        {
            Vector2 p = new Vector2(this.Point.x + shift2D.x, this.Point.z + shift2D.y);
            this.Point = terrain.PlaneToModel(p, true);
        }

        public Vector3 Point;
    }
}
