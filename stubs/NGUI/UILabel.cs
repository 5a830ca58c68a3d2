// Stand-in for NGUI: UILabel, a text widget (text, font, size, effect, overflow; the printed size is estimated).
using System.Text;
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
		Outline,
		Outline8,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	public enum Crispness
	{
		Never,
		OnDesktop,
		Always,
	}

	[SerializeField] protected string mText = "";
	[SerializeField] protected UIFont mFont;
	[SerializeField] protected Font mTrueTypeFont;
	[SerializeField] protected int mFontSize = 16;
	[SerializeField] protected Effect mEffectStyle = Effect.None;
	[SerializeField] protected Color mEffectColor = Color.black;
	[SerializeField] protected Vector2 mEffectDistance = Vector2.one;
	[SerializeField] protected Overflow mOverflow = Overflow.ShrinkContent;
	[SerializeField] protected int mMaxLineCount = 0;
	[SerializeField] protected int mSpacingX = 0;
	[SerializeField] protected int mSpacingY = 0;

	public bool supportEncoding = true;

	public string text
	{
		get { return mText; }
		set
		{
			if (value == null) value = "";
			if (mText == value) return;
			mText = value;
			MarkAsChanged();
			ProcessText();
		}
	}

	/// <summary>The text with NGUI's [colour] and [b] style codes removed when encoding is on.</summary>
	public string processedText { get { return supportEncoding ? StripSymbols(mText) : mText; } }

	public UIFont bitmapFont
	{
		get { return mFont; }
		set
		{
			if (mFont == value) return;
			mFont = value;
			if (value != null) mTrueTypeFont = null;
			MarkAsChanged();
			ProcessText();
		}
	}

	public UIFont font
	{
		get { return bitmapFont; }
		set { bitmapFont = value; }
	}

	public Font trueTypeFont
	{
		get { return mTrueTypeFont != null ? mTrueTypeFont : (mFont != null ? mFont.dynamicFont : null); }
		set
		{
			if (mTrueTypeFont == value) return;
			mTrueTypeFont = value;
			if (value != null) mFont = null;
			MarkAsChanged();
			ProcessText();
		}
	}

	public Object ambigiousFont
	{
		get { return mFont != null ? (Object)mFont : mTrueTypeFont; }
		set
		{
			if (value is UIFont f) bitmapFont = f;
			else trueTypeFont = value as Font;
		}
	}

	public int fontSize
	{
		get { return mFontSize; }
		set
		{
			value = Mathf.Clamp(value, 0, 256);
			if (mFontSize == value) return;
			mFontSize = value;
			MarkAsChanged();
			ProcessText();
		}
	}

	public Effect effectStyle
	{
		get { return mEffectStyle; }
		set { mEffectStyle = value; MarkAsChanged(); }
	}

	public Color effectColor
	{
		get { return mEffectColor; }
		set { mEffectColor = value; MarkAsChanged(); }
	}

	public Vector2 effectDistance
	{
		get { return mEffectDistance; }
		set { mEffectDistance = value; MarkAsChanged(); }
	}

	public Overflow overflowMethod
	{
		get { return mOverflow; }
		set
		{
			if (mOverflow == value) return;
			mOverflow = value;
			MarkAsChanged();
			ProcessText();
		}
	}

	public int maxLineCount
	{
		get { return mMaxLineCount; }
		set { mMaxLineCount = Mathf.Max(0, value); ProcessText(); }
	}

	public int spacingX { get { return mSpacingX; } set { mSpacingX = value; ProcessText(); } }
	public int spacingY { get { return mSpacingY; } set { mSpacingY = value; ProcessText(); } }

	public bool multiLine
	{
		get { return mMaxLineCount != 1; }
		set { mMaxLineCount = value ? 0 : 1; ProcessText(); }
	}

	/// <summary>Size the text takes with a fixed-advance estimate: half the font size per character, one font size per line.</summary>
	public Vector2 printedSize
	{
		get
		{
			string[] lines = processedText.Split('\n');
			int count = lines.Length;
			if (mMaxLineCount > 0 && count > mMaxLineCount) count = mMaxLineCount;
			float charWidth = mFontSize * 0.5f + mSpacingX;
			float w = 0f;
			for (int i = 0; i < count; ++i) w = Mathf.Max(w, lines[i].Length * charWidth);
			float h = count * (mFontSize + mSpacingY) - (count > 0 ? mSpacingY : 0);
			return new Vector2(Mathf.Ceil(w), Mathf.Ceil(h));
		}
	}

	/// <summary>Resizes the widget to the printed size when the overflow method asks for it.</summary>
	public void ProcessText()
	{
		Vector2 ps = printedSize;
		// ShrinkContent and ClampContent change nothing in this stub, whereas NGUI shrinks the
		// text or cuts off what doesn't fit.
		if (mOverflow == Overflow.ResizeFreely)
			SetDimensions(Mathf.Max(Mathf.RoundToInt(ps.x), minWidth), Mathf.Max(Mathf.RoundToInt(ps.y), minHeight));
		else if (mOverflow == Overflow.ResizeHeight)
			SetDimensions(mWidth, Mathf.Max(Mathf.RoundToInt(ps.y), minHeight));
	}

	/// <summary>
	/// This body is empty in the stub, whereas NGUI copies the label's font and layout settings
	/// into NGUIText here, so NGUIText calls made after it get nothing from this label.
	/// </summary>
	public void UpdateNGUIText() { }

	public void AssumeNaturalSize()
	{
		Vector2 ps = printedSize;
		SetDimensions(Mathf.RoundToInt(ps.x), Mathf.RoundToInt(ps.y));
	}

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mOverflow == Overflow.ResizeFreely) AssumeNaturalSize();
	}

	/// <summary>
	/// For a TrueType-font label this stub gives null and its setter ignores the value. NGUI
	/// returns an assigned material first, then the bitmap or TrueType font's material.
	/// </summary>
	public override Material material
	{
		get { return mFont != null ? mFont.material : null; }
		set { }
	}

	/// <summary>Removes [rrggbb], [-], [b], [/b], [i], [u], [s], [sub], [sup], [url=..] codes.</summary>
	static string StripSymbols(string text)
	{
		if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0) return text;
		StringBuilder sb = new StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			if (text[i] == '[')
			{
				int close = text.IndexOf(']', i + 1);
				if (close > i && IsSymbol(text.Substring(i + 1, close - i - 1)))
				{
					i = close + 1;
					continue;
				}
			}
			sb.Append(text[i]);
			++i;
		}
		return sb.ToString();
	}

	static bool IsSymbol(string s)
	{
		switch (s)
		{
			case "-": case "b": case "/b": case "i": case "/i": case "u": case "/u": case "s": case "/s":
			case "sub": case "/sub": case "sup": case "/sup": case "c": case "/c": case "/url":
				return true;
		}
		if (s.StartsWith("url=")) return true;
		if (s.Length != 6 && s.Length != 8) return false;
		foreach (char ch in s)
			if (!System.Uri.IsHexDigit(ch)) return false;
		return true;
	}
}
