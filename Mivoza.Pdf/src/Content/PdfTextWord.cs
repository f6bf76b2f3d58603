/*
 * Represents one extracted word: its text, fixed at construction, and the fragments it spans. Both
 * corner sets are built on first read from the first and last fragments and then kept.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfTextWord
	{
		private string text;

		private PdfTextFragmentCollection textFragments;

		private Mivoza.Pdf.Graphics.PdfPoint[] wordCorners;

		private Mivoza.Pdf.Graphics.PdfPoint[] typographicWordCorners;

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

		public Mivoza.Pdf.Graphics.PdfPoint[] WordCorners
		{
			get
			{
				// Corners 0 and 3 are copied from the first fragment and corners 1 and 2 from the
				// last, so a word spanning several fragments takes the start edge of one and the
				// end edge of the other. The copies do not follow later changes to the fragments,
				// and an empty fragment list throws.
				if (this.wordCorners == null)
				{
					this.wordCorners = new Mivoza.Pdf.Graphics.PdfPoint[4];
					this.wordCorners[0] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].FragmentCorners[0]);
					this.wordCorners[3] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].FragmentCorners[3]);
					this.wordCorners[1] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].FragmentCorners[1]);
					this.wordCorners[2] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].FragmentCorners[2]);
				}
				return this.wordCorners;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] TypographicWordCorners
		{
			get
			{
				// Same construction over the typographic corners, cached separately.
				if (this.typographicWordCorners == null)
				{
					this.typographicWordCorners = new Mivoza.Pdf.Graphics.PdfPoint[4];
					this.typographicWordCorners[0] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].TypographicFragmentCorners[0]);
					this.typographicWordCorners[3] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].TypographicFragmentCorners[3]);
					this.typographicWordCorners[1] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].TypographicFragmentCorners[1]);
					this.typographicWordCorners[2] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].TypographicFragmentCorners[2]);
				}
				return this.typographicWordCorners;
			}
		}

		internal PdfTextWord(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return this.text;
		}
	}
}
