using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the Tm operator, which sets the text matrix and the text line matrix.
    /// </summary>
    public class PdfSetTextMatrixOperator : PdfContentStreamOperator
    {
        /// <summary>
        /// The six values are the matrix operands a to f; e and f give the translation. The
        /// parameterless constructor leaves all six at 0.
        /// </summary>
        private double a;

        private double b;

        private double c;

        private double d;

        private double e;

        private double f;

        public PdfSetTextMatrixOperator()
            : base(PdfContentStreamOperatorType.SetTextMatrix)
        {
        }

        public PdfSetTextMatrixOperator(double a, double b, double c, double d, double e, double f)
            : base(PdfContentStreamOperatorType.SetTextMatrix)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
            this.e = e;
            this.f = f;
        }

        public double A
        {
            get
            {
                return a;
            }
            set
            {
                a = value;
            }
        }

        public double B
        {
            get
            {
                return b;
            }
            set
            {
                b = value;
            }
        }

        public double C
        {
            get
            {
                return c;
            }
            set
            {
                c = value;
            }
        }

        public double D
        {
            get
            {
                return d;
            }
            set
            {
                d = value;
            }
        }

        public double E
        {
            get
            {
                return e;
            }
            set
            {
                e = value;
            }
        }

        public double F
        {
            get
            {
                return f;
            }
            set
            {
                f = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The operands are written in the order the operator takes them.
            PdfTokenWriter.WriteNumbers(stream, new double[] { a, b, c, d, e, f });
            // The operands must be written before the base call, because a PDF operator follows
            // its operands.
            base.ProcessPackage(stream);
        }
    }
}
