/*
 * Holds the four color components of the SetCmykFill operator type, each clamped to the range 0 to
 * 1, and writes them as numbers in the order c, m, y, k before the base class output.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfSetCmykFillOperator : PdfContentStreamOperator
    {
        private double c;

        private double m;

        private double y;

        private double k;

        public PdfSetCmykFillOperator()
            : base(PdfContentStreamOperatorType.SetCmykFill)
        { 
        }

        public PdfSetCmykFillOperator(double c, double m, double y, double k)
            : base(PdfContentStreamOperatorType.SetCmykFill) 
        {
            // Assigning through the properties rather than the fields makes the constructor clamp
            // too: (1.5, -0.2, 0.3, 0) is stored as 1, 0, 0.3, 0.
            C = c;
            M = m;
            Y = y;
            K = k;
        }

        public double C
        {
            get { return c; }
            // NaN fails both comparisons and is stored unchanged.
            set { c = value < 0 ? 0 : value > 1 ? 1 : value; }
        }

        public double M
        {
            get { return m; }
            set { m = value < 0 ? 0 : value > 1 ? 1 : value; }
        }

        public double Y 
        { 
            get 
            {
                return y;
            }
            set 
            {
                y = value < 0 ? 0 : value > 1 ? 1 : value; 
            }
        
        }
       
        public double K
        {
            get { return k; }
            set { k = value < 0 ? 0 : value > 1 ? 1 : value; }
        }
        
        internal override void ProcessPackage(Stream stream)
        {
            PdfTokenWriter.WriteNumbers(stream, new double[] { c, m, y, k });
            base.ProcessPackage(stream);
        }
    }
}
