using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the d1 operator, which gives the width and bounding box of an uncoloured Type 3 glyph.
    /// </summary>
    public class PdfSetType3GlyphWidthAndBoundingBoxOperator : PdfContentStreamOperator
    {
        /// <summary>
        /// wx and wy give the glyph width. llx, lly and urx, ury are the lower-left and upper-right
        /// corners of the glyph bounding box, in glyph space.
        /// </summary>
        private double wx;

        private double wy;

        private double llx;

        private double lly;

        private double urx;

        private double ury;

        /// <summary>
        /// All six values stay 0 until they are set.
        /// </summary>
        public PdfSetType3GlyphWidthAndBoundingBoxOperator()
            : base(PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox)
        {
        }

        public PdfSetType3GlyphWidthAndBoundingBoxOperator(double wx, double wy, double llx, double lly, double urx, double ury)
            : base(PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox)
        {
            this.wx = wx;
            this.wy = wy;
            this.llx = llx;
            this.lly = lly;
            this.urx = urx;
            this.ury = ury;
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

        public double LLX
        {
            get
            {
                return llx;
            }
            set
            {
                llx = value;
            }
        }

        public double LLY
        {
            get
            {
                return lly;
            }
            set
            {
                lly = value;
            }
        }

        public double URX
        {
            get
            {
                return urx;
            }
            set
            {
                urx = value;
            }
        }

        public double URY
        {
            get
            {
                return ury;
            }
            set
            {
                ury = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The operands are written in the order the operator takes them.
            PdfTokenWriter.WriteNumbers(stream, new double[] { wx, wy, llx, lly, urx, ury });
            // The operands must be written before the base call, because a PDF operator follows
            // its operands.
            base.ProcessPackage(stream);
        }
    }
}
