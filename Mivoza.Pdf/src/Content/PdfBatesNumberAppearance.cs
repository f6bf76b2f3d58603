using Mivoza.Pdf.Graphics;
using System;

namespace Mivoza.Pdf.Content
{
	/// <summary>
	/// Represents an appearance configuration of Bates number.
	/// </summary>
	public class PdfBatesNumberAppearance
	{
		private PdfFont lastVariable;
		private PdfBrush valuesPosition;
		private PdfPoint variableCache;
		private PdfStringHorizontalAlign variableLength;
		private PdfStringVerticalAlign userDataID;

		/// <summary>
		/// Initializes a new instance of the PdfBatesNumberAppearance class.
		/// </summary>
		public PdfBatesNumberAppearance ()
		{
			// By default the text is 8 point Helvetica, the brush uses a default RGB colour, and
			// the location is the origin.
			lastVariable = new PdfStandardFont (PdfStandardFontFace.Helvetica, 8);
			valuesPosition = new PdfBrush (new PdfRgbColor ());
			variableCache = new PdfPoint (0, 0);
		}

		/// <summary>
		/// Gets or sets the Font that is used to display Bates number.
		/// </summary>
		public PdfFont Font
		{
			get
			{
				return lastVariable;
			}
			set
			{
				// Font, brush and location may never be null, so the drawing code can use them
				// without checks.
				if (value == null)
				{
					throw new ArgumentNullException ("Font");
				}
				lastVariable = value;
			}
		}

		/// <summary>
		/// Gets or sets the brush that is used to display Bates number.
		/// </summary>
		public PdfBrush Brush
		{
			get
			{
				return valuesPosition;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException ("Brush");
				}
				valuesPosition = value;
			}
		}

		/// <summary>
		/// Gets or sets the coordinates where to start write Bates number.
		/// </summary>
		public PdfPoint Location
		{
			get
			{
				return variableCache;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException ("Location");
				}
				variableCache = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates horizontal align of Bates nummber near the Location.
		/// </summary>
		public PdfStringHorizontalAlign HorizontalAlign
		{
			get
			{
				return variableLength;
			}
			// Alignment is applied relative to Location when the text is laid out.
			set
			{
				variableLength = value;
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates vertical align of Bates nummber near the Location.
		/// </summary>
		public PdfStringVerticalAlign VerticalAlign
		{
			get
			{
				return userDataID;
			}
			set
			{
				userDataID = value;
			}
		}
	}
}
