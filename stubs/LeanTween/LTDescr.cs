// Stand-in for LeanTween: LTDescr, one running tween (target object, from/to, time, easing, callbacks); the setters chain.
using System;
using UnityEngine;

public class LTDescr
{
	static int sNextId = 1;

	public readonly int id;
	public GameObject gameObject;
	public Vector3 from;
	public Vector3 to;
	public float time;
	public float delay;
	public float passed;
	public LeanTweenType tweenType = LeanTweenType.linear;
	public LeanTweenType loopType = LeanTweenType.once;
	public int loopCount = 0;
	/// <summary>Runs on real time (unaffected by Time.timeScale).</summary>
	public bool useEstimatedTime;
	public bool isFloat;
	public Action<float> onUpdateFloat;
	public Action<Vector3> onUpdateVector3;
	public Action onComplete;
	public Action<object> onCompleteObject;
	public object onCompleteParam;
	/// <summary>False once finished or cancelled.</summary>
	public bool active = true;

	public LTDescr()
	{
		id = sNextId++;
	}

	public Transform trans { get { return gameObject != null ? gameObject.transform : null; } }

	public LTDescr setEase(LeanTweenType easeType)
	{
		tweenType = easeType;
		return this;
	}

	public LTDescr setUseEstimatedTime(bool useEstimatedTime)
	{
		this.useEstimatedTime = useEstimatedTime;
		return this;
	}

	public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
	{
		useEstimatedTime = useUnScaledTime;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam)
	{
		onCompleteObject = onComplete;
		this.onCompleteParam = onCompleteParam;
		return this;
	}

	public LTDescr setOnCompleteParam(object onCompleteParam)
	{
		this.onCompleteParam = onCompleteParam;
		return this;
	}

	public LTDescr setOnUpdate(Action<float> onUpdate)
	{
		onUpdateFloat = onUpdate;
		return this;
	}

	public LTDescr setOnUpdate(Action<Vector3> onUpdate)
	{
		onUpdateVector3 = onUpdate;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setTime(float time)
	{
		this.time = time;
		return this;
	}

	public LTDescr setFrom(float from)
	{
		this.from = new Vector3(from, 0f, 0f);
		return this;
	}

	public LTDescr setTo(float to)
	{
		this.to = new Vector3(to, 0f, 0f);
		return this;
	}

	/// <summary>Repeats; -1 forever.</summary>
	public LTDescr setLoopCount(int loopCount)
	{
		this.loopCount = loopCount;
		if (loopType == LeanTweenType.once) loopType = LeanTweenType.clamp;
		return this;
	}

	public LTDescr setLoopPingPong()
	{
		loopType = LeanTweenType.pingPong;
		if (loopCount == 0) loopCount = -1;
		return this;
	}

	/// <summary>Advances by dt seconds and applies the value; true when the tween has ended.</summary>
	internal bool Step(float dt)
	{
		if (delay > 0f)
		{
			delay -= dt;
			if (delay > 0f) return false;
			dt = -delay;
			delay = 0f;
		}
		passed += dt;
		float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
		Apply(LeanTween.Ease(tweenType, ratio));
		if (ratio < 1f) return false;

		if (loopCount != 0)
		{
			if (loopCount > 0) --loopCount;
			passed = 0f;
			if (loopType == LeanTweenType.pingPong)
			{
				Vector3 f = from;
				from = to;
				to = f;
			}
			return false;
		}
		return true;
	}

	internal void Apply(float eased)
	{
		Vector3 v = from + (to - from) * eased;
		if (onUpdateFloat != null) onUpdateFloat(v.x);
		if (onUpdateVector3 != null) onUpdateVector3(v);
	}

	internal void Complete()
	{
		if (onComplete != null) onComplete();
		if (onCompleteObject != null) onCompleteObject(onCompleteParam);
	}
}
