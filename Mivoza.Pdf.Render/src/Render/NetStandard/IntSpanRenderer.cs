namespace Mivoza.Pdf.Render.NetStandard
{
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	/// <summary>
	/// Span renderer of int surfaces: one packed ARGB int per pixel, so offsets count pixels.
	/// </summary>
	internal class IntSpanRenderer : SpanRenderer
	{
		private PdfIntRenderingSurface renderImage;

		internal IntSpanRenderer(PdfIntRenderingSurface renderImage)
		{
			this.renderImage = renderImage;
		}

		private int Offset(int x, int y)
		{
			// parentColor serves as the row stride in pixels, and coordinates are taken from the
			// Bounds origin. With Bounds at (10, 20) and stride 100, pixel (15, 22) is at 2 * 100
			// + 5 = 205.
			return (y - this.renderImage.Bounds.Y1) * this.renderImage.parentColor + x - this.renderImage.Bounds.X1;
		}

		internal override void RenderSpans(Scanline activity)
		{
			int scanlineCount = activity.GetSpanCount();
			// Spans are numbered from 1 through the span count inclusive.
			for (int j = 1; j <= scanlineCount; ++j)
			{
				ScanlineSpan span = activity.spans[j];
				this.compositor.BlendRgba(this.renderImage.Bitmap, Offset(span.x, activity.Y), span.length, this.fillColor, activity.covers, span.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int pixelCount, int[] buffer, int aX, byte[] pixelCoverage, int pixelCoverageOffset)
		{
			this.compositor.BlendRgba(this.renderImage.Bitmap, Offset(x, y), pixelCount, buffer, aX, pixelCoverage, pixelCoverageOffset);
		}

		/// <summary>
		/// The source must be an int surface too; without a mask every row reads one row of 255s.
		/// </summary>
		internal override void BlendSurface(PdfRenderingSurface surface, int sourceX, int sourceY, int pixelCount, int rowCount, int x, int y, IMaskRenderingSurface mask, int maskOffset)
		{
			int[] source = (surface as PdfIntRenderingSurface).Bitmap;
			byte[] maskCoverage;
			int rowStep = surface.parentColor;
			if (mask == null)
			{
				maskCoverage = new byte[surface.parentColor];
				for (int i = 0; i < maskCoverage.Length; ++i)
				{
					maskCoverage[i] = 255;
				}
				// A row step of 0 makes every row read the same run of 255s.
				rowStep = 0;
				maskOffset = 0;
			}
			else
			{
				// The mask must be a gray8 surface. Its offset is reset to sourceX, and it steps
				// by the source's stride, so mask row k pairs with source row sourceY + k.
				maskCoverage = (mask as PdfGray8RenderingSurface).Bitmap;
				maskOffset = sourceX;
			}
			for (int k = 0; k < rowCount; ++k)
			{
				// The source row is counted from its Bounds.Y1, but sourceX is used as given.
				this.compositor.BlendRgba(this.renderImage.Bitmap, Offset(x, k + y), pixelCount, source, (k + sourceY - surface.Bounds.Y1) * surface.parentColor + sourceX, maskCoverage, k * rowStep + maskOffset);
			}
		}
	}
}
