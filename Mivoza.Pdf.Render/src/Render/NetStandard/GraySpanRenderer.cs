/*
 * Paints onto a byte surface holding one gray byte per pixel through the compositor's BlendGray.
 * SetColor reduces a packed ARGB colour to the mean of its channels with alpha kept in the high
 * byte, and RenderSpans applies it under each span's coverage. BlendColors and BlendSurface pass
 * per-pixel gray-alpha pairs instead, so the destination offset counts one byte per pixel while
 * source offsets count two.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
	internal class GraySpanRenderer : SpanRenderer
	{
		private int solidColor;
		private Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface surface;
		private byte[] lineBuffer;
		private const int MaxLineLength = 16384;

		internal GraySpanRenderer(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface surface)
		{
			this.surface = surface;
			this.lineBuffer = new byte[16384 * 2];
		}

		internal override void SetColor(int color)
		{
			fillColor = color;
			byte alpha = (byte) ((color >> 24) & 0xff);
			byte red = (byte) ((color >> 16) & 0xff);
			byte green = (byte) ((color >> 8) & 0xff);
			byte blue = (byte) ((color) & 0xff);
			byte luma = (byte) ((red + green + blue) / 3);
			// Alpha sits in bits 8 to 15 and gray in the low byte; white at full alpha gives
			// 0xFFFF.
			this.solidColor = alpha << 8 | luma;
		}

		internal override void RenderSpans(Scanline scanline)
		{
			int ts_i = scanline.Y;
			int n = scanline.GetSpanCount();
			for (int i = 1; i <= n; i++)
			{
				ScanlineSpan gss = scanline.spans[i];
				this.compositor.BlendGray(this.surface.Bitmap, (ts_i - this.surface.Bounds.Y1) * this.surface.parentColor + gss.x - this.surface.Bounds.X1, gss.length, this.solidColor, scanline.covers, gss.coverOffset);
			}
		}

		internal override void BlendColors(int x, int y, int sEnd, int[] colors, int sx, byte[] mask, int maskIndex)
		{
			//fill
			byte red, green, blue, alpha;
			for (int i = 0; i < sEnd; i++)
			{
				alpha = (byte) (colors[sx + i] >> 24 & 0xff);
				red = (byte) (colors[sx + i] >> 16 & 0xff);
				green = (byte) (colors[sx + i] >> 8 & 0xff);
				blue = (byte) (colors[sx + i] & 0xff);

				// Each source pixel becomes a gray and alpha pair, so pixel i occupies lineBuffer
				// bytes 2i and 2i+1.
				this.lineBuffer[2 * i] = (byte) ((red + green + blue) / 3); //L
				this.lineBuffer[2 * i + 1] = alpha; //Alpha
			}

			//composite

			this.compositor.BlendGray(this.surface.Bitmap, (y - this.surface.Bounds.Y1) * this.surface.parentColor + x - this.surface.Bounds.X1, sEnd, this.lineBuffer, 0, mask, maskIndex);
		}

		internal override void BlendSurface(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface source, int sx, int sy, int width, int height, int dx, int dy, Mivoza.Pdf.Rendering.RenderingSurfaces.IMaskRenderingSurface mask, int maskIndex)
		{
			byte[] bitmap = ((Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface) source).Bitmap;
			int i_ptr_start = sx;
			int i_ptr_add = source.parentColor;

			byte[] maskBitmap;
			if (mask == null)
			{
				// With no mask, one row of 0xff is built and reused for every row because the step
				// and start are zeroed.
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

			for (int i = 0; i < height; i++)
			{
				// The destination offset is not doubled, but the source offset is, since the
				// source is read as gray-alpha pairs.
				this.compositor.BlendGray(this.surface.Bitmap, (((i + dy) - this.surface.Bounds.Y1) * this.surface.parentColor + dx - this.surface.Bounds.X1), width, bitmap, (((i + sy) - source.Bounds.Y1) * source.parentColor + sx) * 2, maskBitmap, i * i_ptr_add + i_ptr_start);
			}
		}
	}
}
