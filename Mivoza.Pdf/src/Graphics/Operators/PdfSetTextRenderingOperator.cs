using System.IO;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the Tr operator; the rendering mode is written as an integer operand.
    /// </summary>
    public class PdfSetTextRenderingOperator : PdfContentStreamOperator
    {
        /// <summary>
        /// Any int is accepted. The getter casts it without a check, so a value outside the enum
        /// comes back as an unnamed member.
        /// </summary>
        private int renderingMode;

        public PdfSetTextRenderingOperator()
            : base(PdfContentStreamOperatorType.SetTextRendering)
        {
        }

        public PdfSetTextRenderingOperator(int textRenderingMode)
            : base(PdfContentStreamOperatorType.SetTextRendering)
        {
            renderingMode = textRenderingMode;
        }

        public PdfTextRenderingMode TextRenderingMode
        {
            get
            {
                return (PdfTextRenderingMode)renderingMode;
            }
            set
            {
                renderingMode = (int)value;
            }
        }

        internal override void ProcessPackage(Stream stream)
        {
            PdfTokenWriter.WriteIntegers(stream, new long[] { renderingMode });
            // The operand must come before the base call, because a PDF operator follows its
            // operands.
            base.ProcessPackage(stream);
        }
    }
}
