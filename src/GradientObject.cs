using UnityEngine;

/// <summary>
/// Custom Script Object - Gradient Object.
/// </summary>
public class GradientObject : ScriptableObject
{
	/// <summary>
	/// Each object has a gradient.
	/// </summary>
	public Gradient gradient = new Gradient();
}
