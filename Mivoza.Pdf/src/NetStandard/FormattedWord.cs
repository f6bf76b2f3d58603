using System;
using System.Collections.Generic;

using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents encapsulation of processed word.
    /// </summary>
    class FormattedWord : PdfFormattedBlock
    {
        #region Fields
        private List<PdfFormattedTextBlock> textBlocks;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of <see cref="FormattedWord"/> class.
        /// </summary>
        internal FormattedWord()
        {
            this.textBlocks = new List<PdfFormattedTextBlock>();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets collection of blocks.
        /// </summary>
        internal List<PdfFormattedTextBlock> TextBlocks
        {
            get
            {
                return this.textBlocks;
            }
        }

        /// <summary>
        /// Gets text of the word.
        /// </summary>
        internal string Text
        {
            get
            {
                string text = "";
                // A single block returns its text directly; several blocks are joined in order.
                if (this.textBlocks.Count == 1)
                {
                    text = this.textBlocks[0].Text;
                }
                else
                {
                    for (int i = 0; i < this.textBlocks.Count; i++)
                    {
                        text += this.textBlocks[i].Text;
                    }
                }

                return text;
            }
        }

        internal override double ChangePlugin
        {
            get
            {
                double width = 0;
                for (int i = 0; i < this.textBlocks.Count; i++)
                {
                    // The word's width is the sum of its pieces, including any script widths they
                    // carry.
                    width += this.textBlocks[i].ChangePlugin;
                }

                return width;
            }
        }
        #endregion

        #region Method(s) - override

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public virtual string GetText()
        {
            return this.Text;
        }
        #endregion
    }
}
