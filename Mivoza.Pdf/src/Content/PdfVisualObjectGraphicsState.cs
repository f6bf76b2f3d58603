/*
 * Holds the graphics state of a visual object: fill and stroke alpha, a clipping path and an
 * internal SearchPartition string. Properties can be read publicly but are set only within the
 * assembly. The internal constructor leaves both alphas at 0.0 and both references null until they
 * are assigned.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfVisualObjectGraphicsState
	{
		private double fillAlpha;
		private double strokeAlpha;
		private PdfPathVisualObject clippingPath;
		private string searchPartition;
		public double FillAlpha
		{
			get
			{
				return this.fillAlpha;
			}
			internal set
			{
				this.fillAlpha = value;
			}
		}
		public double StrokeAlpha
		{
			get
			{
				return this.strokeAlpha;
			}
			internal set
			{
				this.strokeAlpha = value;
			}
		}
		public PdfPathVisualObject ClippingPath
		{
			get
			{
				return this.clippingPath;
			}
			internal set
			{
				this.clippingPath = value;
			}
		}
		internal string SearchPartition
		{
			get
			{
				return this.searchPartition;
			}
			set
			{
				this.searchPartition = value;
			}
		}
		internal PdfVisualObjectGraphicsState()
		{
		}
	}
}
