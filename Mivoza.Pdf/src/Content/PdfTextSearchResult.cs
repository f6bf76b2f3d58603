/*
 * Holds the matched text, fixed at construction, and the fragments that make up the match.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfTextSearchResult
	{
		private string text;

		private PdfTextFragmentCollection textFragments;

		public string Text
		{
			get
			{
				return this.text;
			}
		}

		public PdfTextFragmentCollection TextFragments
		{
			get
			{
				return this.textFragments;
			}
			internal set
			{
				this.textFragments = value;
			}
		}

		/// <summary>
		/// Builds an axis-aligned box from corners 0 and 3 of the first fragment and corners 1 and
		/// 2 of the last. Fragments in between are not read, and an empty list throws. With the
		/// first fragment starting at (10, 100) and (10, 112), and the last ending at (60, 100) and
		/// (60, 112), the result is x 10, y 100, width 50, height 12.
		/// </summary>
		public Mivoza.Pdf.Graphics.PdfVisualRectangle VisualBounds
		{
			get
			{
				Mivoza.Pdf.Graphics.PdfPoint corner0 = this.textFragments[0].FragmentCorners[0];
				Mivoza.Pdf.Graphics.PdfPoint corner3 = this.textFragments[0].FragmentCorners[3];
				Mivoza.Pdf.Graphics.PdfPoint corner1 = this.textFragments[this.textFragments.Count - 1].FragmentCorners[1];
				Mivoza.Pdf.Graphics.PdfPoint corner2 = this.textFragments[this.textFragments.Count - 1].FragmentCorners[2];
				double minX = System.Math.Min(System.Math.Min(corner0.X, corner1.X), System.Math.Min(corner2.X, corner3.X));
				double minY = System.Math.Min(System.Math.Min(corner0.Y, corner1.Y), System.Math.Min(corner2.Y, corner3.Y));
				double maxX = System.Math.Max(System.Math.Max(corner0.X, corner1.X), System.Math.Max(corner2.X, corner3.X));
				double maxY = System.Math.Max(System.Math.Max(corner0.Y, corner1.Y), System.Math.Max(corner2.Y, corner3.Y));
				return new Mivoza.Pdf.Graphics.PdfVisualRectangle(minX, minY, maxX - minX, maxY - minY);
			}
		}

		internal PdfTextSearchResult(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return this.text;
		}
	}
}
