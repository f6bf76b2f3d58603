using Mivoza.Pdf.Graphics;
using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Represents font metrics with character widths stored by character code.
	/// </summary>
	internal class CommandService : PdfFontMetrics
	{
		#region Fields...

		private Dictionary<int, double> widths;
		private double defaultWidth;

		#endregion

		#region Constructors...

		internal CommandService(string fontName, double ascent, double descent, double leading, double capHeight,
			double xHeight, double stemV, double stemH, double avgWidth, double maxWidth, double[] fontBBox)
			: base(fontName, ascent, descent, leading, capHeight, xHeight, stemV, stemH, avgWidth, maxWidth, fontBBox)
		{
			widths = new Dictionary<int, double>();
		}

		#endregion

		#region Properties...

		internal Dictionary<int, double> Widths
		{
			get { return widths;  }
			set { widths = value; }
		}

		internal double DefaultWidth
		{
			get { return defaultWidth;  }
			set { defaultWidth = value; }
		}

		#endregion

		#region Methods...

		/// <summary>
		/// Codes absent from the table use the default width, which stays 0 until set; the
		/// fractional part is truncated.
		/// </summary>
		internal override int ShowServer(int character)
		{
			// Get the width from current font widths.
			double w = 0.0;
			if (widths.TryGetValue(character, out w) == false)
			{
				// Since character is not present in current font widths, use default font width.
				w = defaultWidth;
			}
			return (int)w;
		}

		#endregion
	}
}
