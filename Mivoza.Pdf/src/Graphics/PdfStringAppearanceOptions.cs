namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a set of graphics objects that are used to render a PDF string visually on a page.
	/// </summary>
	public class PdfStringAppearanceOptions
	{
		private PdfFont _font;
		private PdfPen _pen;
		private PdfBrush _brush;

		/// <summary>
		/// Initializes a new instance of the PdfStringAppearanceOptions class.
		/// </summary>
		public PdfStringAppearanceOptions()
		{
			// A new instance has no font or pen, and its brush fills with RGB (0, 0, 0), so text
			// drawn with only a font set still gets a fill.
			_font = null;
			_pen = null;
			_brush = new PdfBrush(new PdfRgbColor(0, 0, 0));
		}

		/// <summary>
		/// Initializes a new instance of the PdfStringAppearanceOptions with the specified parameters.
		/// </summary>
		/// <param name="font">The font to use to render the string.</param>
		/// <param name="pen">The pen to use to render the string outline.</param>
		/// <param name="brush">The brush to use to render the string.</param>
		public PdfStringAppearanceOptions(PdfFont font, PdfPen pen, PdfBrush brush)
		{
			// The arguments are stored as given and none is checked, so any of them may be null;
			// the brush is not replaced with the black default here.
			_font = font;
			_pen = pen;
			_brush = brush;
		}

		/// <summary>
		/// Gets or sets a font to use to render the string.
		/// </summary>
		public PdfFont Font
		{
			get
			{
				return _font;
			}
			set
			{
				_font = value;
			}
		}

		/// <summary>
		/// Gets or sets a pen to use to render the string outline.
		/// </summary>
		public PdfPen Pen
		{
			get
			{
				return _pen;
			}
			set
			{
				_pen = value;
			}
		}

		/// <summary>
		/// Gets or sets a brush to use to render the string.
		/// </summary>
		public PdfBrush Brush
		{
			get
			{
				return _brush;
			}
			set
			{
				_brush = value;
			}
		}
	}
}
