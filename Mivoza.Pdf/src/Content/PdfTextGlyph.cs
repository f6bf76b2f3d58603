/*
 * Describes one glyph of extracted text: its text, its drawn and typographic corners, and two
 * internal integers exposed as UpdateAspect and CopyStream. Width and Height are measured along
 * the glyph's own edges from the corners, so they follow the glyph's rotation rather than an
 * axis-aligned box.
 */
namespace Mivoza.Pdf.Content
{
	public sealed class PdfTextGlyph
	{
		private int sourceIndex;

		private int sourceLength;

		private string text;

		private Mivoza.Pdf.Graphics.PdfPoint[] glyphCorners;

		private Mivoza.Pdf.Graphics.PdfPoint[] typographicGlyphCorners;

		internal int UpdateAspect
		{
			get
			{
				return this.sourceIndex;
			}
			set
			{
				this.sourceIndex = value;
			}
		}

		internal int CopyStream
		{
			get
			{
				return this.sourceLength;
			}
			set
			{
				this.sourceLength = value;
			}
		}

		public string Text
		{
			get
			{
				return this.text;
			}
			internal set
			{
				this.text = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] GlyphCorners
		{
			get
			{
				return this.glyphCorners;
			}
			internal set
			{
				this.glyphCorners = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] TypographicGlyphCorners
		{
			get
			{
				return this.typographicGlyphCorners;
			}
			internal set
			{
				this.typographicGlyphCorners = value;
			}
		}

		/// <summary>
		/// Distance from corner 0 to corner 1; corners at (0, 0) and (3, 4) give 5.
		/// </summary>
		public double Width
		{
			get
			{
				return System.Math.Sqrt((this.glyphCorners[0].X - this.glyphCorners[1].X) * (this.glyphCorners[0].X - this.glyphCorners[1].X) + (this.glyphCorners[0].Y - this.glyphCorners[1].Y) * (this.glyphCorners[0].Y - this.glyphCorners[1].Y));
			}
		}

		/// <summary>
		/// Distance from corner 0 to corner 3, along the glyph's other edge.
		/// </summary>
		public double Height
		{
			get
			{
				return System.Math.Sqrt((this.glyphCorners[0].X - this.glyphCorners[3].X) * (this.glyphCorners[0].X - this.glyphCorners[3].X) + (this.glyphCorners[0].Y - this.glyphCorners[3].Y) * (this.glyphCorners[0].Y - this.glyphCorners[3].Y));
			}
		}

		/// <summary>
		/// Same measurement as Height, taken over the typographic corners; there is no typographic
		/// width.
		/// </summary>
		public double TypographicHeight
		{
			get
			{
				return System.Math.Sqrt((this.typographicGlyphCorners[0].X - this.typographicGlyphCorners[3].X) * (this.typographicGlyphCorners[0].X - this.typographicGlyphCorners[3].X) + (this.typographicGlyphCorners[0].Y - this.typographicGlyphCorners[3].Y) * (this.typographicGlyphCorners[0].Y - this.typographicGlyphCorners[3].Y));
			}
		}

		/// <summary>
		/// Both corner sets start as four default points. The value behind CopyStream starts at 1,
		/// while the one behind UpdateAspect starts at 0.
		/// </summary>
		internal PdfTextGlyph()
		{
			this.glyphCorners = new Mivoza.Pdf.Graphics.PdfPoint[]
			{
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint()
			};
			this.typographicGlyphCorners = new Mivoza.Pdf.Graphics.PdfPoint[]
			{
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint(),
				new Mivoza.Pdf.Graphics.PdfPoint()
			};
			this.sourceLength = 1;
		}

		public override string ToString()
		{
			return this.text;
		}
	}
}
