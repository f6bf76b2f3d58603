/*
 * Holds the six coordinate operands of the CCurveTo operator type as three x/y pairs and writes
 * them as numbers before the base class output. The properties are plain accessors with no range
 * checks, so any double, NaN included, reaches WriteNumbers unchanged.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfCCurveToOperator : PdfContentStreamOperator
    {
        private double x1;

        private double y1;

        private double x2;

        private double y2;

        private double x3;

        private double y3;

        /// <summary>
        /// All six coordinates start at 0 and must then be set through the properties.
        /// </summary>
        public PdfCCurveToOperator()
            : base(PdfContentStreamOperatorType.CCurveTo)
        {
        }

        public PdfCCurveToOperator(double x1, double y1, double x2, double y2, double x3, double y3)
            : base(PdfContentStreamOperatorType.CCurveTo)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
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
            // Operands go out in the constructor's order x1 y1 x2 y2 x3 y3, so new
            // PdfCCurveToOperator(0, 0, 10, 20, 30, 0) passes 0, 0, 10, 20, 30, 0 to WriteNumbers;
            // reordering this array changes which point each value belongs to.
            PdfTokenWriter.WriteNumbers(stream, new double[] {x1, y1, x2, y2, x3, y3});
            base.ProcessPackage(stream);
        }
    }
}
