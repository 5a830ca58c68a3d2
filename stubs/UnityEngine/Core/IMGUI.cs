// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin, Event); the frame loop calls OnGUI, and what GUI draws is kept as data a host or test reads and presses by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ScaleMode
	{
		StretchToFill = 0,
		ScaleAndCrop = 1,
		ScaleToFit = 2
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum FocusType
	{
		Native = 0,
		Keyboard = 1,
		Passive = 2
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		DragUpdated = 9,
		DragPerform = 10,
		Ignore = 11,
		Used = 12,
		ValidateCommand = 13,
		ExecuteCommand = 14,
		DragExited = 15,
		ContextClick = 16
	}

	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
		public int horizontal { get { return left + right; } }
		public int vertical { get { return top + bottom; } }

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public Rect Add(Rect rect) { return new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical); }
		public Rect Remove(Rect rect) { return new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical); }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		/// <summary>A Texture2D (typed loosely here).</summary>
		public Object background { get; set; }
	}

	public class GUIContent
	{
		public static readonly GUIContent none = new GUIContent("");

		public string text { get; set; }
		public string tooltip { get; set; }
		/// <summary>A Texture (typed loosely here).</summary>
		public Object image { get; set; }

		public GUIContent() { text = ""; tooltip = ""; }
		public GUIContent(string text) { this.text = text; tooltip = ""; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(string text, Object image) { this.text = text; this.image = image; tooltip = ""; }
		public GUIContent(string text, Object image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
		public GUIContent(GUIContent src) { text = src.text; tooltip = src.tooltip; image = src.image; }

		public override string ToString() { return text; }
	}

	public class GUIStyle
	{
		public static GUIStyle none { get { return new GUIStyle(); } }

		public string name { get; set; } = "";
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public GUIStyleState focused { get; set; } = new GUIStyleState();
		public GUIStyleState onNormal { get; set; } = new GUIStyleState();
		public GUIStyleState onHover { get; set; } = new GUIStyleState();
		public GUIStyleState onActive { get; set; } = new GUIStyleState();
		public GUIStyleState onFocused { get; set; } = new GUIStyleState();
		public RectOffset border { get; set; } = new RectOffset();
		public RectOffset margin { get; set; } = new RectOffset();
		public RectOffset padding { get; set; } = new RectOffset();
		public RectOffset overflow { get; set; } = new RectOffset();
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public bool stretchWidth { get; set; } = true;
		public bool stretchHeight { get; set; }
		public Vector2 contentOffset { get; set; }
		public float lineHeight { get { return fontSize > 0 ? fontSize * 1.2f : 16f; } }

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			normal = other.normal; hover = other.hover; active = other.active; focused = other.focused;
			onNormal = other.onNormal; onHover = other.onHover; onActive = other.onActive; onFocused = other.onFocused;
			border = other.border; margin = other.margin; padding = other.padding; overflow = other.overflow;
			fontSize = other.fontSize; alignment = other.alignment; wordWrap = other.wordWrap; richText = other.richText;
			fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
			contentOffset = other.contentOffset;
		}

		/// <summary>A rough size: half the font size per character, one line high.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			string t = content == null ? "" : content.text ?? "";
			float size = fontSize > 0 ? fontSize : 13f;
			return new Vector2(t.Length * size * 0.5f + padding.horizontal, lineHeight + padding.vertical);
		}

		public float CalcHeight(GUIContent content, float width) { return CalcSize(content).y; }

		public static implicit operator GUIStyle(string str)
		{
			GUIStyle s = GUI.skin.FindStyle(str);
			return s ?? new GUIStyle { name = str };
		}
	}

	public sealed class GUISettings
	{
		public bool doubleClickSelectsWord { get; set; } = true;
		public Color cursorColor { get; set; } = Color.white;
		public float cursorFlashSpeed { get; set; } = -1f;
		public Color selectionColor { get; set; } = new Color(0.5f, 0.5f, 1f);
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
		public GUISettings settings { get; } = new GUISettings();

		public GUIStyle FindStyle(string styleName)
		{
			if (string.IsNullOrEmpty(styleName)) return null;
			foreach (GUIStyle s in new[] { box, label, textField, textArea, button, toggle, window, horizontalSlider, horizontalSliderThumb, verticalSlider, verticalSliderThumb, horizontalScrollbar, verticalScrollbar, scrollView })
				if (string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			foreach (GUIStyle s in customStyles)
				if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
			return null;
		}

		public GUIStyle GetStyle(string styleName) { return FindStyle(styleName) ?? new GUIStyle { name = styleName }; }
	}

	/// <summary>The GUI event being handled; there is none outside OnGUI, so a Layout event stands.</summary>
	public sealed class Event
	{
		public static Event current { get; set; } = new Event();

		public EventType type { get; set; } = EventType.Layout;
		public EventType rawType { get { return type; } }
		public Vector2 mousePosition { get; set; }
		public Vector2 delta { get; set; }
		public int button { get; set; }
		public int clickCount { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public string commandName { get; set; } = "";
		public bool shift { get; set; }
		public bool control { get; set; }
		public bool alt { get; set; }
		public bool command { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }

		public EventType GetTypeForControl(int controlID) { return type; }
		public void Use() { type = EventType.Used; }
	}

	public static class GUIUtility
	{
		static int s_NextControlID = 1;

		public static int hotControl { get; set; }
		public static int keyboardControl { get; set; }
		public static string systemCopyBuffer { get; set; } = "";

		public static int GetControlID(FocusType focus) { return s_NextControlID++; }
		public static int GetControlID(int hint, FocusType focus) { return s_NextControlID++; }
		public static int GetControlID(FocusType focus, Rect position) { return s_NextControlID++; }
		public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return guiPoint; }
		public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return screenPoint; }
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { }
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
		public static void ExitGUI() { }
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

		/// <summary>The controls drawn by the last frame's OnGUI calls, in the order they were drawn.</summary>
		public static List<GUIControl> Controls { get; private set; } = new List<GUIControl>();

		/// <summary>Presses the button with this text in the next frame's OnGUI calls, as a tap on it would (once).</summary>
		public static void Press(string text) { s_Presses.Add(text); }

		internal static void BeginFrame() { s_Drawing = new List<GUIControl>(); }

		/// <summary>The frame's controls become Controls; a press that met no button of its text is lost.</summary>
		internal static void EndFrame()
		{
			Controls = s_Drawing;
			s_Presses.Clear();
		}

		internal static void Reset()
		{
			s_Presses.Clear();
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

		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static bool enabled { get; set; } = true;
		public static bool changed { get; set; }
		public static int depth { get; set; }
		public static string tooltip { get; set; } = "";

		public static void Label(Rect position, string text) { Draw("Label", text, position); }
		public static void Label(Rect position, string text, GUIStyle style) { Draw("Label", text, position); }
		public static void Label(Rect position, GUIContent content) { Draw("Label", content.text, position); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Draw("Label", content.text, position); }
		public static void Label(Rect position, Object image) { }
		public static void Box(Rect position, string text) { Draw("Box", text, position); }
		public static void Box(Rect position, string text, GUIStyle style) { Draw("Box", text, position); }
		public static void Box(Rect position, GUIContent content) { Draw("Box", content.text, position); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { Draw("Box", content.text, position); }
		public static bool Button(Rect position, string text) { return Pressed(text, position); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Pressed(text, position); }
		public static bool Button(Rect position, GUIContent content) { return Pressed(content.text, position); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Pressed(content.text, position); }
		public static bool Button(Rect position, Object image) { return false; }
		public static bool Button(Rect position, Object image, GUIStyle style) { return false; }
		public static bool RepeatButton(Rect position, string text) { return false; }
		public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style) { return false; }
		public static bool Toggle(Rect position, bool value, string text) { return value; }
		public static bool Toggle(Rect position, bool value, string text, GUIStyle style) { return value; }
		public static bool Toggle(Rect position, bool value, GUIContent content) { return value; }
		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style) { return value; }
		public static string TextField(Rect position, string text) { Draw("TextField", text, position); return text; }
		public static string TextField(Rect position, string text, int maxLength) { return text; }
		public static string TextField(Rect position, string text, GUIStyle style) { return text; }
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style) { return text; }
		public static string PasswordField(Rect position, string password, char maskChar) { return password; }
		public static string TextArea(Rect position, string text) { return text; }
		public static string TextArea(Rect position, string text, GUIStyle style) { return text; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; }
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return value; }
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue)
		{
			value = Mathf.Clamp(value, Mathf.Min(topValue, bottomValue), Mathf.Max(topValue, bottomValue));
			Draw("VerticalSlider", value.ToString(System.Globalization.CultureInfo.InvariantCulture), position);
			return value;
		}
		public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue, GUIStyle slider, GUIStyle thumb) { return value; }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) { return selected; }
		public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) { return selected; }
		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style) { return selected; }
		public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) { return selected; }
		public static int Toolbar(Rect position, int selected, string[] texts) { return selected; }
		public static int Toolbar(Rect position, int selected, GUIContent[] contents) { return selected; }
		public static void DrawTexture(Rect position, Object image) { }
		public static void DrawTexture(Rect position, Object image, ScaleMode scaleMode) { }
		public static void DrawTexture(Rect position, Object image, ScaleMode scaleMode, bool alphaBlend) { }
		public static void DrawTexture(Rect position, Object image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { Draw("DrawTexture", image == null ? null : image.name, position); }
		public static void DrawTextureWithTexCoords(Rect position, Object image, Rect texCoords) { }
		public static void BeginGroup(Rect position) { }
		public static void BeginGroup(Rect position, GUIStyle style) { }
		public static void EndGroup() { }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void EndScrollView(bool handleScrollWheel) { }
		public delegate void WindowFunction(int id);
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { return clientRect; }
		public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { return clientRect; }
		public static void DragWindow() { }
		public static void DragWindow(Rect position) { }
		public static void SetNextControlName(string name) { }
		public static string GetNameOfFocusedControl() { return ""; }
		public static void FocusControl(string name) { }
		public static void BringWindowToFront(int windowID) { }
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption() { }
	}

	public static class GUILayout
	{
		static readonly GUILayoutOption s_Option = new GUILayoutOption();

		public static GUILayoutOption Width(float width) { return s_Option; }
		public static GUILayoutOption Height(float height) { return s_Option; }
		public static GUILayoutOption MinWidth(float minWidth) { return s_Option; }
		public static GUILayoutOption MaxWidth(float maxWidth) { return s_Option; }
		public static GUILayoutOption MinHeight(float minHeight) { return s_Option; }
		public static GUILayoutOption MaxHeight(float maxHeight) { return s_Option; }
		public static GUILayoutOption ExpandWidth(bool expand) { return s_Option; }
		public static GUILayoutOption ExpandHeight(bool expand) { return s_Option; }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
		public static void Box(string text, params GUILayoutOption[] options) { }
		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { }
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return text; }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { return password; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) { return value; }
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { return selected; }
		public static int SelectionGrid(int selected, GUIContent[] content, int xCount, GUIStyle style, params GUILayoutOption[] options) { return selected; }
		public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { return selected; }
		public static void Space(float pixels) { }
		public static void FlexibleSpace() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect screenRect) { }
		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void BeginArea(Rect screenRect, string text) { }
		public static void EndArea() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { return scrollPosition; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { return screenRect; }
	}

	public static class GUILayoutUtility
	{
		public static Rect GetLastRect() { return new Rect(); }
		public static Rect GetRect(float width, float height) { return new Rect(0f, 0f, width, height); }
		public static Rect GetRect(GUIContent content, GUIStyle style) { Vector2 s = style.CalcSize(content); return new Rect(0f, 0f, s.x, s.y); }
	}
}
