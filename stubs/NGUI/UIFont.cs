// Stand-in for NGUI: UIFont, a bitmap font asset or a reference to a dynamic font.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField] Font mDynamicFont;
	[SerializeField] int mDynamicFontSize = 16;
	[SerializeField] Material mMat;
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] UIFont mReplacement;

	public Font dynamicFont { get { return mReplacement != null ? mReplacement.dynamicFont : mDynamicFont; } set { mDynamicFont = value; } }
	public bool isDynamic { get { return dynamicFont != null; } }
	public int defaultSize { get { return mReplacement != null ? mReplacement.defaultSize : mDynamicFontSize; } set { mDynamicFontSize = value; } }
	public UIAtlas atlas { get { return mReplacement != null ? mReplacement.atlas : mAtlas; } set { mAtlas = value; } }
	public UIFont replacement { get { return mReplacement; } set { mReplacement = value != this ? value : null; } }

	/// <summary>
	/// Unlike NGUI, this getter never falls back to the dynamic font's material, and the setter
	/// ignores a replacement instead of passing the value on to it.
	/// </summary>
	public Material material
	{
		get
		{
			if (mReplacement != null) return mReplacement.material;
			if (mAtlas != null) return mAtlas.spriteMaterial;
			return mMat;
		}
		set { mMat = value; }
	}
}
