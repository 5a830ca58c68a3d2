using AssemblyCSharp;
using UnityEngine;

/// <summary>
/// One copy of the icon template per activity of the area, laid out left to right.
/// </summary>
public class ActivityListGenerator : MonoBehaviour
{
	/// <summary>
	/// A child holding a UISprite; it stays hidden and is copied once per activity.
	/// </summary>
	public GameObject iconTemplate;
	public float spacing = 24f;

	public void InitList(FPArea area)
	{
		MenuControllerKeyAltitudeMenu.PrepareTemplate(iconTemplate);
		if (area == null || area.Activities == null)
			return;

		for (int i = 0; i < area.Activities.Count; i++)
		{
			GameObject copy = MenuControllerKeyAltitudeMenu.CopyTemplate(iconTemplate);
			string iconName = UITools.GetMapActivityIconName(area.Activities[i]);
			copy.name = iconName;
			UISprite sprite = copy.GetComponent<UISprite>();
			if (sprite)
				sprite.spriteName = iconName;
			copy.transform.localPosition = iconTemplate.transform.localPosition + Vector3.right * (spacing * i);
		}
	}
}
