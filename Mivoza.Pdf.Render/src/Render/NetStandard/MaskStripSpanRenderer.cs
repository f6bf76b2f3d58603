/*
 * Records coverage into an 8-bit gray strip instead of painting color. RenderSpans copies each
 * span's coverage bytes straight over the bitmap, replacing what was there. GetMaskSurface hands
 * the strip out, so it can serve as the mask that the strip renderers' BlendSurface casts to
 * PdfGray8StripRenderingSurface.
 */
namespace Mivoza.Pdf.Render.NetStandard{
	using System;
	using Mivoza.Pdf.Rendering.Buffers;
	using Mivoza.Pdf.Rendering.RenderingDevices;
	using Mivoza.Pdf.Rendering.RenderingSurfaces;

	internal class MaskStripSpanRenderer : SpanRenderer
	{
		private PdfGray8StripRenderingSurface gray8BitmapImage;

		internal MaskStripSpanRenderer(PdfGray8StripRenderingSurface gray8BitmapImage)
		{
			this.gray8BitmapImage = gray8BitmapImage;
		}

		internal override IMaskRenderingSurface GetMaskSurface()
		{
			return this.gray8BitmapImage;
		}

		internal override void RenderSpans(Scanline activity)
		{
			int y1 = activity.Y;

			int scanlineCount = activity.GetSpanCount();
			for (int j = 1; j <= scanlineCount; ++j)
			{
				ScanlineSpan span = activity.spans[j];
				int x = span.x;
				Buffer.BlockCopy(activity.covers, span.coverOffset, this.gray8BitmapImage.Bitmap[y1 - this.gray8BitmapImage.Bounds.Y1], x - this.gray8BitmapImage.Bounds.X1, span.length);
			}
		}
	}
}
