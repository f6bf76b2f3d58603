/*
 * Keeps an image as one packed int per pixel in a row-major array of width times height, with
 * Bounds placing its top-left corner at (x, y). GetPixel, SetPixel, the span methods,
 * AllocateAspect and ReadProcessedImageLine share one packing: color[2] in the top byte, then
 * color[1], then color[0], and color[3] in the low byte. SortConnection rewrites an array packed
 * alpha, red, green, blue from high to low byte into that packing.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;
using System;
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Render.NetStandard
{
	internal class ArgbIntRenderingSurface : PdfIntRenderingSurface
	{
		internal ArgbIntRenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
		}

		internal ArgbIntRenderingSurface()
		{
			DisconnectServer(0, 0, 0, 0);
		}

		internal ArgbIntRenderingSurface(int x, int y, int width, int height)
		{
			DisconnectServer(x, y, width, height);
		}

		internal ArgbIntRenderingSurface(int[] data, int x, int y, int width, int height)
		{
			Initialize(data, x, y, width, height);
		}

		/// <summary>
		/// Resizing this way drops the pixels, since Initialize gets no data and allocates a fresh
		/// zeroed array.
		/// </summary>
		internal override void DisconnectServer(int x, int y, int width, int height)
		{
			Initialize(null, x, y, width, height);
		}

		internal void Initialize(int[] data, int x, int y, int width, int height)
		{
			hasAlphaChannel = true;
			parentColor = width;
			nodePosition = height;
			bitmap = data;

			// A supplied array is kept by reference, not copied, and its length is not checked
			// against width times height.
			if (data == null)
			{
				bitmap = new int[width * height];
			}

			channelCount = 4;

			colorSpace = new PdfRgbColorSpace();
			type = PdfRenderingSurfaceType.BgraInt;
			Bounds = new BoundingBox(x, y, x + parentColor, y + nodePosition);
		}

		/// <summary>
		/// The returned surface shares this surface's pixel array, so writes through either show in
		/// both.
		/// </summary>
		internal override PdfRenderingSurface SearchOutline()
		{
			return new ArgbIntRenderingSurface(parentColor, nodePosition)
			{
				bitmap = bitmap,
				Bounds = Bounds
			};
		}

		internal override void SortConnection()
		{
			byte r;
			byte g;
			byte b;
			byte a;

			// When TestStream is true each pixel is flattened onto white and made opaque;
			// otherwise channels are only moved and alpha is kept.
			if (TestStream)
			{
				for (int i = 0; i < bitmap.Length; i++)
				{
					r = (byte)((bitmap[i] >> 16) & 0xff);
					g = (byte)((bitmap[i] >> 8) & 0xff);
					b = (byte)(bitmap[i] & 0xff);
					a = (byte)(bitmap[i] >> 24);

					if (a < 0xff)
					{
						// A fully transparent pixel becomes white; an opaque one keeps its color.
						if (a == 0)
						{
							r = g = b = 0xff;
						}
						else
						{
							// Blends over white with weights a and 256 - a, then shifts down by 8;
							// for a = 128 and r = 0, cinv is 32640 and r becomes 127.
							int cinv = (256 - a) * 0xff;
							r = (byte)(((a * r) + cinv) >> 8);
							g = (byte)(((a * g) + cinv) >> 8);
							b = (byte)(((a * b) + cinv) >> 8);
						}
					}

					// Packs b, g, r, alpha from high to low byte, which GetPixel returns as r, g,
					// b, a.
					bitmap[i] = (b << 24) + (g << 16) + (r << 8) + 0xff;
				}
			}
			else
			{
				for (int i = 0; i < bitmap.Length; i++)
				{
					a = (byte)((bitmap[i] >> 24) & 0xff);
					r = (byte)((bitmap[i] >> 16) & 0xff);
					g = (byte)((bitmap[i] >> 8) & 0xff);
					b = (byte)(bitmap[i] & 0xff);
					bitmap[i] = (b << 24) + (g << 16) + (r << 8) + a;
				}
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			ArgbIntRenderingSurface s = new ArgbIntRenderingSurface(x, y, width, height);
			// Result row j reads source row y - Bounds.Y1 + j from column x - Bounds.X1; with
			// Bounds at (10, 20), width 100, x = 15 and y = 22, row 0 starts at index 205. The
			// rectangle must lie inside this surface or Array.Copy throws.
			if (copyData)
			{
				for (int j = 0; j < height; j++)
				{
					Array.Copy(bitmap, ((y - Bounds.Y1 + j) * parentColor) + x - Bounds.X1, s.bitmap, j * width, width);
				}
			}
			return s;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(byte r, byte g, byte b, byte a)
		{
			int value = (a << 24) + (r << 16) + (g << 8) + b;

			for (int i = 0; i < bitmap.Length; i++)
			{
				bitmap[i] = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int pixel = bitmap[y * parentColor + x];

			color[colorOffset] = (byte)((pixel >> 8) & 0xff);
			color[colorOffset + 1] = (byte)((pixel >> 16) & 0xff);
			color[colorOffset + 2] = (byte)((pixel >> 24) & 0xff);
			color[colorOffset + 3] = (byte)(pixel & 0xff);

			return channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			int pixel = (color[colorOffset + 2] << 24) + (color[colorOffset + 1] << 16) + (color[colorOffset] << 8) + color[colorOffset + 3];
			bitmap[y * parentColor + x] = pixel;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			for (int i = 0; i < width; i++)
			{
				// Each pixel fills four bytes, so span needs 4 * width bytes from spanOffset.
				int pixel = GetPixel(x + i, y, span, spanOffset); spanOffset = spanOffset + 4;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			int k = 0;
			while (width-- > 0)
			{
				this.SetPixel(x + k, y, span, spanOffset + k * 4);
				k++;
			}
		}

		internal override void AllocateAspect(Stream stream)
		{
			// Pixels are written in chunks of at most 8192, filling the 32768-byte buffer exactly;
			// 20000 pixels go out as 8192, 8192 and 3616.
			int n = Math.Min(0x2000, bitmap.Length);
			int length = bitmap.Length;
			int offset = 0;
			int bytesCount = 0;
			byte[] data = new byte[0x8000];
			while (length > 0)
			{
				bytesCount = 0;
				for (int i = 0; i < n; i++)
				{
					data[4 * bytesCount] = (byte)((bitmap[offset] >> 8) & 0xff);
					data[4 * bytesCount + 1] = (byte)((bitmap[offset] >> 16) & 0xff);
					data[4 * bytesCount + 2] = (byte)((bitmap[offset] >> 24) & 0xff);
					data[4 * bytesCount + 3] = (byte)(bitmap[offset] & 0xff);
					offset++;
					bytesCount++;
				}

				stream.Write(data, 0, bytesCount * 4);
				length = length - n;
				n = Math.Min(0x2000, length);
			}
		}

		internal override bool ShowServer(int width, int height)
		{
			// True when width times height pixels fit in the current array; a zero-size surface
			// fits only zero-area sizes.
			return width * height <= bitmap.Length;
		}

		internal override void CopyCondition(object data)
		{
			bitmap = (int[])data;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
		{
			// Buffer.BlockCopy counts bytes, so row y starts at byte y * width * 4. On a
			// little-endian machine each int lands as color[3], color[0], color[1], color[2];
			// rotating each group left by one yields color[0..3].
			int ct = Bounds.Width * 4;
			Buffer.BlockCopy(Bitmap, y * ct, buffer, offset, ct);
			byte d;
			for (int i = offset; i < ct + offset; i = i + 4)
			{
				d = buffer[i];
				buffer[i] = buffer[i + 1];
				buffer[i + 1] = buffer[i + 2];
				buffer[i + 2] = buffer[i + 3];
				buffer[i + 3] = d;
			}
		}
	}
}
