using System;
using System.Collections.Generic;

using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics.FormattedContent
{
    /// <summary>
    /// Rich text made of paragraphs of formatted blocks. It is laid out in lines of a given width
    /// that break between words; a word ending in a line feed ends its line.
    /// </summary>
    public class PdfFormattedContent
    {
        #region Fields

        private PdfFormattedParagraphCollection paragraphs;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedContent"/> class.
        /// </summary>
        public PdfFormattedContent()
        {
            this.paragraphs = new PdfFormattedParagraphCollection();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="PdfFormattedContent"/> class with copies of
        /// the paragraphs of another content; the paragraphs share their blocks with the source.
        /// </summary>
        public PdfFormattedContent(PdfFormattedContent source)
            : this()
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            for (int i = 0; i < source.paragraphs.Count; i++)
            {
                this.paragraphs.Add(new PdfFormattedParagraph(source.paragraphs[i]));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the paragraphs of the content.
        /// </summary>
        public PdfFormattedParagraphCollection Paragraphs
        {
            get
            {
                return this.paragraphs;
            }
        }

        #endregion

        #region Method(s)

        /// <summary>
        /// Gets the height of the content laid out in the width.
        /// </summary>
        internal double GetHeight(double width)
        {
            FormattedLineCollection lines = this.GetLines(width);
            double height = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                height += GetLineStep(lines[i]);
            }
            return height;
        }

        /// <summary>
        /// Divides the content laid out in the width into the lines that fit in the height and the
        /// rest; a paragraph is divided between its lines. Either part is null when it is empty.
        /// </summary>
        internal PdfFormattedContent[] Split(double width, double height)
        {
            PdfFormattedContent first = new PdfFormattedContent();
            PdfFormattedContent rest = new PdfFormattedContent();
            double usedHeight = 0;
            for (int i = 0; i < this.paragraphs.Count; i++)
            {
                PdfFormattedParagraph paragraph = this.paragraphs[i];
                if (rest.paragraphs.Count > 0)
                {
                    rest.paragraphs.Add(paragraph);
                    continue;
                }

                List<List<FormattedWord>> wordLines = BreakLines(paragraph, width);
                int fitted = 0;
                while (fitted < wordLines.Count)
                {
                    double step = GetLineStep(CreateLine(paragraph, wordLines[fitted], fitted == 0, fitted == wordLines.Count - 1));
                    if (usedHeight + step > height)
                    {
                        break;
                    }
                    usedHeight += step;
                    fitted++;
                }

                if (fitted == wordLines.Count)
                {
                    first.paragraphs.Add(paragraph);
                }
                else if (fitted == 0)
                {
                    rest.paragraphs.Add(paragraph);
                }
                else
                {
                    // The head ends without space after, the tail starts without bullet and space
                    // before.
                    PdfFormattedParagraph head = CreatePart(paragraph, wordLines, 0, fitted);
                    head.SpacingAfter = 0;
                    first.paragraphs.Add(head);
                    PdfFormattedParagraph tail = CreatePart(paragraph, wordLines, fitted, wordLines.Count);
                    tail.Bullet = null;
                    tail.SpacingBefore = 0;
                    rest.paragraphs.Add(tail);
                }
            }

            return new PdfFormattedContent[] { first.paragraphs.Count > 0 ? first : null, rest.paragraphs.Count > 0 ? rest : null };
        }

        /// <summary>
        /// Draws the content laid out in the width with its top-left corner at (x, y).
        /// </summary>
        internal void Draw(PdfGraphics graphics, double x, double y, double width)
        {
            FormattedLineCollection lines = this.GetLines(width);
            double top = y;
            for (int i = 0; i < lines.Count; i++)
            {
                FormattedLine line = lines[i];
                if (line.WrapLine)
                {
                    top += line.Paragraph.SpacingBefore;
                }
                line.ConcatenateBlocks();
                line.TrimTrailingWhitespace();
                double left = x + FormattedLine.GetXOffset(line, width);
                // Blocks of different sizes share the baseline under the highest ascent.
                double baseline = top + line.Descent;
                for (int j = 0; j < line.Blocks.Count; j++)
                {
                    PdfFormattedTextBlock block = line.Blocks[j] as PdfFormattedTextBlock;
                    if (block != null && block.Text.Length > 0)
                    {
                        PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
                        layout.X = left;
                        layout.Y = baseline - block.PublishServer;
                        graphics.DrawString(block.Text, new PdfStringAppearanceOptions(block.Font, null, block.TextColor), layout, block.StructureElement);
                    }
                    left += line.Blocks[j].ChangePlugin;
                }
                top += line.Height + line.SpacingAfter;
            }
        }

        /// <summary>
        /// Lays every paragraph out in lines of the width.
        /// </summary>
        private FormattedLineCollection GetLines(double width)
        {
            FormattedLineCollection lines = new FormattedLineCollection();
            for (int i = 0; i < this.paragraphs.Count; i++)
            {
                List<List<FormattedWord>> wordLines = BreakLines(this.paragraphs[i], width);
                for (int j = 0; j < wordLines.Count; j++)
                {
                    lines.Add(CreateLine(this.paragraphs[i], wordLines[j], j == 0, j == wordLines.Count - 1));
                }
            }
            return lines;
        }

        /// <summary>
        /// The height a line takes with the space before its paragraph and the space after it.
        /// </summary>
        private static double GetLineStep(FormattedLine line)
        {
            return (line.WrapLine ? line.Paragraph.SpacingBefore : 0) + line.Height + line.SpacingAfter;
        }

        /// <summary>
        /// Makes the line of a paragraph from its words. WrapLine marks the first line of the
        /// paragraph, which starts with the bullet and takes the first line indent (see
        /// FormattedLine.GetXOffset).
        /// </summary>
        private static FormattedLine CreateLine(PdfFormattedParagraph paragraph, List<FormattedWord> words, bool firstLine, bool lastLine)
        {
            FormattedLine line = new FormattedLine();
            line.Paragraph = paragraph;
            line.WrapLine = firstLine;
            line.EndOfParagraph = lastLine;
            line.SpacingAfter = lastLine ? paragraph.SpacingAfter : 0;
            if (firstLine && paragraph.Bullet != null)
            {
                // A copy, since merging blocks of the line changes the first of them.
                PdfFormattedTextBlock bullet = paragraph.Bullet as PdfFormattedTextBlock;
                line.Blocks.Add(bullet != null ? new PdfFormattedTextBlock(bullet) : paragraph.Bullet);
            }
            for (int i = 0; i < words.Count; i++)
            {
                for (int j = 0; j < words[i].TextBlocks.Count; j++)
                {
                    line.Blocks.Add(words[i].TextBlocks[j]);
                }
            }
            return line;
        }

        /// <summary>
        /// Breaks the words of a paragraph into lines: a word that does not fit after the words
        /// already on a line starts the next one; trailing spaces may run past the width.
        /// </summary>
        private static List<List<FormattedWord>> BreakLines(PdfFormattedParagraph paragraph, double width)
        {
            List<List<FormattedWord>> lines = new List<List<FormattedWord>>();
            List<FormattedWord> words = paragraph.Words;
            List<FormattedWord> line = null;
            double lineWidth = 0;
            double bulletWidth = paragraph.Bullet != null ? paragraph.Bullet.ChangePlugin : 0;
            for (int i = 0; i < words.Count; i++)
            {
                // The room of the current line is what FormattedLine.GetXOffset leaves beside the
                // indents and the bullet, which starts the first line and indents the others.
                double indent = lines.Count <= 1 ? Math.Max(paragraph.FirstLineIndent, 0) : Math.Max(-paragraph.FirstLineIndent, 0);
                double room = width - paragraph.LeftIndentation - paragraph.RightIndentation - indent - bulletWidth;

                List<PdfFormattedTextBlock> blocks = words[i].TextBlocks;
                PdfFormattedTextBlock last = blocks[blocks.Count - 1];
                double trailing = last.Font.DeployClient(last.Text) - last.Font.DeployClient(last.Text.TrimEnd(' ', '\n'));
                double wordWidth = words[i].ChangePlugin;
                if (line == null || (line.Count > 0 && lineWidth + wordWidth - trailing > room))
                {
                    line = new List<FormattedWord>();
                    lines.Add(line);
                    lineWidth = 0;
                }
                line.Add(words[i]);
                lineWidth += wordWidth;
                if (last.Text.EndsWith("\n"))
                {
                    line = null;
                }
            }
            return lines;
        }

        /// <summary>
        /// A copy of the paragraph holding the blocks of the given lines.
        /// </summary>
        private static PdfFormattedParagraph CreatePart(PdfFormattedParagraph paragraph, List<List<FormattedWord>> wordLines, int start, int end)
        {
            PdfFormattedParagraph part = new PdfFormattedParagraph(paragraph);
            part.StructureElement = paragraph.StructureElement;
            part.Blocks.Clear();
            for (int i = start; i < end; i++)
            {
                for (int j = 0; j < wordLines[i].Count; j++)
                {
                    for (int k = 0; k < wordLines[i][j].TextBlocks.Count; k++)
                    {
                        part.Blocks.Add(wordLines[i][j].TextBlocks[k]);
                    }
                }
            }
            return part;
        }

        #endregion
    }
}
