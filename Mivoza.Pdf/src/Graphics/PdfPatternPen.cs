/*
 * A pen restricted to pattern colors that also carries an optional non-pattern paint color for
 * uncolored patterns.
 */
using System;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// PDF pattern pen.
	/// </summary>
	public class PdfPatternPen : PdfPen
	{
		private PdfColor paintColor;

		/// <summary>
		/// The base constructor assigns through the virtual Color setter, so this class's check
		/// runs and rejects a null or non-pattern color.
		/// </summary>
		public PdfPatternPen(PdfPatternColor color, double width) : base(color, width)
		{
		}

		/// <summary>
		/// The base copy constructor accepts a pattern pen as the source only because this object
		/// is itself a PdfPatternPen; the paint color is copied rather than shared.
		/// </summary>
		public PdfPatternPen(PdfPatternPen pen)
			: base(pen)
		{
			if (pen.paintColor != null)
			{
				paintColor = pen.paintColor.Copy();
			}
		}

		public override PdfColor Color
		{
			get
			{
				return color;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Color", "Pattern color cannot be null.");
				}

				if (!(value is PdfPatternColor))
				{
					throw new ArgumentException("Only a pattern color can be used with a pattern pen.");
				}

				color = value;
			}
		}

		public PdfColor UncoloredPatternPaintColor
		{
			get
			{
				return paintColor;
			}
			set
			{
				if (value is PdfPatternColor)
				{
					throw new ArgumentException("The paint color for an uncolored pattern cannot be another pattern color.");
				}

				paintColor = value;
			}
		}
	}
}
