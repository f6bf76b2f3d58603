/*
 * Composites into a strip whose rows are int arrays holding one packed color per pixel. Every
 * offset is therefore in pixels, and colors reach the compositor's BlendRgba without unpacking.
 * RenderSpans blends the inherited fillColor over each span's coverage, and BlendColors passes the
 * caller's buffer straight through. BlendSurface blends rows from another int strip under an
 * optional gray mask strip.
 */
namespace Mivoza.Pdf.Render.NetStandard{
	using Mivoza.Pdf.Rendering.Buffers;
	using Mivoza.Pdf.Rendering.RenderingDevices;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	internal class IntStripSpanRenderer : SpanRenderer
	{
		private PdfStripRenderingSurface<int> renderingImage;

		internal IntStripSpanRenderer(PdfStripRenderingSurface<int> renderingImage)
		{
			this.renderingImage = renderingImage;
		}

		internal override void RenderSpans(Scanline activity)
		{
			int y1 = activity.Y;

			int scanlineCount = activity.GetSpanCount();
			for (int j = 1; j <= scanlineCount; ++j)
			{
				ScanlineSpan span = activity.spans[j];
				int x = span.x;
				int[][] baseBitmap = this.renderingImage.Bitmap;
				// Each span's coverage bytes start at span.coverOffset in the scanline's shared
				// covers array.
				this.compositor.BlendRgba(baseBitmap[y1 - this.renderingImage.Bounds.Y1], x - this.renderingImage.Bounds.X1, span.length, this.fillColor, activity.covers, span.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int pixelCount, int[] buffer, int aX, byte[] pixelCoverage, int pixelCoverageOffset)
		{
			this.compositor.BlendRgba(this.renderingImage.Bitmap[y - this.renderingImage.Bounds.Y1], x - this.renderingImage.Bounds.X1, pixelCount, buffer, aX, pixelCoverage, pixelCoverageOffset);
		}

		internal override void BlendSurface(PdfRenderingSurface surface, int sourceX, int sourceY, int pixelCount, int rowCount, int x, int y, IMaskRenderingSurface mask, int maskOffset)
		{
			var bmImage = surface as PdfStripRenderingSurface<int>;
			int[][] baseBitmap = bmImage.Bitmap;
			int maskDev = sourceX;
			int mEachPix = 0;
			byte[][] maskCoverage;

			if (mask == null)
			{
				maskDev = 0;
				mEachPix = 0;
				maskCoverage = new byte[1][];
				// A missing mask means full coverage: one row of 255s is reused for all rows
				// through mEachPix = 0.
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
				// Source rows are offset by the source surface's own Bounds.Y1, so sourceY counts
				// page rows rather than strip rows.
				this.compositor.BlendRgba(this.renderingImage.Bitmap[k + y - this.renderingImage.Bounds.Y1], x - this.renderingImage.Bounds.X1, pixelCount, baseBitmap[k + sourceY - bmImage.Bounds.Y1], sourceX, maskCoverage[k * mEachPix], maskDev);
			}
		}
	}
}
