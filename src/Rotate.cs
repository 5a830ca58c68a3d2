/*
 * Spins this object about its local z axis at 3 radians per second.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {

	float mRotationSpeed = 3.0f;
	
	void Update() {
        transform.Rotate(Vector3.forward, -1.0f * mRotationSpeed * Time.deltaTime * Mathf.Rad2Deg);
    }
}
