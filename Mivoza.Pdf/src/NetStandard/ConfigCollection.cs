/*
 * A formatted text block with one extra char, which is carried into every sub-block split from it.
 */
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;


namespace Mivoza.Pdf.NetStandard
{
    internal class ConfigCollection : PdfFormattedTextBlock
    {
        private char character;

        internal ConfigCollection()
            : base(""){
        }

        internal ConfigCollection(string text)
            : base(text){
        }

        internal ConfigCollection(string text, PdfFont font)
            : base(text, font){
        }

        internal ConfigCollection(ConfigCollection source)
            : base((PdfFormattedTextBlock)source){
            // The char is copied after the base state, so a copy matches its source in both.
            character = source.character; 
        }


        internal char Character
        {
            get { return character; }
            set { character = value; }
        }

        internal override PdfFormattedTextBlock CreateSubBlock(int startIndex, int length)
        {
            // Each sub-block starts as a copy of this block and then takes only its Text slice;
            // Substring throws if the range falls outside Text.
            return new ConfigCollection(this)
                       {
                           Text = Text.Substring(startIndex, length)
                       };
        }

    }
}
