using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Resources;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a colored tiling pattern.
	/// </summary>
	public class PdfColoredTilingPattern : PdfTilingPattern
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfColoredTilingPattern"/> class.
		/// </summary>
		/// <param name="width">The width of the pattern cell.</param>
		/// <param name="height">The height of the pattern cell.</param>
		public PdfColoredTilingPattern(double width, double height) : base(width, height)
		{
			// PaintType 1 means the cell carries its own colors.
			this.PatternContainer.ContentStreamContainer[PdfNames.PaintType] = new PdfCosNumber(1);
		}
	}
}
