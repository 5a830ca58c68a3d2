// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture (pixels kept in memory, nothing drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		R16 = 9,
		DXT1 = 10,
		DXT5 = 12,
		RGBA4444 = 13,
		BGRA32 = 14,
		RHalf = 15,
		RGHalf = 16,
		RGBAHalf = 17,
		RFloat = 18,
		RGFloat = 19,
		RGBAFloat = 20,
		ETC_RGB4 = 34,
		ETC2_RGBA8 = 47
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
		Clamp = 1,
		Mirror = 2,
		MirrorOnce = 3
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Shadowmap = 3,
		RGB565 = 4,
		ARGB4444 = 5,
		ARGB1555 = 6,
		Default = 7,
		ARGBFloat = 11,
		RGFloat = 12,
		RGHalf = 13,
		RFloat = 14,
		RHalf = 15
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2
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
		public int anisoLevel { get; set; } = 1;
		public float mipMapBias { get; set; }
		public virtual int mipmapCount { get { return 1; } }
		public Vector2 texelSize { get { return new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f); } }

		public IntPtr GetNativeTexturePtr()
		{
			return IntPtr.Zero;
		}

		/// <summary>Wraps a texel coordinate into 0..size-1 by the wrap mode.</summary>
		internal static int Wrap(int i, int size, TextureWrapMode mode)
		{
			if (size <= 0)
				return 0;
			switch (mode)
			{
				case TextureWrapMode.Repeat:
					i %= size;
					return i < 0 ? i + size : i;
				case TextureWrapMode.Mirror:
					{
						int period = size * 2;
						i %= period;
						if (i < 0)
							i += period;
						return i < size ? i : period - 1 - i;
					}
				case TextureWrapMode.MirrorOnce:
					if (i < 0)
						i = -1 - i;
					return i >= size ? size - 1 : i;
				default:
					return i < 0 ? 0 : (i >= size ? size - 1 : i);
			}
		}
	}

	/// <summary>A 2D texture whose pixels are kept (row 0 at the bottom, as in Unity).</summary>
	public sealed class Texture2D : Texture
	{
		static Texture2D s_white;
		static Texture2D s_black;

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

		public TextureFormat format { get { return _format; } }
		public bool isReadable { get { return _readable; } }
		public override int mipmapCount
		{
			get
			{
				if (!_mipChain)
					return 1;
				int n = 1;
				for (int s = Math.Max(m_Width, m_Height); s > 1; s >>= 1)
					n++;
				return n;
			}
		}

		/// <summary>A white 4x4 texture.</summary>
		public static Texture2D whiteTexture
		{
			get
			{
				if (s_white == null)
					s_white = Filled("UnityWhite", new Color(1f, 1f, 1f, 1f));
				return s_white;
			}
		}

		/// <summary>A black 4x4 texture (alpha 0, as in Unity).</summary>
		public static Texture2D blackTexture
		{
			get
			{
				if (s_black == null)
					s_black = Filled("UnityBlack", new Color(0f, 0f, 0f, 0f));
				return s_black;
			}
		}

		static Texture2D Filled(string name, Color c)
		{
			Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			t.name = name;
			Color[] p = new Color[16];
			for (int i = 0; i < p.Length; i++)
				p[i] = c;
			t.SetPixels(p);
			t.Apply();
			return t;
		}

		// ---- pixels ----

		public Color GetPixel(int x, int y)
		{
			if (m_Width == 0 || m_Height == 0)
				return new Color(0f, 0f, 0f, 0f);
			Color[] p = Pixels();
			return p[Wrap(y, m_Height, wrapMode) * m_Width + Wrap(x, m_Width, wrapMode)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			Own()[y * m_Width + x] = Store(color);
		}

		/// <summary>Colour at normalised (u, v), mixed from the four nearest texels.</summary>
		public Color GetPixelBilinear(float u, float v)
		{
			if (m_Width == 0 || m_Height == 0)
				return new Color(0f, 0f, 0f, 0f);
			float fx = u * m_Width - 0.5f;
			float fy = v * m_Height - 0.5f;
			int x0 = (int)Math.Floor(fx);
			int y0 = (int)Math.Floor(fy);
			float tx = fx - x0;
			float ty = fy - y0;
			Color a = GetPixel(x0, y0);
			Color b = GetPixel(x0 + 1, y0);
			Color c = GetPixel(x0, y0 + 1);
			Color d = GetPixel(x0 + 1, y0 + 1);
			return Mix(Mix(a, b, tx), Mix(c, d, tx), ty);
		}

		public Color[] GetPixels()
		{
			return (Color[])Pixels().Clone();
		}

		public Color[] GetPixels(int miplevel)
		{
			if (miplevel == 0)
				return GetPixels();
			int w = Math.Max(1, m_Width >> miplevel);
			int h = Math.Max(1, m_Height >> miplevel);
			// Each texel of a lower level samples the level 0 texel it covers.
			Color[] p = Pixels();
			Color[] r = new Color[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					r[y * w + x] = p[Math.Min(m_Height - 1, y << miplevel) * m_Width + Math.Min(m_Width - 1, x << miplevel)];
			return r;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			Color[] p = Pixels();
			Color[] r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				Array.Copy(p, (y + j) * m_Width + x, r, j * blockWidth, blockWidth);
			return r;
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

		public Color32[] GetPixels32(int miplevel)
		{
			Color[] p = GetPixels(miplevel);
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

		public void Compress(bool highQuality)
		{
			_format = HasAlpha(_format) ? TextureFormat.DXT5 : TextureFormat.DXT1;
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

		public byte[] EncodeToPNG()
		{
			return ImageCodec.EncodePng(Pixels(), m_Width, m_Height);
		}

		public byte[] EncodeToJPG()
		{
			return EncodeToJPG(75);
		}

		public byte[] EncodeToJPG(int quality)
		{
			return ImageCodec.EncodeJpeg(Pixels(), m_Width, m_Height, quality);
		}

		/// <summary>Level-0 texels as stored by the format (8-bit formats only).</summary>
		public void LoadRawTextureData(byte[] data)
		{
			int bpp = BytesPerPixel(_format);
			if (bpp == 0)
				throw new NotSupportedException("LoadRawTextureData: format " + _format + " is not kept as raw bytes here");
			int n = m_Width * m_Height;
			if (data == null || data.Length < n * bpp)
				throw new ArgumentException("LoadRawTextureData: not enough data (" + (data == null ? 0 : data.Length) + " bytes for " + n * bpp + ")");
			Color[] p = Own();
			for (int i = 0; i < n; i++)
			{
				int o = i * bpp;
				Color32 c;
				switch (_format)
				{
					case TextureFormat.Alpha8: c = new Color32(255, 255, 255, data[o]); break;
					case TextureFormat.RGB24: c = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
					case TextureFormat.ARGB32: c = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
					case TextureFormat.BGRA32: c = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]); break;
					default: c = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
				}
				p[i] = c;
			}
		}

		public byte[] GetRawTextureData()
		{
			int bpp = BytesPerPixel(_format);
			if (bpp == 0)
				throw new NotSupportedException("GetRawTextureData: format " + _format + " is not kept as raw bytes here");
			Color[] p = Pixels();
			byte[] data = new byte[p.Length * bpp];
			for (int i = 0; i < p.Length; i++)
			{
				Color32 c = p[i];
				int o = i * bpp;
				switch (_format)
				{
					case TextureFormat.Alpha8: data[o] = c.a; break;
					case TextureFormat.RGB24: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; break;
					case TextureFormat.ARGB32: data[o] = c.a; data[o + 1] = c.r; data[o + 2] = c.g; data[o + 3] = c.b; break;
					case TextureFormat.BGRA32: data[o] = c.b; data[o + 1] = c.g; data[o + 2] = c.r; data[o + 3] = c.a; break;
					default: data[o] = c.r; data[o + 1] = c.g; data[o + 2] = c.b; data[o + 3] = c.a; break;
				}
			}
			return data;
		}

		// ---- storage ----

		static int BytesPerPixel(TextureFormat f)
		{
			switch (f)
			{
				case TextureFormat.Alpha8: return 1;
				case TextureFormat.RGB24: return 3;
				case TextureFormat.RGBA32:
				case TextureFormat.ARGB32:
				case TextureFormat.BGRA32: return 4;
				default: return 0;
			}
		}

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

		static Color Mix(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}

	/// <summary>A render target. Camera.Render clears it to the camera's background colour; it holds
	/// nothing else (no rendering).</summary>
	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_pool = new List<RenderTexture>();

		Color[] _texels;
		bool _created;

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
		public int antiAliasing { get; set; } = 1;
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;

		public bool Create()
		{
			_created = true;
			return true;
		}

		public void Release()
		{
			_created = false;
			_texels = null;
		}

		public bool IsCreated()
		{
			return _created;
		}

		public void DiscardContents()
		{
			_texels = null;
		}

		public static RenderTexture GetTemporary(int width, int height)
		{
			return GetTemporary(width, height, 0, RenderTextureFormat.Default);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);
		}

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			lock (s_pool)
			{
				for (int i = 0; i < s_pool.Count; i++)
				{
					RenderTexture rt = s_pool[i];
					if (rt != null && rt.m_Width == width && rt.m_Height == height && rt.depth == depthBuffer && rt.format == format)
					{
						s_pool.RemoveAt(i);
						return rt;
					}
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp == null)
				return;
			lock (s_pool)
				s_pool.Add(temp);
		}

		internal void Clear(Color c)
		{
			Color[] t = new Color[m_Width * m_Height];
			for (int i = 0; i < t.Length; i++)
				t[i] = c;
			_texels = t;
			_created = true;
		}

		internal Color ReadTexel(int x, int y)
		{
			if (_texels == null || _texels.Length != m_Width * m_Height || x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return new Color(0f, 0f, 0f, 0f);
			return _texels[y * m_Width + x];
		}
	}
}
