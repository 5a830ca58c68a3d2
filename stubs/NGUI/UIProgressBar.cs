// Stand-in for NGUI: UIProgressBar, a 0..1 value shown by a foreground widget; a change runs onChange with UIProgressBar.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	public delegate void OnDragFinished();

	/// <summary>The bar whose onChange list is running.</summary>
	public static UIProgressBar current;

	public OnDragFinished onDragFinished;
	/// <summary>Moved along the bar to the value's place.</summary>
	public Transform thumb;
	[SerializeField] protected UIWidget mBG;
	[SerializeField] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;
	[SerializeField] protected FillDirection mFill = FillDirection.LeftToRight;
	/// <summary>0 for a continuous value; otherwise the value snaps to this many steps.</summary>
	public int numberOfSteps = 0;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public UIWidget foregroundWidget { get { return mFG; } set { if (mFG != value) { mFG = value; ForceUpdate(); } } }
	public UIWidget backgroundWidget { get { return mBG; } set { if (mBG != value) { mBG = value; ForceUpdate(); } } }

	public FillDirection fillDirection
	{
		get { return mFill; }
		set { if (mFill != value) { mFill = value; ForceUpdate(); } }
	}

	protected bool isHorizontal { get { return mFill == FillDirection.LeftToRight || mFill == FillDirection.RightToLeft; } }
	protected bool isInverted { get { return mFill == FillDirection.RightToLeft || mFill == FillDirection.TopToBottom; } }

	/// <summary>The value, snapped to the steps when there are any.</summary>
	public float value
	{
		get
		{
			if (numberOfSteps > 1) return Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1);
			return mValue;
		}
		set { Set(value, true); }
	}

	public float alpha
	{
		get
		{
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 1f;
		}
		set
		{
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
		}
	}

	protected void Set(float input, bool notify)
	{
		float val = Mathf.Clamp01(input);
		if (mValue == val) return;
		float before = value;
		mValue = val;
		if (notify && before != value && current == null)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = null;
			}
		}
		ForceUpdate();
	}

	/// <summary>Shows the value: the fill amount of a filled foreground sprite, else its width or height; and the thumb's place.</summary>
	public virtual void ForceUpdate()
	{
		float v = value;
		if (mFG != null)
		{
			UIBasicSprite sprite = mFG as UIBasicSprite;
			if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
			{
				sprite.fillAmount = v;
				sprite.invert = isInverted;
			}
			else if (mBG != null && mFG != mBG)
			{
				if (isHorizontal) mFG.width = Mathf.RoundToInt(mBG.width * v);
				else mFG.height = Mathf.RoundToInt(mBG.height * v);
			}
		}
		if (thumb != null && mBG != null)
		{
			Vector3[] c = mBG.worldCorners;
			float f = isInverted ? 1f - v : v;
			if (isHorizontal)
				thumb.position = Vector3.Lerp((c[0] + c[1]) * 0.5f, (c[2] + c[3]) * 0.5f, f);
			else
				thumb.position = Vector3.Lerp((c[0] + c[3]) * 0.5f, (c[1] + c[2]) * 0.5f, f);
		}
	}

	protected virtual void Start()
	{
		ForceUpdate();
	}
}
