using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the y operator: a cubic Bezier whose second control point is the end point.
    /// </summary>
    public class PdfYCurveToOperator : PdfContentStreamOperator
    {
        /// <summary>
        /// The curve runs from the current point to (x3, y3), with (x1, y1) as the first control
        /// point. The second control point is not stored, because it equals (x3, y3).
        /// </summary>
        private double x1;

        private double y1;

        private double x3;

        private double y3;

        /// <summary>
        /// All four values stay 0 until they are set.
        /// </summary>
        public PdfYCurveToOperator()
            : base(PdfContentStreamOperatorType.YCurveTo)
        {
        }

        public PdfYCurveToOperator(double x1, double y1, double x3, double y3)
            : base(PdfContentStreamOperatorType.YCurveTo)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x3 = x3;
            this.y3 = y3;
        }

        public double X1
        {
            get
            {
                return x1;
            }
            set
            {
                x1 = value;
            }
        }

        public double Y1
        {
            get
            {
                return y1;
            }
            set
            {
                y1 = value;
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
            PdfTokenWriter.WriteNumbers(stream, new double[] { x1, y1, x3, y3 });
            // The operands must be written before the base call, because a PDF operator follows
            // its operands.
            base.ProcessPackage(stream);
        }
    }
}
