using Mivoza.Pdf;
using Mivoza.Pdf.LogicalStructure;

using System;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Paragraph list with helpers that build a paragraph and append it in one call.
    /// </summary>
    public class PdfFormattedParagraphCollection : Collection<PdfFormattedParagraph>
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedParagraphCollection"/> class.
        /// </summary>
        internal PdfFormattedParagraphCollection()
            : base()
        {
        }

        #endregion

        #region Method(s)
        /// <summary>
        /// Creates and adds paragraph at the end of the collection.
        /// </summary>
        /// <param name="content">
        /// Paragraph text.
        /// </param>
        /// <returns>
        /// Paragraph instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="content"/> is null.
        /// </exception>
        public PdfFormattedParagraph Add(string content)
        {
            // Empty text is allowed and yields a paragraph with a single empty text block.
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            PdfFormattedParagraph paragraph = new PdfFormattedParagraph(content);
            this.Add(paragraph);
            return paragraph;
        }

        /// <summary>
        /// Creates and adds paragraph at the end of the collection.
        /// </summary>
        /// <param name="blocks">
        /// Paragraph text blocks.
        /// </param>
        /// <returns>
        /// Paragraph instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="blocks"/> is null.
        /// </exception>
        public PdfFormattedParagraph Add(params PdfFormattedBlock[] blocks)
        {
            // Null entries inside the array are skipped by the paragraph constructor.
            if (blocks == null)
            {
                throw new ArgumentNullException("blocks");
            }
            // The paragraph keeps references to the given blocks, so later changes to a block show
            // in this paragraph.
            PdfFormattedParagraph paragraph = new PdfFormattedParagraph(blocks);
            this.Add(paragraph);
            return paragraph;
        }

        #endregion
    }
}
