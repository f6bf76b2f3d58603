using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Resources;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents an uncolored tiling pattern.
	/// </summary>
	public class PdfUncoloredTilingPattern : PdfTilingPattern
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfUncoloredTilingPattern"/> class.
		/// </summary>
		/// <param name="width">The width of the pattern cell.</param>
		/// <param name="height">The height of the pattern cell.</param>
		public PdfUncoloredTilingPattern(double width, double height) : base(width, height)
		{
			// PaintType 2 means the cell only gives shape; the color comes from where the pattern
			// is used.
			this.PatternContainer.ContentStreamContainer[PdfNames.PaintType] = new PdfCosNumber(2);
		}
	}
}
