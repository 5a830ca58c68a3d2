/*
 * Unity component on a node marker that shows a topology Node's state: the marker colour says
 * whether the node needs an arc decision, and one child ArcIndicator per connected arc shows
 * whether that arc is the fixed, suggested or other choice. Initialize must run first, since the
 * other methods read the node. Clicking a start node with the left button makes it the topology's
 * default start node.
 */
using UnityEngine;
using System.Collections.Generic;
using AssemblyCSharp.Topology2;

public class NodeIndicator : MonoBehaviour 
{
	private Node node;
	private List<ArcIndicator> arcIndicators = new List<ArcIndicator>();


	public NodeIndicator()
	{

	}

	#region publicMethods

	public void Initialize(Node node)
	{
		this.node = node;
		transform.position = node.Position;
		CreateArcIndicators();
	}
	public void SetIndicators()
	{
		SetArcIndicators();
		SetNodeIndicator();
	}
	public void DestroyArcIndicators()
	{
		foreach(var indi in arcIndicators)
			GameObject.Destroy(indi.gameObject);
		
		arcIndicators.Clear();
	}

	public void SetArcOverride(ArcConn arcConnection)
	{
		if(arcConnection.IsInArc)
		{
			node.SetInArcOverride(ref arcConnection);
		}
		else
		{
			node.SetOutArcOverride(ref arcConnection);
		}
		SetIndicators();
	}
	/// <summary>
	/// Red, or magenta for the default start node, when a decision is required; otherwise green, or
	/// blue.
	/// </summary>
	public void SetNodeIndicator()
	{
		var notDefault = (node.IsDefaultStartNode) ? Color.blue : Color.green;
		var inDefault = (node.IsDefaultStartNode) ? Color.magenta : Color.red;
		GetComponent<Renderer>().material.color = (node.DecisionRequired) ? inDefault : notDefault;
	}
	#endregion

	#region privateMethods
	/// <summary>
	/// Each indicator sits at the marker and aims at the line point next to the node: the
	/// second-last point for in-arcs, the second for out-arcs. Arcs with no line get no indicator.
	/// </summary>
	private void CreateArcIndicators()
	{
		// For each arc there is an indicator to be created
		foreach(var arcConnection in node.ArcConnections)
		{
			// create the panel
			var go = Instantiate( Resources.Load("Topology/ArcIndicatorParentPrefab") ) as GameObject;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			var arcIndicator = go.GetComponentInChildren<ArcIndicator>();
			var line = node.Topology.GetLine(arcConnection.ArcId);

			if(line!=null)
			{
				var toPoint = (arcConnection.IsInArc) ? line.Points[line.Points.Length-2] :  line.Points[1];

				arcIndicator.Setup(this, arcConnection, toPoint);
				arcIndicators.Add(arcIndicator);
			}
		}
		SetIndicators();
	}
	/// <summary>
	/// The side's chosen arc shows Default when an override is set, otherwise SuggestedDefault;
	/// every other arc shows NoneDefault.
	/// </summary>
	private void SetArcIndicators()
	{
		foreach(ArcIndicator arcIndicator in arcIndicators)
		{
			var arcConn = arcIndicator.ArcConnection;

			if(arcConn.IsInArc)
			{
				if(node.DefaultInArcId==arcConn.ArcId)
				{
					if(node.InArcOverrideSet)
					{
						arcIndicator.Set(ArcIndicator.IndicatorState.Default);
					}
					else
					{
						arcIndicator.Set(ArcIndicator.IndicatorState.SuggestedDefault);
					}
				}
				else
				{
					arcIndicator.Set(ArcIndicator.IndicatorState.NoneDefault);
				}
			}

			else
			{

				if(node.DefaultOutArcId==arcConn.ArcId)
				{
					if(node.OutArcOverrideSet)
					{
						arcIndicator.Set(ArcIndicator.IndicatorState.Default);

					}
					else
					{
						arcIndicator.Set(ArcIndicator.IndicatorState.SuggestedDefault);
					}
				}
				else
					arcIndicator.Set(ArcIndicator.IndicatorState.NoneDefault);
			}
		}
	}
	#endregion


	void OnMouseOver()
	{
        if (Input.GetMouseButtonDown(0))
        {
            // a clicked start node becomes the default start node
            if (node.IsStartNode)
            {
                node.Topology.SetDefaultStartNode(ref node);
            }
        }
	}



}
