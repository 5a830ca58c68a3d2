using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace AssemblyCSharp.Topology2
{
    /// <summary>
    /// Line topology describing the linkage of linestrings with nodes. Also referred to as the Network Topology.
    /// Holds the arcs and nodes that form the topological data. Lines are the line geometry equivalent of elements
    /// of the topology and the geometry of the lines that make up and arc must be composited from the line geometry.
    /// Should be intialised only after the presence of the Lines is confirmed.
    /// </summary>
    [System.Serializable]
    public class Topology2
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Topology2"/> class.
        /// </summary>
        public Topology2()
        {
            // Both collections start empty so a serializer can fill them; lines, nmo and fc stay
            // null until Initialize is called.
            this.Arcs = new List<Arc>();
            this.Nodes = new List<Node>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Topology2"/> class.
        /// NetworkManagedObject needs to be referenced to ensure the share objects are set.
        /// Lines don't have an id that can be referenced to find the share instances.
        /// </summary>
        /// <param name="nmo_">Nmo.</param>
        public Topology2(NetworkManagedObject nmo_, DalvolixContent fc_)
        {
            this.nmo = nmo_;
            this.lines = nmo_.Lines;
            this.fc = fc_;
            // The network is built only when lines exist; with none, the topology stays empty and
            // uninitialised.
            if(this.lines != null && this.lines.Any())
            {
                this.BuildTopology();
                // Only set after a build, so a later Initialize call still wires up the nodes when
                // no lines were present.
                this.isInitialized = true;
            }
        }

        [DoNotSerialize]
        [XmlIgnore]
        private bool isInitialized = false;

        [DoNotSerialize]
        [XmlIgnore]
        private IEnumerable<Line> lines = null;

        [DoNotSerialize]
        [XmlIgnore]
        private NetworkManagedObject nmo = null;

        [DoNotSerialize]
        [XmlIgnore]
        private DalvolixContent fc;

        #region Properties

        public List<Node> Nodes { get; set;}

        public List<Arc> Arcs { get; set; }

        public bool IsValid
        {
            get
            {
                return this.Validate();
            }
        }

        public NetworkManagedObject Nmo
        {
            get
            {
                return this.nmo;
            }
        }

        #endregion

        /// <summary>
        /// Links the topology to the specified nmo.
        /// NetworkManagedObject needs to be referenced to ensure the shared instance setting.
        /// Lines don't have an id that can be referenced to find the shared instances.
        /// Unlike the constructor this force the initialisation so that it can be used
        /// for constructs were the topology has been cloned.
        /// </summary>
        /// <param name="nmo_">Nmo.</param>
        public void Initialize(AssemblyCSharp.NetworkManagedObject nmo_, DalvolixContent fc_)
        {
            nmo = nmo_;
            fc = fc_;
            lines = nmo_.Lines;
            // Nodes are wired to this topology only once; a clone or a deserialized copy reaches
            // here with isInitialized false, while a constructor-built topology skips the
            // rewiring.
            if(!isInitialized)
            {
                foreach(Node node in this.Nodes)
                {
                    node.Initialize(this);
                }
            }
            // Set whatever branch ran, so repeated calls never rewire the nodes twice.
            this.isInitialized = true;
        }

        /// <summary>
        /// Searches for the node in the collection with the specified id.
        /// </summary>
        /// <returns>The searched for node.</returns>
        /// <param name="nodeId">Node identifier.</param>
        public Node GetNode(Guid nodeId)
        {
            foreach(Node node in Nodes)
            {
                if(node.Id ==  nodeId)
                {
                    return node;
                }
            }
            return null;
        }

        public Arc GetArc(Guid arcId)
        {
            foreach(Arc arc in Arcs)
            {
                if(arc.Id == arcId)
                {
                    return arc;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the line with the specifiec id.
        /// </summary>
        /// <returns>The line.</returns>
        /// <param name="id">Identifier.</param>
        public Line GetLine(Guid id)
        {
            // Throws if lines is null, which is the case until a constructor with an nmo or
            // Initialize has run.
            foreach(Line line in lines)
            {
                if(line.Uid == id)
                {
                    return line;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the default start node within the network.
        /// </summary>
        /// <returns>The default start node.</returns>
        public Node GetDefaultStartNode()
        {
            // Throws on an empty node list rather than returning null; when no node is flagged as
            // the default start, the first node is used.
            Node node = Nodes[0];

            foreach(Node n in Nodes)
            {
                if(n.IsDefaultStartNode)
                {
                    node = n;
                    break;
                }
            }

            return node;
        }

        /// <summary>
        /// Gets the default start line section identifier.
        /// </summary>
        /// <returns>The default start line section identifier.</returns>
        public Guid? GetDefaultStartLineSectionId()
        {
            Guid? outArcId = null;

            Node startNode = this.GetDefaultStartNode();
            // GetDefaultStartNode never returns null in practice, so this guard only matters if it
            // is changed.
            if(startNode != null)
            {
                outArcId = startNode.DefaultOutArcId;
            }

            return outArcId;
        }

        /// <summary>
        /// Gets the default line given an target id. If no id is specified the default
        /// start node is located and the default out arc within that node used instead.
        /// All consecutive arcs in the network are located starting with target id line section. 
        /// The target is added to the default line ids collection. The arcs from the target
        /// going in and the arcs from the target going out are added to the collection. The line
        /// geometry of the collected ids are then put in order to produce the default network line.
        /// This allow the default start node to be changed if required but also allows for ad hoc
        /// ordering of the line segments to be created for special cases.
        /// </summary>
        /// <returns>The default line.</returns>
        /// <param name="targetId">Target identifier.</param>
        public Line GetDefaultLine(Guid? targetId)
        {
            // Falls back to the first drawn line when no default route can be built; stays null
            // when there are no lines.
            Line outputLine = lines.FirstOrDefault();

            // Attempt to get the default start line section
            if(targetId == null)
            {
                if(lines.Any())
                {
                    targetId = GetDefaultStartLineSectionId();
                }
                else
                {
                    Debug.LogError(string.Format("No Lines defined for this Topology object: name = {0}", this.fc.Filename));
                }
            }

            // Generate the default line from the target line section id
            if(targetId != null)
            {
                // Get the default line ids given the target id
                List<Guid> defaultLineIds = GetDefaultLineIds(targetId.Value);

                // Collect the lines as referenced by the default line ids
                List<Line> targetLines = new List<Line>();
                foreach(Guid lineId in defaultLineIds)
                {
                    // GetLine returns null for an id with no line, and that null is passed on to
                    // the concatenation.
                    targetLines.Add(GetLine(lineId));
                }

                // Concatenate the lines
                if(targetLines.Count > 0)
                {
                    // The target id becomes the id of the joined line, so the result is traced
                    // back to the arc the search started from.
                    outputLine = Line.ConcatenateLines(targetId.Value, targetLines);
                }
            }

            return outputLine;
        }

        /// <summary>
        /// Adds the arc ids iteratively given a direction. Loop exits if the node a end points are reached
        /// or the loop acts as when it finds dead ends.
        /// </summary>
        /// <param name="defaultIds">Default identifiers.</param>
        /// <param name="targetId">Target identifier.</param>
        /// <param name="forward">If set to <c>true</c> forward in the direction of the OUT arcs to the end node.</param>
        private void AddArcIds(List<Guid> defaultIds, Guid targetId, bool forward)
        {
            // NB This uses iteration not recursion and must not use recursion even for small topology networks.
            List<Node> previousNodes = new List<Node>();

            // Get the starting arc
            Guid arcId = targetId;

            // Arc ids and line ids are the same Guid, so the target line section id can be looked
            // up as an arc.
            Arc arc = GetArc(arcId);

            // Determine the node given the search is forward or backward along the network
            Node node = forward ? arc.EndNode : arc.StartNode;

            // Loop from the node and connecting out arc
            // Complete when the start node has been found i.e. no more default in arcs or the loop hangs
            while(forward ? !node.IsEndNode : !node.IsStartNode)
            {
                // Get the node default IN/OUT arc depending on the direction of loop
                Guid? arcConArcId = forward ? node.DefaultOutArcId : node.DefaultInArcId;

                // If this is empty then this is out of spec so bottle
                if(arcConArcId == null)
                {
                    Debug.LogError("Topology Error: " + Nmo.GetName() + ": Missing default " + (forward ? " out": " in") + " arc id in node " + node.Id);
                    break;
                }

                // Locate the arc connection with the specified arc id, this returns the ArcConn object
                ArcConn arcCon = node.ArcConnections.FirstOrDefault(a =>  { Guid temp = a.ArcId; return arcConArcId != null && temp == arcConArcId; });

                // Report and bail if the arc is not in the collection - this is out of spec
                if(arcCon == null)
                {
                    Debug.LogError("Topology Error: " + Nmo.GetName() + ": Unable to find arc connection for arc " + arcConArcId);
                    break;
                }

                // Check that the arc direction matches the arc connection direction, otherwise bail
                if(forward && arcCon.IsInArc || (!forward && !arcCon.IsInArc))
                {
                    Debug.LogError("Topology Error: " + Nmo.GetName() + ": Invalid arc connection direction " + arcConArcId);
                    break;
                }

                // Add the arc id from the arc connection
                if(forward)
                {
                    defaultIds.Add(arcCon.ArcId);
                }
                else
                {
                    // Walking backward inserts at the front, so the ids stay in travel order from
                    // start node to end node.
                    defaultIds.Insert(0, arcCon.ArcId);
                }

                // Start building the next arc and Node in the compound line
                arc = GetArc(arcCon.ArcId);

                // Move to the next node where we come out of a loop when we encounter the start node again
                node = forward ? arc.EndNode : arc.StartNode;

                // Crappy topology where the same oint has been found twice in the same iteration, so give in
                if(previousNodes.Contains(node))
                {
                    Debug.LogError("Topology Error: " + Nmo.GetName() + ": We already iterated over node " + node.Id);
                    break;
                }
                else
                {
                    previousNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Gets the default line identifiers. Args are the arc of interest.
        /// </summary>
        /// <returns>The default line identifiers.</returns>
        /// <param name="targetId">The line section id to centre the search.</param>
        public List<Guid> GetDefaultLineIds(Guid targetId)
        {
            // Create a list of default ids that will become the output of the search
            List<Guid> defaultIds = new List<Guid>();

            // Starting with the target line section
            defaultIds.Add(targetId);

            // Add the arcs going in from the target
            AddArcIds(defaultIds, targetId, false);

            // Add the arcs going out from the target
            AddArcIds(defaultIds, targetId, true);

            return defaultIds;
        }

        /// <summary>
        /// Creates the node indicators
        /// </summary>
        public void CreateIndicators()
        {
            foreach(Node node in Nodes)
            {
                node.CreateNodeIndicator();
            }
        }

        /// <summary>
        /// Clears the indicators.
        /// </summary>
        public void ClearIndicators()
        {
            foreach(Node node in Nodes)
            {
                node.DestroyIndicators();
            }
        }

        /// <summary>
        /// Gets the node at the specified position.
        /// </summary>
        /// <returns>The node at the specified position, or <c>null</c> if there is none.</returns>
        /// <param name="position">Position.</param>
        public Node GetNodeAtPosition(Vector3 position)
        {
            foreach(Node n in this.Nodes)
            {
                // The match needs exact Vector3 equality, so a position with any float drift finds
                // no node.
                if(n.Position == position)
                {
                    return n;
                }
            }

            return null;
        }

        /// <summary>
        /// Maintains the arcs ordered to be sequential features.
        /// Create and arc when the end point of one lines points to the start point of the next.
        /// Always store the ends of the lines with the first occurrence of the end/start node.
        /// Always maintain a start and end node for each arc.
        /// Create a node at the end of the arc if that is where the distal end of the line is.
        /// Create a node at the start of the arc if that is where the proximal end of the line is.
        ///
        /// Arcs are directional and the source direction is important for transit.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="startNode">Start node.</param>
        /// <param name="endNode">End node.</param>
        public void CreateArc(Line line, ref Node startNode, ref Node endNode)
        {
            // The Arc constructor registers itself with this topology and fills in or reuses the
            // nodes passed by reference; the new instance is not kept here.
            new Arc(line, this, ref startNode, ref endNode);
        }

        /// <summary>
        /// Splits the arc.The calling code might have more than one reference to the same node so only
        /// change it in this scope.
        /// </summary>
        /// <returns>The node.</returns>
        /// <param name="pointMarker">The point marker on the arc where the split is required.</param>
        public Node SplitArc(ref LinePointMarker pointMarker)
        {
            int index = pointMarker.PointIndex;
            Guid id = pointMarker.ArcId;

            // Get the arc with the point marker in
            Arc arc = GetArc(id);

            // Get the first arc line as a temp
            Line firstArcLine = GetLine(id);

            // Convert the geometry to a list
            List<Vector3> pointsList = firstArcLine.Points.ToList();

            // Chop the points list up into two chunks
            Vector3[] orig = pointsList.GetRange(0, index + 1).ToArray();
            Vector3[] latter = pointsList.GetRange(index, pointsList.Count - index).ToArray();

            // Replace the arc line in the output layer file and the Nmo with the modified first line
            nmo.UpdateLine(id, orig);

            // Create the new line and add it to the Nmo
            Line secondArcLine = new Line(latter);

            // Create a temp node as the splitting node is going to be overwritten in the arc
            Node splitNode = null;

            // Add the second line to the NMO, this will split the arc properly
            nmo.AddLine(secondArcLine, ref splitNode, ref arc.EndNode);

            // Attach the end node at the split point the distal end of the old arc from the newly split arc/line
            arc.SetEndNode(splitNode);

            // Return the new split node as the calling code might need to do something with it
            return splitNode;
        }

        /// <summary>
        /// Links the nodes.
        /// </summary>
        /// <param name="line">Geometry.</param>
        /// <param name="startNode">Start node.</param>
        /// <param name="endNode">End node.</param>
        public void LinkNodes(Line line, ref Node startNode, ref Node endNode)
        {
            CreateArc(line, ref startNode, ref endNode);
        }

        /// <summary>
        /// Tries the merge arcs on node with 2 multiplicity when deleting nodes. There might be occasions where
        /// the deletion of a node makes the segments around it redundant and they can be merged to one arc.
        /// </summary>
        /// <param name="node">Node.</param>
        public void TryMergeArcsOn2ValencyNode(Node node)
        {
            // Only a pass-through node with exactly one in arc and one out arc can be merged away.
            if(node.GetInArcs().Count == 1 && node.GetOutArcs().Count == 1)
            {
                // First find the out arc so that we can merge it first
                int arc1Index = node.ArcConnections[0].IsInArc == true ? 0 : 1;
                int arc2Index = 1 - arc1Index;

                // Merge the arcs from the out perspective
                MergeArcs(node.ArcConnections[arc1Index].ArcId, node.ArcConnections[arc2Index].ArcId);
            }
        }

        /// <summary>
        /// Merges the arcs so that there is one arc and two nodes. arc2 will be deleted.
        /// </summary>
        /// <param name="arcOneId">First arc.</param>
        /// <param name="arcTwoId">Arc two.</param>
        private void MergeArcs(Guid arcOneId, Guid arcTwoId)
        {
            Arc arcOne = GetArc(arcOneId);
            Arc arcTwo = GetArc(arcTwoId);

            // A mismatch is only logged and the merge still goes ahead.
            if(arcOne.EndNode != arcTwo.StartNode)
            {
                Debug.LogError("You're merging two arcs where end of of first arc doesn't match start node of second arc");
            }

            // arcOne takes over arcTwo's far end before the shared node is destroyed.
            arcOne.SetEndNode(arcTwo.EndNode);

            DestroyNode(ref arcTwo.StartNode);

            DestroyArc(arcTwoId);

            Line line1 = GetLine(arcOneId);
            Line line2 = GetLine(arcTwoId);

            List<Vector3> points = line1.Points.ToList();
            // Starts at 1 because arcTwo's first point is the same as arcOne's last point; for
            // lines of 3 and 4 points, the merged line has 6.
            for(int i = 1; i < line2.Points.Length; i++)
            {
                points.Add(line2.Points[i]);
            }

            nmo.UpdateLine(arcOneId, points.ToArray());
            nmo.DeleteSingleLine(arcTwoId);
        }

        /// <summary>
        /// Destroys the node, and removes it from the topology, and sets the Node object itself to null.
        /// </summary>
        /// <param name="node">Node.</param>
        public void DestroyNode(ref Node node)
        {
            Nodes.Remove(node);
            node.Destroy();
            node = null;
        }

        /// <summary>
        /// Deletes the node given by ID. An end node with a single arc is moved to the neighbouring
        /// point of its line, any other node is broken up.
        /// </summary>
        /// <param name="nodeId">Node identifier.</param>
        public void DeleteNode(Guid nodeId)
        {
            Node node = GetNode(nodeId);

            if(node.ArcConnections.Count == 1)
            {
                Line line = GetLine(node.ArcConnections[0].ArcId);
                // A line must keep at least two points, so the end point can only be pulled in
                // when it has three or more.
                if(line.Points.Length > 2)
                {
                    // A start node moves to the second point; an end node moves to the
                    // second-to-last point.
                    int i = node.IsStartNode == true ? 1 : line.Points.Length - 2;
                    Vector3 pos = line.Points[i];

                    // remove the end point and add a new one next to it
                    line.DeletePointMarker(line.LinePointMarkers[i]);

                    // move the node to the remandied point
                    node.PointMarker.MoveTo(pos, true);
                    line.RefreshPointMarkers();
                }
                else
                {
                    ObjectDigitiser.Instance.ErrorMessage("There must be more than two points available to delete one.");
                }
            }
            else
            {
                this.BreakUpNode(ref node);
            }
        }

        public void DeleteArc(Guid arcId)
        {
            Arc arc = GetArc(arcId);
            if(arc != null)
            {
                // A shared node is only disconnected, and may merge its two remaining arcs; a node
                // used only by this arc is destroyed along with it.
                if(arc.StartNode.ArcConnections.Count > 1)
                {
                    arc.StartNode.DisconnectArc(arc);
                    TryMergeArcsOn2ValencyNode(arc.StartNode);
                }
                else
                {
                    DestroyNode(ref arc.StartNode);
                }

                if(arc.EndNode.ArcConnections.Count > 1)
                {
                    arc.EndNode.DisconnectArc(arc);
                    TryMergeArcsOn2ValencyNode(arc.EndNode);
                }
                else
                {
                    DestroyNode(ref arc.EndNode);
                }

                DestroyArc(ref arc);
            }
        }

        /// <summary>
        /// Breaks up the node so that each of its arc connections gets its own new end node.
        /// Should delete the node marker in the current line
        /// </summary>
        /// <param name="node">Node.</param>
        public void BreakUpNode(ref Node node)
        {
            // Walks backward so any change to ArcConnections during the loop does not skip
            // entries.
            for(int i = node.ArcConnections.Count-1; i >= 0; i--)
            {
                ArcConn arcConn = node.ArcConnections[i];
                Arc arc = GetArc(arcConn.ArcId);
                Line line = GetLine(arc.Id);

                // This is always the index of the line node that has the same position as the node marker
                int lineNodeIndex = (arcConn.IsInArc == true) ? line.Points.Length - 1 : 0;

                // Get a position that is near the OnNode just before or after the OnNode depending if IN or OUT arc.
                Vector3 onPos = line.GetNewLineEndPosition(node.Position, lineNodeIndex);

                if(arcConn.IsInArc)
                {
                    // create a new node for this new arc end
                    Node endNode = new Node(onPos, arc, true, this);

                    // attach the arc that was in to this new arc
                    arc.SetEndNode(endNode);

                    // replace the old arc in node ref in line.arcs with new one
                    line.ReplaceNodePointMarker(endNode.PointMarker, false);
                }
                else
                {
                    // this is now an out arc so need to create a new start node for this new line
                    Node startNode = new Node(onPos, arc, false, this);

                    // and attach it to the arc
                    arc.SetStartNode(startNode);

                    // replace the ref to the this node in the line that was an in arc
                    line.ReplaceNodePointMarker(startNode.PointMarker, true);
                }
                line.RefreshPointMarkers();
            }

            // Remove the split node as now it isn't attached to anything
            this.DestroyNode(ref node);
        }

        /// <summary>
        /// Sets the default start node given the calling code has a node to test against.
        /// It may have the start node so result is set to the matched set used as an out
        /// paramater from the calling context. The calling code re-assigns this value
        /// so this method does not have to.
        /// </summary>
        /// <param name="startNode">Node passed from the calling context.</param>
        public void SetDefaultStartNode(ref Node startNode)
        {
            // Every flag is cleared first, so at most one node is left as the default start,
            // unless two nodes share the same id.
            foreach(Node n in Nodes)
            {
                // Default to false unless we find ourselves
                n.SetAsDefaultStartNode(false);

                if(startNode == null)
                {
                    // Calling code did not supply one so search and supply if found
                    if(n.IsStartNode)
                    {
                        startNode = n;
                        n.SetAsDefaultStartNode(true);
                    }
                }
                else
                {
                    // Got one from the calling code so try to match it or default to false
                    if(n.Id == startNode.Id)
                    {
                        n.SetAsDefaultStartNode(true);
                    }
                }
            }
        }

        /// <summary>
        /// Unloads all the member of the collection and clears the members.
        /// </summary>
        public void Unload()
        {
            // Destroy the arcs and their line and indicator references
            for(int i = Arcs.Count - 1;  i >= 0; i--)
            {
                Arc arc = Arcs[i];
                DestroyArc(ref arc);
            }

            // Destroy the nodes and their indicator references
            for(int i = Nodes.Count - 1; i >= 0; i--)
            {
                Node node = Nodes[i];
                DestroyNode(node.Id);
            }
        }


        /// <summary>
        /// Clone the instance.
        /// </summary>
        /// <returns>The clone.</returns>
        public Topology2 Clone()
        {
            Topology2 newTopology = new Topology2();

            // This is a shallow copy: the same lines and the same arc and node objects are shared
            // with the original, and nmo is left unset until Initialize is called.
            newTopology.lines = this.lines;
            newTopology.fc = this.fc;

            // Add the arcs
            foreach(Arc arc in this.Arcs)
            {
                newTopology.Arcs.Add(arc);
            }

            // Add the nodes
            foreach(Node node in this.Nodes)
            {
                newTopology.Nodes.Add(node);
            }

            return newTopology;
        }

        #region Private Methods

        /// <summary>
        /// Builds the topology.
        /// </summary>
        private void BuildTopology()
        {
            // Delegate a new collection as the original can have lines in it and this would cause an exception
            Arcs = new List<Arc>();
            Nodes = new List<Node>();

            // Recall that Lines is an array of Line objects equal to the Topology NetworkElementType for lines (lineStrings).
            foreach(Line line in lines)
            {
                // Create two new temp nodes
                Node startNode = null;
                Node endNode = null;

                // Create the arc between the two nodes representing the original line
                this.CreateArc(line, ref startNode, ref endNode);
            }

            // Set up the default start node
            Node node = null;

            // Cast off all starting assumptions so that we have to search for the default start node
            SetDefaultStartNode(ref node);
        }

        /// <summary>
        /// Destroy the given arc.
        /// </summary>
        /// <param name="arcId">Arc identifier.</param>
        void DestroyArc(Guid arcId)
        {
            Arc arc = GetArc(arcId);
            if(arc != null)
            {
                DestroyArc(ref arc);
            }
        }

        /// <summary>
        /// Destroys the arc.
        /// </summary>
        /// <param name="arc">Arc.</param>
        private void DestroyArc(ref Arc arc)
        {
            Arcs.Remove(arc);
            arc.Destroy();
            arc = null;
        }

        /// <summary>
        /// Destroys the node.
        /// </summary>
        /// <param name="nodeId">Node identifier.</param>
        private void DestroyNode(Guid nodeId)
        {
            Node node = GetNode(nodeId);
            if(node != null)
            {
                DestroyNode(ref node);
            }
        }

        /// <summary>
        /// Checks the topology to see if it has any missing parts.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool Validate()
        {
            List<string> errors, warnings;

            // Invoke the main version of this method and log errors and warnings
            return this.Validate(out errors, out warnings, true);
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public bool Validate(out List<string> errors, out List<string> warnings, bool writeToLog)
        {
            // We'll assume that topology is always valid unless we find a problem
            bool isValid = true;

            // Initialise output logs for reporting back to calling code
            errors = new List<string>();
            warnings = new List<string>();

            // The number of arcs * 2 should equal the number of nodes
            // Since the arcconns in a node could still be an error we need to work out the sums
            int targetValencyCount = this.Arcs.Count * 2;

            int nodeValencyCount = 0;

            // Count the default start Nodes, should be just one
            int defaultStartCount = 0;

            foreach(Node node in this.Nodes)
            {
                foreach(ArcConn nodeArcConn in node.ArcConnections)
                {
                    // Check the node arc conn id and is in boolean
                    Arc arcGeometry = GetArc(nodeArcConn.ArcId);
                    // An in arc must end at this node and an out arc must start at it.
                    Node arcConnNode = (nodeArcConn.IsInArc == true) ? arcGeometry.EndNode : arcGeometry.StartNode;

                    if(node != arcConnNode)
                    {
                        isValid = false;
                        errors.Add(string.Format("Topology Error: Object={0}: Connected Arc ({1}) does not reference the parent Node ({2})", fc.Name, arcGeometry.Id, node.Id));
                    }
                }

                nodeValencyCount += node.Valency;

                // Count the number of default start/end nodes
                if(node.IsDefaultStartNode)
                {
                    defaultStartCount++;
                }

                // Check for a decussation
                if (node.DecisionRequired)
                {
                    warnings.Add(string.Format("Topology Warning: Object={0}: Default topology decision required on Node ({1})", fc.Name, node.Id));
                }

                // Warn that the node should be removed
                if(node.ArcConnections.Count == 2 && node.ArcConnections[0].IsInArc != node.ArcConnections[1].IsInArc)
                {
                    warnings.Add(string.Format("Topology Warning: Object={0}, Node ({1}) has one IN and one OUT, should be removed", fc.Name, node.Id));
                }
            }

            foreach(Arc arc in this.Arcs)
            {
                Line line = GetLine(arc.Id);
                if(line.Points.Length < 2)
                {
                    isValid = false;
                    errors.Add(string.Format("Topology Error: Object={0}: Line on Arc has less than 2 points ({1})", fc.Name, line.Points.Length));
                }
            }

            // Check that the node valency equals two time the number of arcs
            if(nodeValencyCount != targetValencyCount)
            {
                isValid = false;
                errors.Add(string.Format("Topology Error: Object={0}: Total Node valency does not equal 2 x Arc count", fc.Name));
            }

            // Check the number of default nodes
            if(defaultStartCount == 0)
            {
                errors.Add(string.Format("Topology Error: Object={0}: No default Start Node defined", fc.Name));
            }
            else if(defaultStartCount > 1)
            {
                errors.Add(string.Format("Topology Error: Object={0}: there is more than one ({1}) default Start Node defined", fc.Name, defaultStartCount));
            }

            if(writeToLog)
            {
                // Write to the logs
                foreach(string error in errors)
                {
                    Debug.LogError(error);
                }

                foreach(string warning in warnings)
                {
                    Debug.LogWarning(warning);
                }
            }

            return isValid;
        }

        /// <summary>
        /// Simple Topology loop detection algorithm. We iterate over the start and end nodes to check we arrive to the same node by using
        /// start node DefaultArc --> End node for start nodes or end node DefaultArc --> Start node for end nodes.
        /// </summary>
        /// <returns> true if the topology contains one or more loops, false otherwise</returns>
        public bool ValidateLoops()
        {
            List<Node> visited_nodes = new List<Node>();
            foreach (Node node in Nodes)
            {
                System.Func<Node, Guid?> outNode;
                System.Func<Arc, Node> arcNode;

                // Walks forward from start nodes and backward from end nodes; nodes in the middle
                // of the network are skipped.
                if (node.IsStartNode)
                {
                    outNode = n => n.DefaultOutArcId;
                    arcNode = a => a.EndNode;
                }
                else if (node.IsEndNode)
                {
                    outNode = n => n.DefaultInArcId;
                    arcNode = a => a.StartNode;
                }
                else
                    continue;

                visited_nodes.Clear();
                Node current_node = node;
                visited_nodes.Add(current_node);
                while (outNode(current_node) != null)
                {
                    Guid arc_id = outNode(current_node).Value;
                    // Find returns null for a default id with no arc, and arcNode then throws.
                    Arc arc = this.Arcs.Find(a => a.Id == arc_id);
                    current_node = arcNode(arc);
                    if (visited_nodes.Contains(current_node))
                    {
                        // Returns true (a loop exists) on the first repeated node, which is the
                        // reverse sense of Validate.
                        return true;
                    }
                    else
                    {
                        visited_nodes.Add(current_node);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Contains the give guid.
        /// </summary>
        /// <returns><c>true</c>, if guid was contained, <c>false</c> otherwise.</returns>
        /// <param name="list">List.</param>
        /// <param name="searchValue">Search value.</param>
        private bool ContainsGuid(List<Guid> list, Guid searchValue)
        {
            foreach(Guid g in list)
            {
                if(g == searchValue)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    } // CLASS
} // NAMESPACE
