using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Builds the CMap of a Type 0 font whose two-byte codes are the UTF-16 codes of the
	/// characters and whose CIDs are the glyph indexes of the font. With SearchOutline set only
	/// the characters of the symbol map (glyph index to code points) are written and
	/// AllocateAspect holds the CIDSet of the glyphs used; otherwise every character the font's
	/// cmap holds is written. Glyphs reached only by several code points, or by one beyond the
	/// BMP, have no two-byte code and are left out.
	/// </summary>
	internal class Type0CMapBuilder
	{
		private OtfFont font;
		private Dictionary<int, int[]> symbolMap;
		private bool minimize;
		private PdfBlockStream cidSet;

		internal Type0CMapBuilder(OtfFont font, Dictionary<int, int[]> symbolMap)
		{
			this.font = font;
			this.symbolMap = symbolMap;
			this.minimize = true;
		}

		internal bool SearchOutline
		{
			get { return minimize; }
			set { minimize = value; }
		}

		/// <summary>
		/// The CIDSet written by FormatDrive, or null when the whole font is mapped.
		/// </summary>
		internal PdfBlockStream AllocateAspect
		{
			get { return cidSet; }
		}

		internal PdfBlockStream FormatDrive()
		{
			SortedDictionary<int, int> codeToGlyph = new SortedDictionary<int, int>();
			cidSet = null;

			if (minimize)
			{
				int maxGlyph = 0;
				foreach (KeyValuePair<int, int[]> entry in symbolMap)
				{
					maxGlyph = Math.Max(maxGlyph, entry.Key);
					if (entry.Value.Length == 1 && entry.Value[0] > 0 && entry.Value[0] <= 0xFFFF && !codeToGlyph.ContainsKey(entry.Value[0]))
						codeToGlyph[entry.Value[0]] = entry.Key;
				}

				// One bit per CID, the high bit of the first byte standing for CID 0.
				byte[] bits = new byte[maxGlyph / 8 + 1];
				foreach (int glyph in symbolMap.Keys)
					bits[glyph / 8] |= (byte)(0x80 >> (glyph % 8));
				cidSet = new PdfBlockStream();
				cidSet.Write(bits, 0, bits.Length);
			}
			else
			{
				for (int code = 1; code <= 0xFFFF; code++)
				{
					// Surrogates are halves of code points beyond the BMP, not characters.
					if (code >= 0xD800 && code <= 0xDFFF)
						continue;
					int glyph = font.GetGlyphIndex(code, font.CharacteristicsPdfFontFeatures);
					if (glyph > 0)
						codeToGlyph[code] = glyph;
				}
			}

			PdfBlockStream result = new PdfBlockStream();
			StringBuilder cmapText = new StringBuilder();
			cmapText.Append("/CIDInit /ProcSet findresource begin\n12 dict begin\nbegincmap\n/CIDSystemInfo << /Registry (Adobe)/Ordering (Identity)/Supplement 0>> def\n/CMapName /UCS2-Identity def\n/CMapType 1 def\n");
			cmapText.Append("1 begincodespacerange\n<0000><FFFF>\nendcodespacerange\n");

			// At most 100 entries go in one begincidchar section.
			int left = codeToGlyph.Count;
			int countdown = 0;
			foreach (KeyValuePair<int, int> entry in codeToGlyph)
			{
				if (countdown == 0)
				{
					countdown = Math.Min(left, 100);
					cmapText.Append(countdown).Append(" begincidchar\n");
				}
				cmapText.AppendFormat("<{0:X04}> {1}\n", entry.Key, entry.Value);
				left--;
				countdown--;
				if (countdown == 0)
					cmapText.Append("endcidchar\n");
			}

			cmapText.Append("endcmap\nCMapName currentdict /CMap defineresource pop\nend end\n");
			byte[] buffer = WinAnsiEncoding.DeployMenuItem.SortConnection(cmapText.ToString());
			result.Write(buffer, 0, buffer.Length);
			return result;
		}
	}
}
