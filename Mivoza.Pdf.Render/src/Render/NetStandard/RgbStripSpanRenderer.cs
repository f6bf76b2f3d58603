/*
 * Composites into a byte strip with three bytes per pixel through the compositor's BlendRgb, with
 * rows taken relative to Bounds.Y1. RenderSpans applies the inherited fillColor to each span's
 * coverage. BlendColors first unpacks ARGB ints into a scratch line with four bytes per pixel.
 * BlendSurface blends rows of a four-byte-per-pixel source strip under an optional gray mask, so
 * destination offsets are scaled by 3 while source offsets are scaled by 4.
 */
namespace Mivoza.Pdf.Render.NetStandard{
	using Mivoza.Pdf.Rendering.Buffers;
	using Mivoza.Pdf.Rendering.RenderingDevices;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	internal class RgbStripSpanRenderer : SpanRenderer
	{
		private const int MaxLineLength = 65536;

		private byte[] line;
		private PdfStripRenderingSurface<byte> renderCompletion;

		internal RgbStripSpanRenderer(PdfStripRenderingSurface<byte> renderCompletion)
		{
			this.renderCompletion = renderCompletion;
			// The scratch line keeps four bytes per pixel even though the destination uses three,
			// so packed pixels start at offset 0.
			this.line = new byte[4 * MaxLineLength];
		}

		internal override void RenderSpans(Scanline activity)
		{
			int y1 = activity.Y;

			int scanlineCount = activity.GetSpanCount();
			for (int j = 1; j <= scanlineCount; ++j)
			{
				ScanlineSpan span = activity.spans[j];
				int x = span.x;
				// At three bytes per pixel, x = 110 with Bounds.X1 = 100 starts at byte 30.
				this.compositor.BlendRgb(this.renderCompletion.Bitmap[y1 - this.renderCompletion.Bounds.Y1], (x - this.renderCompletion.Bounds.X1) * 3, span.length, this.fillColor, activity.covers, span.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int pixelCount, int[] buffer, int aX, byte[] pixelCoverage, int pixelCoverageOffset)
		{
			for (int i = 0; i < pixelCount; ++i)
			{
				// Bytes are stored as R, G, B, A, so 0x80FF8040 becomes FF, 80, 40, 80.
				this.line[4 * i + 3] = (byte)((buffer[aX + i] >> 24) & 0xFF);
				this.line[4 * i + 0] = (byte)((buffer[aX + i] >> 16) & 0xFF);
				this.line[4 * i + 1] = (byte)((buffer[aX + i] >> 8) & 0xFF);
				this.line[4 * i + 2] = (byte)((buffer[aX + i] >> 0) & 0xFF);
			}

			this.compositor.BlendRgb(this.renderCompletion.Bitmap[y - this.renderCompletion.Bounds.Y1], (x - this.renderCompletion.Bounds.X1) * 3, pixelCount, this.line, 0, pixelCoverage, pixelCoverageOffset);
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
				// With no mask, one row of 255s is shared by every row, since mEachPix and maskDev
				// are both 0.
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
				// The source offset uses four bytes per pixel, unlike the destination offset.
				this.compositor.BlendRgb(this.renderCompletion.Bitmap[k + y - this.renderCompletion.Bounds.Y1], (x - this.renderCompletion.Bounds.X1) * 3, pixelCount, baseBitmap[k + sourceY - surface.Bounds.Y1], sourceX * 4, maskCoverage[k * mEachPix], maskDev);
			}
		}
	}
}
