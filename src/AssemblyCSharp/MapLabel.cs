/*
 * A serializable map label whose importance also sets a threshold distance. ApplyShift moves its
 * world location by a horizontal offset in model space and places it back on the terrain.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp
{
    [System.Serializable()]
    public class MapLabel : IContent
    {
        private int importance;
        private float thresholdDistance;

        public MapLabel()
        {
        }

        public MapLabelType LabelType { get; set; }

        public string Name { get; set; }

        public string Id { get; set; }

        public string Caption { get; set; }

        public string Caption2 { get; set; }

        public int AltitudeMeters { get; set; }

        public int AltitudeFeet { get; set; }

        public WorldPoint WorldLocation { get; set; }

        public int Importance
        {
            get
            {
                return this.importance;
            }
            set
            {
                this.importance = value;
                // Setting Importance overwrites any value set with SetThresholdDistance, so such
                // an override must come after it.
                this.thresholdDistance = DalvolixContent.GetThresholdDistance(this.importance); 
            }
        }

        public float ThresholdDistance
        {
            get
            {
                return this.thresholdDistance;
            }
        }

        public void SetThresholdDistance(float distance)
        {
            this.thresholdDistance = distance;
        }

		public void ApplyShift(Vector2 shift2D, TerrainHeightmap terrain, MapMetaData mapMetaData)
        {
			Vector3 location = CoordinateGeometry.WorldToModel(WorldLocation, true, terrain, mapMetaData);
            // shift2D.y is applied to model z, and the new model position comes from
            // terrain.PlaneToModel rather than the old height.
            Vector2 p = new Vector2(location.x + shift2D.x, location.z + shift2D.y);
            Vector3 pos = terrain.PlaneToModel(p, true);
            // Converted back so WorldLocation stays in world coordinates.
            WorldLocation = CoordinateGeometry.ModelToWorld(pos, mapMetaData);
        }
    }
}
