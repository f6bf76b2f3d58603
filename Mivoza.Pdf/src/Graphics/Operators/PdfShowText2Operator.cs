using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the TJ operator, which shows strings with individual glyph positioning.
    /// </summary>
    public class PdfShowText2Operator : PdfContentStreamOperator
    {
        private PdfCosArray text;

        public PdfShowText2Operator()
            : base(PdfContentStreamOperatorType.ShowText2)
        {
        }

        public PdfShowText2Operator(PdfCosArray text)
            : base(PdfContentStreamOperatorType.ShowText2)
        {
            this.text = text;
        }

        public PdfCosArray Text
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
