// Stand-in for the Unity engine: the PNG and JPEG reading behind Texture2D.LoadImage and the JPEG writing behind EncodeToJPG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>PNG: size always, pixels for non-interlaced 8/16-bit images; written as 8-bit RGBA.
	/// JPEG: size only when read; written as baseline 4:4:4 with the standard tables.</summary>
	internal static class ImageCodec
	{
		static readonly byte[] s_pngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

		/// <summary>False when the data is neither a PNG nor a JPEG. pixels is null when only the size is known.</summary>
		public static bool ReadImage(byte[] data, out int width, out int height, out bool png, out Color[] pixels)
		{
			width = height = 0;
			pixels = null;
			png = false;
			if (data == null || data.Length < 4)
				return false;
			if (IsPng(data))
			{
				png = true;
				return ReadPng(data, out width, out height, out pixels);
			}
			// A JPEG yields only its width and height here, with pixels left null. Unity's
			// Texture2D.LoadImage decodes JPEG pixels as well.
			if (data[0] == 0xFF && data[1] == 0xD8)
				return ReadJpegSize(data, out width, out height);
			return false;
		}

		static bool IsPng(byte[] data)
		{
			if (data.Length < 8)
				return false;
			for (int i = 0; i < 8; i++)
				if (data[i] != s_pngSignature[i])
					return false;
			return true;
		}

		static int BE32(byte[] d, int o)
		{
			return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
		}

		// ---- PNG reading ----

		static bool ReadPng(byte[] data, out int width, out int height, out Color[] pixels)
		{
			width = height = 0;
			pixels = null;
			int bitDepth = 0, colorType = 0, interlace = 0;
			byte[] palette = null, paletteAlpha = null;
			MemoryStream idat = new MemoryStream();
			bool haveHeader = false;
			int pos = 8;
			while (pos + 8 <= data.Length)
			{
				int len = BE32(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				int body = pos + 8;
				if (len < 0 || body + len > data.Length)
					break;
				if (type == "IHDR" && len >= 13)
				{
					width = BE32(data, body);
					height = BE32(data, body + 4);
					bitDepth = data[body + 8];
					colorType = data[body + 9];
					interlace = data[body + 12];
					haveHeader = true;
				}
				else if (type == "PLTE")
				{
					palette = new byte[len];
					Array.Copy(data, body, palette, 0, len);
				}
				else if (type == "tRNS")
				{
					paletteAlpha = new byte[len];
					Array.Copy(data, body, paletteAlpha, 0, len);
				}
				else if (type == "IDAT")
					idat.Write(data, body, len);
				else if (type == "IEND")
					break;
				pos = body + len + 4;
			}
			if (!haveHeader || width <= 0 || height <= 0)
				return false;
			try
			{
				pixels = DecodePng(idat.ToArray(), width, height, bitDepth, colorType, interlace, palette, paletteAlpha);
			}
			catch (Exception)
			{
				pixels = null;
			}
			return true;
		}

		static Color[] DecodePng(byte[] compressed, int w, int h, int bitDepth, int colorType, int interlace, byte[] palette, byte[] paletteAlpha)
		{
			int channels;
			switch (colorType)
			{
				case 0: channels = 1; break;
				case 2: channels = 3; break;
				case 3: channels = 1; break;
				case 4: channels = 2; break;
				case 6: channels = 4; break;
				default: return null;
			}
			// Interlaced PNGs, and PNGs with bit depths below 8 (including palette images packed
			// at 1, 2 or 4 bits), give null pixels in this stub while the size is still reported.
			// Unity's Texture2D.LoadImage decodes these images.
			if (interlace != 0 || (bitDepth != 8 && bitDepth != 16) || (colorType == 3 && (bitDepth != 8 || palette == null)))
				return null;
			int bpp = channels * bitDepth / 8;
			int stride = w * bpp;
			byte[] raw = new byte[(stride + 1) * h];
			using (ZLibStream z = new ZLibStream(new MemoryStream(compressed), CompressionMode.Decompress))
			{
				int read = 0;
				while (read < raw.Length)
				{
					int n = z.Read(raw, read, raw.Length - read);
					if (n <= 0)
						return null;
					read += n;
				}
			}
			byte[] prev = new byte[stride];
			byte[] line = new byte[stride];
			Color[] pixels = new Color[w * h];
			for (int row = 0; row < h; row++)
			{
				int f = raw[row * (stride + 1)];
				Array.Copy(raw, row * (stride + 1) + 1, line, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? line[i - bpp] : 0;
					int b = prev[i];
					int c = i >= bpp ? prev[i - bpp] : 0;
					int x = line[i];
					switch (f)
					{
						case 1: x += a; break;
						case 2: x += b; break;
						case 3: x += (a + b) >> 1; break;
						case 4:
							{
								int p = a + b - c;
								int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
								x += (pa <= pb && pa <= pc) ? a : (pb <= pc ? b : c);
								break;
							}
					}
					line[i] = (byte)x;
				}
				// PNG rows run top-down; Unity's row 0 is the bottom one.
				int y = h - 1 - row;
				int step = bitDepth / 8;
				for (int px = 0; px < w; px++)
				{
					int o = px * bpp;
					byte v0 = line[o], v1 = channels > 1 ? line[o + step] : (byte)0;
					byte v2 = channels > 2 ? line[o + 2 * step] : (byte)0, v3 = channels > 3 ? line[o + 3 * step] : (byte)255;
					Color32 col;
					switch (colorType)
					{
						case 0: col = new Color32(v0, v0, v0, 255); break;
						case 2: col = new Color32(v0, v1, v2, 255); break;
						case 3:
							{
								int i3 = v0 * 3;
								byte alpha = paletteAlpha != null && v0 < paletteAlpha.Length ? paletteAlpha[v0] : (byte)255;
								col = i3 + 2 < palette.Length ? new Color32(palette[i3], palette[i3 + 1], palette[i3 + 2], alpha) : new Color32(0, 0, 0, alpha);
								break;
							}
						case 4: col = new Color32(v0, v0, v0, v1); break;
						default: col = new Color32(v0, v1, v2, v3); break;
					}
					pixels[y * w + px] = col;
				}
				byte[] t = prev;
				prev = line;
				line = t;
			}
			return pixels;
		}

		// ---- JPEG size ----

		static bool ReadJpegSize(byte[] d, out int width, out int height)
		{
			width = height = 0;
			int i = 2;
			while (i + 3 < d.Length)
			{
				if (d[i] != 0xFF)
				{
					i++;
					continue;
				}
				int m = d[i + 1];
				if (m == 0xFF)
				{
					i++;
					continue;
				}
				if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7))
				{
					i += 2;
					continue;
				}
				if (m == 0xD9 || m == 0xDA)
					return false;
				int len = (d[i + 2] << 8) | d[i + 3];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					if (i + 8 >= d.Length)
						return false;
					height = (d[i + 5] << 8) | d[i + 6];
					width = (d[i + 7] << 8) | d[i + 8];
					return width > 0 && height > 0;
				}
				i += 2 + len;
			}
			return false;
		}

		// ---- JPEG writing (baseline, the example tables of the JPEG standard, annex K) ----

		static readonly int[] s_zigzag = {
			0, 1, 8, 16, 9, 2, 3, 10, 17, 24, 32, 25, 18, 11, 4, 5,
			12, 19, 26, 33, 40, 48, 41, 34, 27, 20, 13, 6, 7, 14, 21, 28,
			35, 42, 49, 56, 57, 50, 43, 36, 29, 22, 15, 23, 30, 37, 44, 51,
			58, 59, 52, 45, 38, 31, 39, 46, 53, 60, 61, 54, 47, 55, 62, 63 };

		static readonly int[] s_lumQuant = {
			16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
			14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
			18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
			49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99 };

		static readonly int[] s_chromQuant = {
			17, 18, 24, 47, 99, 99, 99, 99, 18, 21, 26, 66, 99, 99, 99, 99,
			24, 26, 56, 99, 99, 99, 99, 99, 47, 66, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99,
			99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99, 99 };

		static readonly byte[] s_dcLumBits = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0 };
		static readonly byte[] s_dcChromBits = { 0, 3, 1, 1, 1, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0 };
		static readonly byte[] s_dcValues = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
		static readonly byte[] s_acLumBits = { 0, 2, 1, 3, 3, 2, 4, 3, 5, 5, 4, 4, 0, 0, 1, 0x7d };
		static readonly byte[] s_acLumValues = {
			0x01, 0x02, 0x03, 0x00, 0x04, 0x11, 0x05, 0x12, 0x21, 0x31, 0x41, 0x06, 0x13, 0x51, 0x61, 0x07,
			0x22, 0x71, 0x14, 0x32, 0x81, 0x91, 0xa1, 0x08, 0x23, 0x42, 0xb1, 0xc1, 0x15, 0x52, 0xd1, 0xf0,
			0x24, 0x33, 0x62, 0x72, 0x82, 0x09, 0x0a, 0x16, 0x17, 0x18, 0x19, 0x1a, 0x25, 0x26, 0x27, 0x28,
			0x29, 0x2a, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49,
			0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68, 0x69,
			0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89,
			0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5, 0xa6, 0xa7,
			0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3, 0xc4, 0xc5,
			0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda, 0xe1, 0xe2,
			0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf1, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
			0xf9, 0xfa };
		static readonly byte[] s_acChromBits = { 0, 2, 1, 2, 4, 4, 3, 4, 7, 5, 4, 4, 0, 1, 2, 0x77 };
		static readonly byte[] s_acChromValues = {
			0x00, 0x01, 0x02, 0x03, 0x11, 0x04, 0x05, 0x21, 0x31, 0x06, 0x12, 0x41, 0x51, 0x07, 0x61, 0x71,
			0x13, 0x22, 0x32, 0x81, 0x08, 0x14, 0x42, 0x91, 0xa1, 0xb1, 0xc1, 0x09, 0x23, 0x33, 0x52, 0xf0,
			0x15, 0x62, 0x72, 0xd1, 0x0a, 0x16, 0x24, 0x34, 0xe1, 0x25, 0xf1, 0x17, 0x18, 0x19, 0x1a, 0x26,
			0x27, 0x28, 0x29, 0x2a, 0x35, 0x36, 0x37, 0x38, 0x39, 0x3a, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48,
			0x49, 0x4a, 0x53, 0x54, 0x55, 0x56, 0x57, 0x58, 0x59, 0x5a, 0x63, 0x64, 0x65, 0x66, 0x67, 0x68,
			0x69, 0x6a, 0x73, 0x74, 0x75, 0x76, 0x77, 0x78, 0x79, 0x7a, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87,
			0x88, 0x89, 0x8a, 0x92, 0x93, 0x94, 0x95, 0x96, 0x97, 0x98, 0x99, 0x9a, 0xa2, 0xa3, 0xa4, 0xa5,
			0xa6, 0xa7, 0xa8, 0xa9, 0xaa, 0xb2, 0xb3, 0xb4, 0xb5, 0xb6, 0xb7, 0xb8, 0xb9, 0xba, 0xc2, 0xc3,
			0xc4, 0xc5, 0xc6, 0xc7, 0xc8, 0xc9, 0xca, 0xd2, 0xd3, 0xd4, 0xd5, 0xd6, 0xd7, 0xd8, 0xd9, 0xda,
			0xe2, 0xe3, 0xe4, 0xe5, 0xe6, 0xe7, 0xe8, 0xe9, 0xea, 0xf2, 0xf3, 0xf4, 0xf5, 0xf6, 0xf7, 0xf8,
			0xf9, 0xfa };

		sealed class Huffman
		{
			public readonly int[] code = new int[256];
			public readonly int[] size = new int[256];

			public Huffman(byte[] bits, byte[] values)
			{
				int c = 0, k = 0;
				for (int len = 1; len <= 16; len++)
				{
					for (int i = 0; i < bits[len - 1]; i++)
					{
						code[values[k]] = c;
						size[values[k]] = len;
						k++;
						c++;
					}
					c <<= 1;
				}
			}
		}

		sealed class BitWriter
		{
			readonly Stream _s;
			int _buffer;
			int _count;

			public BitWriter(Stream s)
			{
				_s = s;
			}

			public void Write(int value, int bits)
			{
				for (int i = bits - 1; i >= 0; i--)
				{
					_buffer = (_buffer << 1) | ((value >> i) & 1);
					if (++_count == 8)
					{
						_s.WriteByte((byte)_buffer);
						if (_buffer == 0xFF)
							_s.WriteByte(0);
						_buffer = 0;
						_count = 0;
					}
				}
			}

			public void Flush()
			{
				while (_count != 0)
					Write(1, 1);
			}
		}

		static double[,] s_dct;

		public static byte[] EncodeJpeg(Color[] pixels, int w, int h, int quality)
		{
			if (w <= 0 || h <= 0)
				return new byte[0];
			quality = Math.Max(1, Math.Min(100, quality));
			int scale = quality < 50 ? 5000 / quality : 200 - quality * 2;
			int[] lq = new int[64], cq = new int[64];
			for (int i = 0; i < 64; i++)
			{
				lq[i] = Math.Max(1, Math.Min(255, (s_lumQuant[i] * scale + 50) / 100));
				cq[i] = Math.Max(1, Math.Min(255, (s_chromQuant[i] * scale + 50) / 100));
			}
			if (s_dct == null)
			{
				double[,] t = new double[8, 8];
				for (int u = 0; u < 8; u++)
					for (int x = 0; x < 8; x++)
						t[u, x] = (u == 0 ? Math.Sqrt(0.5) : 1.0) * 0.5 * Math.Cos((2 * x + 1) * u * Math.PI / 16);
				s_dct = t;
			}

			MemoryStream s = new MemoryStream();
			s.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 }, 0, 20);
			s.Write(new byte[] { 0xFF, 0xDB, 0, 132 }, 0, 4);
			s.WriteByte(0);
			for (int i = 0; i < 64; i++)
				s.WriteByte((byte)lq[s_zigzag[i]]);
			s.WriteByte(1);
			for (int i = 0; i < 64; i++)
				s.WriteByte((byte)cq[s_zigzag[i]]);
			s.Write(new byte[] { 0xFF, 0xC0, 0, 17, 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 3, 1, 0x11, 0, 2, 0x11, 1, 3, 0x11, 1 }, 0, 19);
			int dhtLen = 2 + 4 * 17 + s_dcValues.Length * 2 + s_acLumValues.Length + s_acChromValues.Length;
			s.Write(new byte[] { 0xFF, 0xC4, (byte)(dhtLen >> 8), (byte)dhtLen }, 0, 4);
			WriteTable(s, 0x00, s_dcLumBits, s_dcValues);
			WriteTable(s, 0x10, s_acLumBits, s_acLumValues);
			WriteTable(s, 0x01, s_dcChromBits, s_dcValues);
			WriteTable(s, 0x11, s_acChromBits, s_acChromValues);
			s.Write(new byte[] { 0xFF, 0xDA, 0, 12, 3, 1, 0x00, 2, 0x11, 3, 0x11, 0, 63, 0 }, 0, 14);

			Huffman dcL = new Huffman(s_dcLumBits, s_dcValues), acL = new Huffman(s_acLumBits, s_acLumValues);
			Huffman dcC = new Huffman(s_dcChromBits, s_dcValues), acC = new Huffman(s_acChromBits, s_acChromValues);
			BitWriter bw = new BitWriter(s);
			double[] Y = new double[64], Cb = new double[64], Cr = new double[64];
			int prevY = 0, prevCb = 0, prevCr = 0;
			for (int by = 0; by < h; by += 8)
			{
				for (int bx = 0; bx < w; bx += 8)
				{
					for (int j = 0; j < 8; j++)
					{
						// JPEG rows run top-down; Unity's row 0 is the bottom one.
						int y = h - 1 - Math.Min(h - 1, by + j);
						for (int i = 0; i < 8; i++)
						{
							Color32 c = pixels[y * w + Math.Min(w - 1, bx + i)];
							int k = j * 8 + i;
							Y[k] = 0.299 * c.r + 0.587 * c.g + 0.114 * c.b - 128;
							Cb[k] = -0.168736 * c.r - 0.331264 * c.g + 0.5 * c.b;
							Cr[k] = 0.5 * c.r - 0.418688 * c.g - 0.081312 * c.b;
						}
					}
					prevY = EncodeBlock(bw, Y, lq, prevY, dcL, acL);
					prevCb = EncodeBlock(bw, Cb, cq, prevCb, dcC, acC);
					prevCr = EncodeBlock(bw, Cr, cq, prevCr, dcC, acC);
				}
			}
			bw.Flush();
			s.WriteByte(0xFF);
			s.WriteByte(0xD9);
			return s.ToArray();
		}

		static void WriteTable(Stream s, int classAndId, byte[] bits, byte[] values)
		{
			s.WriteByte((byte)classAndId);
			s.Write(bits, 0, 16);
			s.Write(values, 0, values.Length);
		}

		static int EncodeBlock(BitWriter bw, double[] block, int[] quant, int prevDc, Huffman dc, Huffman ac)
		{
			double[] tmp = new double[64];
			int[] q = new int[64];
			// Two passes of the 8-point DCT: rows, then columns.
			for (int j = 0; j < 8; j++)
				for (int u = 0; u < 8; u++)
				{
					double sum = 0;
					for (int x = 0; x < 8; x++)
						sum += s_dct[u, x] * block[j * 8 + x];
					tmp[j * 8 + u] = sum;
				}
			for (int u = 0; u < 8; u++)
				for (int v = 0; v < 8; v++)
				{
					double sum = 0;
					for (int y = 0; y < 8; y++)
						sum += s_dct[v, y] * tmp[y * 8 + u];
					int n = v * 8 + u;
					q[n] = (int)Math.Round(sum / quant[n]);
				}

			int diff = q[0] - prevDc;
			int cat = Category(diff);
			bw.Write(dc.code[cat], dc.size[cat]);
			if (cat > 0)
				bw.Write(diff < 0 ? diff + (1 << cat) - 1 : diff, cat);

			int run = 0;
			for (int k = 1; k < 64; k++)
			{
				int v = q[s_zigzag[k]];
				if (v == 0)
				{
					run++;
					continue;
				}
				while (run > 15)
				{
					bw.Write(ac.code[0xF0], ac.size[0xF0]);
					run -= 16;
				}
				int c = Category(v);
				int sym = (run << 4) | c;
				bw.Write(ac.code[sym], ac.size[sym]);
				bw.Write(v < 0 ? v + (1 << c) - 1 : v, c);
				run = 0;
			}
			if (run > 0)
				bw.Write(ac.code[0], ac.size[0]);
			return q[0];
		}

		static int Category(int v)
		{
			if (v < 0)
				v = -v;
			int n = 0;
			while (v > 0)
			{
				n++;
				v >>= 1;
			}
			return n;
		}
	}
}
