using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents font metrics with a table of single-byte character widths.
	/// </summary>
	internal class BookmarkQueue : PdfFontMetrics
	{
		#region Fields...

		private int[] characterWidths;

		#endregion

		#region Constructors...

		internal BookmarkQueue(string fontName, double ascent, double descent, double leading, double capHeight,
			double xHeight, double stemV, double stemH, double avgWidth, double maxWidth, double[] fontBBox)
			: base(fontName, ascent, descent, leading, capHeight, xHeight, stemV, stemH, avgWidth, maxWidth, fontBBox)
		{
			// Holds widths for single-byte codes 0 to 255 only; replacing the array through
			// CharacterWidths changes the covered range.
			characterWidths = new int[256];
		}

		#endregion

		#region Properties...

		internal int[] CharacterWidths
		{
			get { return characterWidths;  }
			set { characterWidths = value; }
		}

		#endregion

		#region Methods...

		internal override int ShowServer(int character)
		{
			int width = 0;
			// Codes outside the array return 0 instead of throwing.
			if (character >= 0)
			{
				if (character < characterWidths.Length)
				{
					width = characterWidths[character];
				}
			}
			return width;
		}

		#endregion
	}
}
