using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Glyph outlines of a CFF font program, built from its Type 2 charstrings and scaled from
    /// font units to the unit em by the units per em of the font.
    /// </summary>
    internal class CffCharstringInterpreter
    {
        private CffFontProgram cffFont;
        /// <summary>
        /// Sized to the Type 2 argument stack limit of 48. Operands beyond it are dropped rather
        /// than stored.
        /// </summary>
        private double[] stack = new double[48];
        private int count;
        /// <summary>
        /// Transient array for put and get. Indexes are masked with 31, so they always land inside
        /// it.
        /// </summary>
        private double[] storage = new double[32];
        private GraphicPath path;
        private bool open;
        private double x;
        private double y;
        /// <summary>
        /// Running total of stem hints from every hint operator. Only the hintmask byte count
        /// depends on it.
        /// </summary>
        private int stems;
        /// <summary>
        /// Set by the first stack-clearing operator, so only that operator can have a leading
        /// advance width removed.
        /// </summary>
        private bool widthRead;
        private int fontDictionary;

        internal CffCharstringInterpreter(CffFontProgram font)
        {
            cffFont = font;
        }

        /// <summary>
        /// Outline of a glyph by glyph index.
        /// </summary>
        internal GlyphDefinition BuildGlyph(int glyphIndex)
        {
            // The font dict index picks the local subroutines; -1 selects the top-level ones.
            return Build(cffFont.GetCharString(glyphIndex), cffFont.GetFontDictIndex(glyphIndex));
        }

        /// <summary>
        /// A null charstring yields an empty glyph with no path. Coordinates are built in font
        /// units and scaled at the end: with 1000 units per em, a point at 500 ends up at 0.5.
        /// </summary>
        private GlyphDefinition Build(byte[] charString, int fd)
        {
            GlyphDefinition glyph = new GlyphDefinition();
            if (charString == null)
            {
                return glyph;
            }
            path = new GraphicPath();
            fontDictionary = fd;
            Run(charString, 0, 0);
            // An outline still open after the last operator gets JoinSymbol before the path is
            // finished, as MoveTo does for earlier ones.
            if (open)
            {
                path.JoinSymbol();
            }
            path.PublishServer();
            double unitsPerEm = cffFont.UnitsPerEm;
            path.SelectAssembly(new PdfMatrix(1 / unitsPerEm, 0, 0, 1 / unitsPerEm, 0, 0));
            glyph.UpdateRegistry.Add(path);
            return glyph;
        }

        /// <summary>
        /// All moves and lines are relative. x and y carry the current point across subpaths and
        /// across subroutine calls.
        /// </summary>
        private void MoveTo(double dx, double dy)
        {
            x += dx;
            y += dy;
            // The previous subpath gets JoinSymbol before a new one starts.
            if (open)
            {
                path.JoinSymbol();
            }
            path.SearchOutline(x, y);
            open = true;
        }

        private void LineTo(double dx, double dy)
        {
            x += dx;
            y += dy;
            path.ShowServer(x, y);
        }

        /// <summary>
        /// Each control point is relative to the one before it, not to the start: from (0,0),
        /// deltas (10,0, 10,10, 0,10) give (10,0), (20,10) and (20,20).
        /// </summary>
        private void CurveTo(double dx1, double dy1, double dx2, double dy2, double dx3, double dy3)
        {
            double x1 = x + dx1, y1 = y + dy1, x2 = x1 + dx2, y2 = y1 + dy2;
            x = x2 + dx3;
            y = y2 + dy3;
            path.TestStream(x1, y1, x2, y2, x, y);
        }

        /// <summary>
        /// The first stack-clearing operator of a Type 2 charstring may carry the advance width
        /// first; it is dropped when the operator has one argument more than it takes.
        /// </summary>
        private void DropWidth(bool extra)
        {
            // Removing stack[0] shifts the rest down, so the operator finds its own arguments from
            // index 0. Later calls only keep widthRead set.
            if (!widthRead && extra && count > 0)
            {
                Array.Copy(stack, 1, stack, 0, count - 1);
                count--;
            }
            widthRead = true;
        }

        private void Run(byte[] code, int start, int level)
        {
            // Subroutine nesting deeper than 10 levels is ignored, which bounds recursion on
            // charstrings that call themselves.
            if (level > 10)
            {
                return;
            }
            int i = start;
            while (i < code.Length)
            {
                // Bytes 32 to 255, and 28, are operands; every other byte is an operator.
                int b = code[i++];
                if (b >= 32 || b == 28)
                {
                    double value;
                    if (b == 28)
                    {
                        // Two-byte signed integer: bytes 0xFF 0x38 give -200.
                        value = (short)((code[i] << 8) | code[i + 1]);
                        i += 2;
                    }
                    else if (b <= 246)
                    {
                        // One-byte form covering -107 to 107; 139 is 0.
                        value = b - 139;
                    }
                    else if (b <= 250)
                    {
                        // Two-byte positive form covering 108 to 1131: 247 followed by 0 gives
                        // 108.
                        value = (b - 247) * 256 + code[i++] + 108;
                    }
                    else if (b <= 254)
                    {
                        // Mirror of the form above, covering -108 to -1131.
                        value = -(b - 251) * 256 - code[i++] - 108;
                    }
                    else
                    {
                        // 16.16 fixed point: 0x00018000 gives 1.5.
                        int v = (code[i] << 24) | (code[i + 1] << 16) | (code[i + 2] << 8) | code[i + 3];
                        i += 4;
                        value = v / 65536.0;
                    }
                    if (count < stack.Length)
                    {
                        stack[count++] = value;
                    }
                    continue;
                }
                if (b == 12)
                {
                    // Two-byte operator; the second byte selects the escaped operation.
                    Escape(code[i++]);
                    continue;
                }
                switch (b)
                {
                    // hstem, vstem, hstemhm and vstemhm take pairs, so an odd argument count means
                    // a leading width.
                    case 1:
                    case 3:
                    case 18:
                    case 23:
                        DropWidth(count % 2 == 1);
                        stems += count / 2;
                        count = 0;
                        break;
                    // hintmask and cntrmask count operands left on the stack as implicit stems.
                    // The mask that follows has one bit per stem, rounded up to whole bytes, so 10
                    // stems skip 2 bytes.
                    case 19:
                    case 20:
                        DropWidth(count % 2 == 1);
                        stems += count / 2;
                        count = 0;
                        i += (stems + 7) / 8;
                        break;
                    // vmoveto, rmoveto and hmoveto: one argument more than the operator takes is
                    // the width.
                    case 4:
                        DropWidth(count > 1);
                        MoveTo(0, stack[0]);
                        count = 0;
                        break;
                    case 21:
                        DropWidth(count > 2);
                        MoveTo(stack[0], stack[1]);
                        count = 0;
                        break;
                    case 22:
                        DropWidth(count > 1);
                        MoveTo(stack[0], 0);
                        count = 0;
                        break;
                    // rlineto takes pairs of deltas; a trailing unpaired value is ignored.
                    case 5:
                        for (int k = 0; k + 1 < count; k += 2)
                        {
                            LineTo(stack[k], stack[k + 1]);
                        }
                        count = 0;
                        break;
                    // hlineto starts horizontal and vlineto vertical, then they alternate: hlineto
                    // 10 20 30 draws to (+10,0), (0,+20), (+30,0).
                    case 6:
                    case 7:
                        for (int k = 0; k < count; k++)
                        {
                            bool horizontal = (k % 2 == 0) == (b == 6);
                            LineTo(horizontal ? stack[k] : 0, horizontal ? 0 : stack[k]);
                        }
                        count = 0;
                        break;
                    case 8:
                    case 24:
                    case 25:
                        CurvesAndLines(b);
                        count = 0;
                        break;
                    case 26:
                    case 27:
                        AlignedCurves(b == 27);
                        count = 0;
                        break;
                    case 30:
                    case 31:
                        AlternatingCurves(b == 31);
                        count = 0;
                        break;
                    // callsubr and callgsubr pop the subroutine number, and the lookup adds the
                    // bias for the number of subroutines. A missing subroutine is skipped, but its
                    // number is still consumed.
                    case 10:
                    case 29:
                        if (count > 0)
                        {
                            int index = (int)stack[--count];
                            byte[] subr;
                            if (b == 29)
                            {
                                subr = cffFont.GetGlobalSubr(index, true);
                            }
                            else
                            {
                                subr = cffFont.GetLocalSubr(fontDictionary, index, true);
                            }
                            if (subr != null)
                            {
                                // The subroutine shares the stack and current point, so its
                                // operands and drawing continue the caller's state.
                                Run(subr, 0, level + 1);
                            }
                        }
                        break;
                    // return ends only the current subroutine level.
                    case 11:
                        return;
                    // endchar: one or five arguments means a leading width. Four remaining
                    // arguments make it the accented-character form.
                    case 14:
                        DropWidth(count == 1 || count == 5);
                        if (count >= 4)
                        {
                            Accented(stack[0], stack[1], (int)stack[2], (int)stack[3]);
                        }
                        count = 0;
                        return;
                    default:
                        count = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Runs an escaped operator.
        /// </summary>
        private void Escape(int op)
        {
            switch (op)
            {
                // div replaces the top two operands with their quotient.
                case 12:
                    if (count >= 2)
                    {
                        stack[count - 2] = stack[count - 2] / stack[count - 1];
                        count--;
                    }
                    break;
                case 34:
                    // hflex
                    CurveTo(stack[0], 0, stack[1], stack[2], stack[3], 0);
                    // The second curve's dy mirrors the first's, so the flex returns to its
                    // starting height.
                    CurveTo(stack[4], 0, stack[5], -stack[2], stack[6], 0);
                    count = 0;
                    break;
                case 35:
                    // flex: two full curves from twelve deltas; the thirteenth operand is not
                    // read.
                    CurveTo(stack[0], stack[1], stack[2], stack[3], stack[4], stack[5]);
                    CurveTo(stack[6], stack[7], stack[8], stack[9], stack[10], stack[11]);
                    count = 0;
                    break;
                case 36:
                    // hflex1
                    CurveTo(stack[0], stack[1], stack[2], stack[3], stack[4], 0);
                    // The final dy cancels every earlier dy, so the curve ends at the starting
                    // height.
                    CurveTo(stack[5], 0, stack[6], stack[7], stack[8], -(stack[1] + stack[3] + stack[7]));
                    count = 0;
                    break;
                case 37:
                    {
                        // flex1: the last coordinate goes along the larger overall direction.
                        double dx = stack[0] + stack[2] + stack[4] + stack[6] + stack[8];
                        double dy = stack[1] + stack[3] + stack[5] + stack[7] + stack[9];
                        CurveTo(stack[0], stack[1], stack[2], stack[3], stack[4], stack[5]);
                        // Deltas summing to dx 50 and dy 10 make the last point (stack[10], -10),
                        // which is back at the starting height.
                        if (Math.Abs(dx) > Math.Abs(dy))
                        {
                            CurveTo(stack[6], stack[7], stack[8], stack[9], stack[10], -dy);
                        }
                        else
                        {
                            CurveTo(stack[6], stack[7], stack[8], stack[9], -dx, stack[10]);
                        }
                        count = 0;
                        break;
                    }
                // Arithmetic and stack operators act on the top of the stack and do nothing when
                // too few operands are present.
                case 9:
                    if (count > 0) stack[count - 1] = Math.Abs(stack[count - 1]);
                    break;
                case 10:
                    if (count >= 2) { stack[count - 2] += stack[count - 1]; count--; }
                    break;
                case 11:
                    if (count >= 2) { stack[count - 2] -= stack[count - 1]; count--; }
                    break;
                case 14:
                    if (count > 0) stack[count - 1] = -stack[count - 1];
                    break;
                case 18:
                    if (count > 0) count--;
                    break;
                case 20:
                    // The index is cast and masked to 0..31, so 33 addresses slot 1.
                    if (count >= 2) { storage[(int)stack[count - 1] & 31] = stack[count - 2]; count -= 2; }
                    break;
                case 21:
                    if (count > 0) stack[count - 1] = storage[(int)stack[count - 1] & 31];
                    break;
                case 24:
                    if (count >= 2) { stack[count - 2] *= stack[count - 1]; count--; }
                    break;
                case 26:
                    if (count > 0) stack[count - 1] = Math.Sqrt(stack[count - 1]);
                    break;
                case 27:
                    // dup is skipped when the stack is full.
                    if (count > 0 && count < stack.Length) { stack[count] = stack[count - 1]; count++; }
                    break;
                case 28:
                    if (count >= 2) { double t = stack[count - 1]; stack[count - 1] = stack[count - 2]; stack[count - 2] = t; }
                    break;
                // Unknown escaped operators clear the stack.
                default:
                    count = 0;
                    break;
            }
        }

        /// <summary>
        /// endchar with four arguments: draws a base glyph and an accent glyph shifted by (dx, dy),
        /// both given by standard encoding code.
        /// </summary>
        private void Accented(double dx, double dy, int baseCode, int accentCode)
        {
            // Base and accent are looked up by standard encoding code. A code without a glyph
            // gives index -1, for which GetCharString returns null, and that part is skipped.
            byte[] baseString = cffFont.GetCharString(cffFont.GetGlyphIndexByStandardCode(baseCode));
            byte[] accentString = cffFont.GetCharString(cffFont.GetGlyphIndexByStandardCode(accentCode));
            if (baseString != null)
            {
                // The base is drawn straight into the glyph path from a fresh origin.
                x = y = 0;
                count = 0;
                Run(baseString, 0, 1);
            }
            if (accentString != null)
            {
                // accent keeps the outer path while the accent glyph is built in a new one. The
                // open state is saved and restored around it, so later steps continue the outer
                // path.
                GraphicPath accent = path;
                path = new GraphicPath();
                bool wasOpen = open;
                open = false;
                x = y = 0;
                count = 0;
                Run(accentString, 0, 1);
                if (open)
                {
                    path.JoinSymbol();
                }
                path.PublishServer();
                // The shift (dx, dy) is in font units, the same units as the charstring
                // coordinates.
                path.SelectAssembly(new PdfMatrix(1, 0, 0, 1, dx, dy));
                accent.QuoteResource(path);
                path = accent;
                open = wasOpen;
            }
        }

        /// <summary>
        /// rrcurveto, rcurveline (curves then a line) and rlinecurve (lines then a curve).
        /// </summary>
        private void CurvesAndLines(int op)
        {
            int k = 0;
            if (op == 25)
            {
                // rlinecurve draws lines from every pair until six arguments remain for the final
                // curve: 10 arguments give two lines and one curve.
                for (; k + 1 < count - 6; k += 2)
                {
                    LineTo(stack[k], stack[k + 1]);
                }
            }
            // rcurveline holds back its last two arguments for the closing line.
            int curveEnd = op == 24 ? count - 2 : count;
            for (; k + 5 < curveEnd; k += 6)
            {
                CurveTo(stack[k], stack[k + 1], stack[k + 2], stack[k + 3], stack[k + 4], stack[k + 5]);
            }
            if (op == 24 && k + 1 < count)
            {
                LineTo(stack[k], stack[k + 1]);
            }
        }

        /// <summary>
        /// hhcurveto / vvcurveto: curves that start and end horizontal (vertical), with an
        /// optional leading offset across.
        /// </summary>
        private void AlignedCurves(bool horizontal)
        {
            int k = 0;
            double extra = 0;
            // With 4n+1 arguments, the first one is the offset across the axis for the first curve
            // only. extra is cleared after that curve.
            if (count % 4 == 1)
            {
                extra = stack[0];
                k = 1;
            }
            for (; k + 3 < count; k += 4)
            {
                if (horizontal)
                {
                    CurveTo(stack[k], extra, stack[k + 1], stack[k + 2], stack[k + 3], 0);
                }
                else
                {
                    CurveTo(extra, stack[k], stack[k + 1], stack[k + 2], 0, stack[k + 3]);
                }
                extra = 0;
            }
        }

        /// <summary>
        /// hvcurveto / vhcurveto: curves that alternate between horizontal and vertical tangents.
        /// </summary>
        private void AlternatingCurves(bool startHorizontal)
        {
            bool horizontal = startHorizontal;
            for (int k = 0; k + 3 < count; k += 4)
            {
                // Only the final curve can take a fifth argument, its off-axis end delta: with 9
                // arguments, the second curve uses stack[8].
                double last = (count - k == 5) ? stack[k + 4] : 0;
                if (horizontal)
                {
                    CurveTo(stack[k], 0, stack[k + 1], stack[k + 2], last, stack[k + 3]);
                }
                else
                {
                    CurveTo(0, stack[k], stack[k + 1], stack[k + 2], stack[k + 3], last);
                }
                horizontal = !horizontal;
            }
        }
    }
}
