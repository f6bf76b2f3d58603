using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Writes the " operator, which sets word and character spacing, moves to the next line and shows a text string.
    /// </summary>
    public class PdfShowText4Operator : PdfContentStreamOperator
    {
        private PdfCosString text;

        private double wordSpacing;

        private double characterSpacing;

        public PdfShowText4Operator()
            : base(PdfContentStreamOperatorType.ShowText4)
        {
        }

        public PdfShowText4Operator(PdfCosString text, double wordSpacing, double characterSpacing)
            : base(PdfContentStreamOperatorType.ShowText4)
        {
            this.text = text;
            this.wordSpacing = wordSpacing;
            this.characterSpacing = characterSpacing;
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

        public double CharacterSpacing
        {
            get
            {
                return characterSpacing;
            }
            set
            {
                characterSpacing = value;
            }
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
            // The spacing operands come before the string: aw ac string ".
            PdfTokenWriter.WriteNumbers(stream, new double[] { wordSpacing, characterSpacing });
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
