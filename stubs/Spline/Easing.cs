// Stand-in for the spline and easing scripts: Easing, the curves of EasingType for a parameter in 0..1.
using UnityEngine;

public static class Easing
{
	enum Mode
	{
		In,
		Out,
		InOut,
	}

	/// <summary>The eased parameter; easeIn and easeOut choose which ends of the curve are eased (neither: linear).</summary>
	public static float Ease(float t, EasingType type, bool easeIn, bool easeOut)
	{
		t = Mathf.Clamp01(t);
		if (type == EasingType.Linear || (!easeIn && !easeOut)) return t;
		Mode mode = GetMode(type);
		if (mode == Mode.InOut) mode = easeIn && easeOut ? Mode.InOut : (easeIn ? Mode.In : Mode.Out);
		else if (mode == Mode.In && !easeIn) return t;
		else if (mode == Mode.Out && !easeOut) return t;

		switch (mode)
		{
			case Mode.In: return In(t, type);
			case Mode.Out: return 1f - In(1f - t, type);
			default: return t < 0.5f ? In(t * 2f, type) * 0.5f : 1f - In((1f - t) * 2f, type) * 0.5f;
		}
	}

	public static float Ease(float t, EasingType type)
	{
		return Ease(t, type, true, true);
	}

	static Mode GetMode(EasingType type)
	{
		string n = type.ToString();
		if (n.EndsWith("InOut") || n.EndsWith("InEaseOut")) return Mode.InOut;
		if (n.EndsWith("Out")) return Mode.Out;
		return Mode.In;
	}

	/// <summary>The ease-in form of the type's family.</summary>
	static float In(float t, EasingType type)
	{
		switch (type)
		{
			case EasingType.SineEaseIn:
			case EasingType.SineEaseOut:
			case EasingType.SineEaseInOut:
				return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
			case EasingType.QuadEaseIn:
			case EasingType.QuadEaseOut:
			case EasingType.QuadEaseInOut:
				return t * t;
			case EasingType.CubicEaseIn:
			case EasingType.CubicEaseOut:
			case EasingType.CubicEaseInOut:
				return t * t * t;
			case EasingType.QuartEaseIn:
			case EasingType.QuartEaseOut:
			case EasingType.QuartEaseInOut:
				return t * t * t * t;
			case EasingType.QuintEaseIn:
			case EasingType.QuintEaseOut:
			case EasingType.QuintEaseInOut:
				return t * t * t * t * t;
			case EasingType.BounceEaseIn:
			case EasingType.BounceEaseOut:
			case EasingType.BounceEaseInEaseOut:
				return 1f - BounceOut(1f - t);
			default:
				return t;
		}
	}

	static float BounceOut(float t)
	{
		if (t < 1f / 2.75f) return 7.5625f * t * t;
		if (t < 2f / 2.75f)
		{
			t -= 1.5f / 2.75f;
			return 7.5625f * t * t + 0.75f;
		}
		if (t < 2.5f / 2.75f)
		{
			t -= 2.25f / 2.75f;
			return 7.5625f * t * t + 0.9375f;
		}
		t -= 2.625f / 2.75f;
		return 7.5625f * t * t + 0.984375f;
	}
}
