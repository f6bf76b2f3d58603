/*
 * Composites into a single flat RGBA byte array rather than a strip of rows. Every position is
 * computed as (row * parentColor + column) * 4, with parentColor serving as the row width in
 * pixels. RenderSpans, BlendColors and BlendSurface all go through the compositor's BlendRgba.
 * BlendColors first unpacks ARGB ints into the color scratch buffer, and BlendSurface reads a flat
 * source and a flat PdfGray8RenderingSurface mask.
 */
namespace Mivoza.Pdf.Render.NetStandard{
	using Mivoza.Pdf.Rendering.Buffers;
	using Mivoza.Pdf.Rendering.RenderingDevices;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	internal class RgbaSpanRenderer : SpanRenderer
	{
		private const int MaxLineLength = 32768;

		private PdfByteRenderingSurface renderImage;
		/// <summary>
		/// Scratch RGBA line for BlendColors, holding MaxLineLength pixels, which is half of what
		/// the strip renderers allow.
		/// </summary>
		private byte[] color;

		internal RgbaSpanRenderer(PdfByteRenderingSurface renderImage)
		{
			this.renderImage = renderImage;
			this.color = new byte[4 * MaxLineLength];
		}

		internal override void RenderSpans(Scanline activity)
		{
			int y1 = activity.Y;

			int scanlineCount = activity.GetSpanCount();
			for (int j = 1; j <= scanlineCount; ++j)
			{
				ScanlineSpan span = activity.spans[j];
				int x = span.x;
				// For example, row y1 - Y1 = 2, parentColor = 100 and column 5 give byte offset
				// (200 + 5) * 4 = 820.
				this.compositor.BlendRgba(this.renderImage.Bitmap, ((y1 - this.renderImage.Bounds.Y1) * this.renderImage.parentColor + (x - this.renderImage.Bounds.X1)) * 4, span.length, this.fillColor, activity.covers, span.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int pixelCount, int[] buffer, int aX, byte[] pixelCoverage, int pixelCoverageOffset)
		{
			for (int i = 0; i < pixelCount; ++i)
			{
				this.color[4 * i + 3] = (byte)((buffer[aX + i] >> 24) & 0xFF);
				this.color[4 * i + 0] = (byte)((buffer[aX + i] >> 16) & 0xFF);
				this.color[4 * i + 1] = (byte)((buffer[aX + i] >> 8) & 0xFF);
				this.color[4 * i + 2] = (byte)((buffer[aX + i] >> 0) & 0xFF);
			}

			this.compositor.BlendRgba(this.renderImage.Bitmap, ((y - this.renderImage.Bounds.Y1) * this.renderImage.parentColor + (x - this.renderImage.Bounds.X1)) * 4, pixelCount, this.color, 0, pixelCoverage, pixelCoverageOffset);
		}

		internal override void BlendSurface(PdfRenderingSurface surface, int sourceX, int sourceY, int pixelCount, int rowCount, int x, int y, IMaskRenderingSurface mask, int maskOffset)
		{
			byte[] baseBitmap = (surface as PdfByteRenderingSurface).Bitmap;
			int mWidth;
			int maskDev = sourceX;
			byte[] maskCoverage;

			if (mask == null)
			{
				maskDev = 0;
				// An mWidth of 0 keeps k * mWidth + maskDev at 0, so every row reads the same
				// opaque line.
				mWidth = 0;
				maskCoverage = new byte[surface.parentColor];

				for (int i = 0; i < surface.parentColor; ++i)
				{
					maskCoverage[i] = 255;
				}
			}
			else
			{
				// The mask is addressed with the source surface's row width, at one mask byte per
				// source pixel.
				mWidth = surface.parentColor;
				maskCoverage = (mask as PdfGray8RenderingSurface).Bitmap;
			}

			for (int k = 0; k < rowCount; ++k)
			{
				this.compositor.BlendRgba(this.renderImage.Bitmap, ((k + y - this.renderImage.Bounds.Y1) * this.renderImage.parentColor + (x - this.renderImage.Bounds.X1)) * 4, pixelCount, baseBitmap, ((k + sourceY - surface.Bounds.Y1) * surface.parentColor + sourceX) * 4, maskCoverage, k * mWidth + maskDev);
			}
		}
	}
}
