using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the v operator: a cubic Bezier whose first control point is the current point.
    /// </summary>
    public class PdfVCurveToOperator : PdfContentStreamOperator
    {
        /// <summary>
        /// The curve runs from the current point to (x3, y3), with (x2, y2) as the second control
        /// point. The first control point is not stored, because it is the current point.
        /// </summary>
        private double x2;

        private double y2;

        private double x3;

        private double y3;

        /// <summary>
        /// All four values stay 0 until they are set.
        /// </summary>
        public PdfVCurveToOperator()
            : base(PdfContentStreamOperatorType.VCurveTo)
        {
        }

        public PdfVCurveToOperator(double x2, double y2, double x3, double y3)
            : base(PdfContentStreamOperatorType.VCurveTo)
        {
            this.x2 = x2;
            this.y2 = y2;
            this.x3 = x3;
            this.y3 = y3;
        }

        public double X2
        {
            get
            {
                return x2;
            }
            set
            {
                x2 = value;
            }
        }

        public double Y2
        {
            get
            {
                return y2;
            }
            set
            {
                y2 = value;
            }
        }

        public double X3
        {
            get
            {
                return x3;
            }
            set
            {
                x3 = value;
            }
        }

        public double Y3
        {
            get
            {
                return y3;
            }
            set
            {
                y3 = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The operands are written in the order the operator takes them.
            PdfTokenWriter.WriteNumbers(stream, new double[] { x2, y2, x3, y3 });
            // The operands must be written before the base call, because a PDF operator follows
            // its operands.
            base.ProcessPackage(stream);
        }
    }
}
