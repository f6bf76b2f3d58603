using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the ' operator, which moves to the next line and shows a text string.
    /// </summary>
    public class PdfShowText3Operator : PdfContentStreamOperator
    {
        private PdfCosString text;

        public PdfShowText3Operator()
            : base(PdfContentStreamOperatorType.ShowText3)
        {
        }

        public PdfShowText3Operator(PdfCosString text)
            : base(PdfContentStreamOperatorType.ShowText3)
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
