/*
 * Holds the single character spacing operand of the SetCharacterSpacing operator type and writes
 * it as one number before the base class output.
 */
using System.IO;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.Operators
{
    public class PdfSetCharacterSpacingOperator : PdfContentStreamOperator
    {

        private double characterSpacing;

        public PdfSetCharacterSpacingOperator()
            : base(PdfContentStreamOperatorType.SetCharacterSpacing) 
        { 
        }

        public PdfSetCharacterSpacingOperator(double characterSpacing)
            : base(PdfContentStreamOperatorType.SetCharacterSpacing)
        {
            this.characterSpacing = characterSpacing;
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

        internal override void ProcessPackage(Stream stream)
        {
            // The value is wrapped in a one-element array for WriteNumbers. It is not
            // range-checked, so negative spacing such as -0.5 is written as given.
            PdfTokenWriter.WriteNumbers(stream, new double[] {characterSpacing });
            base.ProcessPackage(stream);
        }
    }
}
