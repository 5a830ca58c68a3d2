/*
 * Holds a static Update method that takes an owner MonoBehaviour and has an empty body.
 */
using UnityEngine;

public class MiscTools
{
	public static void Update(MonoBehaviour owner)
	{
	}
}
