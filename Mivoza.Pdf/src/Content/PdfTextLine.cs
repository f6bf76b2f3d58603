/*
 * Represents one line of extracted text built from its fragments. Text stays null until
 * SearchPartition joins the fragment texts. Both corner sets are computed from the first and last
 * fragments on first read and then cached.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfTextLine
	{
		private string text;

		private PdfTextFragmentCollection textFragments;

		private Mivoza.Pdf.Graphics.PdfPoint[] lineCorners;

		private Mivoza.Pdf.Graphics.PdfPoint[] typographicLineCorners;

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

		public Mivoza.Pdf.Graphics.PdfPoint[] LineCorners
		{
			get
			{
				// Copies corners 0 and 3 from the first fragment and corners 1 and 2 from the
				// last. The copies are cached, so later changes to the fragments are not seen, and
				// an empty fragment list throws.
				if (this.lineCorners == null)
				{
					this.lineCorners = new Mivoza.Pdf.Graphics.PdfPoint[4];
					this.lineCorners[0] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].FragmentCorners[0]);
					this.lineCorners[3] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].FragmentCorners[3]);
					this.lineCorners[1] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].FragmentCorners[1]);
					this.lineCorners[2] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].FragmentCorners[2]);
				}
				return this.lineCorners;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] TypographicLineCorners
		{
			get
			{
				if (this.typographicLineCorners == null)
				{
					this.typographicLineCorners = new Mivoza.Pdf.Graphics.PdfPoint[4];
					this.typographicLineCorners[0] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].TypographicFragmentCorners[0]);
					this.typographicLineCorners[3] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[0].TypographicFragmentCorners[3]);
					this.typographicLineCorners[1] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].TypographicFragmentCorners[1]);
					this.typographicLineCorners[2] = new Mivoza.Pdf.Graphics.PdfPoint(this.textFragments[this.textFragments.Count - 1].TypographicFragmentCorners[2]);
				}
				return this.typographicLineCorners;
			}
		}

		internal PdfTextLine()
		{
		}

		public override string ToString()
		{
			return this.text;
		}

		/// <summary>
		/// Inserts a space between two fragments when the horizontal gap from the previous
		/// fragment's corner 2 to this fragment's corner 0 is larger than this fragment's
		/// transformed font size times spaceCharacterWidth, unless the fragment already starts with
		/// a space.
		/// </summary>
		internal void SearchPartition(double spaceCharacterWidth)
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			if (this.textFragments.Count > 0)
			{
				stringBuilder.Append(this.textFragments[0].Text);
			}
			for (int i = 1; i < this.textFragments.Count; i++)
			{
				// Example: size 10 and width 0.25 give a threshold of 2.5, so a gap from x 100 to
				// x 104 adds a space. The absolute value makes the direction irrelevant, and only
				// X is compared.
				if (System.Math.Abs(this.textFragments[i].FragmentCorners[0].X - this.textFragments[i - 1].FragmentCorners[2].X) > this.textFragments[i].TransformedFontSize * spaceCharacterWidth && (this.textFragments[i].Text.Length == 0 || this.textFragments[i].Text[0] != ' '))
				{
					stringBuilder.Append(" ");
				}
				stringBuilder.Append(this.textFragments[i].Text);
			}
			this.text = stringBuilder.ToString();
		}
	}
}
