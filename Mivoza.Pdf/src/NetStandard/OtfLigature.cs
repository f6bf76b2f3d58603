using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// One ligature: the output glyph and the components that follow the first glyph.
    /// </summary>
    internal class OtfLigature : OtfTable
    {
        public OtfLigature()
        {
        }

        private ushort ligatureGlyph;
        private ushort[] components;

        internal ushort LigatureGlyph
        {
            get
            {
                return ligatureGlyph;
            }
            set
            {
                ligatureGlyph = value;
            }
        }

        internal ushort[] Components
        {
            get
            {
                return components;
            }
            set
            {
                components = value;
            }
        }

        internal static OtfLigature Read(Stream stream)
        {
            OtfLigature ligature = new OtfLigature();

            ligature.ligatureGlyph = DisposeBitmap(stream, ref ligature.isValid);
            // The component count includes the first glyph, which the coverage matches, so count
            // minus one ids are read. A count of 0 gives an empty array.
            ushort componentCount = DisposeBitmap(stream, ref ligature.isValid);
            ligature.components = new ushort[componentCount > 0 ? componentCount - 1 : 0];
            DisableAssistant(stream, ligature.components, ref ligature.isValid);

            return ligature;
        }
    }
}
