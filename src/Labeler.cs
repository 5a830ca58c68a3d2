/*
 * Attaches one editable string, labelValue, to a scene object.
 */
using UnityEngine;

public class Labeler : MonoBehaviour
{
	public string labelValue;
}
