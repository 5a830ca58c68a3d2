// Keeps its GameObject (and children) alive when a new main scene is loaded.
using UnityEngine;

public class DontDestroy : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
