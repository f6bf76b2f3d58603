using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// OpenType class definition table: the glyph class of each glyph id. Format 1 lists the
	/// classes of a run of glyphs from a start glyph, format 2 lists ranges of glyphs with a class
	/// each. A glyph the table does not list is in class 0.
	/// </summary>
	internal class OtfClassDefinition
	{
		private ushort format;
		private ushort startGlyph;
		private ushort[] classValues;
		private ushort[] rangeStarts;
		private ushort[] rangeEnds;
		private ushort[] rangeClasses;
		private bool isValid = true;

		private OtfClassDefinition()
		{
		}

		/// <summary>
		/// Reads the class definition table that starts at the stream's current position.
		/// </summary>
		internal static OtfClassDefinition Read(Stream stream)
		{
			OtfClassDefinition classDefinition = new OtfClassDefinition();
			classDefinition.format = OtfTable.ReadUShort(stream, ref classDefinition.isValid);
			switch (classDefinition.format)
			{
				case 1:
					{
						classDefinition.startGlyph = OtfTable.ReadUShort(stream, ref classDefinition.isValid);
						ushort glyphCount = OtfTable.ReadUShort(stream, ref classDefinition.isValid);
						classDefinition.classValues = new ushort[glyphCount];
						OtfTable.ReadUShortArray(stream, classDefinition.classValues, ref classDefinition.isValid);
					}
					break;

				case 2:
					{
						ushort rangeCount = OtfTable.ReadUShort(stream, ref classDefinition.isValid);
						classDefinition.rangeStarts = new ushort[rangeCount];
						classDefinition.rangeEnds = new ushort[rangeCount];
						classDefinition.rangeClasses = new ushort[rangeCount];
						for (int i = 0; i < rangeCount; i++)
						{
							classDefinition.rangeStarts[i] = OtfTable.ReadUShort(stream, ref classDefinition.isValid);
							classDefinition.rangeEnds[i] = OtfTable.ReadUShort(stream, ref classDefinition.isValid);
							classDefinition.rangeClasses[i] = OtfTable.ReadUShort(stream, ref classDefinition.isValid);
						}
					}
					break;

				// An unknown format puts every glyph in class 0.
				default:
					classDefinition.isValid = false;
					break;
			}
			return classDefinition;
		}

		/// <summary>
		/// The class of glyph.
		/// </summary>
		internal int GetClass(int glyph)
		{
			if (format == 1 && classValues != null)
			{
				int index = glyph - startGlyph;
				if (index >= 0 && index < classValues.Length)
				{
					return classValues[index];
				}
			}
			else if (format == 2 && rangeStarts != null)
			{
				for (int i = 0; i < rangeStarts.Length; i++)
				{
					if (glyph >= rangeStarts[i] && glyph <= rangeEnds[i])
					{
						return rangeClasses[i];
					}
				}
			}
			return 0;
		}
	}
}
