using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Render.NetStandard;

namespace Mivoza.Pdf.Rendering.RenderingSurfaces
{
	/// <summary>
	/// Represents an 8bits gray rendering surface.
	/// </summary>
	public class PdfGray8RenderingSurface : PdfByteRenderingSurface, IMaskRenderingSurface
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfGray8RenderingSurface"/> class.
		/// </summary>
		public PdfGray8RenderingSurface()
		{
			// Starts as an empty surface with zero width and height and a zero-length bitmap.
			DisconnectServer(0, 0, 0, 0);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfGray8RenderingSurface"/> class.
		/// </summary>
		/// <param name="width">The width in pixels.</param>
		/// <param name="height">The height in pixels.</param>
		public PdfGray8RenderingSurface(int width, int height)
			: this(0, 0, width, height)
		{
			this.hasAlphaChannel = false;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfGray8RenderingSurface"/> class.
		/// </summary>
		/// <param name="x">The x position.</param>
		/// <param name="y">The y position.</param>
		/// <param name="width">The width in pixels.</param>
		/// <param name="height">The height in pixels.</param>
		internal PdfGray8RenderingSurface(int x, int y, int width, int height)
		{
			DisconnectServer(x, y, width, height);
		}

		#endregion

		/// <summary>
		/// Disconnects the server.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		internal override void DisconnectServer(int x, int y, int width, int height)
		{
			// One byte per pixel, row-major; the row stride is this width, which every index below
			// relies on.
			this.parentColor = width;
			this.nodePosition = height;
			this.bitmap = new byte[width * height];
			this.channelCount = 1;
			this.colorSpace = new PdfGrayColorSpace();
			this.type = PdfRenderingSurfaceType.Gray8;
			// Bounds are absolute, so pixel (x, y) is stored at (y - Bounds.Y1) * width + (x -
			// Bounds.X1).
			this.Bounds = new BoundingBox(x, y, x + this.parentColor, y + this.nodePosition);
			this.categoryDisposed = new GraySpanRenderer(this);
		}

		/// <summary>
		/// This is an internal method.
		/// </summary>
		internal override void ChangePlugin()
		{
		}

		/// <summary>
		/// This is an internal method.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="width">The width.</param>
		/// <param name="height">The height.</param>
		/// <param name="copyData">if set to <c>true</c> [copy data].</param>
		/// <returns></returns>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override PdfRenderingSurface CreateCompatibleSurface(int x, int y, int width, int height, bool copyData)
		{
			// The copy is a gray-plus-alpha surface with two bytes per pixel, not another Gray8
			// surface.
			GrayAlphaRenderingSurface surface = new GrayAlphaRenderingSurface(x, y, width, height);

			if (copyData)
			{
				byte[] newBitmap = surface.Bitmap;

				for (int row = 0; row < height; row++)
				{
					for (int column = 0; column < width; column++)
					{
						// Reads gray from this surface and writes it to the even byte; the source
						// rectangle must lie inside Bounds.
						newBitmap[(row * width + column) * 2] = this.bitmap[((y - this.Bounds.Y1 + row) * this.parentColor + (x - this.Bounds.X1) + column)];
						// Copied pixels are fully opaque, since this surface has no alpha of its
						// own.
						newBitmap[((row * width + column) * 2) + 1] = 255;
					}
				}
			}

			return surface;
		}

		/// <summary>
		/// This is an internal method.
		/// </summary>
		/// <param name="r">The r.</param>
		/// <param name="g">The g.</param>
		/// <param name="b">The b.</param>
		/// <param name="a">The a.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Clear(byte r, byte g, byte b, byte a)
		{
			// Gray is the plain mean of the three channels, truncated, e.g. (255 + 0 + 0) / 3 =
			// 85; alpha is ignored.
			byte c = (byte)((r + g + b) / 3);

			for (int i = 0; i < this.bitmap.Length; i++)
			{
				this.bitmap[i] = c;
			}
		}

		/// <summary>
		/// Shows the server.
		/// </summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns></returns>
		internal override bool ShowServer(int x, int y)
		{
			// True when the bitmap holds at least x * y one-byte pixels.
			return this.bitmap.Length >= (x * y);
		}

		/// <summary>
		/// Searches the outline.
		/// </summary>
		/// <returns></returns>
		internal override PdfRenderingSurface SearchOutline()
		{
			// The new surface shares this bitmap array rather than copying it, so writes to either
			// show in both.
			return new PdfGray8RenderingSurface(this.parentColor, this.nodePosition) { bitmap = this.bitmap, Bounds = this.Bounds };
		}

		/// <summary>
		/// Allocates the aspect.
		/// </summary>
		/// <param name="outputStream">The output stream.</param>
		internal override void AllocateAspect(Stream outputStream)
		{
			// Writes width * height bytes, the whole single-channel bitmap.
			outputStream.Write(this.bitmap, 0, (this.parentColor * this.nodePosition));
		}

		#region IMaskRenderingSurface Members

		/// <summary>Useful only for mask rendering surfaces.</summary>
		public object MaskBitmap
		{
			get
			{
				// Returns the live byte array, so callers that change it change this mask.
				return this.bitmap;
			}
		}

		/// <summary>Useful only for mask rendering surfaces.</summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public BoundingBox MaskBounds
		{
			get
			{
				return this.Bounds;
			}
		}

		/// <summary>Extracts the specified extract bounds.</summary>
		/// <param name="extractBounds">The extract bounds.</param>
		/// <returns></returns>
		public IMaskRenderingSurface Extract(BoundingBox extractBounds)
		{
			// return the current surface if the bounds are the same
			if (extractBounds.X1 == this.Bounds.X1 && extractBounds.Y1 == this.Bounds.Y1 && extractBounds.X2 == this.Bounds.X2 && extractBounds.Y2 == this.Bounds.Y2)
			{
				// Equal bounds return this same instance, not a copy, so the caller shares its
				// pixels.
				return this;
			}

			PdfGray8RenderingSurface mask = new PdfGray8RenderingSurface(extractBounds.Width, extractBounds.Height);
			mask.Bounds = extractBounds;

			int extractHeight = extractBounds.Height;
			int extractWidth = extractBounds.Width;

			// Rows are skipped from this surface's top; extractBounds must lie inside Bounds or
			// BlockCopy throws.
			int skip = extractBounds.Y1 - this.Bounds.Y1;

			for (int i = 0; i < extractHeight; i++)
			{
				// Each row is copied as one block starting at the column offset extractBounds.X1 -
				// Bounds.X1.
				Buffer.BlockCopy(this.bitmap, (i + skip) * this.Bounds.Width + extractBounds.X1 - this.Bounds.X1, mask.bitmap, i * extractWidth, extractWidth);
			}

			return mask;
		}

		/// <summary>Expands the specified expand bounds.</summary>
		/// <param name="expandBounds">The expand bounds.</param>
		/// <returns></returns>
		public IMaskRenderingSurface Expand(BoundingBox expandBounds)
		{
			// return the current surface if the bounds are the same
			if (expandBounds.X1 == this.Bounds.X1 && expandBounds.Y1 == this.Bounds.Y1 && expandBounds.X2 == this.Bounds.X2 && expandBounds.Y2 == this.Bounds.Y2)
			{
				return this;
			}

			PdfGray8RenderingSurface mask = new PdfGray8RenderingSurface(expandBounds.Width, expandBounds.Height);
			mask.Bounds = expandBounds;

			// set all pixels to white
			for (int i = 0; i < mask.bitmap.Length; i++)
			{
				// Pixels outside the old area stay 255, which for a soft mask means fully visible.
				mask.bitmap[i] = 255;
			}

			int tx = this.Bounds.Width;
			int ty = this.Bounds.Height;
			int idx;

			for (int i = 0; i < ty; i++)
			{
				// Destination row start: this surface's offset inside the larger mask plus i rows,
				// using the new mask's stride.
				idx = (this.Bounds.Y1 - mask.Bounds.Y1) * mask.parentColor + (this.Bounds.X1 - mask.Bounds.X1) + (i * mask.parentColor);
				Buffer.BlockCopy(this.bitmap, i * tx, mask.Bitmap, idx, tx);
			}

			return mask;
		}

		/// <summary>Merges the specified top mask.</summary>
		/// <param name="topMask">The top mask.</param>
		/// <param name="mergeBounds">The merge bounds.</param>
		/// <returns></returns>
		public IMaskRenderingSurface Merge(IMaskRenderingSurface topMask, BoundingBox mergeBounds)
		{
			PdfGray8RenderingSurface mergedMask = new PdfGray8RenderingSurface(this.Bounds.Width, this.Bounds.Height);
			mergedMask.Bounds = this.Bounds;

			// Starts from a copy of the base so that pixels outside mergeBounds keep their base
			// values.
			Buffer.BlockCopy(this.bitmap, 0, mergedMask.bitmap, 0, mergedMask.bitmap.Length);

			return this.Merge(topMask, mergedMask, mergeBounds);
		}

		/// <summary>Merges the specified _top mask.</summary>
		/// <param name="_topMask">The _top mask.</param>
		/// <param name="_mergedMask">The _merged mask.</param>
		/// <param name="mergeBounds">The merge bounds.</param>
		/// <returns></returns>
		public IMaskRenderingSurface Merge(IMaskRenderingSurface _topMask, IMaskRenderingSurface _mergedMask, BoundingBox mergeBounds)
		{
			int height = mergeBounds.Height;
			int width = mergeBounds.Width;

			PdfGray8RenderingSurface topMask = (PdfGray8RenderingSurface)_topMask;
			PdfGray8RenderingSurface mergedMask = (PdfGray8RenderingSurface)_mergedMask;

			BoundingBox baseBounds = this.Bounds;
			BoundingBox topBounds = topMask.Bounds;

			// get the offsets for the base surface
			int base_xOffset = mergeBounds.X1 - baseBounds.X1;
			int base_yOffset = mergeBounds.Y1 - baseBounds.Y1;
			int base_tx = baseBounds.Width;

			// get the offsets for the top mask
			int top_xOffset = mergeBounds.X1 - topBounds.X1;
			int top_yOffset = mergeBounds.Y1 - topBounds.Y1;
			// mergeBounds must lie inside both the base and the top bounds; the offsets are not
			// clamped.
			int top_tx = topMask.Width;

			int x, y, top_index, base_index;

			// calculate the merged mask
			for (y = 0; y < height; y++)
			{
				for (x = 0; x < width; x++)
				{
					top_index = (y + top_yOffset) * top_tx + (x + top_xOffset);
					base_index = (y + base_yOffset) * base_tx + (x + base_xOffset);

					// A zero in either mask wins and a 255 passes the other value through; this
					// skips the multiply in the common cases.
					if (this.bitmap[base_index] == 0 || topMask.bitmap[top_index] == 0)
					{
						mergedMask.Bitmap[base_index] = 0;
					}
					else if (this.bitmap[base_index] == 255)
					{
						mergedMask.Bitmap[base_index] = topMask.bitmap[top_index];
					}
					else if (topMask.bitmap[top_index] == 255)
					{
						mergedMask.Bitmap[base_index] = this.bitmap[base_index];
					}
					else
					{
						// Approximates a * b / 255 with a shift, e.g. 128 * 128 gives (255 +
						// 16384) >> 8 = 64.
						mergedMask.Bitmap[base_index] = (byte)((255 + (this.bitmap[base_index] * topMask.bitmap[top_index])) >> 8);  // final value
					}
				}
			}

			return mergedMask;
		}

		/// <summary>Unions the specified _mask1.</summary>
		/// <param name="_mask1">The _mask1.</param>
		/// <param name="_mask2">The _mask2.</param>
		/// <returns></returns>
		public IMaskRenderingSurface Union(IMaskRenderingSurface _mask1, IMaskRenderingSurface _mask2)
		{
			PdfGray8RenderingSurface mask1 = (PdfGray8RenderingSurface)_mask1;
			PdfGray8RenderingSurface mask2 = (PdfGray8RenderingSurface)_mask2;

			BoundingBox unionBounds = BoundingBox.Union(mask1.Bounds, mask2.Bounds);

			// The result covers the union of both bounds; area covered by neither mask stays zero.
			PdfGray8RenderingSurface values = new PdfGray8RenderingSurface(unionBounds.X1, unionBounds.Y1, unionBounds.Width, unionBounds.Height);

			// copy mask2
			for (int i = 0; i < mask2.Bounds.Height; i++)
			{
				Buffer.BlockCopy(mask2.Bitmap, i * mask2.Bounds.Width, values.Bitmap, ((i + mask2.Bounds.Y1 - values.Bounds.Y1) * values.Bounds.Width) + (mask2.Bounds.X1 - values.Bounds.X1), mask2.Bounds.Width);
			}

			// When the masks don't overlap, mask1 is copied straight in with no blending needed.
			if (mask1.Bounds.X1 > mask2.Bounds.X2 || mask1.Bounds.X2 < mask2.Bounds.X1 || mask1.Bounds.Y1 > mask2.Bounds.Y2 || mask1.Bounds.Y2 < mask2.Bounds.Y1)
			{
				for (int i = 0; i < mask1.Bounds.Height; i++)
				{
					Buffer.BlockCopy(mask1.Bitmap, i * mask1.Bounds.Width, values.Bitmap, ((i + mask1.Bounds.Y1 - values.Bounds.Y1) * values.Bounds.Width) + (mask1.Bounds.X1 - values.Bounds.X1), mask1.Bounds.Width);
				}
			}
			else
			{
				// counter walks the result in its own stride and counter1 walks mask1, each moving
				// one row per pass.
				int counter = (mask1.Bounds.Y1 - values.Bounds.Y1) * values.Bounds.Width + (mask1.Bounds.X1 - values.Bounds.X1);
				int counter1 = 0;

				for (int i = 0; i < mask1.Bounds.Height; i++)
				{
					for (int j = 0; j < mask1.Bounds.Width; j++)
					{
						if (values.Bitmap[counter + j] == 255 || mask1.Bitmap[counter1 + j] == 255)
						{
							values.Bitmap[counter + j] = 255;
						}
						else
						{
							// Overlapping values are added and capped at 255, e.g. 200 + 100 gives
							// 255.
							int tmp = values.Bitmap[counter + j] + mask1.Bitmap[counter1 + j];

							if (tmp > 255)
							{
								tmp = 255;
							}

							values.Bitmap[counter + j] = (byte)tmp;
						}
					}

					counter += values.Bounds.Width;
					counter1 += mask1.Bounds.Width;
				}
			}

			return values;
		}

		/// <summary>Gets the index for pixel.</summary>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="xOrigin">The x origin.</param>
		/// <param name="yOrigin">The y origin.</param>
		/// <param name="width">The width.</param>
		/// <returns></returns>
		public int GetIndexForPixel(int x, int y, int xOrigin, int yOrigin, int width)
		{
			// Row-major offset relative to an origin, e.g. (12, 5) with origin (10, 3) and width 8
			// gives 2 * 8 + 2 = 18.
			return (((y - yOrigin) * width) + (x - xOrigin));
		}

		/// <summary>Gets the mask line.</summary>
		/// <param name="y">The y.</param>
		/// <param name="yOrigin">The y origin.</param>
		/// <returns></returns>
		public byte[] GetMaskLine(int y, int yOrigin)
		{
			// Returns the whole bitmap whatever the row; the caller indexes the line itself.
			return this.bitmap;
		}

		/// <summary>Adjusts the specified alpha.</summary>
		/// <param name="alpha">The alpha.</param>
		public void Adjust(byte alpha)
		{
			// An alpha of 255 leaves every value as it is, so the loop is skipped.
			if (alpha != 255)
			{
				for (int i = 0; i < this.bitmap.Length; i++)
				{
					// Scales each value by alpha / 255 with the same shift rounding as Merge, e.g.
					// 255 * 128 gives 128.
					this.bitmap[i] = (byte)((255 + (this.bitmap[i] * alpha)) >> 8);
				}
			}
		}

		/// <summary>
		/// Applies the transfer function.
		/// </summary>
		/// <param name="transferFunction">The transfer function.</param>
		public void ApplyTransferFunction(PdfFunction transferFunction)
		{
			// Caches results per input byte, so the function is evaluated at most 256 times.
			Dictionary<byte, byte> map = new Dictionary<byte, byte>();
			byte b;
			double[] n = new double[1];

			for (int c = 0; c < this.bitmap.Length; c++)
			{
				if (map.ContainsKey(this.bitmap[c]))
				{
					this.bitmap[c] = map[this.bitmap[c]];
				}
				else
				{
					// The original byte must be kept as the key before the pixel is overwritten.
					b = this.bitmap[c];
					n[0] = ((double)(this.bitmap[c] / 255.0));
					double[] newVal = transferFunction.Calculate(n);
					// Maps the 0..1 result back to 0..255 by rounding; a result outside 0..1 wraps
					// when cast.
					this.bitmap[c] = (byte)((newVal[0] * 255.0) + 0.5);
					map[b] = this.bitmap[c];
				}
			}
		}

		/// <summary>Gets the mask renderer.</summary>
		/// <returns></returns>
		public object GetMaskRenderer()
		{
			return new MaskSpanRenderer(this);
		}

		#endregion IMaskRenderingSurface Members

		/// <summary>
		/// This is an internal method.
		/// </summary>
		internal override int SelectAssembly()
		{
			// Byte count of the raw single-channel output.
			return this.Bounds.Height * this.Bounds.Width;
		}

		/// <summary>
		/// This is an internal method.
		/// </summary>
		internal override void SplitSelection(Stream outputStream, int[] filterMask, int[] filterAccumulator)
		{
			int width = this.Bounds.Width;
			int height = this.Bounds.Height;

			byte[] data = this.Bitmap;

			outputStream.Write(data, 0, width * height);
		}

		/// <summary>
		/// This is an internal method.
		/// </summary>
		internal override void UnregisterPartition(Stream outputStream, TiffCompression compression, int[] newPredictor, int[] newBitsPerComponent)
		{
			int width = this.Bounds.Width;
			int height = this.Bounds.Height;

			byte[] data = this.Bitmap;

			long flatePos;
			long flateLength;

			if (compression == TiffCompression.Deflate)
			{
				flatePos = outputStream.Position;

				// The stream is repositioned to just after the compressed data, e.g. a start of
				// 100 with 40 bytes written leaves it at 140.
				flateLength = Filter.FlateEncode(new MemoryStream(data), outputStream);
				outputStream.Position = flatePos + flateLength;
			}
			else
			{
				MemoryStream ms = new MemoryStream(data);
				new LzwFilter(new PdfCosDictionary()).Encode(ms, outputStream);
			}
		}

		/// <summary>
		/// Reads the processed image.
		/// </summary>
		/// <param name="y">The y index.</param>
		/// <param name="buffer">The buffer.</param>
		/// <param name="offset">The offset in buffer.</param>
		/// <param name="count">The count of bytes in buffer to read.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void ReadProcessedImageLine(int y, byte[] buffer, int offset, int count)
		{
			int width = this.Bounds.Width;
			// Copies exactly one row of width bytes; count is not used.
			Buffer.BlockCopy(this.Bitmap, y * width, buffer, offset, width);
		}
	}
}
