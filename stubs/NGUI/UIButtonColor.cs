// Stand-in for NGUI: UIButtonColor, colours a target widget by the control's state (normal, hover, pressed, disabled).
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>The object whose widget is coloured; this object when empty.</summary>
	public GameObject tweenTarget;
	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	public float duration = 0.2f;

	[System.NonSerialized] protected Color mDefaultColor;
	[System.NonSerialized] protected bool mInitDone = false;
	[System.NonSerialized] protected State mState = State.Normal;
	[System.NonSerialized] protected UIWidget mWidget;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>The colour of the Normal state (the target widget's colour when first seen).</summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			if (mState == State.Normal) ApplyColor(value);
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
		mDefaultColor = mWidget != null ? mWidget.color : Color.white;
	}

	public void ResetDefaultColor()
	{
		mInitDone = false;
		OnInit();
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	protected virtual void OnEnable()
	{
		if (!mInitDone) OnInit();
		SetState(isEnabled ? State.Normal : State.Disabled, true);
	}

	protected virtual void OnDisable()
	{
		if (mInitDone && mWidget != null) ApplyColor(mDefaultColor);
	}

	protected virtual void OnHover(bool isOver)
	{
		if (isEnabled) SetState(isOver ? State.Hover : State.Normal, false);
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		UpdateColor(instant);
	}

	/// <summary>Puts the colour of the current state on the target widget (the stand-in changes it at once).</summary>
	public void UpdateColor(bool instant)
	{
		if (!mInitDone) OnInit();
		ApplyColor(GetStateColor(mState));
	}

	protected Color GetStateColor(State s)
	{
		switch (s)
		{
			case State.Hover: return hover;
			case State.Pressed: return pressed;
			case State.Disabled: return disabledColor;
			default: return mDefaultColor;
		}
	}

	protected void ApplyColor(Color c)
	{
		if (mWidget == null && tweenTarget != null) mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mWidget.color = c;
	}
}
