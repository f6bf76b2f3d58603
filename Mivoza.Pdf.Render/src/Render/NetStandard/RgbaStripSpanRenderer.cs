/*
 * Composites into a byte strip with four bytes per pixel and rows indexed from Bounds.Y1, all
 * through the compositor's BlendRgba. RenderSpans blends the inherited fillColor under each span's
 * coverage. BlendColors unpacks ARGB ints into the shared rgbaLine scratch before making one blend
 * call. BlendSurface blends rows of another four-byte strip under an optional gray mask strip.
 */
namespace Mivoza.Pdf.Render.NetStandard{
	using Mivoza.Pdf.Rendering.Buffers;
	using Mivoza.Pdf.Rendering.RenderingDevices;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	internal class RgbaStripSpanRenderer : SpanRenderer
	{
		private const int MaxLineLength = 65536;

		/// <summary>
		/// Holds at most MaxLineLength pixels, so each BlendColors call must keep pixelCount within
		/// that.
		/// </summary>
		private byte[] rgbaLine;
		private PdfStripRenderingSurface<byte> provider;

		internal RgbaStripSpanRenderer(PdfStripRenderingSurface<byte> provider)
		{
			this.provider = provider;
			this.rgbaLine = new byte[4 * MaxLineLength];
		}

		internal override void RenderSpans(Scanline activity)
		{
			int y1 = activity.Y;

			int scanlineCount = activity.GetSpanCount();
			// Spans are read from index 1 up to and including the count that GetSpanCount
			// returns.
			for (int j = 1; j <= scanlineCount; ++j)
			{
				ScanlineSpan span = activity.spans[j];
				int x = span.x;
				// The destination byte offset is the pixel column times 4: x = 103 with Bounds.X1
				// = 100 gives 12.
				this.compositor.BlendRgba(this.provider.Bitmap[y1 - this.provider.Bounds.Y1], (x - this.provider.Bounds.X1) * 4, span.length, this.fillColor, activity.covers, span.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int pixelCount, int[] buffer, int aX, byte[] pixelCoverage, int pixelCoverageOffset)
		{
			for (int i = 0; i < pixelCount; ++i)
			{
				// Alpha goes last at 4*i+3, while red, green and blue take 4*i through 4*i+2.
				this.rgbaLine[4 * i + 3] = (byte)((buffer[aX + i] >> 24) & 0xFF);
				this.rgbaLine[4 * i + 0] = (byte)((buffer[aX + i] >> 16) & 0xFF);
				this.rgbaLine[4 * i + 1] = (byte)((buffer[aX + i] >> 8) & 0xFF);
				this.rgbaLine[4 * i + 2] = (byte)((buffer[aX + i] >> 0) & 0xFF);
			}

			this.compositor.BlendRgba(this.provider.Bitmap[y - this.provider.Bounds.Y1], (x - this.provider.Bounds.X1) * 4, pixelCount, this.rgbaLine, 0, pixelCoverage, pixelCoverageOffset);
		}

		internal override void BlendSurface(PdfRenderingSurface surface, int sourceX, int sourceY, int pixelCount, int rowCount, int x, int y, IMaskRenderingSurface mask, int maskOffset)
		{
			byte[][] baseBitmap = (surface as PdfStripRenderingSurface<byte>).Bitmap;
			int maskDev = sourceX;
			int mEachPix = 0;
			byte[][] maskCoverage;

			if (mask == null)
			{
				maskDev = 0;
				mEachPix = 0;
				maskCoverage = new byte[1][];
				// A null mask becomes one all-255 row that is reused for each k, since mEachPix is
				// 0.
				maskCoverage[0] = new byte[surface.parentColor];

				for (int i = 0; i < surface.parentColor; ++i)
				{
					maskCoverage[0][i] = 255;
				}
			}
			else
			{
				mEachPix = 1;
				maskCoverage = (mask as PdfGray8StripRenderingSurface).Bitmap;
			}

			for (int k = 0; k < rowCount; ++k)
			{
				this.compositor.BlendRgba(this.provider.Bitmap[k + y - this.provider.Bounds.Y1], (x - this.provider.Bounds.X1) * 4, pixelCount, baseBitmap[k + sourceY - surface.Bounds.Y1], sourceX * 4, maskCoverage[k * mEachPix], maskDev);
			}
		}
	}
}
