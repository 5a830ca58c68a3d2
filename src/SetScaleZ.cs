/*
 * Pins local Z scale to fixedZ after each frame, keeping X and Y.
 */
using UnityEngine;

public class SetScaleZ : MonoBehaviour {

	public float fixedZ = 0.001f;

	void LateUpdate () {
		transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, fixedZ);
	}
}
