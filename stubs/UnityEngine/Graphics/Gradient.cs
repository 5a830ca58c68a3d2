// Stand-in for the Unity engine: Gradient and its colour and alpha keys (evaluated for real).
using System;
using System.Linq;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	public enum GradientMode
	{
		Fixed = 1
	}

	/// <summary>Colour keys and alpha keys over 0..1; a new gradient is white and opaque throughout.</summary>
	[Serializable]
	public class Gradient
	{
		GradientColorKey[] _colorKeys = { new GradientColorKey(new Color(1f, 1f, 1f, 1f), 0f), new GradientColorKey(new Color(1f, 1f, 1f, 1f), 1f) };
		GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode { get; set; }

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])_colorKeys.Clone(); }
			set { _colorKeys = Sorted(value); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
			set { _alphaKeys = Sorted(value); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			_colorKeys = Sorted(colorKeys);
			_alphaKeys = Sorted(alphaKeys);
		}

		/// <summary>The colour at time (0..1). Before the first key and after the last, the end key holds;
		/// in Fixed mode each stretch takes the colour of the key that ends it.</summary>
		public Color Evaluate(float time)
		{
			time = time < 0f ? 0f : (time > 1f ? 1f : time);
			Color c = new Color(1f, 1f, 1f, 1f);
			int a, b;
			float t;
			if (Find(_colorKeys.Length, k => _colorKeys[k].time, time, out a, out b, out t))
			{
				Color ca = _colorKeys[a].color, cb = _colorKeys[b].color;
				c = new Color(ca.r + (cb.r - ca.r) * t, ca.g + (cb.g - ca.g) * t, ca.b + (cb.b - ca.b) * t, 1f);
			}
			if (Find(_alphaKeys.Length, k => _alphaKeys[k].time, time, out a, out b, out t))
				c.a = _alphaKeys[a].alpha + (_alphaKeys[b].alpha - _alphaKeys[a].alpha) * t;
			return c;
		}

		/// <summary>The keys a and b around time and the fraction t from a to b.</summary>
		bool Find(int count, Func<int, float> keyTime, float time, out int a, out int b, out float t)
		{
			a = b = 0;
			t = 0f;
			if (count == 0)
				return false;
			if (time <= keyTime(0))
				return true;
			if (time >= keyTime(count - 1))
			{
				a = b = count - 1;
				return true;
			}
			int i = 0;
			while (i + 1 < count && keyTime(i + 1) < time)
				i++;
			a = i;
			b = i + 1;
			float ta = keyTime(a), tb = keyTime(b);
			if (mode == GradientMode.Fixed)
				t = 1f;
			else
				t = tb > ta ? (time - ta) / (tb - ta) : 1f;
			return true;
		}

		static T[] Sorted<T>(T[] keys)
		{
			if (keys == null)
				return new T[0];
			// Keys are kept in time order; OrderBy keeps equal times as given.
			return keys.OrderBy(KeyTime).ToArray();
		}

		static float KeyTime<T>(T key)
		{
			if (key is GradientColorKey)
				return ((GradientColorKey)(object)key).time;
			return ((GradientAlphaKey)(object)key).time;
		}
	}
}
