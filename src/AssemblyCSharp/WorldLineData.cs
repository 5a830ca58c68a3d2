/*
 * Bundles the world-space lines of a network with their topology; the constructor creates an empty
 * line list but leaves Topology null until it is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AssemblyCSharp;
using System.Xml.Serialization;

namespace AssemblyCSharp
{
    /// <summary>
    /// World line data.
    /// </summary>
    [Serializable]
    public class WorldLineData
    {
        public List<WorldLine> WorldLines;
        public Topology2.Topology2 Topology;

        public WorldLineData()
        {
            WorldLines = new List<WorldLine>();
        }
    }
}
