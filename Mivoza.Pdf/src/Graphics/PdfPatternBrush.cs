/*
 * A brush whose color must be a pattern color, with an optional plain color stored for uncolored
 * patterns.
 */
using System;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// PDF pattern brush.
	/// </summary>
	public class PdfPatternBrush : PdfBrush
	{
		/// <summary>
		/// Stays null until it is set; any color that is not a pattern color is accepted.
		/// </summary>
		private PdfColor paintColor;
		public PdfPatternBrush(PdfPatternColor color) : base(color)
		{
		}

		public override PdfColor Color
		{
			get
			{
				return color;
			}
			// Rejects null and any color that is not a PdfPatternColor.
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Color", "Pattern color cannot be null.");
				}
				if (!(value is PdfPatternColor))
				{
					throw new ArgumentException("Only a pattern color can be used with a pattern brush.");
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
			// Accepts null, but not a pattern color.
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
