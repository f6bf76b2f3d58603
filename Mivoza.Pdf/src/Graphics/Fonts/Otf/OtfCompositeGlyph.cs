using System.ComponentModel;

namespace Mivoza.Pdf.Graphics.Fonts.Otf
{
	/// <summary>
	/// One component of a composite 'glyf' entry: the glyph it places, its flags, the two
	/// arguments (offsets or point numbers) and its 2x2 transformation.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class OtfCompositeGlyph
	{
		public OtfCompositeGlyph()
		{
		}

		public ushort Flags { get; set; }

		public ushort GlyphIndex { get; set; }

		public short Argument1 { get; set; }

		public short Argument2 { get; set; }

		public double XScale { get; set; }

		public double Scale01 { get; set; }

		public double Scale10 { get; set; }

		public double YScale { get; set; }
	}
}
