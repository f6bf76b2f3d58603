/*
 * Offers static helpers for laying out text: classifying a string's script, picking a code from
 * whether a pen and brush carry colours, shifting a drawing point for alignment and rotation,
 * breaking text into width-fitted lines, and keeping the lines that fit a box height. The list
 * from AddStore is the input that UnregisterResource trims. UnregisterResource also reports where
 * the first kept line sits, using the font's TestStream as the ascent and ClearImage as the line
 * height.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    internal class LineAttribute
    {
        internal static int LoadMenu(string text)
        {
            // Returns 0 when no char is above 255, 1 when some are, 2 for Hangul, 3 for
            // 13312–40959 and 4 for 12352–12543. Hangul and the last block end the scan, while 3
            // can still be replaced by a later match, so "漢か" gives 4.
            int text_analysis_result = 0;
            for (int n = 0; n < text.Length; n++)
            {
                if (text[n] > 255 && text_analysis_result == 0)
                {
                    text_analysis_result = 1;
                }

                // Hangul Jamo,   Hangul compat-jamo,       Hangul syllables.
                if ((text[n] >= 4352 && text[n] <= 4607) || (text[n] >= 12592 && text[n] <= 12687) || (text[n] >= 44032 && text[n] <= 55203))
                {
                    text_analysis_result = 2;
                    break;
                }

                //CJK uni. ext. A,   uni.
                if (text[n] >= 13312 && text[n] <= 40959)
                {
                    text_analysis_result = 3;
                }

                // Hiragana.
                if (text[n] >= 12352 && text[n] <= 12543)
                {
                    text_analysis_result = 4;
                    break;
                }
            }

            return text_analysis_result;
        }

        internal static int ChangeTemplate(PdfPen pen, PdfBrush brush)
        {
            // Gives 2 when the pen and brush both have a colour, 1 for the pen only, 0 for the
            // brush only, and 3 otherwise, including when both arguments are null.
            int position = 3;
            if (pen != null && pen.Color != null && brush != null && brush.Color != null)
                position = 2;
            else if (pen != null && pen.Color != null)
                position = 1;
            else if (brush != null && brush.Color != null)
                position = 0;

            return position;
        }

        internal static void ViewLine(string text, PdfFont font, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, ref double positionX, ref double positionY, double rotation)
        {
            ViewLine(font.SaveStore(text), font, horizontalAlign, verticalAlign, ref positionX, ref positionY, rotation);
        }

        internal static void ViewLine(double width, PdfFont font, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, ref double positionX, ref double positionY, double rotation)
        {
            // Offsets run from the aligned point: TestStream or half of it for Top or Middle, and
            // the width or half of it for Right or Center. For example, width 100 with Center and
            // Top alignment and a TestStream of 8 gives offsets of 50 and 8.
            double x = 0;
            double y = 0;

            if (verticalAlign == PdfStringVerticalAlign.Top)
                y = font.TestStream;
            if (verticalAlign == PdfStringVerticalAlign.Middle)
                y = font.TestStream / 2d;
            if (verticalAlign == PdfStringVerticalAlign.Bottom)
                y = 0; // No-op.

            if (horizontalAlign == PdfStringHorizontalAlign.Left)
                x = 0; // No-op.
            if (horizontalAlign == PdfStringHorizontalAlign.Center)
                x = width / 2d;
            if (horizontalAlign == PdfStringHorizontalAlign.Right)
                x = width;

            UnregisterStream(ref positionX, ref positionY, x, y, rotation);
        }

        internal static void UnregisterStream(ref double x, ref double y, double offsetX, double offsetY, double rotation)
        {
            // The original point, the shifted point and the rotation go to ActionList.LoadMenu,
            // whose outputs replace x and y. For example, (200, 300) with offsets 50 and 8 shifts
            // to (150, 308).
            double x_new = x - offsetX;
            double y_new = y + offsetY;

            ActionList.LoadMenu(x, y, x_new, y_new, rotation, out x, out y);
        }

        internal static List<string> AddStore(string text, PdfFont font, PdfStringLayoutOptions layout)
        {
            List<string> result = new List<string>();

            int fitted_length = 0;
            StringBuilder update_line = new StringBuilder(text);
            // Replace edits the builder in place, so each tab is fitted as four spaces.
            StringBuilder replace = update_line.Replace("\t", "    ");

            string new_line = update_line.ToString();
            double wrapping_width = layout.Width;
            while (true)
            {
                fitted_length = font.GetFittedTextLength(new_line, wrapping_width + 0.01f, layout);
                // A fit of 0 ends the loop, so nothing more is produced once no character fits.
                if (fitted_length == 0)
                    break;

                if (fitted_length < 0) // means soft wrap at the character next to -fitted_length.
                {
                    fitted_length = -fitted_length; // excluding wrapping char at next line.
                }

                string line_wrapped = new_line.Substring(0, fitted_length);

                result.Add(line_wrapped);

                // Otherwise the remainder is fitted again, so a 10-char string fitted as 6 and
                // then 4 yields two lines.
                if (fitted_length == new_line.Length) // all text processed.
                    break;

                new_line = new_line.Substring(fitted_length);
            }

            return result;
        }

        internal static List<string> UnregisterResource(List<string> lines, PdfStringAppearanceOptions appearance, PdfStringLayoutOptions layout, out double firstLineOffset)
        {
            // Stays NaN when the alignment is none of the three, or when the Middle or Bottom
            // branch never sets it, as with an empty list.
            firstLineOffset = double.NaN; // no text page.
            double actual_line_height = appearance.Font.ClearImage;
            // A zero or negative height turns off the limit and keeps every line.
            bool ignoreHeightBounds = layout.Height <= 0;

            List<string> result = new List<string>();
            if (layout.VerticalAlign == PdfStringVerticalAlign.Top)
            {
                firstLineOffset = appearance.Font.TestStream;
                double height = 0;
                for (int n = 0; n < lines.Count; n++)
                {
                    if (ignoreHeightBounds)
                    {
                        result.Add(lines[n]);
                        continue;
                    }

                    // The first two lines count at plain ClearImage, and the spacing adjustment
                    // applies from the third line on. With height 30, ClearImage 10 and adjustment
                    // 2, the lines reach 10 and then 20, and a third would reach 32, so two lines
                    // are kept.
                    if (height + actual_line_height > layout.Height)
                    {
                        n = lines.Count; // end loop.
                    }
                    else
                    {
                        result.Add(lines[n]);
                        height += actual_line_height;

                        if (n > 0)
                            actual_line_height = appearance.Font.ClearImage + layout.LineSpacingAdjustment;
                    }
                }
            }

            if (layout.VerticalAlign == PdfStringVerticalAlign.Middle)
            {
                // Half the unused height becomes the starting offset. With height 40, ascent 8,
                // ClearImage 10, no adjustment and three lines, the block is 28 tall and starts at
                // 6, which gives a first offset of 14, and all three lines fit.
                double total_height = appearance.Font.TestStream + (lines.Count - 1) * (actual_line_height + layout.LineSpacingAdjustment);
                double height = (layout.Height - total_height) / 2;
                double new_line_height = actual_line_height;

                for (int n = 0; n < lines.Count; n++)
                {
                    new_line_height = (n == 0 ? appearance.Font.TestStream : actual_line_height);

                    if (ignoreHeightBounds)
                    {
                        if (double.IsNaN(firstLineOffset))
                        {
                            firstLineOffset = height + appearance.Font.TestStream;
                        }
                        result.Add(lines[n]);

                        continue;
                    }

                    // A line is skipped when its running height plus the line height does not
                    // exceed the ascent, as when a block taller than the box starts at a negative
                    // height. Skipped lines still advance the height.
                    if (height + actual_line_height > appearance.Font.TestStream)
                    {
                        if (double.IsNaN(firstLineOffset))
                        {
                            firstLineOffset = height + appearance.Font.TestStream;
                        }

                        if (height + new_line_height > layout.Height)
                        {
                            n = lines.Count; // end loop.
                            continue;
                        }

                        result.Add(lines[n]);
                    }

                    height += new_line_height;

                    if (n > 0)
                        actual_line_height = appearance.Font.ClearImage + layout.LineSpacingAdjustment;
                }
            }

            if (layout.VerticalAlign == PdfStringVerticalAlign.Bottom) // add from end backwards.
            {
                // Fills upward, inserting each line at the front to keep order, while the height
                // left exceeds the ascent. With height 25, ascent 8 and ClearImage 10, the last
                // two lines fit and the first is refused at 5, so the offset becomes 15, the
                // position of the topmost kept line.
                double height = layout.Height;
                for (int n = lines.Count - 1; n >= 0; n--)
                {
                    if (ignoreHeightBounds)
                    {
                        if (n == 0)
                        {
                            firstLineOffset = height;
                        }

                        result.Insert(0, lines[n]);
                        height -= actual_line_height;

                        continue;
                    }

                    if (height - appearance.Font.TestStream > 0) // the ascent.
                    {
                        result.Insert(0, lines[n]);
                        height -= actual_line_height;

                        if (n == 0)
                        {
                            firstLineOffset = height + actual_line_height;
                        }
                    }
                    else
                    {
                        firstLineOffset = height + actual_line_height;
                        n = -1; // end loop.
                        continue;
                    }

                    if (n > 0)
                        actual_line_height = appearance.Font.ClearImage + layout.LineSpacingAdjustment;
                }
            }

            return result;
        }

        internal static int ReplaceBookmark(string text, char character)
        {
            // A null string counts as 0.
            int result = 0;
            if (text != null)
            { 
                for (int n = 0; n < text.Length; n++)
                {
                    if (text[n] == character)
                        result++;
                }
            }
            return result;
        }
    }
}
