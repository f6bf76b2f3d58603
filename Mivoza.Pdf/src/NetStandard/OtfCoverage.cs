using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// OpenType coverage table: the glyphs a lookup subtable applies to, each with its coverage
	/// index. Format 1 lists the glyph ids, format 2 lists ranges of glyph ids.
	/// </summary>
	internal class OtfCoverage
	{
		private ushort format;
		private ushort[] glyphs;
		private ushort[] rangeStarts;
		private ushort[] rangeEnds;
		private ushort[] rangeStartIndexes;
		private bool isValid = true;

		private OtfCoverage()
		{
		}

		/// <summary>
		/// Reads the coverage table that starts at the stream's current position.
		/// </summary>
		internal static OtfCoverage Read(Stream stream)
		{
			OtfCoverage coverage = new OtfCoverage();
			coverage.format = OtfTable.ReadUShort(stream, ref coverage.isValid);
			ushort count = OtfTable.ReadUShort(stream, ref coverage.isValid);
			switch (coverage.format)
			{
				case 1:
					coverage.glyphs = new ushort[count];
					OtfTable.ReadUShortArray(stream, coverage.glyphs, ref coverage.isValid);
					break;

				case 2:
					coverage.rangeStarts = new ushort[count];
					coverage.rangeEnds = new ushort[count];
					coverage.rangeStartIndexes = new ushort[count];
					for (int i = 0; i < count; i++)
					{
						coverage.rangeStarts[i] = OtfTable.ReadUShort(stream, ref coverage.isValid);
						coverage.rangeEnds[i] = OtfTable.ReadUShort(stream, ref coverage.isValid);
						coverage.rangeStartIndexes[i] = OtfTable.ReadUShort(stream, ref coverage.isValid);
					}
					break;

				// An unknown format covers no glyph.
				default:
					coverage.isValid = false;
					break;
			}
			return coverage;
		}

		internal static OtfCoverage Parse(Stream stream)
		{
			return Read(stream);
		}

		/// <summary>
		/// The coverage index of glyph, or -1 when the table does not cover it.
		/// </summary>
		internal int IndexOf(int glyph)
		{
			if (format == 1 && glyphs != null)
			{
				int low = 0;
				int high = glyphs.Length - 1;
				while (low <= high)
				{
					int middle = (low + high) >> 1;
					if (glyphs[middle] == glyph)
					{
						return middle;
					}
					if (glyphs[middle] < glyph)
					{
						low = middle + 1;
					}
					else
					{
						high = middle - 1;
					}
				}
			}
			else if (format == 2 && rangeStarts != null)
			{
				for (int i = 0; i < rangeStarts.Length; i++)
				{
					if (glyph >= rangeStarts[i] && glyph <= rangeEnds[i])
					{
						return rangeStartIndexes[i] + glyph - rangeStarts[i];
					}
				}
			}
			return -1;
		}

		internal int GetCoverageIndex(int glyph)
		{
			return IndexOf(glyph);
		}
	}
}
