using UnityEngine;

/// <summary>
/// Utility class of gradient texture.
/// </summary>
public static class GradientMappingUtils
{
	private static Texture2D _whiteTextue;
	
	/// <summary>
	/// Create a gradient texture.
	/// </summary>
	/// <returns>The gradient texture.</returns>
	/// <param name="gradient">Gradient.</param>
	/// <param name="width">Texture width.</param>
	/// <param name="format">Texture format.</param>
	/// <param name="makeNoLongerReadable">Texture no longer readable.</param>
	public static Texture2D CreateGradientTexture(Gradient gradient, int width = 256, TextureFormat format = TextureFormat.RGB24,
	                                              bool makeNoLongerReadable = true)
	{
		// Created with mipmaps (the `true` argument), and only one pixel high, so the top mip
		// level holds exactly one pixel per column.
		Texture2D gradientTexture = new Texture2D(width, 1, format, true);
		
		// Returns the top mip level only, width × 1 pixels, so index i is column i.
		Color[] pixels = gradientTexture.GetPixels();
		
		for (int i = 0; i < width; i++)
		{
			// The divisor width - 1 makes the first column sample 0 and the last sample 1. For
			// example, with width 256, i = 255 gives 1.0.
			pixels [i] = gradient.Evaluate (i / (width - 1f));
		}
		
		gradientTexture.SetPixels(pixels);
		// Regenerates the mipmaps. When makeNoLongerReadable is true, the CPU copy is released,
		// and later GetPixels/SetPixels calls on this texture fail.
		gradientTexture.Apply(true, makeNoLongerReadable);
		
		return gradientTexture;
	}
	
	/// <summary>
	/// Create a gradient texture for NGUI, scaled to a height of 32 pixels.
	/// </summary>
	/// <returns>The gradient texture for NGU.</returns>
	/// <param name="gradient">Gradient.</param>
	/// <param name="width">Texture width.</param>
	/// <param name="format">Texture format.</param>
	/// <param name="makeNoLongerReadable">Texture no longer readable.</param>
	public static Texture2D CreateGradientTextureForNGUI(Gradient gradient, int width = 256, TextureFormat format = TextureFormat.RGB24,
	                                                     bool makeNoLongerReadable = true)
	{
		// Passes false so the texture stays readable for the rescale below.
		Texture2D gradientTexture = GradientMappingUtils.CreateGradientTexture (gradient, width, format, false);
		
		TextureScale.Point (gradientTexture, width, 32);
		
		// Readability is decided only by this final Apply.
		gradientTexture.Apply (true, makeNoLongerReadable);
		
		return gradientTexture;
	}
	
	/// <summary>
	/// Update the specified gradientTexture using the provided gradient.
	/// </summary>
	/// <param name="gradientTexture">Gradient texture.</param>
	/// <param name="gradient">Gradient.</param>
	public static void UpdateTexture(Texture2D gradientTexture, Gradient gradient)
	{
		// The texture must still be readable. Every row gets the same colour per column.
		Color[] pixels = gradientTexture.GetPixels();
		
		for (int i = 0; i < gradientTexture.width; ++i)
		{
			Color color = gradient.Evaluate(i / (gradientTexture.width - 1f));
			
			for (int j = 0; j < gradientTexture.height; ++j) {
				// Row-major index. For example, with width 256, row 1, column 0 is pixel 256.
				pixels[j * gradientTexture.width + i] = color;
			}
		}
		
		// Clamp stops sampling near 0 or 1 from wrapping into the colour at the opposite end.
		gradientTexture.wrapMode = TextureWrapMode.Clamp;
		gradientTexture.SetPixels(pixels);
		gradientTexture.Apply(true);
	}
	
	/// <summary>
	/// Gets the white textue.
	/// </summary>
	/// <value>The white textue.</value>
	public static Texture2D WhiteTextue
	{
		get
		{
			// Built on first use and kept across scene loads. If the texture has been destroyed,
			// it compares equal to null and is rebuilt.
			if (_whiteTextue == null)
			{
				_whiteTextue = new Texture2D (4, 4, TextureFormat.RGB24, false);
				
				Color32[] colors = _whiteTextue.GetPixels32();
				
				for (int i = 0; i < colors.Length; i++)
				{
					colors[i] = (Color32) Color.white;
				}
				
				_whiteTextue.SetPixels32(colors);
				_whiteTextue.Apply();
				
				Object.DontDestroyOnLoad(_whiteTextue);
			}
			
			return _whiteTextue;
			
		}
	}
}
