using UnityEngine;

public class MaterialPalette
{
	private readonly Color[] colours;

	/// <summary>
	/// Reads count colours, _Colour1 to _Colour{count}, from the material.
	/// </summary>
	public MaterialPalette(Material material, int count)
	{
		colours = new Color[Mathf.Max(count, 1)];
		for (int i = 0; i < colours.Length; i++)
		{
			colours[i] = material != null ? material.GetColor("_Colour" + (i + 1)) : Color.white;
		}
	}

	/// <summary>
	/// value 1 (flat) gives the first colour and 0 (steepest) the last, blending between
	/// neighbouring steps; alpha replaces the colour's own.
	/// </summary>
	public Color GetColour(float value, float alpha)
	{
		float position = (1f - Mathf.Clamp01(value)) * (colours.Length - 1);
		int index = Mathf.Min(Mathf.FloorToInt(position), colours.Length - 1);
		int next = Mathf.Min(index + 1, colours.Length - 1);
		Color colour = Color.Lerp(colours[index], colours[next], position - index);
		colour.a = alpha;
		return colour;
	}
}
