/*
 * Turns a Type 1 font's charstrings into glyph outlines. BuildGlyph resets the per-glyph state,
 * runs Interpret over the glyph's bytes and scales the finished path by 1/UnitsPerEm. Interpret
 * decodes operand bytes onto an operand stack and sends each operator to a handler, which pops its
 * operands and adds moves, lines or curves to one shared GraphicPath. Subroutine calls and seac
 * accents re-enter Interpret with the same stacks, path and call chain. A second stack carries
 * callothersubr results to the pop operator, and the flex fields collect seven move points between
 * othersubr 1 and othersubr 0. Because this state lives in fields that BuildGlyph resets, calls to
 * one instance must not overlap.
 */
using System;
using System.Collections.Generic;

using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    class Type1CharstringInterpreter
    {
        #region Fields
        /// <summary>
        /// Indexes of the subroutines now executing, each mapped to itself; CallSubr adds an index
        /// before running it and removes it afterwards, so a present key marks a call already on
        /// the chain.
        /// </summary>
        Dictionary<int, int> subrCallChain;
        /// <summary>
        /// Nesting depth of seac accent composition; Seac raises it on entry and refuses to go on
        /// once it reaches 8.
        /// </summary>
        int accentDepth;
        byte[] variableCache;
        Type1FontProgram font;
        /// <summary>
        /// Storage for put and get, with 64 slots; indexes outside 0..63 are not stored or read.
        /// </summary>
        double[] transientArray;
        /// <summary>
        /// Set by othersubr 1 and cleared by othersubr 0; while it is set, the move operators
        /// record points instead of moving the path.
        /// </summary>
        bool inFlex;
        /// <summary>
        /// The seven relative points of a flex sequence: slot 0 is the reference point and slots
        /// 1..6 are the control and end points of the two curves.
        /// </summary>
        PdfPoint[] flexPoints;
        /// <summary>
        /// Slot the next flex move writes to; othersubr 2 advances it, and othersubr 0 draws the
        /// curves only when it has reached 7.
        /// </summary>
        int flexPointIndex;
        /// <summary>
        /// Left side bearing x from the latest hsbw or sbw; ReadSeacOperands adds it to the accent
        /// offset.
        /// </summary>
        double sideBearing;
        #endregion

        #region Constructors
        internal Type1CharstringInterpreter(Type1FontProgram lastVariable)
        {
            font = lastVariable;

            variableCache = new byte[32];
            transientArray = new double[64];
            flexPoints = new PdfPoint[7];

            subrCallChain = new Dictionary<int, int>();
        }
        #endregion

        #region Default Methods
        /// <summary>
        /// Returns an empty definition for codes of 256 and above and for codes with no charstring;
        /// otherwise the definition holds the one path built here.
        /// </summary>
        internal GlyphDefinition BuildGlyph(int lastVariable)
        {
            GlyphDefinition glyphDefinition = new GlyphDefinition();

            if (lastVariable >= 256)
            {
                return glyphDefinition;
            }

            byte[] restlet = font.GetCharString(lastVariable);

            if (restlet != null)
            {
                // Per-glyph state is reset here, because a stale subroutine entry, accent depth or
                // flex index left by an earlier glyph would block calls or misplace points.
                subrCallChain.Clear();

                accentDepth = 0;
                inFlex = false;
                flexPointIndex = 0;
                sideBearing = 0;

                // The path is seeded with a MoveTo item whose two coordinates are left at 0.
                GraphicPathItem graphicPathItem = new GraphicPathItem();
                graphicPathItem.ItemCommand = GraphicPathItemCommand.MoveTo;
                graphicPathItem.Points = new double[2];

                GraphicPath graphicPath = new GraphicPath(graphicPathItem);

                // The first stack receives the decoded numbers; the second only carries
                // callothersubr results until a pop operator moves them back.
                CharstringStack arg_Stack = new CharstringStack();
                CharstringStack var_Stack = new CharstringStack();

                // Reading starts at the first byte of the charstring.
                Interpret(restlet, 0, arg_Stack, var_Stack, graphicPath, subrCallChain);

                // Outline coordinates are scaled down by UnitsPerEm, e.g. with a value of 1000 a
                // point at 500 units becomes 0.5.
                PdfMatrix translateMatrix = new PdfMatrix(1d/font.UnitsPerEm, 0, 0, 1d/ font.UnitsPerEm, 0, 0);
                // Scaling runs once, after interpretation, so subroutine parts and accent parts
                // are scaled together.
                graphicPath.SelectAssembly(translateMatrix);
                glyphDefinition.UpdateRegistry.Add(graphicPath);
            }

            return glyphDefinition;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Parameters are the bytes, a start value that is only passed on to CallSubr, the operand
        /// stack, the othersubr result stack, the path and the subroutine call chain. The loop runs
        /// until the bytes run out; neither return nor endchar leaves it, so any bytes after them
        /// are still read.
        /// </summary>
        private void Interpret(byte[] lastVariable, int valuesPosition, CharstringStack variableCache, CharstringStack variableLength, GraphicPath userDataID, Dictionary<int, int> categoryDisposed)
        {
            bool seen_w = true;
            int v = 0;
            double aN = 0;

            for (int index = 0; index < lastVariable.Length; index++)
            {
                v = lastVariable[index];

                // need to decode the value first

                if ((v >= 32) && (v <= 246))
                {
                    // A one-byte operand maps 32..246 onto -107..107, so 139 gives 0 and 246 gives
                    // 107. There is no continue, so the byte also reaches the switch below, where
                    // no case in this range matches.
                    aN = (v - 139);
                    variableCache.Push(aN);
                }
                else if ((v >= 247) && (v <= 250))
                {
                    // If the second byte is missing, the stack is cleared and this byte array is
                    // abandoned.
                    if (index + 1 < lastVariable.Length)
                    {
                        int w = lastVariable[index + 1];

                        // A positive two-byte operand lies in 108..1131; for example bytes 248 and
                        // 10 give 1*256 + 10 + 108 = 374.
                        aN = (v - 247) * 256 + w + 108;
                        variableCache.Push(aN);

                        index++;

                        continue;
                    }
                    else
                    {
                        variableCache.Clear();
                        return;
                    }
                }
                else if ((v >= 251) && (v <= 254))
                {
                    if (index + 1 < lastVariable.Length)
                    {
                        int w = lastVariable[index + 1];

                        // This is the negative mirror: bytes 252 and 10 give -374.
                        aN = -(v - 251) * 256 - w - 108;
                        variableCache.Push(aN);

                        index++;

                        continue;
                    }
                    else
                    {
                        variableCache.Clear();
                        return;
                    }
                }

                // Codes with no case fall to default and leave the stack untouched.
                switch (v)
                {
                    case 1:  // hstem
                        HStem(variableCache);
                        break;

                    case 3:  // vstem
                        VStem(variableCache);
                        break;

                    case 4:  // vmoveto
                        VMoveTo(variableCache, userDataID, ref seen_w);
                        break;

                    case 5:  // rlineto
                        RLineTo(variableCache, userDataID);
                        break;

                    case 6:  // hlineto  
                        HLineTo(variableCache, userDataID);
                        break;

                    case 7:  // vlineto  
                        VLineTo(variableCache, userDataID);
                        break;

                    case 8:  // rrcurveto 
                        RRCurveTo(variableCache, userDataID);
                        break;

                    case 9:  // closepath 
                        ClosePath(variableCache, userDataID);
                        break;

                    case 10:  // callsubr 
                        // The start value is passed on unchanged, together with both stacks, the
                        // path and the call chain.
                        CallSubr(valuesPosition, variableCache, variableLength, userDataID, categoryDisposed);
                        break;

                    case 11:  // return 
                        // Return does nothing, because a subroutine ends when Interpret runs out
                        // of its bytes.
                        Return();
                        break;

                    case 12:
                        // The escape operator reads its second byte to pick the operation; an
                        // unknown second byte is consumed without touching the stack.
                        if (index + 1 < lastVariable.Length)
                        {
                            switch (lastVariable[index + 1])
                            {
                                case 1:  // vstem3 
                                    VStem3(variableCache);
                                    break;

                                case 2:  // hstem3 
                                    HStem3(variableCache);
                                    break;

                                case 6:  // seac  
                                    Seac(variableCache, variableLength, userDataID, categoryDisposed);
                                    break;

                                case 7:  // sbw 
                                    Sbw(variableCache, userDataID);
                                    break;

                                case 12:  // div 
                                    Div(variableCache);
                                    break;

                                case 16:  // callothersubr 
                                    CallOtherSubr(variableCache, variableLength, userDataID);
                                    break;

                                case 17:  // pop 
                                    Pop(variableCache, variableLength);
                                    break;

                                case 33:  // setcurrentpoint 
                                    SetCurrentPoint(variableCache, userDataID);
                                    break;
                            }

                            index++;
                        }
                        else
                        {
                            // A truncated escape clears the stack and abandons this byte array.
                            variableCache.Clear();
                            return;
                        }

                        break;

                    case 13:  // hsbw 
                        Hsbw(variableCache, userDataID);
                        break;

                    case 14:  // endchar 
                        EndChar(variableCache, userDataID);
                        break;

                    case 18:  // hstemhm 
                        // Code 18 is treated like hstem: its operands are discarded.
                        HStem(variableCache);
                        break;

                    case 21:  // rmoveto 
                        RMoveTo(variableCache, userDataID, ref seen_w);
                        break;

                    case 22:  // hmoveto 
                        HMoveTo(variableCache, userDataID, ref seen_w);
                        break;

                    case 28:
                        if (index + 2 < lastVariable.Length)
                        {
                            // A three-byte operand is a big-endian signed 16-bit value; for
                            // example 0xFF 0xFE gives -2 and 0x01 0x00 gives 256.
                            aN = (short)((lastVariable[index + 1] << 8) + lastVariable[index + 2]);
                            variableCache.Push(aN);

                            index += 2;
                            continue;
                        }

                        // On truncation the stack is cleared but the loop goes on, reading the
                        // next bytes as new operators or operands.
                        variableCache.Clear();
                        break;

                    case 30:  // vhcurveto 
                        VHCurveTo(variableCache, userDataID);
                        break;

                    case 31:  // hvcurveto 
                        HVCurveTo(variableCache, userDataID);
                        break;

                    case 255:
                        if (index + 4 < lastVariable.Length)
                        {
                            // A five-byte operand is a big-endian 32-bit value summed in int
                            // arithmetic, so a first byte of 128 or more yields a negative number;
                            // for example four 0xFF bytes give -1.
                            aN = (lastVariable[index + 1] << 24) + (lastVariable[index + 2] << 16) + (lastVariable[index + 3] << 8) + lastVariable[index + 4];
                        }
                        else
                        {
                            // On truncation the stack is cleared and the next byte is read as a
                            // new operator or operand.
                            variableCache.Clear();
                            continue;
                        }

                        variableCache.Push(aN);

                        index += 4;
                        continue;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Stem hints leave the outline alone: two operands are popped and dropped, then the stack
        /// is cleared.
        /// </summary>
        private void HStem(CharstringStack lastVariable)
        {
            double l_1 = lastVariable.Pop();
            double l_3 = lastVariable.Pop();
            lastVariable.Clear();
        }

        /// <summary>
        /// Three-stem hints pop six operands, drop them and clear the stack, without drawing
        /// anything.
        /// </summary>
        private void HStem3(CharstringStack lastVariable)
        {
            double l_1 = lastVariable.Pop();
            double l_2 = lastVariable.Pop();
            double l_3 = lastVariable.Pop();
            double l_4 = lastVariable.Pop();
            double l_5 = lastVariable.Pop();
            double l_6 = lastVariable.Pop();
            lastVariable.Clear();
        }

        private void VStem(CharstringStack lastVariable)
        {
            double l_1 = lastVariable.Pop();
            double l_2 = lastVariable.Pop();
            lastVariable.Clear();
        }

        private void VStem3(CharstringStack lastVariable)
        {
            double dx1 = lastVariable.Pop();
            double dx2 = lastVariable.Pop();
            double dy2 = lastVariable.Pop();
            double dx3 = lastVariable.Pop();
            double dy3 = lastVariable.Pop();
            double d4 = lastVariable.Pop();
            lastVariable.Clear();
        }

        /// <summary>
        /// Hands any operands to VStem, clears the stack and returns the count rounded up to whole
        /// groups of 8, computed as (n - 1) / 8 + 1: 1..8 give 1, 9 gives 2 and 17 gives 3, while
        /// zero or a negative count gives 0.
        /// </summary>
        private int SortConnection(CharstringStack lastVariable, ref int valuesPosition, ref bool variableCache)
        {
            int lastVariableCount = 0;

            if (lastVariable.Count > 0)
            {
                VStem(lastVariable);
            }

            if (valuesPosition > 0)
            {
                lastVariableCount = (valuesPosition - 1) / 8 + 1;
            }

            lastVariable.Clear();

            return lastVariableCount;
        }

        /// <summary>
        /// Performs the same steps and returns the same count as SortConnection.
        /// </summary>
        private int DisconnectServer(CharstringStack lastVariable, ref int valuesPosition, ref bool variableCache)
        {
            int lastVariableCount = 0;

            if (lastVariable.Count > 0)
            {
                VStem(lastVariable);
            }

            if (valuesPosition > 0)
            {
                lastVariableCount = (valuesPosition - 1) / 8 + 1;
            }

            lastVariable.Clear();

            return lastVariableCount;
        }

        /// <summary>
        /// Both operands are consumed and the path is left unchanged.
        /// </summary>
        private void SetCurrentPoint(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double x = lastVariable.Pop();
            double y = lastVariable.Pop();

            lastVariable.Clear();
        }

        /// <summary>
        /// The operands are sbx then wx, so the width sits on top and comes off first. The width is
        /// dropped, while sbx is kept for seac and passed with y 0 to the path's DisconnectServer.
        /// </summary>
        private void Hsbw(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double variableLength = lastVariable.Pop();
            double v1 = lastVariable.Pop();
            sideBearing = v1;
            valuesPosition.DisconnectServer(v1, 0);
            lastVariable.Clear();
        }

        /// <summary>
        /// The operands sbx, sby, wx and wy come off in reverse. Only (sbx, sby) reach the path,
        /// and sbx is kept for seac.
        /// </summary>
        private void Sbw(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double l_1 = lastVariable.Pop();
            double l_2 = lastVariable.Pop();
            double l_3 = lastVariable.Pop();
            double l_4 = lastVariable.Pop();
            sideBearing = l_4;
            valuesPosition.DisconnectServer(l_4, l_3);
            lastVariable.Clear();
        }

        /// <summary>
        /// The operands are pushed as dx, dy, so dy is popped first. In flex mode the point is
        /// stored in the current slot; when the slot index is outside 0..6, the move goes to the
        /// path even in flex mode.
        /// </summary>
        private void RMoveTo(CharstringStack lastVariable, GraphicPath valuesPosition, ref bool variableCache)
        {
            double dy1 = lastVariable.Pop();
            double dx1 = lastVariable.Pop();

            if (inFlex && flexPointIndex >= 0 && flexPointIndex < 7)
            {
                flexPoints[flexPointIndex] = new PdfPoint();
                flexPoints[flexPointIndex].X = dx1;
                flexPoints[flexPointIndex].Y = dy1;
            }
            else
            {
                valuesPosition.AllocateAspect(dx1, dy1);
            }

            lastVariable.Clear();
        }

        /// <summary>
        /// A recorded flex point gets y 0 and dx rounded to float precision.
        /// </summary>
        private void HMoveTo(CharstringStack lastVariable, GraphicPath valuesPosition, ref bool variableCache)
        {
            double dx = lastVariable.Pop();

            if (inFlex && flexPointIndex >= 0 && flexPointIndex < 7)
            {
                flexPoints[flexPointIndex] = new PdfPoint();
                flexPoints[flexPointIndex].X = (float)dx;
                flexPoints[flexPointIndex].Y = 0;
            }
            else
            {
                valuesPosition.AllocateAspect(dx, 0);
            }

            lastVariable.Clear();
        }

        /// <summary>
        /// A recorded flex point gets x 0; otherwise the path moves by (0, dy).
        /// </summary>
        private void VMoveTo(CharstringStack lastVariable, GraphicPath valuesPosition, ref bool variableCache)
        {
            double dy = lastVariable.Pop();

            if (inFlex && flexPointIndex >= 0 && flexPointIndex < 7)
            {
                flexPoints[flexPointIndex] = new PdfPoint();
                flexPoints[flexPointIndex].X = 0;
                flexPoints[flexPointIndex].Y = dy;
            }
            else
            {
                valuesPosition.AllocateAspect(0, dy);
            }

            lastVariable.Clear();
        }

        /// <summary>
        /// The line is relative, passed to CopyCondition as (dx, dy) after popping dy then dx.
        /// </summary>
        private void RLineTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dy = lastVariable.Pop();
            double dx = lastVariable.Pop();

            valuesPosition.CopyCondition(dx, dy);

            lastVariable.Clear();
        }

        private void HLineTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dx = lastVariable.Pop();

            valuesPosition.CopyCondition(dx, 0);

            lastVariable.Clear();
        }

        private void VLineTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dy = lastVariable.Pop();

            valuesPosition.CopyCondition(0, dy);
        }

        /// <summary>
        /// The six curve offsets are popped in reverse and passed in reading order.
        /// </summary>
        private void RRCurveTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dy3 = lastVariable.Pop();
            double dx3 = lastVariable.Pop();
            double dy2 = lastVariable.Pop();
            double dx2 = lastVariable.Pop();
            double dy1 = lastVariable.Pop();
            double dx1 = lastVariable.Pop();

            valuesPosition.DeployMenuItem(dx1, dy1, dx2, dy2, dx3, dy3);

            lastVariable.Clear();
        }

        /// <summary>
        /// Values are read from the bottom of the stack. While at least eight remain, six are taken
        /// for a curve, and the last two form a line; for example 14 operands give two curves and
        /// then a line.
        /// </summary>
        private void RCurveLine(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            while (lastVariable.Count >= 8)
            {
                double dx1 = lastVariable.PopBottom();
                double dx2 = lastVariable.PopBottom();
                double dy2 = lastVariable.PopBottom();
                double dx3 = lastVariable.PopBottom();
                double dy3 = lastVariable.PopBottom();
                double dy4 = lastVariable.PopBottom();
                valuesPosition.DeployMenuItem(dx1, dx2, dy2, dx3, dy3, dy4);
            }

            double dx = lastVariable.PopBottom();
            double dy = lastVariable.PopBottom();

            valuesPosition.CopyCondition(dx, dy);

            lastVariable.Clear();
        }

        /// <summary>
        /// Values are read from the bottom of the stack. While at least eight remain, each pair
        /// becomes a line, and the last six form a curve; for example 10 operands give two lines
        /// and then a curve.
        /// </summary>
        private void RLineCurve(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            while (lastVariable.Count >= 8)
            {
                double dx1 = lastVariable.PopBottom();
                double dy1 = lastVariable.PopBottom();

                valuesPosition.CopyCondition(dx1, dy1);
            }

            double dx1_2 = lastVariable.PopBottom();
            double dy1_2 = lastVariable.PopBottom();
            double dx2 = lastVariable.PopBottom();
            double dy2 = lastVariable.PopBottom();
            double dx3 = lastVariable.PopBottom();
            double dy3 = lastVariable.PopBottom();

            valuesPosition.DeployMenuItem(dx1_2, dy1_2, dx2, dy2, dx3, dy3);

            lastVariable.Clear();
        }

        /// <summary>
        /// With an odd count, the extra bottom value is the first x offset of the first curve only.
        /// Each later group of four gives a curve (v1, dy1, dx2, dy2, 0, dy3); for example 9
        /// operands give two curves, the second starting at x 0.
        /// </summary>
        private void VVCurveTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double v1 = 0;

            if (lastVariable.Count % 2 == 1)
            {
                v1 = lastVariable.PopBottom();
            }

            while (lastVariable.Count >= 4)
            {
                double dy1 = lastVariable.PopBottom();
                double dx2 = lastVariable.PopBottom();
                double dy2 = lastVariable.PopBottom();
                double dy3 = lastVariable.PopBottom();

                valuesPosition.DeployMenuItem(v1, dy1, dx2, dy2, 0, dy3);

                v1 = 0;
            }
            lastVariable.Clear();
        }

        /// <summary>
        /// With an odd count, the extra bottom value is the first y offset of the first curve only.
        /// Each group of four gives a curve (dx1, dy1, dx2, dy2, dx3, 0).
        /// </summary>
        private void HHCurveTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dy1 = 0;

            if (lastVariable.Count % 2 == 1)
            {
                dy1 = lastVariable.PopBottom();
            }

            while (lastVariable.Count >= 4)
            {
                double dx1 = lastVariable.PopBottom();
                double dx2 = lastVariable.PopBottom();
                double dy2 = lastVariable.PopBottom();
                double dx3 = lastVariable.PopBottom();

                valuesPosition.DeployMenuItem(dx1, dy1, dx2, dy2, dx3, 0);

                dy1 = 0;
            }
            lastVariable.Clear();
        }

        /// <summary>
        /// The operands dy1 dx2 dy2 dx3 are popped in reverse, so the curve starts vertically and
        /// ends horizontally.
        /// </summary>
        private void VHCurveTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dx3 = lastVariable.Pop();
            double dy2 = lastVariable.Pop();
            double dx2 = lastVariable.Pop();
            double dy1 = lastVariable.Pop();

            valuesPosition.DeployMenuItem(0, dy1, dx2, dy2, dx3, 0);

            lastVariable.Clear();
        }

        /// <summary>
        /// The operands dx1 dx2 dy2 dy3 are popped in reverse, so the curve starts horizontally and
        /// ends vertically.
        /// </summary>
        private void HVCurveTo(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dy3 = lastVariable.Pop();
            double dy2 = lastVariable.Pop();
            double dx2 = lastVariable.Pop();
            double dx1 = lastVariable.Pop();

            valuesPosition.DeployMenuItem(dx1, 0, dx2, dy2, 0, dy3);

            lastVariable.Clear();
        }

        /// <summary>
        /// Twelve values are read from the bottom and become two six-value curves in reading order.
        /// </summary>
        private void Flex(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dx1 = lastVariable.PopBottom();
            double dy1 = lastVariable.PopBottom();
            double dx2 = lastVariable.PopBottom();
            double dy2 = lastVariable.PopBottom();
            double dx3 = lastVariable.PopBottom();
            double dy3 = lastVariable.PopBottom();

            valuesPosition.DeployMenuItem(dx1, dy1, dx2, dy2, dx3, dy3);

            dx1 = lastVariable.PopBottom();
            dy1 = lastVariable.PopBottom();
            dx2 = lastVariable.PopBottom();
            dy2 = lastVariable.PopBottom();
            dx3 = lastVariable.PopBottom();
            dy3 = lastVariable.PopBottom();

            valuesPosition.DeployMenuItem(dx1, dy1, dx2, dy2, dx3, dy3);

            lastVariable.Clear();
        }

        /// <summary>
        /// Seven values are read from the bottom and fill the two calls below in the order shown,
        /// with zeros in the other slots.
        /// </summary>
        private void HFlex(CharstringStack lastVariable, GraphicPath valuesPosition)
        {

            double dx1 = lastVariable.PopBottom();
            double dx2 = lastVariable.PopBottom();
            double dx3 = lastVariable.PopBottom();
            double dx4 = lastVariable.PopBottom();
            double dx5 = lastVariable.PopBottom();
            double dx6 = lastVariable.PopBottom();
            double dy6 = lastVariable.PopBottom();

            valuesPosition.DeployMenuItem(dx1, 0, dx2, dx3, dx4, 0);
            valuesPosition.DeployMenuItem(dx5, 0, dx6, 0, dy6, 0);

            lastVariable.Clear();
        }

        /// <summary>
        /// Ten values are read from the bottom to form the first curve and the first two points of
        /// the second. The eleventh value becomes the final x or the final y offset.
        /// </summary>
        private void Flex1(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dx1 = lastVariable.PopBottom();
            double dy1 = lastVariable.PopBottom();
            double dx2 = lastVariable.PopBottom();
            double dy2 = lastVariable.PopBottom();
            double dx3 = lastVariable.PopBottom();
            double dy3 = lastVariable.PopBottom();
            double dx4 = lastVariable.PopBottom();
            double dy4 = lastVariable.PopBottom();
            double dx5 = lastVariable.PopBottom();
            double dy5 = lastVariable.PopBottom();
            double v1 = dx1 + dx2 + dx3 + dx4 + dx5;
            double v2 = dy1 + dy2 + dy3 + dy4 + dy5;
            double dF = lastVariable.PopBottom();
            double finalDx = 0;
            double finalDy = 0;
            // For example, an x sum of 40 and a y sum of -10 put the last value in x; equal
            // magnitudes put it in y.
            if (Math.Abs(v1) > Math.Abs(v2))
            {
                finalDx = dF;
            }
            else
            {
                finalDy = dF;
            }

            valuesPosition.DeployMenuItem(dx1, dy1, dx2, dy2, dx3, dy3);
            valuesPosition.DeployMenuItem(dx4, dy4, dx5, dy5, finalDx, finalDy);

            lastVariable.Clear();
        }

        /// <summary>
        /// Nine values are read from the bottom; the slots they do not fill are zero.
        /// </summary>
        private void HFlex1(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            double dx1 = lastVariable.PopBottom();
            double dy1 = lastVariable.PopBottom();
            double dx2 = lastVariable.PopBottom();
            double dy2 = lastVariable.PopBottom();
            double dx3 = lastVariable.PopBottom();
            double dx4 = lastVariable.PopBottom();
            double dx5 = lastVariable.PopBottom();
            double dy5 = lastVariable.PopBottom();
            double dx6 = lastVariable.PopBottom();

            valuesPosition.DeployMenuItem(dx1, dy1, dx2, dy2, dx3, 0);
            valuesPosition.DeployMenuItem(dx4, 0, dx5, dy5, dx6, 0);

            lastVariable.Clear();
        }

        /// <summary>
        /// The path's JoinSymbol is called and the operand stack is left as it is.
        /// </summary>
        private void ClosePath(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            valuesPosition.JoinSymbol();
        }

        /// <summary>
        /// The same JoinSymbol call is made as for closepath, and interpretation does not stop
        /// here.
        /// </summary>
        private void EndChar(CharstringStack lastVariable, GraphicPath valuesPosition)
        {
            valuesPosition.JoinSymbol();
        }

        private void Seac(CharstringStack lastVariable, CharstringStack valuesPosition, GraphicPath variableCache, Dictionary<int, int> variableLength)
        {
            this.accentDepth++;

            // At depth 8 the seac operator is skipped.
            if (this.accentDepth >= 8)
            {
                return;
            }

            byte[] achReferenceGlyph;
            byte[] achBaseGlyph;
            double adx;
            double ady;

            ReadSeacOperands(lastVariable, out achReferenceGlyph, out achBaseGlyph, out adx, out ady);

            // Nothing is drawn unless both the base and the accent charstrings are found.
            if (achReferenceGlyph != null)
            {
                if (achBaseGlyph != null)
                {
                    // The base glyph is drawn first, with the same stacks, path and call chain.
                    // The accent offset then goes to the path's SearchOutline before the accent
                    // charstring runs.
                    Interpret(achBaseGlyph, 0, lastVariable, valuesPosition,
                      variableCache, variableLength);

                    variableCache.SearchOutline(adx, ady);

                    Interpret(achReferenceGlyph, 0,
            lastVariable, valuesPosition, variableCache, variableLength);
                }
            }

            this.accentDepth--;
        }

        /// <summary>
        /// With fewer than four operands, both charstrings come back null and both offsets 0.
        /// </summary>
        private void ReadSeacOperands(CharstringStack lastVariable, out byte[] valuesPosition, out byte[] variableCache, out double variableLength, out double userDataID)
        {
            int index = 0;
            int base_index = 0;

            valuesPosition = variableCache = null;
            variableLength = userDataID = 0;

            if (lastVariable.Count >= 4)
            {
                // Extra leading operands are dropped so that the last four remain in the order
                // offset x, offset y, base code, accent code; the last dropped value is the accent
                // side bearing. The accent origin is offset x plus this glyph's side bearing less
                // the accent side bearing, as the accent's own side bearing is applied again.
                double v = 0;
                while (lastVariable.Count >= 5)
                {
                    v = lastVariable.PopBottom();
                }

                // For example, a side bearing of 30, a dropped value of 20 and an offset x of 100
                // give 110.
                variableLength = lastVariable.PopBottom() - v + sideBearing;
                userDataID = lastVariable.PopBottom();
                // Both codes are truncated to int and looked up through GetStandardCharString.
                base_index = (int)lastVariable.PopBottom();
                index = (int)lastVariable.PopBottom();

                variableCache = this.font.GetStandardCharString(base_index);
                valuesPosition = this.font.GetStandardCharString(index);
            }
        }

        private void Return()
        {

        }

        /// <summary>
        /// The call runs the font's subroutine with the caller's stacks and path, so operands it
        /// leaves behind stay on the stack for the caller.
        /// </summary>
        private void CallSubr(
            int lastVariable,
            CharstringStack valuesPosition,
            CharstringStack variableCache,
            GraphicPath variableLength,
            Dictionary<int, int> userDataID)
        {
            // The subroutine index is the top operand, truncated to int.
            int subr_index = (int)valuesPosition.Pop();

            // An index already on the active chain is skipped, so a subroutine that calls itself,
            // directly or through another, does not recurse.
            if (userDataID.ContainsKey(subr_index))
            {
                return;
            }

            userDataID[subr_index] = subr_index;

            byte[] stream = this.font.GetSubRoutine(subr_index);

            if (stream != null)
            {
                Interpret(stream, lastVariable, valuesPosition, variableCache, variableLength,
                       userDataID);
            }

            // The index is removed after the run, so a later call to it that is not nested runs
            // normally.
            bool b= userDataID.Remove(subr_index);
        }

        private void CallOtherSubr(
            CharstringStack lastVariable, CharstringStack valuesPosition, GraphicPath variableCache)
        {
            // The top operand is the othersubr number and the one below it is the argument count;
            // the count is not used after this.
            int v3 = (int)lastVariable.Pop();
            int v2 = (int)lastVariable.Pop();

            switch (v3)
            {
                // For any other number only those two values are consumed.
                default:
                    break;

                case 0:
                    {
                        // Three more values are popped. The top two are pushed onto the result
                        // stack in popped order, so two later pop operators restore them to the
                        // operand stack in their original order; the third is discarded.
                        int count_v0 = (int)lastVariable.Pop();
                        int count_v1 = (int)lastVariable.Pop();

                        double fa = lastVariable.Pop();

                        // The curves are drawn only after all seven points are recorded; in every
                        // case the flex state is reset below.
                        if (flexPointIndex == 7)
                        {
                            // The first control point of the first curve is reference point 0 plus
                            // point 1; the other points are passed as recorded.
                            double f1 = flexPoints[0].X;
                            double f2 = flexPoints[0].Y;
                            double f3 = f1 + flexPoints[1].X;
                            double f4 = f2 + flexPoints[1].Y;
                            double f5 = flexPoints[2].X;
                            double f6 = flexPoints[2].Y;
                            double f7 = flexPoints[3].X;
                            double f8 = flexPoints[3].Y;
                            variableCache.DeployMenuItem(f3, f4, f5, f6, f7, f8);
                            f3 = flexPoints[4].X;
                            f4 = flexPoints[4].Y;
                            f5 = flexPoints[5].X;
                            f6 = flexPoints[5].Y;
                            f7 = flexPoints[6].X;
                            f8 = flexPoints[6].Y;
                            variableCache.DeployMenuItem(f3, f4, f5, f6, f7, f8);
                        }

                        inFlex = false;
                        flexPointIndex = 0;
                        valuesPosition.Push(count_v0);
                        valuesPosition.Push(count_v1);
                    }
                    break;

                case 1:
                    // Starting a flex sequence makes the moves that follow record points from slot
                    // 0.
                    inFlex = true;
                    flexPointIndex = 0;
                    break;

                case 2:
                    // Each call advances to the next slot, so every recorded point is followed by
                    // othersubr 2.
                    flexPointIndex++;
                    break;

                case 3:
                    // Pushing 3 onto the result stack means a following pop yields 3.
                    valuesPosition.Push(3);
                    break;
            }
        }

        /// <summary>
        /// The top of the result stack moves onto the operand stack, and 0 is pushed when the
        /// result stack is empty.
        /// </summary>
        private void Pop(
            CharstringStack lastVariable, CharstringStack valuesPosition)
        {
            if (valuesPosition.Count > 0)
            {
                double val = valuesPosition.Pop();

                lastVariable.Push(val);
            }
            else
            {
                lastVariable.Push(0);
            }
        }

        /// <summary>
        /// A nonzero operand counts as true; the result pushed is 1 or 0.
        /// </summary>
        private void And(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();
            double v2 = lastVariable.Pop();

            if (v2 == 0 || v1 == 0)
            {
                lastVariable.Push(0);
            }
            else
            {
                lastVariable.Push(1);
            }
        }

        private void Or(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();
            double v2 = lastVariable.Pop();

            if (v2 != 0 || v1 != 0)
            {
                lastVariable.Push(1);
            }
            else
            {
                lastVariable.Push(0);
            }
        }

        private void Not(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();

            if (v1 != 0)
            {
                lastVariable.Push(0);
            }
            else
            {
                lastVariable.Push(1);
            }
        }

        private void Eq(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();
            double v2 = lastVariable.Pop();

            if (v2 == v1)
            {
                lastVariable.Push(1);
            }
            else
            {
                lastVariable.Push(0);
            }
        }

        /// <summary>
        /// For operands s1 s2 v1 v2 the result is s1 when v1 &lt;= v2, else s2; for example 10 20 3
        /// 5 leaves 10.
        /// </summary>
        private void IfElse(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();
            double v2 = lastVariable.Pop();
            double v3 = lastVariable.Pop();
            double v4 = lastVariable.Pop();

            if (v2 <= v1)
            {
                lastVariable.Push(v4);
            }
            else
            {
                lastVariable.Push(v3);
            }
        }

        /// <summary>
        /// The operands are value then index; with an index outside the array both are consumed and
        /// nothing is stored.
        /// </summary>
        private void Put(CharstringStack lastVariable)
        {
            int index = (int)lastVariable.Pop();
            double val = lastVariable.Pop();

            if (index >= 0 && index < transientArray.Length)
            {
                transientArray[index] = val;
            }
        }

        /// <summary>
        /// With an index outside the array, nothing is pushed.
        /// </summary>
        private void Get(CharstringStack lastVariable)
        {
            int index = (int)lastVariable.Pop();

            if (index >= 0 && index < transientArray.Length)
            {
                lastVariable.Push(transientArray[index]);
            }
        }

        private void Abs(CharstringStack lastVariable)
        {
            double val = lastVariable.Pop();

            lastVariable.Push(Math.Abs(val));
        }

        private void Add(CharstringStack lastVariable)
        {
            double v2 = lastVariable.Pop();
            double v1 = lastVariable.Pop();

            lastVariable.Push(v1 + v2);
        }

        private void Sub(CharstringStack lastVariable)
        {
            double v2 = lastVariable.Pop();
            double v1 = lastVariable.Pop();

            lastVariable.Push(v1 - v2);
        }

        private void Div(CharstringStack lastVariable)
        {
            // The divisor is on top; a divisor of 0 pushes 0.
            double v2 = lastVariable.Pop();
            double v1 = lastVariable.Pop();

            if (v2 == 0)
            {
                lastVariable.Push(0);
            }
            else
            {
                lastVariable.Push(v1 / (double)v2);
            }
        }

        private void Neg(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();

            lastVariable.Push(-v1);
        }

        private void Random(CharstringStack lastVariable)
        {
            // The result is in (0, 1]: a draw of 0 is replaced by 1, the value is rounded to
            // float, and each call creates a new generator.
            var random = new Random();
            float val = (float)random.NextDouble();

            if (val == 0)
            {
                val = 1;
            }

            lastVariable.Push(val);
        }

        private void Mul(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();
            double v2 = lastVariable.Pop();

            lastVariable.Push(v2 * v1);
        }

        private void Sqrt(CharstringStack lastVariable)
        {
            double v1 = lastVariable.Pop();

            // A negative operand is treated as 0, and the root is rounded to float.
            if (v1 < 0)
            {
                v1 = 0;
            }

            lastVariable.Push((float)Math.Sqrt(v1));
        }

        private void Drop(CharstringStack lastVariable)
        {
            lastVariable.Pop();
        }

        private void Exch(CharstringStack lastVariable)
        {
            // The top two values are swapped.
            double v1 = lastVariable.Pop();
            double v2 = lastVariable.Pop();

            lastVariable.Push(v1);
            lastVariable.Push(v2);
        }

        private void Index(CharstringStack lastVariable)
        {
            // After the index is popped, the value at position Count - index - 1 is copied to the
            // top; an index below 0 or not below the remaining count becomes 0.
            int index = (int)lastVariable.Pop();

            if (index < 0 || index >= lastVariable.Count)
            {
                index = 0;
            }

            lastVariable.Push(lastVariable[lastVariable.Count - index - 1]);
        }

        private void Roll(CharstringStack lastVariable)
        {
            // The top operand is the shift amount and the one below it the element count; with a
            // count of 0 or less both are consumed and nothing moves.
            int index1 = (int)lastVariable.Pop();
            int index2 = (int)lastVariable.Pop();

            if (index2 > 0)
            {
                lastVariable.Roll(index2, index1);
            }
        }

        private void Dup(CharstringStack lastVariable)
        {
            lastVariable.Push(lastVariable.Peek());
        }
        #endregion
    }
}
