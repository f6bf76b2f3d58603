using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the d0 operator, which gives the width of a coloured Type 3 glyph.
    /// </summary>
    public class PdfSetType3GlyphWidthOperator : PdfContentStreamOperator
    {
        private double wx;

        private double wy;

        public PdfSetType3GlyphWidthOperator()
            : base(PdfContentStreamOperatorType.SetType3GlyphWidth)
        {
        }

        public PdfSetType3GlyphWidthOperator(double wx, double wy)
            : base(PdfContentStreamOperatorType.SetType3GlyphWidth)
        {
            this.wx = wx;
            this.wy = wy;
        }

        public double WX
        {
            get
            {
                return wx;
            }
            set
            {
                wx = value;
            }
        }

        public double WY
        {
            get
            {
                return wy;
            }
            set
            {
                wy = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The operands are written in the order the operator takes them.
            PdfTokenWriter.WriteNumbers(stream, new double[] { wx, wy });
            base.ProcessPackage(stream);
        }
    }
}
