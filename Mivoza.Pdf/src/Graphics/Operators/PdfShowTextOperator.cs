using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the Tj operator, which shows a text string.
    /// </summary>
    public class PdfShowTextOperator : PdfContentStreamOperator
    {
        private PdfCosString text;

        public PdfShowTextOperator()
            : base(PdfContentStreamOperatorType.ShowText)
        {
        }

        public PdfShowTextOperator(PdfCosString text)
            : base(PdfContentStreamOperatorType.ShowText)
        {
            this.text = text;
        }

        public PdfCosString Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            // The operand is saved in COS syntax so it is delimited before the operator; with no
            // operand only the operator is written.
            if (text != null)
            {
                PdfSaveContext writer = new PdfSaveContext(0, stream, new PassThroughSecurityHandler(), false);
                text.Save(writer, 0);
                stream.WriteByte((byte)' ');
            }

            base.ProcessPackage(stream);
        }
    }
}
