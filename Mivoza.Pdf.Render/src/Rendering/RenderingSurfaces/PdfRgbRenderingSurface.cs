/*
 * Stores an RGB image with no alpha as one flat byte array of 3 bytes per pixel, with rows packed
 * back to back at parentColor pixels each. DisconnectServer sets the size and allocates the
 * buffer, bounds, colour space and span renderer. Every constructor calls it, so storage exists
 * before any other method runs. The pixel and span accessors convert between this 3-byte layout
 * and 4-byte RGBA buffers, adding alpha 255 on read and dropping the fourth byte on write. The
 * remaining methods write the buffer to streams raw, row by row, or compressed.
 */
using System;
using System.IO;

using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Parsing;
using System.ComponentModel;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <include file="Documentation.xml" path="//Class [@name='PdfRgbRenderingSurface']/Doc/*" />
	public class PdfRgbRenderingSurface : PdfByteRenderingSurface
	{
		#region Constructors

		/// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRgbRenderingSurface']/Doc/*" />
		public PdfRgbRenderingSurface(int width, int height) : this(0, 0, width, height)
		{
			// Runs after the chained constructor has already allocated storage.
			this.hasAlphaChannel = false;
		}

		/// <include file="Documentation.xml" path="//Constructor [@name='Constructor' and @declaring='Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRgbRenderingSurface']/Doc/*" />
		public PdfRgbRenderingSurface()
		{
			this.DisconnectServer(0, 0, 0, 0);
		}

		internal PdfRgbRenderingSurface(int x, int y, int width, int height)
		{
			this.DisconnectServer(x, y, width, height);
		}

		#endregion

		#region Internal Methods

		internal override void DisconnectServer(int x, int y, int width, int height)
		{
			// parentColor holds the width and nodePosition the height in pixels; the accessors use
			// parentColor as the row stride in pixels.
			this.parentColor = width;
			this.nodePosition = height;
			// Any previous buffer is replaced; for example, 4 x 2 pixels gives 24 bytes.
			this.bitmap = new byte[width * height * 3];
			this.channelCount = 3;
			this.colorSpace = new PdfRgbColorSpace();
			this.type = PdfRenderingSurfaceType.RgbByte;
			// Bounds runs from (x, y) to (x + width, y + height), so a 4 x 2 surface at (10, 5)
			// spans 10 to 14 across and 5 to 7 down.
			this.Bounds = new BoundingBox(x, y, x + this.parentColor, y + this.nodePosition);
			this.categoryDisposed = new RgbSpanRenderer(this);
		}

		internal override PdfRenderingSurface SearchOutline()
		{
			// The copy first gets its own buffer from the constructor, then bitmap is replaced by
			// this surface's array, so both surfaces share one pixel buffer.
			return new PdfRgbRenderingSurface(this.parentColor, this.nodePosition) { bitmap = this.bitmap, Bounds = this.Bounds };
		}

		internal override int SelectAssembly()
		{
			// Byte size from Bounds at 3 bytes per pixel: 4 x 2 gives 24.
			return (this.Bounds.Height * this.Bounds.Width * 3);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// The result is a 4-byte-per-pixel RGBA surface rather than another RGB one, and
			// copied pixels get alpha 255.
			var surface = new PdfRgbaByteRenderingSurface(x, y, width, height);
			if (copyData)
			{
				var pdd = 0;
				var theSrc = 0;
				for(var index = 0; index < height; index++)
				{
					for (var vi= 0; vi < width; vi++)
					{
						// x and y are used directly as indexes into this bitmap, with no
						// adjustment for Bounds.X1 or Bounds.Y1. For example, with parentColor 10,
						// pixel (2,1) starts at 3 * (1 * 10 + 2) = 36.
						theSrc = 3*((index + y) * parentColor + (vi + x));
						// The destination is packed 4 bytes per pixel with stride width, so pixel
						// (2,1) of a 3-wide copy starts at 4 * (1 * 3 + 2) = 20.
						pdd = 4*(index*width + vi);
						surface.Bitmap[pdd] = this.bitmap[theSrc];
						surface.Bitmap[pdd + 1] = this.bitmap[theSrc + 1];
						surface.Bitmap[pdd + 2] = this.bitmap[theSrc + 2];
						surface.Bitmap[pdd + 3] = 255;
					}
				}
			}
			return surface;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(byte r, byte g, byte b, byte a)
		{

			// a is ignored because no alpha byte is stored.
			for (int i = 0; i < this.bitmap.Length; i += 3)
			{
				this.bitmap[i] = r;
				this.bitmap[i + 1] = g;
				this.bitmap[i + 2] = b;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override int GetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// color needs 4 bytes from colorOffset: 3 are copied, the fourth is set to 255, and
			// channelCount (3) is returned.
			int bitmapOffset = 3 * (y * parentColor + x);
			Array.Copy(this.bitmap, bitmapOffset, color, colorOffset, 3);
			color[colorOffset + 3] = 255;
			return this.channelCount;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetPixel(int x, int y, byte[] color, int colorOffset)
		{
			// Only the first 3 bytes of color are stored, and x and y are not shifted by Bounds.
			int bitmapOffset = 3 * (y * parentColor + x);
			Array.Copy(color, colorOffset, this.bitmap, bitmapOffset, 3);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void GetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			// Expands width pixels to 4 bytes each with alpha 255, so span needs width * 4 bytes
			// from spanOffset.
			int bitmapOffset = 3 * (y * parentColor + x);
			for (int i = 0; i < width; i++)
			{
				Array.Copy(this.bitmap, bitmapOffset, span, spanOffset, 3);
				span[spanOffset + 3] = 255;
				bitmapOffset += 3;
				spanOffset += 4;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void SetSpan(int x, int y, int width, byte[] span, int spanOffset)
		{
			// Same offset as 3 * (y * parentColor + x); the fourth byte of each span pixel is
			// skipped.
			int bitmapOffset = parentColor * 3 * y + x * 3;

			for (int i = 0; i < width; i++)
			{
				Array.Copy(span, spanOffset, this.bitmap, bitmapOffset, 3);
				spanOffset += 4;
				bitmapOffset += 3;
			}
		}

		internal override void AllocateAspect(Stream stream)
		{
			// Writes the whole buffer, parentColor * nodePosition * 3 bytes.
			stream.Write(this.bitmap, 0, this.parentColor * this.nodePosition * 3);
		}

		internal override bool ShowServer(int width, int height)
		{
			// True when the buffer holds width * height pixels; 10 x 10 needs 300 bytes.
			return (width * height * 3 <= this.bitmap.Length);
		}

		internal override void CopyCondition(object data)
		{
			// data must be a byte[] or the cast throws, and its size is not checked against
			// parentColor and nodePosition.
			this.bitmap = (byte[])data;
		}

		internal override void SplitSelection(Stream stream, int[] offsets, int[] lengths)
		{
			// Writes Bounds.Height rows of Bounds.Width * 3 bytes each, in stored order.
			int lineLength = Bounds.Width * 3;

			byte[] bitmap = Bitmap;

			for (int i = 0; i < Bounds.Height; i++)
			{
				stream.Write(bitmap, i * lineLength, lineLength);
			}
		}

		internal override void UnregisterPartition(Stream stream, TiffCompression compressionMethod, int[] offsets, int[] lengths)
		{
			byte[] bitmap = Bitmap;

			// Deflate compresses the whole buffer through FlateEncode, then sets the position to
			// the start plus the length it returns. Every other compression value takes the LZW
			// branch.
			if (compressionMethod == TiffCompression.Deflate)
			{
				long offset = stream.Position;
				long length = Mivoza.Pdf.Core.Filters.Filter.FlateEncode(new MemoryStream(bitmap), stream);
				stream.Position = offset + length;
			}
			else
			{
				MemoryStream rawDataStream = new MemoryStream(bitmap);
				LzwFilter lzwFilter = new LzwFilter(new PdfCosDictionary());
				lzwFilter.Encode(rawDataStream, stream);
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
		{
			byte[] bitmap = Bitmap;
			int scanLength = Bounds.Width * 3;

			// Rows are already in RGB order, so row y is copied without reordering.
			Buffer.BlockCopy(bitmap, y * scanLength, buffer, offset, scanLength);
		}
		#endregion
	}
}
