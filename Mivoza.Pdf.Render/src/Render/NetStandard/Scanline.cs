using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
	/// <summary>
	/// Span renderer: writes the spans of one scanline, or whole pixel rows, into the storage of a
	/// surface. compositor is the blend renderer the pixels are composited with and fillColor
	/// the solid ARGB colour spans are filled with.
	/// </summary>
	internal abstract class SpanRenderer
	{
		internal BlendCompositor compositor;
		internal int fillColor;

		/// <summary>
		/// Sets the solid ARGB colour of the following spans.
		/// </summary>
		internal virtual void SetColor(int color)
		{
			fillColor = color;
		}

		/// <summary>
		/// Fills the spans of the scanline with the solid colour, weighted by their covers.
		/// </summary>
		internal abstract void RenderSpans(Scanline scanline);

		/// <summary>
		/// Composites count ARGB pixels from colors[sx] on at x, y, weighted by mask from maskIndex.
		/// </summary>
		internal virtual void BlendColors(int x, int y, int count, int[] colors, int sx, byte[] mask, int maskIndex)
		{
		}

		/// <summary>
		/// Composites a width x height block of source from sx, sy at dx, dy, through an optional mask.
		/// </summary>
		internal virtual void BlendSurface(PdfRenderingSurface source, int sx, int sy, int width, int height, int dx, int dy, IMaskRenderingSurface mask, int maskIndex)
		{
		}

		/// <summary>
		/// The mask surface a mask renderer draws into; null for colour renderers.
		/// </summary>
		internal virtual IMaskRenderingSurface GetMaskSurface()
		{
			return null;
		}
	}

	/// <summary>
	/// One span of a scanline: x is its x, length its length and coverOffset the
	/// offset of its covers in the scanline's cover array.
	/// </summary>
	internal class ScanlineSpan
	{
		internal int x;
		internal int length;
		internal int coverOffset;
	}

	/// <summary>
	/// One scanline handed to a span renderer: Y is its y, spans[1..n] its spans
	/// and covers the covers (0..255) they point into. mask, when set, is the soft
	/// mask applied to the covers; aliased asks for aliased (0 or 255) covers.
	/// </summary>
	internal class Scanline
	{
		internal int Y;
		internal ScanlineSpan[] spans = new ScanlineSpan[1];
		internal byte[] covers = new byte[0];
		internal ScanlineMask mask;
		internal bool aliased;
		private int spanCount;

		/// <summary>
		/// Number of spans of the scanline.
		/// </summary>
		internal int GetSpanCount()
		{
			return spanCount;
		}

		/// <summary>
		/// Starts scanline y for cells from minX to maxX.
		/// </summary>
		internal void Reset(int y, int minX, int maxX)
		{
			Y = y;
			spanCount = 0;
			int length = maxX - minX + 2;
			if (covers.Length < length)
			{
				covers = new byte[length];
				spans = new ScanlineSpan[length + 1];
			}
		}

		/// <summary>
		/// Adds count pixels at x with one cover; joins the previous span when it ends at x.
		/// </summary>
		internal void AddSpan(int x, int count, int cover, int coverOffset)
		{
			for (int i = 0; i < count; i++)
			{
				covers[coverOffset + i] = (byte)cover;
			}
			ScanlineSpan last = spanCount > 0 ? spans[spanCount] : null;
			if (last != null && last.x + last.length == x && last.coverOffset + last.length == coverOffset)
			{
				last.length += count;
				return;
			}
			spanCount++;
			if (spans[spanCount] == null)
			{
				spans[spanCount] = new ScanlineSpan();
			}
			ScanlineSpan span = spans[spanCount];
			span.x = x;
			span.length = count;
			span.coverOffset = coverOffset;
		}
	}
}
