using System;
using UnityEngine;

namespace AssemblyCSharp.Topology2
{
    /// <summary>
    /// A node's record of one arc, identified by id, with its direction relative to that node.
    /// </summary>
    [Serializable]
    public class ArcConn {

        //Whether this arc is in or out of the node
        public bool IsInArc;

        //The Guid of the Arc
        public Guid ArcId;

        public ArcConn() { }

        public ArcConn(Guid arcId, bool isInArc)
        {
            this.ArcId = arcId;
            this.IsInArc = isInArc;
        }
    }
}
