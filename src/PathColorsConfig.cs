/*
 * Holds the line style for each path type and answers colour lookups. It falls back to black when
 * a type has no entry and lightens the line colour for highlighted paths.
 */
using System;
using System.Linq;
using AssemblyCSharp;
using UnityEngine;

public class PathColorsConfig : MonoBehaviour {

  public static readonly Color kDefaultColor = Color.black;
  public static readonly Color kHighlightColor = Color.white;

  [Serializable] public class LineCap {
    public Texture texture;
    public float width = 10;
  }

  [Serializable] public class Line {
    public Color lineColor;
    public Color borderColor;

    public Texture customLineTexture;
    public Texture generatedLineTexture;
    public int generatedTextureVersion;
    public LineCap lineCap;
    public float lineWidth = 10;
    public float lineOuterWidth = 1;

    public float fadeStart = 500;
    public float fadeEnd = 1000;

    /// <summary>
    /// A custom texture overrides the generated one. Unity's overloaded != treats a destroyed
    /// texture as null, so the generated texture is used in that case.
    /// </summary>
    public Texture lineTexture { get { return customLineTexture != null ? customLineTexture : generatedLineTexture; } }
  }

  [Serializable]
  public class PathColor : Line {
    public PathType pathType;
    public Texture symbolTexture;
    public int symbolTextureVersion;
  }

  public Texture2D texSymbolBg;
  public PathColor[] colors;

	public PathColor GetPathColor(PathType type) {
    // Returns the first entry with a matching type, or null when none matches.
    return colors.FirstOrDefault(p => p.pathType == type);
	}

  public Color GetLineColor(PathType type) {
    var pathColor = GetPathColor(type);
    return pathColor != null ? pathColor.lineColor : kDefaultColor;
  }

  public Color GetHighlighthedLineColor(PathType type)
  {
    var shadedColor = GetLineColor(type);
    // Moves the colour a third of the way toward white, so pure black becomes about (0.33, 0.33,
    // 0.33).
    return Color.Lerp(shadedColor, kHighlightColor, 0.33f);
  }
}
