using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// GPOS anchor table: the point of a glyph an attachment is made to, in font units. Format 2
	/// adds a contour point index, format 3 offsets to device tables (not read).
	/// </summary>
	internal class OtfAnchor
	{
		private ushort format;
		private short x;
		private short y;
		private ushort anchorPoint;
		private bool isValid = true;

		private OtfAnchor()
		{
		}

		/// <summary>
		/// Reads the anchor table at the stream's current position.
		/// </summary>
		internal static OtfAnchor Parse(Stream stream)
		{
			OtfAnchor anchor = new OtfAnchor();
			anchor.format = OtfTable.ReadUShort(stream, ref anchor.isValid);
			anchor.x = OtfTable.ReadShort(stream, ref anchor.isValid);
			anchor.y = OtfTable.ReadShort(stream, ref anchor.isValid);
			if (anchor.format == 2)
			{
				anchor.anchorPoint = OtfTable.ReadUShort(stream, ref anchor.isValid);
			}
			return anchor;
		}
	}
}
