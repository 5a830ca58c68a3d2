// Stand-in for the TextureScale script: resizes a Texture2D in place by nearest-pixel or bilinear resampling.
using UnityEngine;

public static class TextureScale
{
	/// <summary>Nearest pixel.</summary>
	public static void Point(Texture2D tex, int newWidth, int newHeight)
	{
		Scale(tex, newWidth, newHeight, false);
	}

	/// <summary>Bilinear blend of the four nearest pixels.</summary>
	public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
	{
		Scale(tex, newWidth, newHeight, true);
	}

	static void Scale(Texture2D tex, int newWidth, int newHeight, bool bilinear)
	{
		int w = tex.width;
		int h = tex.height;
		if (w <= 0 || h <= 0 || newWidth <= 0 || newHeight <= 0)
		{
			tex.Resize(Mathf.Max(newWidth, 0), Mathf.Max(newHeight, 0));
			tex.Apply();
			return;
		}
		Color[] src = tex.GetPixels();
		Color[] dst = new Color[newWidth * newHeight];
		float ratioX = newWidth > 0 ? (float)w / newWidth : 0f;
		float ratioY = newHeight > 0 ? (float)h / newHeight : 0f;

		for (int y = 0; y < newHeight; ++y)
		{
			for (int x = 0; x < newWidth; ++x)
			{
				Color c;
				if (!bilinear)
				{
					int sx = Mathf.Min((int)(x * ratioX), w - 1);
					int sy = Mathf.Min((int)(y * ratioY), h - 1);
					c = src[sy * w + sx];
				}
				else
				{
					// Sample at the centre of the destination pixel, in source pixel units.
					float fx = Mathf.Clamp((x + 0.5f) * ratioX - 0.5f, 0f, w - 1);
					float fy = Mathf.Clamp((y + 0.5f) * ratioY - 0.5f, 0f, h - 1);
					int x0 = (int)fx;
					int y0 = (int)fy;
					int x1 = Mathf.Min(x0 + 1, w - 1);
					int y1 = Mathf.Min(y0 + 1, h - 1);
					float tx = fx - x0;
					float ty = fy - y0;
					Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], tx);
					Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], tx);
					c = Color.Lerp(bottom, top, ty);
				}
				dst[y * newWidth + x] = c;
			}
		}

		tex.Resize(newWidth, newHeight);
		tex.SetPixels(dst);
		tex.Apply();
	}
}
