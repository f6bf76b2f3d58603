/*
 * Composites fills, ARGB color runs and gray-alpha surfaces into an 8-bit gray strip bitmap with
 * one byte per pixel, through the compositor's BlendGray. SetColor packs the fill's alpha and
 * averaged gray into len, which RenderSpans uses for every span, so SetColor must be called first.
 * BlendColors and BlendSurface both give BlendGray two-byte gray/alpha sources, while the
 * destination offset stays in whole pixels.
 */
namespace Mivoza.Pdf.Render.NetStandard{
	using Mivoza.Pdf.Rendering.Buffers;
	using Mivoza.Pdf.Rendering.RenderingDevices;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	internal class GrayStripSpanRenderer : SpanRenderer
	{
		private const int MaxLineLength = 65536;

		private int len;
		/// <summary>
		/// Despite its name, this is scratch storage of gray/alpha byte pairs for BlendColors,
		/// sized for MaxLineLength pixels.
		/// </summary>
		private byte[] color;
		private PdfGray8StripRenderingSurface surface;

		internal GrayStripSpanRenderer(PdfGray8StripRenderingSurface surface)
		{
			this.surface = surface;
			this.color = new byte[2 * MaxLineLength];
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

			// For example, color 0xFF00FF00 gives gray (0+255+0)/3 = 85, so len is 0xFF55.
			this.len = (a << 8) | l;
		}

		internal override void RenderSpans(Scanline activity)
		{
			int y1 = activity.Y;

			int scanlineCount = activity.GetSpanCount();
			ScanlineSpan span;
			byte[][] baseBitmap = this.surface.Bitmap;
			for (int j = 1; j <= scanlineCount; ++j)
			{
				span = activity.spans[j];
				int x = span.x;
				// The destination has one byte per pixel, so its offset is just the column
				// relative to Bounds.X1.
				this.compositor.BlendGray(baseBitmap[y1 - this.surface.Bounds.Y1], x - this.surface.Bounds.X1, span.length, this.len, activity.covers, span.coverOffset);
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

				// Gray goes first and alpha second at 2*i, the same pair layout that BlendSurface
				// reads from a gray-alpha source.
				this.color[2 * i] = l;
				this.color[2 * i + 1] = a;
			}

			byte[][] baseBitmap = this.surface.Bitmap;
			this.compositor.BlendGray(baseBitmap[y - this.surface.Bounds.Y1], x - this.surface.Bounds.X1, pixelCount, this.color, 0, pixelCoverage, pixelCoverageOffset);
		}

		internal override void BlendSurface(PdfRenderingSurface surface, int sourceX, int sourceY, int pixelCount, int rowCount, int x, int y, IMaskRenderingSurface mask, int maskOffset)
		{
			// The source must be a GrayAlphaStripRenderingSurface holding two bytes per pixel, which is why
			// sourceX is doubled.
			byte[][] baseBitmap = (surface as GrayAlphaStripRenderingSurface).Bitmap;
			int maskDev = sourceX;
			int mEachPix = 0;
			byte[][] maskCoverage;

			if (mask == null)
			{
				maskDev = 0;
				mEachPix = 0;
				// With no mask, a single all-255 row of surface.parentColor bytes is reused for
				// each row, because mEachPix is 0. With a mask, row k of the mask's bitmap is
				// used, read from sourceX.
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

			byte[][] bitmap = this.surface.Bitmap;
			for (int k = 0; k < rowCount; ++k)
			{
				this.compositor.BlendGray(bitmap[k + y - this.surface.Bounds.Y1], x - this.surface.Bounds.X1, pixelCount, baseBitmap[k + sourceY - surface.Bounds.Y1], sourceX * 2, maskCoverage[k * mEachPix], maskDev);
			}
		}
	}
}
