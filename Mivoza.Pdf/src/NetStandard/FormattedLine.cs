/*
 * Holds one laid-out line of blocks together with the paragraph it came from and flags set by
 * layout code. Height, descent and width are recomputed from the blocks on every read, so they
 * follow any change to the block list. GetXOffset places the line horizontally from the
 * paragraph's indents, bullet and alignment. ConcatenateBlocks and TrimTrailingWhitespace rewrite
 * the block list in place, so running them before reading Width changes the result.
 */
using System;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents a line.
    /// </summary>
    class FormattedLine
    {
        #region Fields

        private PdfFormattedBlockCollection blocks;

        /// <summary>
        /// These flags are only stored here. In this class only GetXOffset reads WrapLine, and
        /// BreakLine and EndOfParagraph are left to callers.
        /// </summary>
        private bool breakLine;
        private bool wrapLine;
        private bool endOfParagraph;

        /// <summary>
        /// Must be set before GetXOffset is called, because that method reads indentation, bullet
        /// and alignment from it without a null check.
        /// </summary>
        private PdfFormattedParagraph paragraph;

        private double spacingAfter;
        private double firstLineIndent;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of <see cref="FormattedLine"/> class.
        /// </summary>
        internal FormattedLine()
        {
            this.blocks = new PdfFormattedBlockCollection();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets collection of blocks in a line.
        /// </summary>
        internal PdfFormattedBlockCollection Blocks
        {
            get
            {
                return this.blocks;
            }
        }

        /// <summary>
        /// Gets maximum line height.
        /// </summary>
        internal double Height
        {
            get
            {
                double height = 0;

                for (int i = 0; i < this.blocks.Count; i++)
                {
                    // Largest SplitQueue among the blocks; an empty line gives 0.
                    // FormattedLineCollection.Height sums these values over its lines.
                    height = Math.Max(height, this.blocks[i].SplitQueue);
                }

                return height;
            }
        }

        /// <summary>
        /// Gets maximum block descent.
        /// </summary>
        internal double Descent
        {
            get
            {
                double descent = 0;

                for (int i = 0; i < this.blocks.Count; i++)
                {
                    // Largest PublishServer among the blocks; an empty line gives 0.
                    descent = Math.Max(descent, this.blocks[i].PublishServer);
                }

                return descent;
            }
        }

        /// <summary>
        /// Gets summary line width.
        /// </summary>
        internal double Width
        {
            get
            {
                double width = 0;

                for (int i = 0; i < this.blocks.Count; i++)
                {
                    // Sum of ChangePlugin over all blocks; an empty line gives 0.
                    width += this.blocks[i].ChangePlugin;
                }

                return width;
            }
        }

        /// <summary>
        /// Gets or sets break line flag.
        /// </summary>
        internal bool BreakLine
        {
            get
            {
                return this.breakLine;
            }

            set
            {
                this.breakLine = value;
            }
        }

        /// <summary>
        /// Gets or sets wrap line flag.
        /// </summary>
        internal bool WrapLine
        {
            get
            {
                return this.wrapLine;
            }

            set
            {
                this.wrapLine = value;
            }
        }

        /// <summary>
        /// Gets or sets end of paragraph flag.
        /// </summary>
        internal bool EndOfParagraph
        {
            get
            {
                return this.endOfParagraph;
            }

            set
            {
                this.endOfParagraph = value;
            }
        }

        /// <summary>
        /// Gets or sets a paragraph this line originates from.
        /// </summary>
        internal PdfFormattedParagraph Paragraph
        {
            get
            {
                return this.paragraph;
            }

            set
            {
                this.paragraph = value;
            }
        }

        /// <summary>
        /// Gets or sets space after line.
        /// </summary>
        internal double SpacingAfter
        {
            get
            {
                return this.spacingAfter;
            }

            set
            {
                this.spacingAfter = value;
            }
        }

        /// <summary>
        /// Gets or sets paragraph first line indent.
        /// </summary>
        internal double FirstLineIndent
        {
            get
            {
                return this.firstLineIndent;
            }

            set
            {
                this.firstLineIndent = value;
            }
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// Calculates line x offset.
        /// </summary>
        /// <param name="line">
        /// Line.
        /// </param>
        /// <param name="paragraphWidth">
        /// Paragraph width.
        /// </param>
        /// <returns>
        /// X offset.
        /// </returns>
        internal static double GetXOffset(FormattedLine line, double paragraphWidth)
        {
            // The bullet's width counts only on lines that are not wrap lines. It narrows the
            // space left for alignment and moves the text right by the same amount.
            double bulletWidth = (line.Paragraph.Bullet != null && !line.WrapLine) ? line.Paragraph.Bullet.ChangePlugin : 0;
            double width = paragraphWidth - line.Paragraph.LeftIndentation - line.Paragraph.RightIndentation - bulletWidth;
            double xOffset = line.Paragraph.LeftIndentation + bulletWidth;

            // A first-line indent of zero or more shifts only wrap lines, while a negative one
            // shifts only the other lines right by its magnitude. Example: width 500, indents 20
            // and 10, a 15-wide bullet on a non-wrap line, indent -15 and a centered line of width
            // 300. The available width is 455, the offset becomes 20 + 15 + 15 = 50, and then 50 +
            // (455 - 300) / 2 = 127.5.
            if (line.WrapLine)
            {
                if (line.Paragraph.FirstLineIndent >= 0)
                {
                    xOffset += line.Paragraph.FirstLineIndent;
                }
            }

            if (!line.WrapLine)
            {
                if (line.Paragraph.FirstLineIndent < 0)
                {
                    xOffset -= line.Paragraph.FirstLineIndent;
                }
            }

            // Center splits the free space evenly and Right pushes the line to the right edge.
            // Left or any other value keeps the offset from the indents. A line wider than the
            // available space gives a negative shift.
            if (line.Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Center)
            {
                xOffset += (width - line.Width) / 2;
            }
            else if (line.Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Right)
            {
                xOffset = xOffset + width - line.Width;
            }

            return xOffset;
        }

        /// <summary>
        /// Concatenates text blocks with identitical formatting.
        /// </summary>
        internal void ConcatenateBlocks()
        {
            // Compares block i with its neighbour j = i + 1. After a merge, j is removed and i
            // stays, so a run of matching blocks collapses into one; otherwise i advances.
            // Example: A, B, C where A matches B but B does not match C gives AB, C. An empty or
            // single-block line stops at once.
            int i = 0;
            int j = 1;
            while (true)
            {
                if (j >= this.blocks.Count)
                {
                    break;
                }

                if (this.blocks[i].DisconnectServer(this.blocks[j]))
                {
                    this.blocks[i].SearchOutline(this.blocks[j]);
                    this.blocks.RemoveAt(j);
                }
                else
                {
                    i++;
                    j = i + 1;
                }
            }
        }

        /// <summary>
        /// Trim trailing whitespace from last block.
        /// </summary>
        internal void TrimTrailingWhitespace()
        {
            // Walks from the end. Blocks that are not text blocks are passed over, whitespace-only
            // text blocks are removed, and the first text block with other content is trimmed and
            // ends the walk. Removing at i does not move the blocks still to be visited, which all
            // lie below i.
            for (int i = this.blocks.Count - 1; i >= 0; i--)
            {
                PdfFormattedTextBlock textBlock = this.blocks[i] as PdfFormattedTextBlock;
                if (textBlock != null)
                {
                    string text = textBlock.Text.TrimEnd(new char[] { ' ', '\r', '\n', '\t' });
                    if (text == "")
                    {
                        // A whitespace-only block at index 0 is kept with its text unchanged, so
                        // the line never loses its first block.
                        if (i > 0)
                        {
                            this.blocks.RemoveAt(i);
                        }
                    }
                    else
                    {
                        textBlock.Text = text;
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
