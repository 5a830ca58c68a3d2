// Stand-in for NGUI: UITexture, a widget showing a whole texture (or a part of it by uvRect).
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;
	[SerializeField] Shader mShader;

	public override Texture mainTexture
	{
		get
		{
			if (mTexture != null) return mTexture;
			return mMat != null ? mMat.mainTexture : null;
		}
		set
		{
			if (mTexture == value) return;
			mTexture = value;
			MarkAsChanged();
		}
	}

	public override Material material
	{
		get { return mMat; }
		set
		{
			if (mMat == value) return;
			mMat = value;
			MarkAsChanged();
		}
	}

	public Shader shader
	{
		get { return mMat != null ? mMat.shader : mShader; }
		set { mShader = value; MarkAsChanged(); }
	}

	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			if (mRect == value) return;
			mRect = value;
			MarkAsChanged();
		}
	}

	/// <summary>Takes the texture's size in pixels (times the part shown by uvRect).</summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		Texture tex = mainTexture;
		if (tex == null) return;
		int w = Mathf.RoundToInt(tex.width * mRect.width);
		int h = Mathf.RoundToInt(tex.height * mRect.height);
		if ((w & 1) == 1) ++w;
		if ((h & 1) == 1) ++h;
		SetDimensions(w, h);
	}
}
