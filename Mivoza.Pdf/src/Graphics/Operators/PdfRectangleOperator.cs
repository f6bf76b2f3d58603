/*
 * Holds the x, y, width and height operands of the Rectangle operator type and writes them as four
 * numbers, in that order, before the base class output.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfRectangleOperator : PdfContentStreamOperator
    {
        private double x;

        private double y;

        private double width;

        private double height;

        public PdfRectangleOperator() 
            : base(PdfContentStreamOperatorType.Rectangle)
        { 
        }

        /// <summary>
        /// Width and height are stored as given, so zero and negative sizes are accepted.
        /// </summary>
        public PdfRectangleOperator(double x, double y, double width, double height)
            : base(PdfContentStreamOperatorType.Rectangle) 
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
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
        
        public double Width
        {
            get 
            { 
                return width; 
            }
            set 
            {
                width = value;
            }
        }
        
        public double Height 
        { 
            get 
            { 
                return height;
            }
            set 
            { 
                height = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // This array fixes the order x, y, width, height: new PdfRectangleOperator(10, 20,
            // 100, 50) passes 10, 20, 100, 50, which is a corner at (10, 20) spanning to (110,
            // 70).
            PdfTokenWriter.WriteNumbers(stream, new double[] {x, y, width, height });
            base.ProcessPackage(stream);
        }
    }
}
