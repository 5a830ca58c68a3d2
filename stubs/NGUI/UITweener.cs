// Stand-in for NGUI: UITweener, the base of tweens; it advances with the frame time and applies its value every frame.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	/// <summary>The tween whose finish callbacks are running.</summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	/// <summary>Runs on real time (unaffected by Time.timeScale).</summary>
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public bool steeperCurves = false;
	/// <summary>Groups tweens on one object so that they can be started together.</summary>
	public int tweenGroup = 0;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	/// <summary>Receives the message <see cref="callWhenFinished"/> when the tween ends.</summary>
	public GameObject eventReceiver;
	public string callWhenFinished;

	[System.NonSerialized] bool mStarted = false;
	[System.NonSerialized] float mStartTime = 0f;
	[System.NonSerialized] float mDuration = 0f;
	[System.NonSerialized] float mAmountPerDelta = 1000f;
	[System.NonSerialized] float mFactor = 0f;
	[System.NonSerialized] List<EventDelegate> mTemp = null;

	/// <summary>Factor change per second; negative when playing in reverse.</summary>
	public float amountPerDelta
	{
		get
		{
			if (duration == 0f) return 1000f;
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs(1f / duration) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	/// <summary>Progress from 0 to 1.</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	public bool isPlayingForward { get { return amountPerDelta > 0f; } }

	protected virtual void Start()
	{
		DoUpdate();
	}

	protected virtual void Update()
	{
		DoUpdate();
	}

	float FrameDelta(out float now)
	{
		if (ignoreTimeScale)
		{
			now = Time.unscaledTime;
			return Time.unscaledDeltaTime;
		}
		now = Time.time;
		return Time.deltaTime;
	}

	void DoUpdate()
	{
		float time;
		float delta = FrameDelta(out time);
		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += duration == 0f ? 1f : amountPerDelta * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;
			Finish();
		}
		else Sample(mFactor, false);
	}

	void Finish()
	{
		if (current != null) return;
		UITweener before = current;
		current = this;
		try
		{
			if (onFinished != null)
			{
				mTemp = onFinished;
				onFinished = new List<EventDelegate>();
				EventDelegate.Execute(mTemp);
				for (int i = 0; i < mTemp.Count; ++i)
				{
					EventDelegate ed = mTemp[i];
					if (ed != null && !ed.oneShot) EventDelegate.Add(onFinished, ed, ed.oneShot);
				}
				mTemp = null;
			}
			// This stub calls SendMessage with Unity's default option, which logs an error when no
			// component on the receiver has the method; NGUI's UITweener passes
			// SendMessageOptions.DontRequireReceiver.
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, this);
		}
		finally
		{
			current = before;
		}
	}

	public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }
	public void SetOnFinished(EventDelegate del) { EventDelegate.Set(onFinished, del); }
	public void AddOnFinished(EventDelegate.Callback del) { EventDelegate.Add(onFinished, del); }
	public void AddOnFinished(EventDelegate del) { EventDelegate.Add(onFinished, del); }

	public void RemoveOnFinished(EventDelegate del)
	{
		if (onFinished != null) onFinished.Remove(del);
		if (mTemp != null) mTemp.Remove(del);
	}

	protected virtual void OnDisable()
	{
		mStarted = false;
	}

	/// <summary>Applies the value for the factor, eased by the method.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn:
				val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
				if (steeperCurves) val *= val;
				break;
			case Method.EaseOut:
				val = Mathf.Sin(0.5f * Mathf.PI * val);
				if (steeperCurves)
				{
					val = 1f - val;
					val = 1f - val * val;
				}
				break;
			case Method.EaseInOut:
				val = val - Mathf.Sin(2f * Mathf.PI * val) / (2f * Mathf.PI);
				if (steeperCurves)
				{
					val = val * 2f - 1f;
					float sign = Mathf.Sign(val);
					val = 1f - Mathf.Abs(val);
					val = 1f - val * val;
					val = sign * val * 0.5f + 0.5f;
				}
				break;
			case Method.BounceIn:
				val = 1f - BounceOut(1f - val);
				break;
			case Method.BounceOut:
				val = BounceOut(val);
				break;
		}
		// The eased value goes straight to OnUpdate in this stub; NGUI's UITweener first passes it
		// through its animationCurve field, which this stub does not have.
		OnUpdate(val, isFinished);
	}

	static float BounceOut(float v)
	{
		if (v < 1f / 2.75f) return 7.5625f * v * v;
		if (v < 2f / 2.75f)
		{
			v -= 1.5f / 2.75f;
			return 7.5625f * v * v + 0.75f;
		}
		if (v < 2.5f / 2.75f)
		{
			v -= 2.25f / 2.75f;
			return 7.5625f * v * v + 0.9375f;
		}
		v -= 2.625f / 2.75f;
		return 7.5625f * v * v + 0.984375f;
	}

	public void PlayForward() { Play(true); }
	public void PlayReverse() { Play(false); }

	/// <summary>Plays from the current factor towards 1 (forward) or 0.</summary>
	public virtual void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		Update();
	}

	/// <summary>Starts again from the beginning of the current direction (applied on the next update).</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = amountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public void Toggle()
	{
		if (mFactor > 0f) mAmountPerDelta = -amountPerDelta;
		else mAmountPerDelta = Mathf.Abs(amountPerDelta);
		enabled = true;
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>The object's tween of that type, added if missing, reset and started.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp != null && comp.tweenGroup != 0)
		{
			comp = null;
			foreach (T t in go.GetComponents<T>())
			{
				if (t != null && t.tweenGroup == 0)
				{
					comp = t;
					break;
				}
			}
		}
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mFactor = 0f;
		comp.duration = duration;
		comp.mDuration = duration;
		comp.mAmountPerDelta = duration > 0f ? Mathf.Abs(1f / duration) : 1000f;
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished.Clear();
		comp.enabled = true;
		return comp;
	}

	public virtual void SetStartToCurrentValue() { }
	public virtual void SetEndToCurrentValue() { }
}
