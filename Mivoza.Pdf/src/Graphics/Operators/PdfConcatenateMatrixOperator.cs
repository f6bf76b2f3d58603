/*
 * Holds the six operands of the ConcatenateMatrix operator type, a 2x2 part plus a translation,
 * and writes them as numbers in the order m11 m12 m21 m22 dx dy before the base class output. No
 * value is validated.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfConcatenateMatrixOperator : PdfContentStreamOperator
    {

        private double m11;

        private double m12;
        
        private double m21;

        private double m22;

        private double dx;

        private double dy;
        
        /// <summary>
        /// Leaves all six values at 0, not the identity, so a caller wanting an unscaled transform
        /// must set M11 and M22 to 1.
        /// </summary>
        public PdfConcatenateMatrixOperator()
            : base(PdfContentStreamOperatorType.ConcatenateMatrix) 
        { 
        }

        public PdfConcatenateMatrixOperator(double m11, double m12, double m21, double m22, double dx, double dy)
            : base(PdfContentStreamOperatorType.ConcatenateMatrix)
        {
            this.m11 = m11;
            this.m12 = m12;
            this.m21 = m21;
            this.m22 = m22;
            this.dx = dx;
            this.dy = dy;
        }

        public double M11 
        { 
            get 
            { 
                return m11; 
            }
            set 
            {
                m11 = value;
            }
        }
        
        public double M12
        {
            get
            {
                return m12;
            }
            set 
            { 
                m12 = value; 
            }
        }

        public double M21 
        { 
            get 
            { 
                return m21; 
            }
            set 
            { 
                m21 = value;
            }
        }
      
        public double M22 
        { 
            get 
            { 
                return m22;
            }
            set 
            { 
                m22 = value;
            }
        }
       
        public double DX 
        { 
            get
            {
                return dx;
            }
            set 
            { 
                dx = value; 
            }
        }

        public double DY 
        { 
            get 
            { 
                return dy; 
            }
            set 
            { 
                dy = value; 
            }
        }
        
        internal override void ProcessPackage(Stream stream)
        {
            // The array order fixes each value's slot in the written operand list: M11 = 2, M22 =
            // 2, DX = 10, DY = 20 with the rest 0 writes 2, 0, 0, 2, 10, 20, which in PDF's matrix
            // form doubles the scale and shifts by (10, 20).
            PdfTokenWriter.WriteNumbers(stream, new double[] { m11, m12, m21, m22, dx, dy });
            base.ProcessPackage(stream);
        }
    }
}
