// Stand-in for LeanTween: LeanTween, starts and cancels value tweens; a hidden object's Update advances them each frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LeanTween : MonoBehaviour
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTween instance;

	/// <summary>Number of running tweens.</summary>
	public static int tweensRunning { get { return tweens.Count; } }

	static void EnsureRunner()
	{
		if (instance != null) return;
		GameObject go = new GameObject("~LeanTween");
		instance = go.AddComponent<LeanTween>();
		DontDestroyOnLoad(go);
	}

	static LTDescr StartTween(GameObject gameObject, Vector3 from, Vector3 to, float time)
	{
		EnsureRunner();
		LTDescr d = new LTDescr();
		d.gameObject = gameObject;
		d.from = from;
		d.to = to;
		d.time = time;
		tweens.Add(d);
		return d;
	}

	/// <summary>Tweens a float from -> to over time seconds, calling onUpdate with each value.</summary>
	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		LTDescr d = StartTween(gameObject, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time);
		d.isFloat = true;
		d.onUpdateFloat = callOnUpdate;
		return d;
	}

	/// <summary>Tweens a Vector3 from -> to over time seconds, calling onUpdate with each value.</summary>
	public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
	{
		LTDescr d = StartTween(gameObject, from, to, time);
		d.onUpdateVector3 = callOnUpdate;
		return d;
	}

	/// <summary>Stops every tween of the object without calling their completions.</summary>
	public static void cancel(GameObject gameObject)
	{
		for (int i = tweens.Count - 1; i >= 0; --i)
		{
			LTDescr d = tweens[i];
			if ((object)d.gameObject == (object)gameObject || (gameObject == null && d.gameObject == null))
			{
				d.active = false;
				tweens.RemoveAt(i);
			}
		}
	}

	public static void cancel(GameObject gameObject, int uniqueId)
	{
		for (int i = tweens.Count - 1; i >= 0; --i)
		{
			LTDescr d = tweens[i];
			if (d.id == uniqueId && (object)d.gameObject == (object)gameObject)
			{
				d.active = false;
				tweens.RemoveAt(i);
			}
		}
	}

	public static void cancel(int uniqueId)
	{
		for (int i = tweens.Count - 1; i >= 0; --i)
		{
			if (tweens[i].id == uniqueId)
			{
				tweens[i].active = false;
				tweens.RemoveAt(i);
			}
		}
	}

	public static void cancelAll()
	{
		foreach (LTDescr d in tweens) d.active = false;
		tweens.Clear();
	}

	public static bool isTweening(GameObject gameObject)
	{
		foreach (LTDescr d in tweens)
			if ((object)d.gameObject == (object)gameObject) return true;
		return false;
	}

	/// <summary>Advances every tween by the frame time (real time for those that ask for it).</summary>
	public static void update()
	{
		float realDelta = Time.unscaledDeltaTime;
		float scaledDelta = Time.deltaTime;

		LTDescr[] snapshot = tweens.ToArray();
		foreach (LTDescr d in snapshot)
		{
			if (!d.active) continue;
			if (d.gameObject == null)
			{
				// The object was destroyed: the tween goes with it.
				d.active = false;
				tweens.Remove(d);
				continue;
			}
			if (d.Step(d.useEstimatedTime ? realDelta : scaledDelta) && d.active)
			{
				d.active = false;
				tweens.Remove(d);
				d.Complete();
			}
		}
	}

	protected virtual void Update()
	{
		if (instance != this) return;
		update();
	}

	/// <summary>The eased fraction for a linear fraction t in 0..1.</summary>
	public static float Ease(LeanTweenType type, float t)
	{
		const float c1 = 1.70158f;
		switch (type)
		{
			case LeanTweenType.easeInQuad: return t * t;
			case LeanTweenType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2f * t * t : 1f - Mathf.Pow(-2f * t + 2f, 2f) / 2f;
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: return 1f - Mathf.Pow(1f - t, 3f);
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
			case LeanTweenType.easeInQuart: return t * t * t * t;
			case LeanTweenType.easeOutQuart: return 1f - Mathf.Pow(1f - t, 4f);
			case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 4f) / 2f;
			case LeanTweenType.easeInQuint: return t * t * t * t * t;
			case LeanTweenType.easeOutQuint: return 1f - Mathf.Pow(1f - t, 5f);
			case LeanTweenType.easeInOutQuint: return t < 0.5f ? 16f * t * t * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 5f) / 2f;
			case LeanTweenType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case LeanTweenType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
			case LeanTweenType.easeInExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
			case LeanTweenType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case LeanTweenType.easeInOutExpo:
				if (t <= 0f) return 0f;
				if (t >= 1f) return 1f;
				return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
			case LeanTweenType.easeInCirc: return 1f - Mathf.Sqrt(1f - t * t);
			case LeanTweenType.easeOutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
			case LeanTweenType.easeInOutCirc:
				return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
			case LeanTweenType.easeInBounce: return 1f - BounceOut(1f - t);
			case LeanTweenType.easeOutBounce: return BounceOut(t);
			case LeanTweenType.easeInOutBounce: return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
			case LeanTweenType.easeInBack: return (c1 + 1f) * t * t * t - c1 * t * t;
			case LeanTweenType.easeOutBack: return 1f + (c1 + 1f) * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
			case LeanTweenType.easeInOutBack:
			{
				const float c2 = c1 * 1.525f;
				return t < 0.5f
					? (Mathf.Pow(2f * t, 2f) * ((c2 + 1f) * 2f * t - c2)) / 2f
					: (Mathf.Pow(2f * t - 2f, 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
			}
			case LeanTweenType.easeInElastic:
				if (t <= 0f || t >= 1f) return t;
				return -Mathf.Pow(2f, 10f * t - 10f) * Mathf.Sin((t * 10f - 10.75f) * (2f * Mathf.PI / 3f));
			case LeanTweenType.easeOutElastic:
				if (t <= 0f || t >= 1f) return t;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * Mathf.PI / 3f)) + 1f;
			case LeanTweenType.easeInOutElastic:
			{
				if (t <= 0f || t >= 1f) return t;
				const float c5 = 2f * Mathf.PI / 4.5f;
				return t < 0.5f
					? -(Mathf.Pow(2f, 20f * t - 10f) * Mathf.Sin((20f * t - 11.125f) * c5)) / 2f
					: (Mathf.Pow(2f, -20f * t + 10f) * Mathf.Sin((20f * t - 11.125f) * c5)) / 2f + 1f;
			}
			case LeanTweenType.easeSpring:
				return (Mathf.Sin(t * Mathf.PI * (0.2f + 2.5f * t * t * t)) * Mathf.Pow(1f - t, 2.2f) + t) * (1f + (1.2f * (1f - t)));
			// Here punch and easeShake share one damped sine: two full swings that fade to 0,
			// ending at t = 1 with value 0. LeanTween drives these types from its own animation
			// curves, so the motion differs from the library's.
			case LeanTweenType.punch:
			case LeanTweenType.easeShake:
				return Mathf.Sin(t * Mathf.PI * 4f) * (1f - t);
			default:
				return t;
		}
	}

	static float BounceOut(float t)
	{
		const float n1 = 7.5625f;
		const float d1 = 2.75f;
		if (t < 1f / d1) return n1 * t * t;
		if (t < 2f / d1)
		{
			t -= 1.5f / d1;
			return n1 * t * t + 0.75f;
		}
		if (t < 2.5f / d1)
		{
			t -= 2.25f / d1;
			return n1 * t * t + 0.9375f;
		}
		t -= 2.625f / d1;
		return n1 * t * t + 0.984375f;
	}
}
