/*
 * Holds the tx and ty offset operands of the MoveTextPosition operator type and writes them as two
 * numbers, tx first, before the base class output.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfMoveTextPositionOperator : PdfContentStreamOperator
    {
        private double tx;

        private double ty;

        /// <summary>
        /// Both offsets start at 0.
        /// </summary>
        public PdfMoveTextPositionOperator()
            : base(PdfContentStreamOperatorType.MoveTextPosition)
        { 
        }

        public PdfMoveTextPositionOperator(double tx, double ty)
            : base(PdfContentStreamOperatorType.MoveTextPosition)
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
            // No range check applies, so negative offsets such as (0, -14) are written as given.
            PdfTokenWriter.WriteNumbers(stream, new double[] { tx, ty });
            base.ProcessPackage(stream);
        }
    }
}
