/*
 * Logs Awake, OnEnable, Start and OnDisable as warnings, so the order in which Unity calls them
 * shows in the console.
 */
using UnityEngine;

public class MonoBehaviourDebugScript : MonoBehaviour
{		
	private void OnEnable ()
	{
		Debug.LogWarning("OnEnable");
	}
	
	private void OnDisable ()
	{
		Debug.LogWarning("OnDisable");
	}

	private void Awake()
	{
		Debug.LogWarning("Awake");
	}
	
	private void Start ()
	{
		Debug.LogWarning("Start");
	}
}
