// Stand-in for NGUI: UIAtlas, a texture holding named sprites.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField] Material material;
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField] float mPixelSize = 1f;
	[SerializeField] UIAtlas mReplacement;

	public Material spriteMaterial
	{
		get { return mReplacement != null ? mReplacement.spriteMaterial : material; }
		set { material = value; }
	}

	public Texture texture
	{
		get
		{
			Material m = spriteMaterial;
			return m != null ? m.mainTexture : null;
		}
	}

	public List<UISpriteData> spriteList
	{
		get { return mReplacement != null ? mReplacement.spriteList : mSprites; }
		set
		{
			if (mReplacement != null) mReplacement.spriteList = value;
			else mSprites = value ?? new List<UISpriteData>();
		}
	}

	public float pixelSize { get { return mPixelSize; } set { mPixelSize = Mathf.Clamp(value, 0.25f, 4f); } }

	public UIAtlas replacement { get { return mReplacement; } set { mReplacement = value != this ? value : null; } }

	/// <summary>The sprite of that name, or null.</summary>
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		List<UISpriteData> list = spriteList;
		for (int i = 0; i < list.Count; ++i)
			if (list[i] != null && list[i].name == name) return list[i];
		return null;
	}

	public List<string> GetListOfSprites()
	{
		List<string> names = new List<string>();
		foreach (UISpriteData sd in spriteList)
			if (sd != null && !string.IsNullOrEmpty(sd.name)) names.Add(sd.name);
		return names;
	}

	public void SortAlphabetically()
	{
		spriteList.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
	}

	/// <summary>
	/// Does nothing here. NGUI's UIAtlas marks the sprites and labels that use this atlas as
	/// changed so that they redraw.
	/// </summary>
	public void MarkAsChanged() { }
}
