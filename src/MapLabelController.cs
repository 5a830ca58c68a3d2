/*
 * Holds references to a foreground label and two background labels.
 */
using UnityEngine;

public class MapLabelController : MonoBehaviour {
	public UILabel labelFG;
	public UILabel labelBG1;
	public UILabel labelBG2;
}
