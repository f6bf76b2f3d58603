/*
 * Holds a run of text with one font, text and background brushes, a background offset and attached
 * superscript and subscript runs, and supplies the per-block values that line layout adds up.
 * SplitToWords turns one block into word-sized copies made through CreateSubBlock, which uses the
 * copy constructor and drops the scripts; the scripts are then moved onto the last word. Once
 * lines are built, DisconnectServer decides whether two neighbouring blocks may be joined, and
 * SearchOutline appends one into the other. The constructors and the Text setter keep the text
 * non-null.
 */
using System;
using System.Collections.Generic;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Provides object that represents text block in formatted paragraph (<see cref="PdfFormattedParagraph"/>).
    /// </summary>
    public class PdfFormattedTextBlock : PdfFormattedBlock
    {
        #region Fields
        /// <summary>
        /// Backing store for JoinSymbol; it is only written through that setter and never computed
        /// in this class.
        /// </summary>
        private double layoutValue;
        protected string text;
        private PdfFont font;
        private PdfBrush textColor;
        private PdfBrush backgroundColor;

        private double backgroundBaselineOffset; // background rectangle offset relative to baseline.
        /// <summary>
        /// Blocks attached as superscript to this block. Their ChangePlugin values feed this
        /// block's ChangePlugin, and their PublishServer values feed SuperscriptOffset. Each
        /// constructor creates both script lists, so they are not null.
        /// </summary>
        private List<PdfFormattedTextBlock> superscript;
        private List<PdfFormattedTextBlock> subscript;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedTextBlock"/> class.
        /// </summary>
        public PdfFormattedTextBlock()
            : this("")
        {
		}

		/// <summary>
		/// Initializes a new instance of <see cref="PdfFormattedTextBlock"/> class.
		/// </summary>
		public PdfFormattedTextBlock(string text)
        {
            // A null text becomes an empty string, so later code can read Text.Length and call
            // Replace without null checks. The default font is Helvetica at size 10 and the
            // default brush is black.
            this.text = (text != null) ? text : "";
            this.font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10);
            this.textColor = new PdfBrush(PdfRgbColor.Black);
            this.superscript = new List<PdfFormattedTextBlock>();
            this.subscript = new List<PdfFormattedTextBlock>();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedTextBlock"/> class.
        /// </summary>
        public PdfFormattedTextBlock(string text, PdfFont font)
        {
            this.text = (text != null) ? text : "";
            // Unlike the Font setter, this stores the font without a null check. With a null font,
            // SplitQueue and PublishServer return 0 and ChangePlugin counts only the scripts.
            this.font = font;
            this.textColor = new PdfBrush(PdfRgbColor.Black);
            this.superscript = new List<PdfFormattedTextBlock>();
            this.subscript = new List<PdfFormattedTextBlock>();
        }
        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedTextBlock"/> class.
        /// </summary>
        internal PdfFormattedTextBlock(PdfFormattedTextBlock source)
        {
            // Copies references, not deep clones. The font, brushes, action and structure element
            // are shared with the source. The new script lists hold the same block objects as the
            // source lists, so a change to a shared script block shows in both.
            this.text = source.Text;
            this.font = source.Font;
            this.textColor = source.TextColor;
            this.backgroundColor = source.BackgroundColor;
            this.backgroundBaselineOffset = source.backgroundBaselineOffset;
            this.action = source.Action;
            this.StructureElement = source.StructureElement;
            this.superscript = new List<PdfFormattedTextBlock>();
            this.superscript.AddRange(source.Superscript);
            this.subscript = new List<PdfFormattedTextBlock>();
            this.subscript.AddRange(source.Subscript);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the font's DeployMenuItem, or 0 when no font is set; FormattedLine.Height takes
        /// the largest of these values over a line.
        /// </summary>
        internal override double SplitQueue
        {
            get
            {
                if (this.font == null)
                {
                    return 0;
                }

                return this.font.DeployMenuItem;
            }
        }

        /// <summary>
        /// Returns the font's TestStream, or 0 when no font is set. FormattedLine.Descent takes the
        /// largest of these values, and the script offsets below scale them.
        /// </summary>
        internal override double PublishServer
        {
            get
            {
                if (this.font == null)
                {
                    return 0;
                }

                return this.font.TestStream;
            }
        }

        /// <summary>
        /// Adds the font's DeployClient result for the text to the larger of the superscript and
        /// subscript totals, not to both. Example: text 20, superscripts 6 and subscripts 4 give
        /// 26. FormattedWord and FormattedLine.Width sum these values, and GetXOffset uses it for a
        /// bullet.
        /// </summary>
        internal override double ChangePlugin
        {
            get
            {
                double width = 0;
                if (this.font != null && this.text != null)
                {
                    width = this.font.DeployClient(this.text);
                }
                width += Math.Max(SuperscriptWidth, SubscriptWidth);
                return width;
            }
        }

        /// <summary>
        /// Gets superscript summary width.
        /// </summary>
        internal double SuperscriptWidth
        {
            // Adds ChangePlugin of each superscript block, which also counts any scripts those
            // blocks carry; an empty list gives 0.
            get
            {
                double width = 0;
                for (int i = 0; i < this.superscript.Count; i++)
                {
                    width += this.superscript[i].ChangePlugin;
                }
                return width;
            }
        }

        /// <summary>
        /// Gets superscript vertical offset.
        /// </summary>
        internal double SuperscriptOffset
        {
            // Starts from this block's PublishServer and subtracts 0.65 of the largest
            // PublishServer among the superscript blocks. Example: an own value of 3 and a largest
            // child of 2 give 3 - 1.3 = 1.7; with no superscripts the result is just the own
            // value.
            get
            {
                double height = 0;
                for (int i = 0; i < this.superscript.Count; i++)
                {
                    height = Math.Max(this.superscript[i].PublishServer, height);
                }
                return this.PublishServer - (0.65 * height);
            }
        }

        /// <summary>
        /// Gets subscript summary width.
        /// </summary>
        internal double SubscriptWidth
        {
            get
            {
                double width = 0;
                for (int i = 0; i < this.subscript.Count; i++)
                {
                    width += this.subscript[i].ChangePlugin;
                }
                return width;
            }
        }

        /// <summary>
        /// Gets subscript vertical offset.
        /// </summary>
        internal double SubscriptOffset
        {
            // Scales the largest PublishServer among the subscript blocks by -0.3, without using
            // this block's own value. Example: a largest child of 2 gives -0.6, and no subscripts
            // give zero.
            get
            {
                double depth = 0;
                for (int i = 0; i < this.subscript.Count; i++)
                {
                    depth = Math.Max(this.subscript[i].PublishServer, depth);
                }
                return -0.3 * depth;
            }
        }

        /// <summary>
        /// Plain storage for a value that other code sets and reads; nothing in this class computes
        /// or uses it.
        /// </summary>
        internal override double JoinSymbol
        {
            get
            {
                return this.layoutValue;
            }

            set
            {
                this.layoutValue = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the text contains a space.
        /// </summary>
        internal override bool SortConnection
        {
            // Only the space character counts here; tabs and newlines do not, and an empty text
            // returns false.
            get
            {
                for (int i = 0; i < this.text.Length; i++)
                {
                    if (this.text[i] == ' ')
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets text.
        /// </summary>
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                // Null is turned into an empty string, keeping the non-null text that
                // SortConnection and SplitToWords use directly.
                this.text = (value != null) ? value : "";
            }
        }

        /// <summary>
        /// Gets or sets font.
        /// </summary>
        public PdfFont Font
        {
            get
            {
                return this.font;
            }

            set
            {
                // Setting a null font throws ArgumentNullException with the parameter name Font.
                if (value == null)
                {
                    throw new ArgumentNullException("Font");
                }

                this.font = value;
            }
        }

        /// <summary>
        /// Gets or sets text color.
        /// </summary>
        public PdfBrush TextColor
        {
            get
            {
                return this.textColor;
            }

            set
            {
                this.textColor = value;
            }
        }

        /// <summary>
        /// Gets or sets text background color.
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

        /// <summary>
        /// Gets collection of blocks applied to superscript.
        /// </summary>
        public List<PdfFormattedTextBlock> Superscript
        {
            get
            {
                return this.superscript;
            }
        }

        /// <summary>
        /// Gets collection of blocks applied to subscript.
        /// </summary>
        public List<PdfFormattedTextBlock> Subscript
        {
            get
            {
                return this.subscript;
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
            return this.text;
        }

        /// <summary>
        /// Builds a copy of this block through the copy constructor that holds only the given slice
        /// of the text. It then clears the copied script lists, so a slice never carries the
        /// scripts. Substring throws ArgumentOutOfRangeException when the range falls outside the
        /// text.
        /// </summary>
        internal virtual PdfFormattedTextBlock CreateSubBlock(int startIndex, int length)
        {
            PdfFormattedTextBlock formattedTextBlock = new PdfFormattedTextBlock(this)
            {
                Text = this.Text.Substring(startIndex, length)
            };
            formattedTextBlock.Superscript.Clear();
            formattedTextBlock.Subscript.Clear();
            return formattedTextBlock;
        }
        /// <summary>
        /// Splits block with whitespaces in text to list of words.
        /// </summary>
        internal List<PdfFormattedTextBlock> SplitToWords()
        {
            List<PdfFormattedTextBlock> words = new List<PdfFormattedTextBlock>();
            PdfFormattedTextBlock word = null;
            int prevSpaceIndex = 0;
            int spaceIndex = -1;
            // Carriage returns are removed and tabs become spaces, so only space and newline
            // remain as separators, and every index below refers to this cleaned string.
            string stringWithoutCarriageReturns = this.text.Replace("\r", "");
            stringWithoutCarriageReturns = stringWithoutCarriageReturns.Replace("\t", " ");
            // The split source is a script-free copy whose text is replaced by the cleaned string.
            // Slicing it instead of this block keeps each substring aligned with the cleaned
            // indices, which no longer match the original text once a carriage return has been
            // removed.
            PdfFormattedTextBlock splitBlock = this.CreateSubBlock(0, this.Text.Length);
            splitBlock.Text = stringWithoutCarriageReturns;
            // The loop ends when a pass leaves spaceIndex equal to prevSpaceIndex, which the
            // no-separator branch forces after it takes the last piece.
            while (prevSpaceIndex != spaceIndex)
            {
                // Finds the next space or newline at or after the current word start. IndexOfAny
                // returns -1 when none is left, including when the start equals the length.
                spaceIndex = stringWithoutCarriageReturns.IndexOfAny(new char[] { ' ', '\n' }, prevSpaceIndex);
                if (spaceIndex == -1)
                {
                    // Takes the rest of the string as the final word. This piece is empty when the
                    // text ended with a separator, and empty pieces are dropped below.
                    word = splitBlock.CreateSubBlock(prevSpaceIndex, stringWithoutCarriageReturns.Length - prevSpaceIndex);
                    spaceIndex = prevSpaceIndex;
                }
                else
                {
                    // Spaces after a word stay attached to it, so the scan runs over the whole run
                    // of spaces. If the run stops at a newline, that newline is kept in the word;
                    // otherwise the index steps back to the last space. Example: ab, two spaces,
                    // cd, newline, ef gives "ab  ", then cd with its newline, then "ef". A leading
                    // space before a gives a word that is just the space.
                    while (spaceIndex < stringWithoutCarriageReturns.Length && (stringWithoutCarriageReturns[spaceIndex] == ' '))
                    {
                        spaceIndex++;
                    }

                    if (spaceIndex >= stringWithoutCarriageReturns.Length || stringWithoutCarriageReturns[spaceIndex] != '\n')
                    {
                        spaceIndex--;
                    }

                    word = splitBlock.CreateSubBlock(prevSpaceIndex, spaceIndex - prevSpaceIndex + 1);
                    prevSpaceIndex = spaceIndex + 1;
                }
                if (word.Text.Length > 0)
                {
                    words.Add(word);
                }
            }

            // The scripts of the whole block go onto the last word only, so they follow the final
            // word and their width is counted once. An empty text returns an empty list and the
            // scripts are not carried over.
            if (words.Count > 0)
            {
                words[words.Count - 1].Superscript.AddRange(this.superscript);
                words[words.Count - 1].Subscript.AddRange(this.subscript);
            }

            return words;
        }

        /// <summary>
        /// Returns true only when block is a text block whose font, text color, background color
        /// and action match this block under ==, and the script lists checked on the next line are
        /// empty.
        /// </summary>
        internal override bool DisconnectServer(PdfFormattedBlock block)
        {
            bool allow = false;
            PdfFormattedTextBlock textBlock = block as PdfFormattedTextBlock;
            if (textBlock != null)
            {
                allow = this.font == textBlock.Font && this.textColor == textBlock.TextColor && this.backgroundColor == textBlock.BackgroundColor && this.action == textBlock.Action;
                allow = (allow && this.superscript.Count == 0 && this.subscript.Count == 0 && textBlock.superscript.Count == 0 && textBlock.superscript.Count == 0);
            }

            // A block that is a ConfigCollection is refused whatever the checks above found.
            if (block is Mivoza.Pdf.NetStandard.ConfigCollection)
            {
                allow = false;
            }

            return allow;
        }
        /// <summary>
        /// Appends the other block's text and script lists to this block; a block that is not a
        /// text block leaves this one unchanged. ConcatenateBlocks calls it only after
        /// DisconnectServer has returned true, then removes the other block.
        /// </summary>
        internal override void SearchOutline(PdfFormattedBlock block)
        {
            PdfFormattedTextBlock textBlock = block as PdfFormattedTextBlock;
            if (textBlock != null)
            {
                this.text += textBlock.Text;
                this.superscript.AddRange(textBlock.superscript);
                this.subscript.AddRange(textBlock.subscript);
            }
        }
        #endregion
    }
}
