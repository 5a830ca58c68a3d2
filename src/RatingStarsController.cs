using UnityEngine;

public class RatingStarsController : MonoBehaviour
{
	public UISprite[] stars;
	public string starOnSpriteName;
	public string starOffSpriteName;
	/// <summary>
	/// Alpha of the stars past the rating.
	/// </summary>
	public float offAlpha = 0.3f;

	/// <summary>
	/// Lights the first rating stars (clamped to the row) in color.
	/// </summary>
	public void Init(int rating, Color color)
	{
		if (stars == null)
		{
			return;
		}

		for (int i = 0; i < stars.Length; i++)
		{
			UISprite star = stars[i];
			if (star == null)
			{
				continue;
			}

			bool on = i < rating;
			string spriteName = on ? starOnSpriteName : starOffSpriteName;
			if (!string.IsNullOrEmpty(spriteName))
			{
				star.spriteName = spriteName;
			}
			star.color = new Color(color.r, color.g, color.b, on ? color.a : color.a * offAlpha);
		}
	}
}
