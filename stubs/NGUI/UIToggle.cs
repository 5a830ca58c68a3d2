// Stand-in for NGUI: UIToggle, a checkbox or radio button; a change of value runs onChange with UIToggle.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	/// <summary>Every enabled toggle (used for groups).</summary>
	public static List<UIToggle> list = new List<UIToggle>();

	/// <summary>The toggle whose onChange list is running.</summary>
	public static UIToggle current;

	/// <summary>Toggles of one non-zero group are radio buttons: turning one on turns the others off.</summary>
	public int group = 0;
	/// <summary>Widget shown (alpha 1) when on and hidden (alpha 0) when off.</summary>
	public UIWidget activeSprite;
	public bool instantTween = false;
	/// <summary>The value before Start.</summary>
	public bool startsActive = false;
	/// <summary>Whether a grouped toggle may be turned off by clicking it.</summary>
	public bool optionCanBeNone = false;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public delegate bool Validate(bool choice);
	public Validate validator;

	[System.NonSerialized] bool mIsActive = true;
	[System.NonSerialized] bool mStarted = false;

	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone || !mStarted) Set(value, true);
		}
	}

	public bool isChecked
	{
		get { return value; }
		set { this.value = value; }
	}

	public bool isColliderEnabled { get { return enabled; } }

	/// <summary>The active toggle of a group, or null.</summary>
	public static UIToggle GetActiveToggle(int group)
	{
		for (int i = 0; i < list.Count; ++i)
		{
			UIToggle t = list[i];
			if (t != null && t.group == group && t.mIsActive) return t;
		}
		return null;
	}

	protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
	protected virtual void OnDisable() { list.Remove(this); }

	protected virtual void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive, true);
	}

	/// <summary>Called by a click: flips the value.</summary>
	protected virtual void OnClick()
	{
		if (enabled) value = !value;
	}

	public void Set(bool state)
	{
		Set(state, true);
	}

	/// <summary>Sets the state; a change updates the group and the active sprite and, when notifying, runs onChange.</summary>
	public void Set(bool state, bool notify)
	{
		if (validator != null && !validator(state)) return;
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
			return;
		}
		if (mIsActive == state) return;

		if (group != 0 && state)
		{
			for (int i = 0; i < list.Count; )
			{
				UIToggle cb = list[i];
				if (cb != this && cb != null && cb.group == group) cb.Set(false, true);
				if (list.Count != 0 && i < list.Count && list[i] != cb) continue;
				++i;
			}
		}

		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;

		if (notify && current == null)
		{
			UIToggle tog = current;
			current = this;
			try
			{
				EventDelegate.Execute(onChange);
			}
			finally
			{
				current = tog;
			}
		}
	}
}
