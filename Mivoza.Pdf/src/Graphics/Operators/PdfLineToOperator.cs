/*
 * Holds the x and y operands of the LineTo operator type and writes them as two numbers, x first,
 * before the base class output.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfLineToOperator : PdfContentStreamOperator
    {
        private double x;

        private double y;

        /// <summary>
        /// Both coordinates default to 0.
        /// </summary>
        public PdfLineToOperator() 
            : base(PdfContentStreamOperatorType.LineTo)
        {
        }

        public PdfLineToOperator(double x, double y)
            : base(PdfContentStreamOperatorType.LineTo)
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
            // Any double is written as given, so new PdfLineToOperator(72, 144) passes 72, 144.
            PdfTokenWriter.WriteNumbers(stream, new double[] { x, y });
            base.ProcessPackage(stream);
        }
    }
}
