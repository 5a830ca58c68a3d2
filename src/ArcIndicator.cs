/*
 * A clickable marker for one arc connection of a node. Setup aims the parent transform at a point
 * and flips in-arcs, Set recolours the marker by state, and a left click over it passes its
 * ArcConn back to the owning NodeIndicator as an override.
 */
using UnityEngine;
using AssemblyCSharp.Topology2;

public class ArcIndicator : MonoBehaviour {

    private ArcConn arcConnection;

    private NodeIndicator parentNodeIndicator;

    private Color defaultColor = Color.green;
    private Color suggestedColor = new Color(1.0f, 0.5f, 0f);
    private Color noneDefaultColor = Color.white;

    public enum IndicatorState
    {
        Default,
        NoneDefault,
        SuggestedDefault
    }

    public IndicatorState State;

    	public ArcConn ArcConnection
    	{
    		get
    		{
    			return this.arcConnection;
    		}
    	}

    /// <summary>
    /// Must run before any click, because OnMouseOver uses the parent indicator stored here.
    /// </summary>
    public void Setup(NodeIndicator nodeIndicator, ArcConn arcConn, Vector3 pointToLookAt)
    {
        this.parentNodeIndicator = nodeIndicator;
        this.arcConnection = arcConn;
        this.SetPointToLookAt(pointToLookAt);

        // SetPointToLookAt rotates the parent, not this object, so the 180 degree turn about local
        // x makes in-arcs and out-arcs face opposite ways along the parent's look direction.
        transform.localEulerAngles = new Vector3(arcConn.IsInArc ? 180 : 0,0,0);
    }

    private void SetPointToLookAt(Vector3 positionToLookAt)
    {
        transform.parent.LookAt(positionToLookAt);
    }

    public void Set(IndicatorState state)
    {
        switch(state)
        {
            case IndicatorState.Default:
                GetComponent<Renderer>().material.color = defaultColor;
                break;

            case IndicatorState.NoneDefault:
                GetComponent<Renderer>().material.color = noneDefaultColor;
                break;

            case IndicatorState.SuggestedDefault:
                GetComponent<Renderer>().material.color = this.suggestedColor;
                break;
        }
    }

    private void OnMouseOver()
    {
        if(Input.GetMouseButtonDown(0))
        {
            parentNodeIndicator.SetArcOverride(arcConnection);
        }
    }
}
