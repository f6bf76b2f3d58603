/*
 * Composites fills, ARGB color runs and whole surfaces into a strip bitmap with two bytes per
 * pixel, gray then alpha, whose rows are indexed from the strip's Bounds.Y1. SetColor must run
 * before RenderSpans, because it packs the fill into the len field that RenderSpans passes to the
 * compositor's BlendGrayAlpha for every span. BlendColors converts ARGB ints into the tempLine
 * scratch row before making one blend call. BlendSurface blends another gray-alpha strip into this
 * one row by row through an optional 8-bit mask strip.
 */
namespace Mivoza.Pdf.Render.NetStandard{
	using Mivoza.Pdf.Rendering.Buffers;
	using Mivoza.Pdf.Rendering.RenderingDevices;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	internal class GrayAlphaStripSpanRenderer : SpanRenderer
	{
		private const int MaxLineLength = 65536;

		private int len;
		/// <summary>
		/// Scratch row of gray/alpha pairs for BlendColors, sized for MaxLineLength pixels, so
		/// pixelCount must not exceed that.
		/// </summary>
		private byte[] tempLine;
		private GrayAlphaStripRenderingSurface provider;

		internal GrayAlphaStripSpanRenderer(GrayAlphaStripRenderingSurface provider)
		{
			this.provider = provider;
			this.tempLine = new byte[2 * MaxLineLength];
		}

		internal override void SetColor(int color)
		{
			this.fillColor = color;

			byte a = (byte)((color >> 24) & 0xFF);
			byte r = (byte)((color >> 16) & 0xFF);
			byte g = (byte)((color >> 8) & 0xFF);
			byte b = (byte)((color >> 0) & 0xFF);

			// convert color to luminosity (black = 0, white = 255) - see pdf reference for details
			byte l = (byte)((r + g + b) / 3);

			// Alpha goes in the high byte and gray in the low byte: for 0x80FF8040 the gray is
			// (255+128+64)/3 = 149, so len becomes 0x8095.
			this.len = (a << 8) | l;
		}

		internal override void RenderSpans(Scanline activity)
		{
			int y1 = activity.Y;

			int scanlineCount = activity.GetSpanCount();
			ScanlineSpan span;
			byte[][] baseBitmap = this.provider.Bitmap;
			for (int j = 1; j <= scanlineCount; ++j)
			{
				span = activity.spans[j];
				int x = span.x;
				// The pixel column becomes a byte offset at two bytes per pixel: x = 105 with
				// Bounds.X1 = 100 gives offset 10.
				this.compositor.BlendGrayAlpha(baseBitmap[y1 - this.provider.Bounds.Y1], (x - this.provider.Bounds.X1) * 2, span.length, this.len, activity.covers, span.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int pixelCount, int[] buffer, int aX, byte[] pixelCoverage, int pixelCoverageOffset)
		{
			for (int i = 0; i < pixelCount; ++i)
			{
				byte a = (byte)((buffer[aX + i] >> 24) & 0xFF);
				byte r = (byte)((buffer[aX + i] >> 16) & 0xFF);
				byte g = (byte)((buffer[aX + i] >> 8) & 0xFF);
				byte b = (byte)((buffer[aX + i] >> 0) & 0xFF);

				// convert color to luminosity (black = 0, white = 255) - see pdf reference for details
				byte l = (byte)((r + g + b) / 3);

				// Luminosity goes first and alpha second, matching the packed order given to
				// BlendGrayAlpha.
				this.tempLine[2 * i] = l;
				this.tempLine[2 * i + 1] = a;
			}

			byte[][] baseBitmap = this.provider.Bitmap;
			this.compositor.BlendGrayAlpha(baseBitmap[y - this.provider.Bounds.Y1], (x - this.provider.Bounds.X1) * 2, pixelCount, this.tempLine, 0, pixelCoverage, pixelCoverageOffset);
		}

		internal override void BlendSurface(PdfRenderingSurface surface, int sourceX, int sourceY, int pixelCount, int rowCount, int x, int y, IMaskRenderingSurface mask, int maskOffset)
		{
			byte[][] baseBitmap = (surface as GrayAlphaStripRenderingSurface).Bitmap;
			int maskDev = sourceX;
			int mEachPix = 0;
			byte[][] maskCoverage;

			if (mask == null)
			{
				maskDev = 0;
				mEachPix = 0;
				// With no mask, one row of surface.parentColor opaque bytes stands in for every
				// row. An mEachPix of 0 keeps selecting row 0, and a maskDev of 0 starts reading
				// at its first byte.
				maskCoverage = new byte[1][];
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

			byte[][] bitmap = this.provider.Bitmap;
			int bounds = surface.Bounds.Y1;
			for (int k = 0; k < rowCount; ++k)
			{
				this.compositor.BlendGrayAlpha(bitmap[k + y - this.provider.Bounds.Y1], (x - this.provider.Bounds.X1) * 2, pixelCount, baseBitmap[k + sourceY - bounds], sourceX * 2, maskCoverage[k * mEachPix], maskDev);
			}
		}
	}
}
