/*
 * Text layout helpers for drawing strings. FindDialog classifies a string by the code ranges of
 * its characters, and ConnectPage returns a code that depends on whether the pen, the brush or
 * both carry a colour. CloseAspect shifts a text anchor for alignment, and ProcessView then passes
 * it to ProcessFactory together with the rotation. RebuildPath wraps text into lines that fit the
 * layout width; DisconnectBuilder keeps the lines that fit the layout height for the vertical
 * alignment and reports where the first line sits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    internal class QueueContext
    {
        /// <summary>
        /// Returns 0 when no character is above 255, which includes the empty string. Returns 1
        /// once any character is above 255, and 3 for a character in 13312–40959. The 2 and 4
        /// ranges stop the scan at once. The 1 is set only from 0, so a later character never turns
        /// a 3 back into 1. Example: the codes 97, 20013 and 12354 go from 0, to 3, to an immediate
        /// return of 4.
        /// </summary>
        internal static int FindDialog(string text)
        {
            int script = 0;
            int i = 0;
            while (i < text.Length)
            {
                if ((int)text[i] > 255 && script == 0)
                {
                    script = 1;
                }
                if (((int)text[i] >= 4352 && (int)text[i] <= 4607) || ((int)text[i] >= 12592 && (int)text[i] <= 12687) || ((int)text[i] >= 44032 && (int)text[i] <= 55203))
                {
                    script = 2;
                    break;
                }
                if ((int)text[i] >= 13312 && (int)text[i] <= 40959)
                {
                    script = 3;
                }
                if ((int)text[i] >= 12352 && (int)text[i] <= 12543)
                {
                    script = 4;
                    break;
                }
                i++;
            }
            return script;
        }

        /// <summary>
        /// A pen and a brush that both have a colour give 2, a pen alone gives 1, a brush alone
        /// gives 0, and neither gives 3. A null pen or brush counts as having no colour.
        /// </summary>
        internal static int ConnectPage(PdfPen pen, PdfBrush brush)
        {
            int result = 3;
            if (pen != null && pen.Color != null && brush != null && brush.Color != null)
            {
                result = 2;
            }
            else if (pen != null && pen.Color != null)
            {
                result = 1;
            }
            else if (brush != null && brush.Color != null)
            {
                result = 0;
            }
            return result;
        }

        internal static void CloseAspect(string text, PdfFont font, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, ref double x, ref double y, double rotation)
        {
            QueueContext.CloseAspect(font.DetachNetwork(text), font, horizontalAlign, verticalAlign, ref x, ref y, rotation);
        }

        /// <summary>
        /// Top alignment offsets by the font's TestStream, Middle by half of it and Bottom by zero.
        /// Left, Center and Right offset by zero, half the width and the full width. Alignment
        /// values not listed keep a zero offset. Example: width 100, Center and Top with TestStream
        /// 10 at (50,20) give the shifted point (0,30).
        /// </summary>
        internal static void CloseAspect(double textWidth, PdfFont font, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, ref double x, ref double y, double rotation)
        {
            double offsetX = 0.0;
            double offsetY = 0.0;
            if (verticalAlign == PdfStringVerticalAlign.Top)
            {
                offsetY = font.TestStream;
            }
            if (verticalAlign == PdfStringVerticalAlign.Middle)
            {
                offsetY = font.TestStream / 2.0;
            }
            if (verticalAlign == PdfStringVerticalAlign.Bottom)
            {
                offsetY = 0.0;
            }
            if (horizontalAlign == PdfStringHorizontalAlign.Left)
            {
                offsetX = 0.0;
            }
            if (horizontalAlign == PdfStringHorizontalAlign.Center)
            {
                offsetX = textWidth / 2.0;
            }
            if (horizontalAlign == PdfStringHorizontalAlign.Right)
            {
                offsetX = textWidth;
            }
            QueueContext.ProcessView(ref x, ref y, offsetX, offsetY, rotation);
        }

        /// <summary>
        /// ProcessFactory.FindDialog receives the original anchor, the point shifted by -offsetX
        /// and +offsetY, and the rotation, and writes its results back into x and y.
        /// </summary>
        internal static void ProcessView(ref double x, ref double y, double offsetX, double offsetY, double rotation)
        {
            double shiftedX = x - offsetX;
            double shiftedY = y + offsetY;
            ProcessFactory.FindDialog(x, y, shiftedX, shiftedY, rotation, out x, out y);
        }

        /// <summary>
        /// Greedy wrapping: tabs become spaces, then each pass takes the prefix length that
        /// GetFittedTextLength reports for the layout width plus about 0.01, and continues with the
        /// rest.
        /// </summary>
        internal static List<string> RebuildPath(string text, PdfFont font, PdfStringLayoutOptions layout)
        {
            List<string> list = new List<string>();
            int fittedTextLength;
            StringBuilder stringBuilder = new StringBuilder(text);
            stringBuilder.Replace("\t", " ");
            string remainingText = stringBuilder.ToString();
            double width;
            string line;
            while (true)
            {
                width = layout.Width;
                fittedTextLength = font.GetFittedTextLength(remainingText, width + 0.009999999776482582, layout);
                // When nothing fits, any remaining text is left out of the result; if the first
                // pass fits nothing, the list is empty.
                if (fittedTextLength == 0)
                {
                    break;
                }
                if (fittedTextLength < 0)
                {
                    fittedTextLength = -fittedTextLength;
                }
                line = remainingText.Substring(0, fittedTextLength);
                list.Add(line);
                if (fittedTextLength == remainingText.Length)
                {
                    break;
                }
                remainingText = remainingText.Substring(fittedTextLength);
            }
            return list;
        }

        /// <summary>
        /// Keeps the lines that fit layout.Height for the vertical alignment and sets
        /// firstLineOffset, which stays NaN if no branch sets it. A Height of zero or less keeps
        /// every line. HideDialog is the line step, and TestStream is the first line's height.
        /// </summary>
        internal static List<string> DisconnectBuilder(List<string> lines, PdfStringAppearanceOptions appearance, PdfStringLayoutOptions layout, out double firstLineOffset)
        {
            firstLineOffset = double.NaN;
            double lineHeight = appearance.Font.HideDialog;
            bool unlimitedHeight = layout.Height <= 0.0;
            List<string> list = new List<string>();
            if (layout.VerticalAlign == PdfStringVerticalAlign.Top)
            {
                firstLineOffset = appearance.Font.TestStream;
                double usedHeight = 0.0;
                for (int i = 0; i < lines.Count; i++)
                {
                    if (unlimitedHeight)
                    {
                        list.Add(lines[i]);
                    }
                    else
                    {
                        // A line is added unless it would overflow by more than 0.001. The spacing
                        // adjustment joins the step only after the second line, so HideDialog 12,
                        // adjustment 2 and Height 40 keep three lines (used heights 12, 24 and 38)
                        // and reject a fourth at 52.
                        if (usedHeight + lineHeight - layout.Height > 0.001)
                        {
                            i = lines.Count;
                            continue;
                        }
                        list.Add(lines[i]);
                        usedHeight += lineHeight;
                        if (i > 0)
                        {
                            lineHeight = appearance.Font.HideDialog + layout.LineSpacingAdjustment;
                        }
                    }
                }
            }
            if (layout.VerticalAlign == PdfStringVerticalAlign.Middle)
            {
                // textHeight is the first line's TestStream plus the steps of the later lines, and
                // position starts half the spare height down. The start is negative when the text
                // is taller than the box.
                double textHeight = appearance.Font.TestStream + (double)(lines.Count - 1) * (lineHeight + layout.LineSpacingAdjustment);
                double position = (layout.Height - textHeight) / 2.0;
                double step = lineHeight;
                for (int j = 0; j < lines.Count; j++)
                {
                    if (j == 0)
                    {
                        step = appearance.Font.TestStream;
                    }
                    else
                    {
                        step = lineHeight;
                    }
                    if (unlimitedHeight)
                    {
                        if (double.IsNaN(firstLineOffset))
                        {
                            firstLineOffset = position + appearance.Font.TestStream;
                        }
                        list.Add(lines[j]);
                    }
                    else
                    {
                        if (position + lineHeight > appearance.Font.TestStream)
                        {
                            if (double.IsNaN(firstLineOffset))
                            {
                                firstLineOffset = position + appearance.Font.TestStream;
                            }
                            if (position + step > layout.Height)
                            {
                                j = lines.Count;
                                continue;
                            }
                            list.Add(lines[j]);
                        }
                        position += step;
                        if (j > 0)
                        {
                            lineHeight = appearance.Font.HideDialog + layout.LineSpacingAdjustment;
                        }
                    }
                }
            }
            if (layout.VerticalAlign == PdfStringVerticalAlign.Bottom)
            {
                // Fills upward from the bottom edge, inserting at the front so the original order
                // is kept. A line is kept only while position minus TestStream stays above zero;
                // firstLineOffset is taken from position either at the first line or where fitting
                // stops.
                double position = layout.Height;
                for (int k = lines.Count - 1; k >= 0; k--)
                {
                    if (unlimitedHeight)
                    {
                        if (k == 0)
                        {
                            firstLineOffset = position;
                        }
                        list.Insert(0, lines[k]);
                        position -= lineHeight;
                    }
                    else
                    {
                        if (position - appearance.Font.TestStream > 0.0)
                        {
                            list.Insert(0, lines[k]);
                            position -= lineHeight;
                            if (k == 0)
                            {
                                firstLineOffset = position + lineHeight;
                            }
                        }
                        else
                        {
                            firstLineOffset = position + lineHeight;
                            k = -1;
                            continue;
                        }
                        if (k > 0)
                        {
                            lineHeight = appearance.Font.HideDialog + layout.LineSpacingAdjustment;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Counts occurrences of the character; a null string gives 0.
        /// </summary>
        internal static int CopyBuilder(string text, char character)
        {
            int count = 0;
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == character)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
    }
}
