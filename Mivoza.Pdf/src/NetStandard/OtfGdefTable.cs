/*
 * Defines a table type whose constructor only sets its tag.
 */
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfGdefTable : OtfTable
	{
		internal OtfGdefTable()
		{
			tag = 1195656518;
		}
	}
}
