/*
 * Paints fills, colour runs and whole surfaces onto a byte surface holding two bytes per pixel, a
 * gray level and an alpha, through the compositor's BlendGrayAlpha. SetColor turns a packed ARGB
 * colour into one gray-alpha value that RenderSpans applies under each span's coverage, while
 * BlendColors and BlendSurface convert or read per-pixel data instead. Each destination offset is
 * the row minus Bounds.Y1 times parentColor, plus x minus Bounds.X1, then doubled for the two
 * bytes.
 */
namespace Mivoza.Pdf.Render.NetStandard
{

	internal class GrayAlphaSpanRenderer : SpanRenderer
	{
		#region Variables

		private int solidColor;
		private Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface surface;
		private byte[] lineBuffer;
		private const int MaxLineLength = 16384;

		#endregion

		#region InternalFunctions

		internal GrayAlphaSpanRenderer(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface surface)
		{
			this.surface = surface;
			// Two bytes per pixel, so BlendColors can hold up to 16384 pixels per call.
			this.lineBuffer = new byte[32768];
		}

		internal override void SetColor(int color)
		{
			fillColor = color;
			byte alpha = (byte) ((color >> 24) & 0xff);
			byte red = (byte) ((color >> 16) & 0xff);
			byte green = (byte) ((color >> 8) & 0xff);
			byte blue = (byte) ((color) & 0xff);
			// Gray is the plain mean of the three channels; for 0x80FF0000 that is 255/3 = 85, and
			// solidColor becomes 128 << 8 | 85 = 32853.
			byte luma = (byte) ((red + green + blue) / 3);
			this.solidColor = alpha << 8 | luma;
		}

		internal override void RenderSpans(Scanline scanline)
		{
			//Index in destiation
			int ts_i = scanline.Y;
			int n = scanline.GetSpanCount();
			// Spans are read from index 1 through GetSpanCount inclusive.
			for (int i = 1; i <= n; i++)
			{
				ScanlineSpan gss = scanline.spans[i];
				this.compositor.BlendGrayAlpha(this.surface.Bitmap, ((ts_i - this.surface.Bounds.Y1) * this.surface.parentColor + gss.x - this.surface.Bounds.X1) * 2, gss.length, this.solidColor, scanline.covers, gss.coverOffset);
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

				this.lineBuffer[2 * i] = (byte) ((red + green + blue) / 3); //L
				this.lineBuffer[2 * i + 1] = alpha; //A
			}

			this.compositor.BlendGrayAlpha(this.surface.Bitmap, ((y - this.surface.Bounds.Y1) * this.surface.parentColor + x - this.surface.Bounds.X1) * 2, sEnd, this.lineBuffer, 0, mask, maskIndex);
		}

		internal override void BlendSurface(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface source, int sx, int sy, int width, int height, int dx, int dy, Mivoza.Pdf.Rendering.RenderingSurfaces.IMaskRenderingSurface mask, int maskIndex)
		{
			byte[] bitmap = ((Mivoza.Pdf.Rendering.RenderingSurfaces.PdfByteRenderingSurface) source).Bitmap;
			int i_ptr_start = sx;
			int i_ptr_add = source.parentColor;

			byte[] maskBitmap;
			if (mask == null)
			{
				// With no mask, a single row of 0xff values is built and the row step and start
				// are zeroed, so every row reuses it at full strength.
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
				this.compositor.BlendGrayAlpha(this.surface.Bitmap, (((i + dy) - this.surface.Bounds.Y1) * this.surface.parentColor + dx - this.surface.Bounds.X1) * 2, width, bitmap, (((i + sy) - source.Bounds.Y1) * source.parentColor + sx) * 2, maskBitmap, i * i_ptr_add + i_ptr_start);
			}
		}
		#endregion
	}
}
