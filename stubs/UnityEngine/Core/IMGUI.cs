// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin); the frame loop calls OnGUI, and what GUI draws is kept as data a host or test reads and presses by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode
	{
		ScaleToFit = 2
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset() { }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		/// <summary>A Texture2D (typed loosely here).</summary>
		public Object background { get; set; }
	}

	public class GUIContent
	{
		public string text { get; set; }
		public string tooltip { get; set; }

		public GUIContent(string text) { this.text = text; tooltip = ""; }

		public override string ToString() { return text; }
	}

	public class GUIStyle
	{
		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState onHover { get; set; } = new GUIStyleState();
		public RectOffset padding { get; set; } = new RectOffset();
		public int fontSize { get; set; }

		public GUIStyle() { }

		public static implicit operator GUIStyle(string str)
		{
			GUIStyle s = GUI.skin.FindStyle(str);
			return s ?? new GUIStyle { name = str };
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };
		public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
		public GUIStyle textArea { get; set; } = new GUIStyle { name = "textarea" };
		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };
		public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
		public GUIStyle window { get; set; } = new GUIStyle { name = "window" };
		public GUIStyle horizontalSlider { get; set; } = new GUIStyle { name = "horizontalslider" };
		public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle { name = "horizontalsliderthumb" };
		public GUIStyle verticalSlider { get; set; } = new GUIStyle { name = "verticalslider" };
		public GUIStyle verticalSliderThumb { get; set; } = new GUIStyle { name = "verticalsliderthumb" };
		public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle { name = "horizontalscrollbar" };
		public GUIStyle verticalScrollbar { get; set; } = new GUIStyle { name = "verticalscrollbar" };
		public GUIStyle scrollView { get; set; } = new GUIStyle { name = "scrollview" };
		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		public GUIStyle FindStyle(string styleName)
		{
			if (string.IsNullOrEmpty(styleName)) return null;
			foreach (GUIStyle s in new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb, horizontalScrollbar, verticalScrollbar, scrollView })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			foreach (GUIStyle s in customStyles)
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}
	}

	public static class GUIUtility
	{
		public static int hotControl { get; set; }
	}

	/// <summary>A control that an OnGUI call drew: its kind (the GUI method's name), its text and its place.</summary>
	public sealed class GUIControl
	{
		public string kind;
		public string text;
		public Rect position;

		public override string ToString() { return kind + " \"" + text + "\""; }
	}

	public static class GUI
	{
		static GUISkin s_Skin;
		static List<GUIControl> s_Drawing = new List<GUIControl>();
		static readonly List<string> s_Presses = new List<string>();
		static readonly Dictionary<int, string> s_Typed = new Dictionary<int, string>();

		/// <summary>The controls drawn by the last frame's OnGUI calls, in the order they were drawn.</summary>
		public static List<GUIControl> Controls { get; private set; } = new List<GUIControl>();

		/// <summary>Presses the button with this text in the next frame's OnGUI calls, as a tap on it would (once).</summary>
		public static void Press(string text) { s_Presses.Add(text); }

		/// <summary>Types text into the text field drawn as Controls[index], in the next frame's OnGUI calls, as the keyboard does into the focused field (once; its old text cleared).</summary>
		public static void Type(int index, string text) { s_Typed[index] = text; }

		internal static void BeginFrame() { s_Drawing = new List<GUIControl>(); }

		/// <summary>The frame's controls become Controls; a press that met no button of its text, or typing no field, is lost.</summary>
		internal static void EndFrame()
		{
			Controls = s_Drawing;
			s_Presses.Clear();
			s_Typed.Clear();
		}

		internal static void Reset()
		{
			s_Presses.Clear();
			s_Typed.Clear();
			s_Drawing = new List<GUIControl>();
			Controls = new List<GUIControl>();
		}

		static void Draw(string kind, string text, Rect position)
		{
			s_Drawing.Add(new GUIControl { kind = kind, text = text ?? "", position = position });
		}

		/// <summary>Draws a button: true in the pass where a press of its text is pending.</summary>
		static bool Pressed(string text, Rect position)
		{
			Draw("Button", text, position);
			return enabled && s_Presses.Remove(text ?? "");
		}

		public static GUISkin skin
		{
			get { return s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); }
			set { s_Skin = value; }
		}

		public static Color contentColor { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool enabled { get; set; } = true;

		public static void Label(Rect position, string text) { Draw("Label", text, position); }
		public static void Box(Rect position, string text) { Draw("Box", text, position); }
		public static void Box(Rect position, string text, GUIStyle style) { Draw("Box", text, position); }
		public static bool Button(Rect position, string text) { return Pressed(text, position); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Pressed(content.text, position); }
		/// <summary>Draws a text field: the text typed into it, or the text it was given.</summary>
		public static string TextField(Rect position, string text)
		{
			string typed;
			if (enabled && s_Typed.Remove(s_Drawing.Count, out typed)) text = typed;
			Draw("TextField", text, position);
			return text;
		}
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			value = Mathf.Clamp(value, Mathf.Min(topValue, bottomValue), Mathf.Max(topValue, bottomValue));
			Draw("VerticalSlider", value.ToString(System.Globalization.CultureInfo.InvariantCulture), position);
			return value;
		}
		public static void DrawTexture(Rect position, Object image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { Draw("DrawTexture", image == null ? null : image.name, position); }
	}
}
