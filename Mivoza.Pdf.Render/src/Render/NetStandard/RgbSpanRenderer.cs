/*
 * Paints onto a byte surface holding three bytes per pixel through the compositor's BlendRgb.
 * RenderSpans blends the solid colour under each span's coverage, BlendColors unpacks ARGB ints
 * into four-byte R, G, B, A entries, and BlendSurface reads four-byte source pixels row by row,
 * through a gray mask when one is given.
 */
namespace Mivoza.Pdf.Render.NetStandard
{

	internal class RgbSpanRenderer : SpanRenderer
	{
		private Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface surface;
		private byte[] lineBuffer;
		private const int MaxLineLength = 16384;

		internal RgbSpanRenderer(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface surface)
		{
			this.surface = surface;
			// Four bytes per pixel, so up to 16384 pixels fit per BlendColors call.
			this.lineBuffer = new byte[16384 * 4];
		}

		//Paints a clipped polygon with a solid color
		internal override void RenderSpans(Scanline scanline)
		{
			//Index in destiation
			int ts_i = scanline.Y;
			int n = scanline.GetSpanCount();
			for (int i = 1; i <= n; i++)
			{
				ScanlineSpan gss = scanline.spans[i];
				// The packed colour in fillColor is passed as is, with no gray conversion.
				this.compositor.BlendRgb(this.surface.Bitmap, ((ts_i - this.surface.Bounds.Y1) * this.surface.parentColor + gss.x - this.surface.Bounds.X1) * 3, gss.length, this.fillColor, scanline.covers, gss.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int sEnd, int[] colors, int sx, byte[] mask, int maskIndex)
		{
			//fill
			for (int i = 0; i < sEnd; i++)
			{
				// Channels are reordered from packed A, R, G, B to bytes R, G, B, A at 4i through
				// 4i+3; 0x80102030 gives 0x10, 0x20, 0x30, 0x80.
				this.lineBuffer[4 * i + 3] = (byte) (colors[sx + i] >> 24 & 0xff);
				this.lineBuffer[4 * i] = (byte) (colors[sx + i] >> 16 & 0xff);
				this.lineBuffer[4 * i + 1] = (byte) (colors[sx + i] >> 8 & 0xff);
				this.lineBuffer[4 * i + 2] = (byte) (colors[sx + i] & 0xff);
			}

			//composite

			this.compositor.BlendRgb(this.surface.Bitmap, ((y - this.surface.Bounds.Y1) * this.surface.parentColor + x - this.surface.Bounds.X1) * 3, sEnd, this.lineBuffer, 0, mask, maskIndex);
		}

		internal override void BlendSurface(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface source, int sx, int sy, int width, int height, int dx, int dy, Mivoza.Pdf.Rendering.RenderingSurfaces.IMaskRenderingSurface mask, int maskIndex)
		{
			byte[] bitmap = ((Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface) source).Bitmap;
			int i_ptr_start = sx;
			int i_ptr_add = source.parentColor;

			byte[] maskBitmap;
			if (mask == null)
			{
				// Without a mask, one all-0xff row serves every row because the row step and start
				// are zeroed.
				maskIndex = 0;
				i_ptr_start = 0;
				i_ptr_add = 0;

				maskBitmap = new byte[source.parentColor];
				for (int i = 0; i < source.parentColor; i++)
				{
					maskBitmap[i] = 0xff;
				}
			}
			else
			{
				maskBitmap = ((Mivoza.Pdf.Rendering.RenderingSurfaces.PdfGray8RenderingSurface) mask).Bitmap;
			}

			// With a mask, row i reads it from i times the source row width plus sx.
			for (int i = 0; i < height; i++)
			{
				// The destination offset counts three bytes per pixel, the source offset four.
				this.compositor.BlendRgb(this.surface.Bitmap, (((i + dy) - this.surface.Bounds.Y1) * this.surface.parentColor + dx - this.surface.Bounds.X1) * 3, width, bitmap, (((i + sy) - source.Bounds.Y1) * source.parentColor + sx) * 4, maskBitmap, i * i_ptr_add + i_ptr_start);
			}
		}
	}
}
