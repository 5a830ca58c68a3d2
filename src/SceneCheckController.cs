/*
 * A MonoBehaviour whose Awake method has an empty body.
 */
using UnityEngine;

public class SceneCheckController : MonoBehaviour 
{
	void Awake()
	{
	}
}
