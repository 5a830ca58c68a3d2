// Stand-in for NGUI: UISprite, a widget showing one named sprite of an atlas.
using UnityEngine;

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			if (mAtlas == value) return;
			mAtlas = value;
			MarkAsChanged();
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			if (mSpriteName == value) return;
			mSpriteName = value;
			MarkAsChanged();
		}
	}

	public bool isValid { get { return GetAtlasSprite() != null; } }

	public UISpriteData GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}

	public override Material material
	{
		get { return mAtlas != null ? mAtlas.spriteMaterial : null; }
		set { }
	}

	public override Texture mainTexture
	{
		get { return mAtlas != null ? mAtlas.texture : null; }
		set { }
	}

	/// <summary>Simple and Filled sprites take the sprite's own size in pixels.</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mType != Type.Simple && mType != Type.Filled) return;
		UISpriteData sd = GetAtlasSprite();
		if (sd == null) return;
		float px = mAtlas.pixelSize;
		int w = Mathf.RoundToInt(px * (sd.width + sd.paddingLeft + sd.paddingRight));
		int h = Mathf.RoundToInt(px * (sd.height + sd.paddingTop + sd.paddingBottom));
		if ((w & 1) == 1) ++w;
		if ((h & 1) == 1) ++h;
		SetDimensions(w, h);
	}
}
