using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using System;
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <summary>
	/// An 8-bit grayscale rendering surface.
	/// </summary>
	public class PdfGrayscaleByteRenderingSurface : PdfByteRenderingSurface
	{
		/// <summary>
		/// Initializes a new instance of the PdfGrayscaleByteRenderingSurface class.
		/// </summary>
		/// <param name="width">The surface width in pixels.</param>
		/// <param name="height">The surface height in pixels.</param>
		public PdfGrayscaleByteRenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
			// Set after the chained constructor has run.
			hasAlphaChannel = false;
		}

		/// <summary>
		/// Initializes a new empty instance of the PdfGrayscaleByteRenderingSurface class.
		/// </summary>
		public PdfGrayscaleByteRenderingSurface()
		{
			DisconnectServer(0, 0, 0, 0);
		}

		internal PdfGrayscaleByteRenderingSurface(int x, int y, int width, int height)
		{
			DisconnectServer(x, y, width, height);
		}

		internal override void DisconnectServer(int x, int y, int width, int height)
		{
			// One byte per pixel with no alpha stored; channelCount of 2 counts the opaque alpha
			// that GetPixel and GetSpan add.
			parentColor = width;
			nodePosition = height;
			bitmap = new byte[width * height];
			channelCount = 2;

			colorSpace = new PdfGrayColorSpace();
			type = PdfRenderingSurfaceType.Gray8;
			Bounds = new BoundingBox(x, y, x + parentColor, y + nodePosition);
		}

		internal override PdfRenderingSurface SearchOutline()
		{
			// The returned surface shares this bitmap array rather than copying it.
			return new PdfGrayscaleByteRenderingSurface(parentColor, nodePosition)
			{
				bitmap = bitmap,
				Bounds = Bounds
			};
		}

		/// <summary>
		/// Gets a PdfRenderingSurface object with the same pixel format as the current surface, but
		/// with different dimensions and with or without a copy of the current surface contents.
		/// </summary>
		/// <param name="x">Horizontal location of the result surface's upper-left corner.</param>
		/// <param name="y">Vertical origin of the result surface's upper-left corner.</param>
		/// <param name="width">Width of the result surface.</param>
		/// <param name="height">Height of the result surface.</param>
		/// <param name="copyData">True to copy the contents of this rendering surface.</param>
		/// <returns>The new compatible rendering surface.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// The result is a two-channel surface, gray plus alpha, not another grayscale surface.
			NChannelRenderingSurface s = new NChannelRenderingSurface(x, y, width, height, 2);
			if (copyData)
			{
				for (int j = 0; j < height; j++)
				{
					for (int i = 0; i < width; i++)
					{
						s.Bitmap[(j * width + i) * 2] = bitmap[(y - Bounds.Y1 + j) * parentColor + x - Bounds.X1 + i];
						// Alpha is filled as opaque because this surface stores none.
						s.Bitmap[(j * width + i) * 2 + 1] = 0xff;
					}
				}
			}
			return s;
		}

		/// <summary>
		/// Fills the rendering surface with a specified color.
		/// </summary>
		/// <param name="r">The red component value for the new color, from 0 through 255.</param>
		/// <param name="g">The green component value for the new color, from 0 through 255.</param>
		/// <param name="b">The blue component value for the new color, from 0 through 255.</param>
		/// <param name="a">The alpha component value for the new color, from 0 through 255.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(byte r, byte g, byte b, byte a)
		{
			// Plain average of the three components; alpha is ignored. For 255, 0, 0 the gray is
			// 85.
			byte gray = (byte)((r + g + b) / 3);

			for (int i = 0; i < bitmap.Length; i++)
			{
				bitmap[i] = gray;
			}
		}

		/// <summary>
		/// Gets the color components of the specified pixel from the rendering surface.
		/// </summary>
		/// <param name="x">The x-coordinate of the pixel to retrieve.</param>
		/// <param name="y">The y-coordinate of the pixel to retrieve.</param>
		/// <param name="color">An array of bytes in which to store the color components (R,G,B,A...) of the pixel.</param>
		/// <param name="colorOffset">The starting position within the color array.</param>
		/// <returns>The number of color components stored for the pixel.</returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			color[colorOffset] = bitmap[y * parentColor + x];
			color[colorOffset + 1] = 0xff;

			return channelCount;
		}

		/// <summary>
		/// Sets the color components of the specified pixel in the rendering surface.
		/// </summary>
		/// <param name="x">The x-coordinate of the pixel to set.</param>
		/// <param name="y">The y-coordinate of the pixel to set.</param>
		/// <param name="color">An array of bytes that contain the color components (R,G,B,A...) to set the pixel to.</param>
		/// <param name="colorOffset">The starting position within the color array.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// Only the first byte of the colour is used as the gray value; any further components
			// are ignored.
			bitmap[y * parentColor + x] = color[colorOffset];
		}

		/// <summary>
		/// Gets the color components of pixels of a horizontal line in the rendering surface.
		/// </summary>
		/// <param name="x">The x-coordinate of the first pixel on the line.</param>
		/// <param name="y">The y-coordinate of the the line.</param>
		/// <param name="width">The line width.</param>
		/// <param name="span">An array of bytes in which to store the color components (R,G,B,A...) of the pixels.</param>
		/// <param name="spanOffset">The starting position within the span array.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			for (int i = 0; i < width; i++)
			{
				span[spanOffset] = bitmap[y * parentColor + x + i];
				span[spanOffset + 1] = 0xff;
				spanOffset = spanOffset + 2;
			}
		}

		/// <summary>
		/// Sets the color components of pixels of a horizontal line in the rendering surface.
		/// </summary>
		/// <param name="x">The x-coordinate of the first pixel on the line.</param>
		/// <param name="y">The y-coordinate of the the line.</param>
		/// <param name="width">The line width.</param>
		/// <param name="span">An array of bytes that contain the color components (R,G,B,A...) of the pixels.</param>
		/// <param name="spanOffset">The starting position within the span array.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			for (int i = 0; i < width; i++)
			{
				bitmap[y * parentColor + x + i] = span[spanOffset];
				// The span is read as gray/alpha pairs, so alpha bytes are skipped.
				spanOffset = spanOffset + 2;
			}
		}

		internal override void AllocateAspect(Stream stream)
		{
			// Writes exactly width * height bytes, which may be fewer than the array length after
			// CopyCondition.
			stream.Write(bitmap, 0, parentColor * nodePosition);
		}

		internal override bool ShowServer(int width, int height)
		{
			return width * height <= bitmap.Length;
		}

		internal override void CopyCondition(object data)
		{
			bitmap = (byte[])data;
		}

		/// <summary>
		/// Returns this surface itself, not a copy, when the area matches Bounds; otherwise it
		/// returns a new copy of the area.
		/// </summary>
		internal PdfGrayscaleByteRenderingSurface ViewSymbol(BoundingBox area)
		{
			if (area.X1 == Bounds.X1)
			{
				if (area.Y1 == Bounds.Y1 && area.X2 == Bounds.X2 && area.Y2 == Bounds.Y2)
				{
					return this;
				}
			}

			PdfGrayscaleByteRenderingSurface rs = new PdfGrayscaleByteRenderingSurface(area.Width, area.Height);

			int height = area.Height;
			int width = area.Width;

			int offsetY = area.Y1 - Bounds.Y1;

			for (int i = 0; i < height; i++)
			{
				// Rows are addressed using Bounds.Width as the stride, so the area must lie within
				// Bounds.
				System.Buffer.BlockCopy(bitmap, (i + offsetY) * Bounds.Width + area.X1 - Bounds.X1, rs.bitmap, i * width, width);
			}

			return rs;
		}

		/// <summary>
		/// Multiplies this surface by the mask over area and returns a new surface the size of
		/// area; both must cover the whole area.
		/// </summary>
		internal PdfGrayscaleByteRenderingSurface FreeConfig(PdfGrayscaleByteRenderingSurface mask, BoundingBox area)
		{
			int height = area.Height;
			int width = area.Width;

			PdfGrayscaleByteRenderingSurface target = new PdfGrayscaleByteRenderingSurface(width, height);

			int offsetX = area.X1 - Bounds.X1;
			int offsetY = area.Y1 - Bounds.Y1;
			int parentColor1 = Bounds.Width;

			int offsetX1 = area.X1 - mask.Bounds.X1;
			int offsetY1 = area.Y1 - mask.Bounds.Y1;
			int parentColor2 = mask.Width;

			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < width; j++)
				{
					int index1Y = i + offsetY1;
					int index1X = j + offsetX1;

					int index2Y = i + offsetY;
					int index2X = j + offsetX;

					// A zero on either side gives zero, and 255 on one side passes the other value
					// through unchanged.
					if (bitmap[index2Y * parentColor1 + index2X] == 0 || mask.bitmap[index1Y * parentColor2 + index1X] == 0)
					{
						target.Bitmap[i * width + j] = 0;
					}
					else if (bitmap[index2Y * parentColor1 + index2X] == 0xff)
					{
						target.Bitmap[i * width + j] = mask.bitmap[index1Y * parentColor2 + index1X];
					}
					else if (mask.bitmap[index1Y * parentColor2 + index1X] == 0xff)
					{
						target.Bitmap[i * width + j] = bitmap[index2Y * parentColor1 + index2X];
					}
					else
					{
						// Approximates a * b / 255 using (255 + a * b) >> 8; for 128 and 128 this
						// gives (255 + 16384) >> 8 = 64.
						target.Bitmap[i * width + j] = (byte)((255 + (bitmap[index2Y * parentColor1 + index2X] * mask.bitmap[index1Y * parentColor2 + index1X])) >> 8);
					}
				}
			}

			return target;
		}

		/// <summary>
		/// Reads grayscale data from a rendering surface into a byte array, reads one scan line at a time.
		/// </summary>
		/// <param name="y">Vertical origin of the scan line to read from the rendering surface.</param>
		/// <param name="count">The number of grayscale values to read.</param>
		/// <param name="offset">The starting position within the byte array.</param>
		/// <param name="buffer">The byte array  to read data into.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
		{
			// Copies one full row; count is not used.
			int ct= Bounds.Width;
			Buffer.BlockCopy(Bitmap, y * ct, buffer, offset, ct);
		}
	}
}
