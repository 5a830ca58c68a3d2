/*
 * Links an arc to its start and end nodes through Node.ConnectArc, passing false for the start
 * node and true for the end node. The constructors differ in whether the nodes are created, given,
 * or looked up in a topology.
 */
using System;
using UnityEngine;

namespace AssemblyCSharp.Topology2
{
    [Serializable]
    public class Arc
    {
        public Node StartNode;
        public Node EndNode;
        public Guid Id;

        private Topology2 topology;

        public Arc() { }

        public Arc(Line line, ref Topology2 topology)
        {
            Id = line.Uid;

            // This constructor always makes two new nodes, and it neither stores the topology nor
            // adds the arc to topology.Arcs.
            var startNode = new Node(line.Points[0], this, false, topology);
            SetStartNode(startNode);

            var endNode = new Node(line.Points[line.Points.Length-1], this, true, topology);
            SetEndNode(endNode);
        }

        public Arc(Guid id, ref Node startNode, ref Node endNode)
        {
            this.Id = id;
            startNode.ConnectArc(this, false);
            endNode.ConnectArc(this, true);
        }

        public Arc(Line line, Topology2 topology, ref Node startNode, ref Node endNode)
        {
            this.Id = line.Uid;
            this.topology = topology;
            topology.Arcs.Add(this);

            // A missing node is taken from a node already at that position or created. The ref
            // parameters return the nodes so the caller can pass them to the next arc.
            if(startNode == null)
                startNode = this.FindOrCreateNode(line.Points[0], true);

            if(endNode == null)
                endNode = this.FindOrCreateNode(line.Points[line.Points.Length - 1], false);

            SetStartNode(startNode);

            SetEndNode(endNode);
        }

        public void SetStartNode(Node node)
        {
            // The previous node is disconnected before the new one is connected; Destroy passes
            // null to detach the arc from both ends.
            if(this.StartNode != null)
                this.StartNode.DisconnectArc(this);
            if(node != null)
                node.ConnectArc(this, false);
        }

        public void SetEndNode(Node node)
        {
            if(this.EndNode != null)
                this.EndNode.DisconnectArc(this);
            if(node != null)
                node.ConnectArc(this, true);
        }

        public void Destroy()
        {
            SetStartNode(null);
            SetEndNode(null);
        }

        private Node FindOrCreateNode(Vector3 position, bool isStartNode)
        {
            // Needs the topology field, which only the four-argument constructor sets.
            var node = topology.GetNodeAtPosition(position);

            if(node == null)
                node = new Node(position, this, !isStartNode, topology);

            return node;
        }
    }
}
