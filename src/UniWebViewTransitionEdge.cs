/*
 * Screen edge for a web view transition, with None for no edge.
 */
using UnityEngine;

public enum UniWebViewTransitionEdge {

	None,

	Top,

	Left,

	Bottom,

	Right

}
