using System;
using System.Text;

using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Provides object used for drawing text using <see cref="PdfFormattedBlock" /> list.
    /// </summary>
    public class PdfFormattedParagraph
    {
        #region Fields

        private PdfFormattedBlockCollection blocks;

        private PdfStringHorizontalAlign horizontalAlign;

        private PdfFormattedParagraphLineSpacing lineSpacingMode;

        private double lineSpacing;
        private double spacingBefore;
        private double spacingAfter;
        private double firstLineIndent;
        private double leftIndentation;
        private double rightIndentation;

        private PdfFormattedBlock bullet;

        private PdfStructureElement structureElement;

        private PdfBrush backgroundColor;

        private double backgroundBaselineOffset;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedParagraph"/> class.
        /// </summary>
        public PdfFormattedParagraph()
        {
            // Defaults are left alignment and single line spacing; every numeric setting starts at
            // zero.
            this.blocks = new PdfFormattedBlockCollection();
            this.horizontalAlign = PdfStringHorizontalAlign.Left;
            this.lineSpacingMode = PdfFormattedParagraphLineSpacing.Single;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedParagraph"/> class.
        /// </summary>
        public PdfFormattedParagraph(string text)
            : this()
        {
            this.blocks.Add(new PdfFormattedTextBlock(text));
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedParagraph"/> class.
        /// </summary>
        public PdfFormattedParagraph(string text, PdfFont font)
            : this()
        {
            this.blocks.Add(new PdfFormattedTextBlock(text, font));
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedParagraph"/> class.
        /// </summary>
        public PdfFormattedParagraph(params PdfFormattedBlock[] blocks)
            : this()
        {
            // Null entries in the array are dropped silently, but a null array itself is rejected.
            if (blocks == null)
            {
                throw new ArgumentNullException("blocks");
            }
            for (int i = 0; i < blocks.Length; i++)
            {
                if (blocks[i] != null)
                {
                    this.blocks.Add(blocks[i]);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedParagraph"/> class.
        /// </summary>
        public PdfFormattedParagraph(PdfFormattedParagraph source)
            : this()
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            // Copies settings and block references; the blocks and the bullet are shared with the
            // source, not cloned.
            this.horizontalAlign = source.horizontalAlign;
            this.lineSpacingMode = source.lineSpacingMode;
            this.lineSpacing = source.lineSpacing;
            this.spacingBefore = source.spacingBefore;
            this.spacingAfter = source.spacingAfter;
            this.firstLineIndent = source.firstLineIndent;
            this.leftIndentation = source.leftIndentation;
            this.rightIndentation = source.rightIndentation;
            // StructureElement, BackgroundColor and BackgroundBaselineOffset are not copied and
            // start unset.
            this.bullet = source.bullet;
            for (int i = 0; i < source.Blocks.Count; i++)
            {
                if (source.Blocks[i] != null)
                {
                    this.blocks.Add(source.Blocks[i]);
                }
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets collection of blocks in paragraph.
        /// </summary>
        public PdfFormattedBlockCollection Blocks
        {
            get
            {
                return this.blocks;
            }
        }

        /// <summary>
        /// Gets or sets paragraph horizontal alignment (default is <see cref="PdfStringHorizontalAlign.Left"/>).
        /// </summary>
        public PdfStringHorizontalAlign HorizontalAlign
        {
            get
            {
                return this.horizontalAlign;
            }

            set
            {
                this.horizontalAlign = value;
            }
        }

        /// <summary>
        /// Gets or sets paragraph line spacing mode (default is <see cref="PdfFormattedParagraphLineSpacing.Single"/>).
        /// </summary>
        public PdfFormattedParagraphLineSpacing LineSpacingMode
        {
            get
            {
                return this.lineSpacingMode;
            }

            set
            {
                this.lineSpacingMode = value;
            }
        }

        /// <summary>
        /// Gets or sets paragraph line spacing.
        /// </summary>
        public double LineSpacing
        {
            get
            {
                return this.lineSpacing;
            }

            set
            {
                this.lineSpacing = value;
            }
        }

        /// <summary>
        /// Gets or sets space before paragraph.
        /// </summary>
        public double SpacingBefore
        {
            get
            {
                return this.spacingBefore;
            }

            set
            {
                this.spacingBefore = value;
            }
        }

        /// <summary>
        /// Gets or sets space after paragraph.
        /// </summary>
        public double SpacingAfter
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
        public double FirstLineIndent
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

        /// <summary>
        /// Gets or sets paragraph left indentation.
        /// </summary>
        public double LeftIndentation
        {
            get
            {
                return this.leftIndentation;
            }

            set
            {
                this.leftIndentation = value;
            }
        }

        /// <summary>
        /// Gets or sets paragraph right indentation.
        /// </summary>
        public double RightIndentation
        {
            get
            {
                return this.rightIndentation;
            }

            set
            {
                this.rightIndentation = value;
            }
        }

        /// <summary>
        /// Gets or sets paragraph bullet.
        /// </summary>
        public PdfFormattedBlock Bullet
        {
            get
            {
                return this.bullet;
            }

            set
            {
                // The incoming bullet's CopyCondition is cleared and then set again once it is
                // stored; a bullet previously assigned keeps its own flag.
                if (value != null)
                {
                    value.CopyCondition = false;
                }
                this.bullet = value;
                if (this.bullet != null)
                {
                    this.bullet.CopyCondition = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets paragraph structure element.
        /// </summary>
        public PdfStructureElement StructureElement
        {
            get
            {
                return this.structureElement;
            }

            set
            {
                this.structureElement = value;
            }
        }

        /// <summary>
        /// Gets or sets paragraph background color.
        /// </summary>
        public PdfBrush BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }

            set
            {
                this.backgroundColor = value;
            }
        }

        /// <summary>
        /// Gets or sets background rectangle offset relative to baseline.
        /// </summary>
        public double BackgroundBaselineOffset
        {
            get
            {
                return this.backgroundBaselineOffset;
            }

            set
            {
                this.backgroundBaselineOffset = value;
            }
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < this.blocks.Count; i++)
            {
                text.Append(this.blocks[i].ToString());
            }
            return text.ToString();
        }

        /// <summary>
        /// Splits paragraph into words.
        /// </summary>
        internal System.Collections.Generic.List<FormattedWord> Words
        {
            get
            {
                // Builds a fresh list on every read, so callers must cache the result rather than
                // reading Words repeatedly.
                System.Collections.Generic.List<FormattedWord> words = new System.Collections.Generic.List<FormattedWord>();
                if (this.blocks.Count > 0)
                {
                    for (int i = 0; i < this.blocks.Count; i++)
                    {
                        // Assumes every block is a PdfFormattedTextBlock; any other block type
                        // yields null here and throws.
                        System.Collections.Generic.List<PdfFormattedTextBlock> blocks = (this.blocks[i] as PdfFormattedTextBlock).SplitToWords();
                        if (blocks.Count > 0)
                        {
                            int j = 0;
                            // Pieces from adjacent blocks with no whitespace at the boundary form
                            // one word, so "bo" + "ld" in two styles still wraps as one unit.
                            if (words.Count > 0)
                            {
                                string lastBlockText = words[words.Count - 1].TextBlocks[words[words.Count - 1].TextBlocks.Count - 1].Text;
                                // The previous piece is checked only for a trailing space or line
                                // feed, because SplitToWords has already removed carriage returns
                                // and turned tabs into spaces.
                                bool lastBlockEndsWithWhiteSpace = lastBlockText.EndsWith(" ") || lastBlockText.EndsWith("\n");
                                string nextBlockText = blocks[0].Text;
                                bool nextBlockStartsWithWhiteSpace = nextBlockText.StartsWith(" ") || nextBlockText.StartsWith("\n") || nextBlockText.StartsWith("\r");
                                if (!lastBlockEndsWithWhiteSpace && !nextBlockStartsWithWhiteSpace)
                                {
                                    words[words.Count - 1].TextBlocks.Add(blocks[0]);
                                    // The first piece is consumed by the merge, so only the
                                    // remaining pieces start new words.
                                    j++;
                                }
                            }
                            while (j < blocks.Count)
                            {
                                FormattedWord word = new FormattedWord();
                                words.Add(word);
                                word.TextBlocks.Add(blocks[j]);
                                j++;
                            }
                        }
                    }
                }
                return words;
            }
        }

        /// <summary>
        /// Gets a value indicating whether any block has an action.
        /// </summary>
        internal bool HasActions
        {
            get
            {
                for (int i = 0; i < this.blocks.Count; i++)
                {
                    // True as soon as one block carries an action; an empty paragraph reports
                    // false.
                    if (this.blocks[i].Action != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion
    }
}
