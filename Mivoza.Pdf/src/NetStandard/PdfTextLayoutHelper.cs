/*
 * Helpers for placing text: a script classifier for a string's characters, and a chooser of the
 * PDF text render mode from pen and brush. Alignment offsets shift a start point. Two layout steps
 * follow: the first CopyBytes breaks text into lines that fit layout.Width, and the second keeps
 * those that fit layout.Height for the vertical alignment and returns a start value through ty.
 * CopyStream counts one character.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    class PdfTextLayoutHelper
    {
        internal static int TestForScripts(string value)
        {
            // Result codes: 0 when no character is above 255, 1 when some is, 2 for Hangul, 3 for
            // 0x3400–0x9FFF, and 4 for 0x3040–0x30FF (Hiragana and Katakana). Codes 2 and 4 end
            // the scan at once, so an ideograph followed by a kana returns 4.
            int firstChineseChar = 0;

            int i = 0;
            while (i < value.Length)
            {
                if (value[i] > 255)
                {
                    // Only the first wide character sets 1, so a later wide character outside the
                    // listed ranges does not undo an earlier 3.
                    if (firstChineseChar == 0)
                        firstChineseChar = 1;

                    // Hangul Jamo -> Hangul Compatibility Jamo -> Hangul Syllables
                    if (value[i] >= 0x1100 && value[i] <= 0x11FF || value[i] >= 0x3130 && value[i] <= 0x318f || value[i] >= 0xAC00 && value[i] <= 0xD7a3)
                    {
                        firstChineseChar = 2;
                        break;
                    }
                    else
                    if (value[i] >= 0x3400)
                        if (value[i] <= 0x9FFF)
                            firstChineseChar = 3;

                    if (value[i] >= 0x3040)
                        if (value[i] <= 0x30ff)
                        {
                            firstChineseChar = 4;
                            break;
                        }
                }
                i++;
            }

            return firstChineseChar; 
        }

        internal static int GetTextRenderMode(PdfPen pen, PdfBrush brush)
        {
            // The values are PDF text render modes: 0 fill (brush only), 1 stroke (pen only), 2
            // fill and stroke (both have a color), and 3 invisible (neither).
            int start = 3;
            if (pen != null)
            {
                if (pen.Color != null)
                {
                    if (brush != null)
                    {
                        if (brush.Color != null)
                        {
                            return 2;
                        }
                    }
                }
            }

            if (pen != null && pen.Color != null)
            {
                start = 1;
            }
            else if (brush != null)
            {
                if (brush.Color != null)
                    start = 0;
            }

            return start;
        }

        internal static void BuildAttribute(string value, PdfFont font, PdfStringHorizontalAlign alignHor, PdfStringVerticalAlign alignVert, ref double tx, ref double ty, double addition)
        {
            BuildAttribute(font.DeployClient(value), font, alignHor, alignVert, ref tx, ref ty, addition);
        }

        internal static void BuildAttribute(double width, PdfFont font, PdfStringHorizontalAlign alignHor, PdfStringVerticalAlign alignVert, ref double tx, ref double ty, double addition)
        {
            // dx is subtracted from tx and dy added to ty: Center with width 100 and tx 50 gives
            // 0. Top uses the full font.TestStream and Middle uses half of it, and an unlisted
            // alignment leaves its offset 0. Both points and addition go to PointRotation.Copy,
            // which writes the final tx and ty.
            double dx = 0;
            double dy = 0;
            if (alignVert == PdfStringVerticalAlign.Top)
                dy = font.TestStream;

            if (alignVert == PdfStringVerticalAlign.Middle)
                dy = font.TestStream / 2.0;

            if (alignVert == PdfStringVerticalAlign.Bottom)
                dy = 0;

            if (alignHor == PdfStringHorizontalAlign.Left)
                dx = 0;

            if (alignHor == PdfStringHorizontalAlign.Center)
                dx = width / 2.0;

            if (alignHor == PdfStringHorizontalAlign.Right)
                dx = width;

            WriteSimilar(ref tx, ref ty, dx, dy, addition);
        }

        internal static void WriteSimilar(ref double tx, ref double ty, double dx, double dy, double addition)
        {
            double ttx = tx - dx;
            double tty = ty + dy;
            PointRotation.Copy(tx, ty, ttx, tty, addition, out tx, out ty);
        }

        internal static List<string> CopyBytes(string text, PdfFont font, PdfStringLayoutOptions layout)
        {
            List<string> res = new List<string>();

            int fitted = 0;

            System.Text.StringBuilder sb = new System.Text.StringBuilder(text);
            // Tabs become single spaces before measuring, so the returned lines contain spaces
            // where the text had tabs.
            sb.Replace("\t", " ");
            text = sb.ToString();

            while (true)
            {
                double w = layout.Width;
                // The 0.01 slack lets a line that exactly fills the width still fit. A negative
                // result is used by its magnitude, and 0 ends the loop, dropping any text left.
                fitted = font.GetFittedTextLength(text, w + 0.01f, layout);

                if (fitted == 0)
                    break;

                if (fitted < 0)
                    fitted = -fitted;

                string realLine = text.Substring(0, fitted);
                res.Add(realLine);

                if (fitted == text.Length)
                    break;
                else
                    text = text.Substring(fitted);
            }

            return res;
        }

        internal static List<string> CopyBytes(List<string> _lines, PdfStringAppearanceOptions options, PdfStringLayoutOptions layout, out double ty)
        {
            ty = double.NaN;
            double currentHeight = options.Font.DeployMenuItem;

            // A Height of zero or less means no limit: every line is kept and only ty is computed.
            bool heightIsNotSet = layout.Height <= 0;

            List<string> res = new List<string>();
            if (layout.VerticalAlign == PdfStringVerticalAlign.Top)
            {
                ty = options.Font.TestStream;
                double currentLineHeight = 0;
                for (int i = 0; i < _lines.Count; i++)
                {
                    if (heightIsNotSet)
                    {
                        res.Add(_lines[i]);
                    }
                    else
                    if (currentLineHeight + currentHeight - layout.Height > 0.001)
                        break;
                    else
                    {
                        res.Add(_lines[i]);
                        currentLineHeight += currentHeight;

                        // Because currentHeight changes only after i > 0, LineSpacingAdjustment
                        // first counts when checking the third line.
                        if (i > 0)
                            currentHeight = options.Font.DeployMenuItem + layout.LineSpacingAdjustment;
                    }
                }
            }

            if (layout.VerticalAlign == PdfStringVerticalAlign.Middle)
            {
                // delta is the top gap that centres the block: the first line counts as
                // font.TestStream, and each later one as line height plus spacing.
                double textHeight = options.Font.TestStream + (_lines.Count - 1) * (currentHeight + layout.LineSpacingAdjustment);
                double delta = (layout.Height - textHeight) / 2.0;
                double y = currentHeight;
                for (int i = 0; i < _lines.Count; i++)
                {
                    y = i == 0 ? options.Font.TestStream : currentHeight;
                    if (heightIsNotSet)
                    {
                        if (double.IsNaN(ty))
                            ty = delta + options.Font.TestStream;

                        res.Add(_lines[i]);
                    }
                    else
                    {
                        // A line is skipped while it would start above the top edge, and the loop
                        // stops at the first line whose bottom passes Height. delta advances by y
                        // for skipped lines too.
                        if (delta + currentHeight > options.Font.TestStream)
                        {
                            if (double.IsNaN(ty))
                                ty = delta + options.Font.TestStream;

                            if (delta + y > layout.Height)
                                break;

                            res.Add(_lines[i]);
                        }
                        delta += y;

                        if (i > 0)
                            currentHeight = options.Font.DeployMenuItem + layout.LineSpacingAdjustment;
                    }
                }
            }

            if (layout.VerticalAlign == PdfStringVerticalAlign.Bottom)
            {
                double deltaY = layout.Height;
                // Walks upward from the last line and inserts each kept line at the front, so
                // lines are dropped from the top when space runs out.
                for (int i = _lines.Count - 1; i >= 0; i--)
                {
                    if (heightIsNotSet)
                    {
                        if (i == 0)
                            ty = deltaY;

                        res.Insert(0, _lines[i]);
                        deltaY -= currentHeight;
                    }
                    else
                    {
                        if (deltaY - options.Font.TestStream > 0)
                        {
                            res.Insert(0, _lines[i]);
                            deltaY -= currentHeight;

                            if (i == 0)
                                ty = deltaY + currentHeight;
                        }
                        else
                        {
                            // When a line no longer fits above the TestStream margin, ty becomes
                            // the top of the last kept line, and setting i to -1 ends the loop.
                            ty = deltaY + currentHeight;
                            i = -1;
                            continue;
                        }

                        if (i > 0)
                            currentHeight = options.Font.DeployMenuItem + layout.LineSpacingAdjustment;
                    }
                }
            }

            return res;
        }

        internal static int CopyStream(string text, char oldChar)
        {
            // A null text gives 0.
            int res = 0;
            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == oldChar)
                        res++;
                }
            }

            return res;
        }
    }
}
