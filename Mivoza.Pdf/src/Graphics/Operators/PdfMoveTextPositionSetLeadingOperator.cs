/*
 * Holds the tx and ty operands of the MoveTextPositionSetLeading operator type and writes them as
 * two numbers, tx first, before the base class output. Its layout matches the MoveTextPosition
 * operator; only the operator type passed to the base differs.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfMoveTextPositionSetLeadingOperator : PdfContentStreamOperator
    {
        private double tx;

        private double ty;


        public PdfMoveTextPositionSetLeadingOperator()
            : base(PdfContentStreamOperatorType.MoveTextPositionSetLeading)
        {
        }

        public PdfMoveTextPositionSetLeadingOperator(double tx, double ty)
            : base(PdfContentStreamOperatorType.MoveTextPositionSetLeading)
        {
            this.tx = tx;
            this.ty = ty;
        }

        
        public double TX 
        { 
            get 
            { 
                return tx;
            }
            set 
            { 
                tx = value; 
            }
        }

        public double TY 
        { 
            get 
            { 
                return ty;
            }
            set 
            { 
                ty = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // Values pass through unchanged, so (0, -12) writes 0, -12.
            PdfTokenWriter.WriteNumbers(stream, new double[] { tx, ty });
            base.ProcessPackage(stream);
        }
    }
}
