using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the Tw operator, the extra space added to each ASCII space character.
    /// </summary>
    public class PdfSetWordSpacingOperator : PdfContentStreamOperator
    {
        private double wordSpacing;

        public PdfSetWordSpacingOperator()
            : base(PdfContentStreamOperatorType.SetWordSpacing)
        {
        }

        public PdfSetWordSpacingOperator(double wordSpacing)
            : base(PdfContentStreamOperatorType.SetWordSpacing)
        {
            this.wordSpacing = wordSpacing;
        }

        public double WordSpacing
        {
            get
            {
                return wordSpacing;
            }
            set
            {
                wordSpacing = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The operands are written in the order the operator takes them.
            PdfTokenWriter.WriteNumbers(stream, new double[] { wordSpacing });
            base.ProcessPackage(stream);
        }
    }
}
