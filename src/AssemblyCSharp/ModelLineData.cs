/*
 * Holds lines in model space plus an optional topology and converts them from world lines and
 * back. It gives each line a Guid. It shifts all line points and topology nodes by a horizontal
 * offset and places them back on the terrain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AssemblyCSharp.Topology2;

namespace AssemblyCSharp
{
    [System.Serializable]
    public class ModelLineData
    {
        public ModelLineData()
        {
            this.Lines = new List<Line>();
        }

        /// <summary>
        /// Each WorldLine keeps its Id while its points are converted to model space using the
        /// terrain; the topology is stored as given.
        /// </summary>
        public ModelLineData(List<WorldLine> worldLines, Topology2.Topology2 topology, TerrainHeightmap terrain, MapMetaData mapMetaData)
        {
            this.Topology = topology;
            this.Lines = new List<Line>();
            foreach (WorldLine worldLine in worldLines)
            {
	            var points = CoordinateGeometry.WorldToModel(worldLine.Points, true, true, terrain, mapMetaData);
	            Lines.Add(new Line(worldLine.Id, points.ToArray()));
            }
        }

        /// <summary>
        /// Leaves Topology null, which ApplyShift allows.
        /// </summary>
        public ModelLineData(Line line)
        {
            this.Lines = new List<Line>();
            this.Lines.Add(line);
        }

        /// <summary>
        /// Only lines still holding Guid.Empty get a new Guid, so calling this twice keeps existing
        /// ids.
        /// </summary>
        public void Initialise()
        {
            foreach (var line in this.Lines)
            {
                if (line.Uid.Equals(Guid.Empty))
                {
                    line.Uid = Guid.NewGuid();
                }
            }
        }
        
        public WorldLineData GetWorldLineData()
        {
            WorldLineData worldLineData = new WorldLineData();
            foreach (Line line in Lines)
            {
                WorldLine worldLine = new WorldLine(line);
                worldLineData.WorldLines.Add(worldLine);
            }

            // The returned data refers to this same Topology object.
            worldLineData.Topology = Topology;
            return worldLineData;
        }

        public void ApplyShift(Vector2 shift2D, TerrainHeightmap terrain)
        {
            foreach (var line in this.Lines)
            {
                for(int i = 0; i < line.Points.Length; i++)
                {
                    Vector3 pos = line.Points[i];
                    Vector2 p = new Vector2(pos.x + shift2D.x, pos.z + shift2D.y);
                    // Points are replaced inside each line's own array, so every holder of that
                    // array sees the shift; shift2D.y moves z.
                    line.Points[i] = terrain.PlaneToModel(p, true);
                }
            }

            if (this.Topology != null)
            {
                foreach (Node node in this.Topology.Nodes)
                {
                    Vector3 pos = node.Position;
                    Vector2 p = new Vector2(pos.x + shift2D.x, pos.z + shift2D.y);
                    node.Move(terrain.PlaneToModel(p, true));
                }
            }
        }

        public List<Line> Lines;

        public Topology2.Topology2 Topology;
        

    }
}
