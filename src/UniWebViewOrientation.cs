/*
 * Web view orientation: portrait or landscape.
 */
using UnityEngine;

public enum UniWebViewOrientation
{
	Portrait,
	LandScape
}
