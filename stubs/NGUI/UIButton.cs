// Stand-in for NGUI: UIButton, a clickable control: OnClick runs its onClick list with UIButton.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>The button whose onClick list is running.</summary>
	public static UIButton current;

	public bool dragHighlight = false;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	[System.NonSerialized] bool mIsEnabled = true;

	/// <summary>False makes the button ignore clicks and show its disabled colour.</summary>
	public override bool isEnabled
	{
		get { return enabled && mIsEnabled; }
		set
		{
			if (mIsEnabled == value) return;
			mIsEnabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	/// <summary>Called by a click (SendMessage("OnClick")).</summary>
	protected virtual void OnClick()
	{
		if (current != null || !isEnabled) return;
		current = this;
		try
		{
			EventDelegate.Execute(onClick);
		}
		finally
		{
			current = null;
		}
	}

	public override void SetState(State state, bool instant)
	{
		if (!isEnabled && state != State.Disabled) state = State.Disabled;
		base.SetState(state, instant);
	}
}
