/*
 * Holds the x and y operands of the MoveTo operator type and writes them as two numbers, x first,
 * before the base class output.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfMoveToOperator : PdfContentStreamOperator
    {
        private double x;

        private double y;

        public PdfMoveToOperator()
            : base(PdfContentStreamOperatorType.MoveTo) 
        { 
        }

        public PdfMoveToOperator(double x, double y)
            : base(PdfContentStreamOperatorType.MoveTo)
        {
            this.x = x;
            this.y = y;
        }

        public double X 
        { 
            get 
            { 
                return x;
            }
            set 
            { 
                x = value;
            }
        }

        public double Y 
        { 
            get 
            { 
                return y;
            }
            set 
            { 
                y = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // No check is made on the values, and a default-constructed operator writes 0, 0.
            PdfTokenWriter.WriteNumbers(stream, new double[] { x, y });
            base.ProcessPackage(stream);
        }
    }
}
