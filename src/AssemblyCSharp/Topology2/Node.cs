/*
 * A vertex of a directed arc graph that records which arcs end here (in-arcs) and which start here
 * (out-arcs), and derives its role from their counts. For each side it keeps a chosen arc, stored
 * as either an override or a suggested default; a merge or split node without an override needs a
 * decision. Adding or removing connections updates that choice, copies it to the far node when
 * several arcs join the same two nodes, recomputes the role and refreshes any NodeIndicator.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AssemblyCSharp.Topology2
{
	[Serializable]
	public class Node 
	{
	
		public Guid Id;
		public bool IsStartNode;
		public bool IsEndNode;
		public bool IsSplitNode;
		public bool IsMergeNode;
		public bool IsDefaultStartNode;
		[NonSerialized]
		[XmlIgnore]
		private Topology2 topology;
		public Vector3 Position;
		public List<ArcConn> ArcConnections;

		// Merge node: inArc
		public Guid? inArcDefault = null;
		/// <summary>
		/// SetInArc and SetOutArc store a choice in exactly one field of each pair and null the
		/// other.
		/// </summary>
		public Guid? inArcOverride = null;
		/// <summary>
		/// The override wins over the default; null when there are no in-arcs, whatever is stored.
		/// </summary>
		public Guid? DefaultInArcId
		{
			get 
			{ 
				if(GetInArcs().Count>0)
					return (inArcOverride!=null) ? inArcOverride : ((inArcDefault!=null) ? inArcDefault : null);
				return null;
			}
		}
		/// <summary>
		/// True with exactly one in-arc or when an override is stored; with no in-arcs and no
		/// override it is false.
		/// </summary>
		public bool InArcOverrideSet
		{
			get
			{
				if((GetInArcs().Count!=1) && (inArcOverride==null))
					return false;
				return true;
			}
		}

		// Split node: outArc
		public Guid? outArcDefault = null;
		public Guid? outArcOverride = null;
		public Guid? DefaultOutArcId
		{
			get 
			{ 
				if(GetOutArcs().Count>0)
					return (outArcOverride!=null) ? outArcOverride : ((outArcDefault!=null) ? outArcDefault : null);
				return null;
			}
			set
			{
				outArcDefault = value;
			}
		}
		public bool OutArcOverrideSet
		{
			get
			{
				if((GetOutArcs().Count!=1) && (outArcOverride==null))
					return false;
				return true;
			}
		}

		private LinePointMarker pointMarker;
		public LinePointMarker PointMarker { get { return pointMarker; }}

		[NonSerialized]
		[XmlIgnore]
		private GameObject nodeObj;

		[NonSerialized]
		[XmlIgnore]
		private NodeIndicator nodeIndicator;


		public Topology2 Topology 
		{
			get
			{
				return topology;
			}
		}
		public int Valency
		{
			get
			{
				return ArcConnections.Count;
			}
		}
		public bool InArcDecisionRequired
		{
			get
			{
				return IsMergeNode && !InArcOverrideSet;
			}
		}
		public bool OutArcDecisionRequired
		{
			get
			{
				return IsSplitNode && !OutArcOverrideSet;
			}
		}
		public bool DecisionRequired
		{
			get
			{
				return InArcDecisionRequired || OutArcDecisionRequired;
			}
		}

		#region Constructors

		public Node()
		{
			ArcConnections = new List<ArcConn>();
		}

		/// <summary>
		/// Gives the node a fresh Id, registers it in topology.Nodes and creates its point marker.
		/// </summary>
		public Node(Vector3 position, Arc arc, bool isInArc, Topology2 topology)
		{
			this.topology = topology;
			ArcConnections = new List<ArcConn>();
			Position = position;

			Id = Guid.NewGuid();
			topology.Nodes.Add(this);

			CreatePointMarker();
		}
		#endregion

		#region publicMethods

		/// <summary>
		/// Restores the non-serialized topology reference, recreates the marker and points each
		/// connected arc's StartNode or EndNode back at this node; needed after deserialization
		/// before any arc lookup.
		/// </summary>
		public void Initialize(Topology2 topology)
		{
			this.topology = topology;
			CreatePointMarker();

			SetArcNodeReferences();
		}

		/// <summary>
		/// Connects to a node, takes into account arc position and modifies this nodes type [merge or diverge]
		/// </summary>
		public void ConnectArc(Arc arc, bool isInArc)
		{
			// set the relative node for this arc
			if(isInArc)
				arc.EndNode = this;
			else
				arc.StartNode = this;

			// AddArcConnection also picks this side's arc and syncs parallel arcs, not just the
			// node type.
			var arcConnection = new ArcConn(arc.Id, isInArc);
			AddArcConnection(ref arcConnection);

		}
		public void DisconnectArc(Arc arc)
		{
			// Only the connection list changes; the arc's own StartNode or EndNode is left as is.
			RemoveArcConnection(arc.Id);

		}
		/// <summary>
		/// Moves every arc of addNode onto this node, then destroys addNode. Iterating backwards is
		/// needed if SetEndNode/SetStartNode remove the connection from addNode's list. If both are
		/// the same node it is kept.
		/// </summary>
		public void CombineNodes(ref Node addNode)
		{
			if(this!=addNode)
			{
				var count = addNode.ArcConnections.Count;
				for(int i=count-1;i>=0;i--)
				{
					var arcCon = addNode.ArcConnections[i];
					var arc = topology.GetArc(arcCon.ArcId);
					if(arcCon.IsInArc)
					{
						arc.SetEndNode(this);
					}
					else
					{
						arc.SetStartNode(this);
					}
				}
				// destroy the old node
				topology.DestroyNode(ref addNode);
			}

			// Runs even when addNode is this node.
			topology.TryMergeArcsOn2ValencyNode(this);
		}

		// Node Markers
		public void CreateNodeIndicator()
		{
			// The prefab is instantiated once and reused; Initialize runs again on each call.
			if(nodeObj==null)
			{
				nodeObj = UnityEngine.Object.Instantiate( Resources.Load("Topology/NodeMarkerPrefab") ) as GameObject;

			}
			nodeIndicator = nodeObj.GetComponent<NodeIndicator>();
			nodeIndicator.Initialize(this);

		}
		/// <summary>
		/// Fixes the arc as the choice and, if it is one of several arcs to the same far node,
		/// makes the far node choose it too.
		/// </summary>
		public void SetInArcOverride(ref ArcConn arcConnection)
		{
			SetInArc(arcConnection.ArcId, true);
			ResolveParallelArcDefaults(arcConnection, true);
		}
		public void SetOutArcOverride(ref ArcConn arcConnection)
		{
			SetOutArc(arcConnection.ArcId, true);
			ResolveParallelArcDefaults(arcConnection, true);
		}

		public void SetAsDefaultStartNode(bool on)
		{
			IsDefaultStartNode = on;
			SetNodeIndicator();
		}

		public void DestroyIndicators()
		{
			if(nodeIndicator!=null)
			{
				nodeIndicator.DestroyArcIndicators();
				GameObject.Destroy(nodeIndicator.gameObject);
			}
		}

		public void Move (Vector3 position)
		{
			Position = position;
		}
		/// <summary>
		/// Removes the point marker and the marker object; indicator objects are removed by
		/// DestroyIndicators.
		/// </summary>
		public void Destroy()
		{
			if(pointMarker!=null)
			{
				pointMarker.DestroyMarkerObject();
				pointMarker = null;
			}
			if(nodeObj!=null)
				GameObject.Destroy(nodeObj);
		}
		public List<ArcConn> GetInArcs()
		{
			var res = new List<ArcConn>();
			foreach(ArcConn arcCon in ArcConnections)
			{
				if(arcCon.IsInArc)
					res.Add(arcCon);
					
			}
			return res;
		}
		public List<ArcConn> GetOutArcs()
		{
			var res = new List<ArcConn>();
			foreach(ArcConn arcCon in ArcConnections)
			{
				if(!arcCon.IsInArc)
					res.Add(arcCon);
					
			}
			return res;
		}
		#endregion

		#region privateMethods
		/// <summary>
		/// A node with no arcs is both start and end; merge and split each need two or more arcs on
		/// their side, so a node can be both.
		/// </summary>
		private void SetNodeType()
		{
			int in_count = 0;
			int out_count = 0;
			for(int i=0; i<ArcConnections.Count;i++)
			{
				if(ArcConnections[i].IsInArc)
					in_count++;
				else
					out_count++;
			}
			IsStartNode = (in_count == 0) ? true : false;
			IsEndNode = (out_count == 0) ? true : false;
			IsMergeNode = (in_count > 1) ? true : false;
			IsSplitNode = (out_count > 1) ? true : false;

		}
		private void SetArcNodeReferences()
		{
			foreach(ArcConn arcConnection in ArcConnections)
			{
				var arc = topology.GetArc(arcConnection.ArcId);
				if(arcConnection.IsInArc)
				{
					arc.EndNode = this;
				}
				else
				{
					arc.StartNode = this;
				}
			}

		}
		/// <summary>
		/// The only arc on its side becomes the override, so no decision is needed. A later arc
		/// becomes the suggested default, which clears the override and makes a merge or split node
		/// need a decision again. Example: adding a second out-arc makes a split node with the new
		/// arc suggested.
		/// </summary>
		private void AddArcConnection(ref ArcConn arcConnection)
		{
			ArcConnections.Add(arcConnection);
			int count = (arcConnection.IsInArc) ? GetInArcs().Count : GetOutArcs().Count;
			if(count==1)
			{
				// a single arc on this side is set as override
				if(arcConnection.IsInArc)
					SetInArc(arcConnection.ArcId, true);
				else
					SetOutArc(arcConnection.ArcId, true);
			}
			else
			{
				// make the new arc the suggested default
				if(arcConnection.IsInArc)
					SetInArc(arcConnection.ArcId, false);
				else
					SetOutArc(arcConnection.ArcId, false);

				ResolveParallelArcDefaults(arcConnection, false);

			}

			SetNodeType();

		}
		/// <summary>
		/// Unknown ids are ignored. With one arc left on the side it becomes the override; with
		/// more, the first remaining arc replaces a removed default as suggestion. With none left
		/// the default id is null, so isDefaultArc is false and sameSideArcs[0] is never read.
		/// </summary>
		private void RemoveArcConnection(Guid arcId)
		{
			var arcConn = GetArcConnection(arcId);
			if(arcConn!=null)
			{
				ArcConnections.Remove(arcConn);
				bool isInArc = arcConn.IsInArc;
				var sameSideArcs = (isInArc) ? GetInArcs() : GetOutArcs();
				int count = sameSideArcs.Count;
				if(count==1)
				{
					// turn default on
					if(isInArc)
						SetInArc(sameSideArcs[0].ArcId, true);
					else
						SetOutArc(sameSideArcs[0].ArcId, true);
				}
				else
				{
					// check if it was the default
					var isDefaultArc = (isInArc==true) ? (DefaultInArcId==arcId) :(DefaultOutArcId==arcId);
					if(isDefaultArc)
					{
						// set the first remaining arc as default
						var firstArcConn = sameSideArcs[0];
						if(isInArc)
							SetInArc(firstArcConn.ArcId, false);
						else
							SetOutArc(firstArcConn.ArcId, false);

						ResolveParallelArcDefaults(firstArcConn, false);
					}
				}
				SetNodeType();
			}
		}
		/// <summary>
		/// Parallel arcs run between the same two nodes in the same direction; the far end is
		/// StartNode for in-arcs and EndNode for out-arcs.
		/// </summary>
		private List<ArcConn> GetParallelArcs(Guid otherEndNodeId, ArcConn thisArcConnection)
		{
			// returns list of arc connections with same start/end node and is / is not InArc
			var res = new List<ArcConn>();

			foreach(ArcConn arcConn in ArcConnections)
			{
				if(arcConn.IsInArc == thisArcConnection.IsInArc)
				{
					// check other side...
					var arc = topology.GetArc(arcConn.ArcId);
					var otherNode = (arcConn.IsInArc) ? arc.StartNode : arc.EndNode;
					if(otherNode.Id == otherEndNodeId)
					{
						res.Add(arcConn);
					}
				}
			}
			return res;
		}

		// make sure there is always a default in parallel arcs if made with input of arcconn
		private void ResolveParallelArcDefaults(ArcConn arcConnection, bool isOverride)
		{
			// Each caller sets this side's choice just before, so the default id is read right
			// after it is set. An in-arc here is an out-arc at the far node, so the opposite
			// setter runs with the same override flag and does not call back.
			var arc = topology.GetArc(arcConnection.ArcId);

			var otherNode = (arcConnection.IsInArc) ? arc.StartNode : arc.EndNode;
			if(otherNode!=null)
			{
				var parallelArcs = GetParallelArcs(otherNode.Id, arcConnection);
				var defaultArcId = arcConnection.IsInArc ? DefaultInArcId.Value : DefaultOutArcId.Value;
				if(parallelArcs.Count>1)
				{
					// set the same default arc on the other node
					if(parallelArcs.Exists(item => item.ArcId==defaultArcId)==true)
					{
						if(arcConnection.IsInArc)
							otherNode.SetOutArc(defaultArcId, isOverride);
						else
							otherNode.SetInArc(defaultArcId, isOverride);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when no connection has this arc id.
		/// </summary>
		private ArcConn GetArcConnection(Guid arcId)
		{
			foreach(ArcConn arcConn in ArcConnections)
			{
				if(arcConn.ArcId==arcId)
					return arcConn;
			}
			return null;
		}
		/// <summary>
		/// Also refreshes the indicator colours when an indicator exists.
		/// </summary>
		private void SetInArc(Guid arcId, bool isOverride)
		{
			inArcDefault = isOverride ? (Guid?)null : (Guid?)arcId;
			inArcOverride = isOverride ? (Guid?)arcId : (Guid?)null;

			SetIndicators();
		}
		private void SetOutArc(Guid arcId, bool isOverride)
		{
			outArcDefault = isOverride ? (Guid?)null : (Guid?)arcId;
			outArcOverride = isOverride ? (Guid?)arcId : (Guid?)null;

			SetIndicators();
		}

		private void SetIndicators()
		{
			if(nodeIndicator!=null)
			{
				nodeIndicator.SetIndicators();
			}
		}
		private void SetNodeIndicator()
		{
			if(nodeIndicator!=null)
			{
				nodeIndicator.SetNodeIndicator();
			}
		}
		/// <summary>
		/// Reads topology.Nmo, so topology must be set first.
		/// </summary>
		private void CreatePointMarker()
		{
			pointMarker = new LinePointMarker(Id, 0, Position, topology.Nmo);
		}

		#endregion
			
	}
}
