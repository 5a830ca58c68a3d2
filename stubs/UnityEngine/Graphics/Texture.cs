// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture (pixels kept in memory, nothing drawn).
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		RHalf = 15,
		RGHalf = 16,
		RGBAHalf = 17,
		RFloat = 18,
		RGFloat = 19,
		RGBAFloat = 20,
		ETC_RGB4 = 34
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7
	}

	public enum RenderTextureReadWrite
	{
		Default = 0
	}

	/// <summary>Size and sampling settings shared by every texture.</summary>
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		protected Texture()
		{
		}

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	/// <summary>A 2D texture whose pixels are kept (row 0 at the bottom, as in Unity).</summary>
	public sealed class Texture2D : Texture
	{
		// Replaced (not written in place) when the texture is copied, see Own().
		Color[] _pixels;
		object _pixelsOwner;
		TextureFormat _format;
		bool _mipChain;
		bool _readable = true;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			if (width < 0 || height < 0)
				throw new ArgumentException("Texture2D: negative size " + width + "x" + height);
			m_Width = width;
			m_Height = height;
			_format = format;
			_mipChain = mipmap;
			name = string.Empty;
			wrapMode = TextureWrapMode.Repeat;
		}

		// ---- pixels ----

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			Own()[y * m_Width + x] = Store(color);
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels().Clone();
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(colors, 0);
		}

		public void SetPixels(Color[] colors, int miplevel)
		{
			if (miplevel != 0)
				return;
			SetPixels(0, 0, m_Width, m_Height, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors == null || colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("Texture2D.SetPixels: " + (colors == null ? 0 : colors.Length) + " colours for a block of " + blockWidth + "x" + blockHeight);
			Color[] p = Own();
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					p[(y + j) * m_Width + x + i] = Store(colors[j * blockWidth + i]);
		}

		public Color32[] GetPixels32()
		{
			Color[] p = Pixels();
			Color32[] r = new Color32[p.Length];
			for (int i = 0; i < p.Length; i++)
				r[i] = p[i];
			return r;
		}

		public void SetPixels32(Color32[] colors)
		{
			SetPixels32(colors, 0);
		}

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			if (miplevel != 0)
				return;
			if (colors == null || colors.Length < m_Width * m_Height)
				throw new ArgumentException("Texture2D.SetPixels32: " + (colors == null ? 0 : colors.Length) + " colours for " + m_Width + "x" + m_Height);
			Color[] p = Own();
			for (int i = 0; i < p.Length; i++)
				p[i] = Store(colors[i]);
		}

		/// <summary>Nothing to upload; makeNoLongerReadable only sets the flag (the pixels stay here).</summary>
		public void Apply()
		{
			Apply(true, false);
		}

		public void Apply(bool updateMipmaps)
		{
			Apply(updateMipmaps, false);
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
			if (makeNoLongerReadable)
				_readable = false;
		}

		public bool Resize(int width, int height)
		{
			return Resize(width, height, _format, _mipChain);
		}

		/// <summary>New size and format; the content is cleared.</summary>
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			if (width < 0 || height < 0)
				return false;
			m_Width = width;
			m_Height = height;
			_format = format;
			_mipChain = hasMipMap;
			_pixels = null;
			_pixelsOwner = null;
			return true;
		}

		/// <summary>Copies from the active RenderTexture (RenderTexture.active); with none, from a black screen.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			ReadPixels(source, destX, destY, true);
		}

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
			Color[] p = Own();
			for (int j = 0; j < sh; j++)
			{
				int ty = destY + j;
				if (ty < 0 || ty >= m_Height)
					continue;
				for (int i = 0; i < sw; i++)
				{
					int tx = destX + i;
					if (tx < 0 || tx >= m_Width)
						continue;
					Color c = rt != null ? rt.ReadTexel(sx + i, sy + j) : new Color(0f, 0f, 0f, 1f);
					p[ty * m_Width + tx] = Store(c);
				}
			}
		}

		// ---- encoded and raw data ----

		/// <summary>Takes the size from a PNG or JPEG file and, for a PNG the decoder knows, the pixels.</summary>
		public bool LoadImage(byte[] data)
		{
			return LoadImage(data, false);
		}

		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			int w, h;
			Color[] decoded;
			bool png;
			if (!ImageCodec.ReadImage(data, out w, out h, out png, out decoded))
				return false;
			Resize(w, h, png ? TextureFormat.RGBA32 : TextureFormat.RGB24, _mipChain);
			if (decoded != null)
			{
				_pixels = decoded;
				_pixelsOwner = this;
			}
			else
			{
				// The JPEG content is not decoded: a mid-grey picture of the right size.
				Color[] p = Own();
				for (int i = 0; i < p.Length; i++)
					p[i] = new Color(0.5f, 0.5f, 0.5f, 1f);
			}
			if (markNonReadable)
				_readable = false;
			return true;
		}

		public byte[] EncodeToJPG()
		{
			return EncodeToJPG(75);
		}

		public byte[] EncodeToJPG(int quality)
		{
			return ImageCodec.EncodeJpeg(Pixels(), m_Width, m_Height, quality);
		}

		// ---- storage ----

		static bool HasAlpha(TextureFormat f)
		{
			return f != TextureFormat.RGB24 && f != TextureFormat.RGB565 && f != TextureFormat.DXT1 && f != TextureFormat.ETC_RGB4
				&& f != TextureFormat.R16 && f != TextureFormat.RHalf && f != TextureFormat.RFloat && f != TextureFormat.RGHalf && f != TextureFormat.RGFloat;
		}

		/// <summary>The colour as the format keeps it: 8-bit formats round to 1/255, formats without alpha keep 1.</summary>
		Color Store(Color c)
		{
			switch (_format)
			{
				case TextureFormat.RHalf:
				case TextureFormat.RGHalf:
				case TextureFormat.RGBAHalf:
				case TextureFormat.RFloat:
				case TextureFormat.RGFloat:
				case TextureFormat.RGBAFloat:
					return c;
			}
			Color r = (Color)(Color32)c;
			if (!HasAlpha(_format))
				r.a = 1f;
			if (_format == TextureFormat.Alpha8)
				r.r = r.g = r.b = 1f;
			return r;
		}

		Color[] Pixels()
		{
			if (_pixels == null || _pixels.Length != m_Width * m_Height)
			{
				Color[] p = new Color[m_Width * m_Height];
				Color blank = Store(new Color(0f, 0f, 0f, 0f));
				for (int i = 0; i < p.Length; i++)
					p[i] = blank;
				_pixels = p;
				_pixelsOwner = this;
			}
			return _pixels;
		}

		/// <summary>The pixel array, made this texture's own before a write (a copy made by Instantiate
		/// starts out sharing its original's array).</summary>
		Color[] Own()
		{
			Color[] p = Pixels();
			if (!ReferenceEquals(_pixelsOwner, this))
			{
				p = (Color[])p.Clone();
				_pixels = p;
				_pixelsOwner = this;
			}
			return p;
		}

		void CheckBlock(int x, int y, int w, int h)
		{
			if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
				throw new ArgumentException("Texture2D: block (" + x + ", " + y + ", " + w + ", " + h + ") is outside " + m_Width + "x" + m_Height);
		}
	}

	/// <summary>A render target. Camera.Render clears it to the camera's background colour; it holds
	/// nothing else (no rendering).</summary>
	public class RenderTexture : Texture
	{
		Color[] _texels;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
			name = string.Empty;
		}

		/// <summary>The target ReadPixels copies from; null is the screen.</summary>
		public static RenderTexture active { get; set; }

		public override int width { get { return m_Width; } set { m_Width = value; _texels = null; } }
		public override int height { get { return m_Height; } set { m_Height = value; _texels = null; } }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }

		/// <summary>Frees the target's texels.</summary>
		public void Release()
		{
			_texels = null;
		}

		internal void Clear(Color c)
		{
			Color[] t = new Color[m_Width * m_Height];
			for (int i = 0; i < t.Length; i++)
				t[i] = c;
			_texels = t;
		}

		internal Color ReadTexel(int x, int y)
		{
			if (_texels == null || _texels.Length != m_Width * m_Height || x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return new Color(0f, 0f, 0f, 0f);
			return _texels[y * m_Width + x];
		}
	}
}
