using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the Ts operator, which moves the baseline up or down by the text rise.
    /// </summary>
    public class PdfSetTextRiseOperator : PdfContentStreamOperator
    {
        private double textRise;

        public PdfSetTextRiseOperator()
            : base(PdfContentStreamOperatorType.SetTextRise)
        {
        }

        public PdfSetTextRiseOperator(double textRise)
            : base(PdfContentStreamOperatorType.SetTextRise)
        {
            this.textRise = textRise;
        }

        public double TextRise
        {
            get
            {
                return textRise;
            }
            set
            {
                textRise = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The operands are written in the order the operator takes them.
            PdfTokenWriter.WriteNumbers(stream, new double[] { textRise });
            base.ProcessPackage(stream);
        }
    }
}
