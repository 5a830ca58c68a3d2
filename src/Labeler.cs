// Carries a value for the button it sits on (e.g. the id of the user a row stands for).
using UnityEngine;

public class Labeler : MonoBehaviour
{
	public string labelValue;
}
