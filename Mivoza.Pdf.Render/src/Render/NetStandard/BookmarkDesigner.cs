/*
 * Turns Type 2 charstrings into vector outlines. UnregisterStream resolves a glyph id through the
 * font object held in parentGenerator, fetches the glyph's byte program and runs it through
 * AddStore. AddStore decodes operands onto a ProjectStream argument stack and dispatches each
 * operator to a handler that consumes operands and appends lines and curves to one GraphicPath.
 * Subroutine calls and accented endchar glyphs re-enter AddStore through ExecuteNested, sharing
 * the same stack, hint count and path, with the nesting bounded by nestingDepth. The finished path
 * is passed with a matrix from the font to its DisposeWindow method and returned inside a
 * GlyphDefinition.
 */
using System;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Represents Type 2 font charstring interpreter.
    /// </summary>
    internal class BookmarkDesigner
    {
        byte[] idLength;

        /// <summary>
        /// Source of glyph programs, subroutine programs, the glyph-id mapping and matrices; every
        /// font lookup in this class goes through it.
        /// </summary>
        BitmapEventArgs parentGenerator;

        /// <summary>
        /// Storage for the put and get operators, with 64 slots; both ignore indices outside 0..63.
        /// Nothing resets it between glyphs, so a value stored while drawing one glyph can still be
        /// read while drawing a later one.
        /// </summary>
        double[] previousKeywords;

        /// <summary>
        /// Maximum nesting depth of subroutine calls (Type 2 charstring subroutine nesting limit).
        /// </summary>
        const int MaxNestingDepth = 10;

        /// <summary>
        /// Number of ExecuteNested calls currently active; ExecuteNested refuses to go deeper once
        /// this reaches MaxNestingDepth, which bounds recursion through subroutines that call each
        /// other.
        /// </summary>
        int nestingDepth;


        /// <summary>
        /// Initializes new instance of BookmarkDesigner class.
        /// </summary>
        /// <param name="idLength">Font related resources manager.</param>
        internal BookmarkDesigner(BitmapEventArgs idLength)
        {
            this.parentGenerator = idLength;
            this.idLength = new byte[32];
            previousKeywords = new double[64];
        }

        /// <summary>
        /// Generates glyph definition for specified glyph identifier.
        /// </summary>
        /// <param name="idLength">Glyph identifier.</param>
        /// <returns>Returns generated glyph definition.</returns>
        internal GlyphDefinition UnregisterStream(int idLength)
        {
            // Every glyph that cannot be resolved gets this empty definition, so the method never
            // returns null.
            GlyphDefinition returnValue = new GlyphDefinition();

            // When the font carries a mapping (captionHandle not 65535 and the mapping table
            // present), a nonzero id is translated, and a translated value of 0 means no glyph; id
            // 0 passes through untranslated. Without the mapping, the id is used as is but must be
            // below SearchOutline, e.g. with SearchOutline 100, id 100 gives an empty definition.
            if (this.parentGenerator.OrderBuilder.captionHandle != 65535 && this.parentGenerator.PublishXmlFile.previousKeywords != null)
            {
                if (idLength != 0)
                {
                    // This is the mapping table's own AddStore, not the interpreter method of the
                    // same name in this class.
                    idLength = this.parentGenerator.PublishXmlFile.AddStore((ushort)idLength);

                    if (idLength == 0)
                    {
                        return returnValue;
                    }
                }
            }
            else if (idLength >= this.parentGenerator.SearchOutline)
            {
                return returnValue;
            }

            // A null program for the id also leaves the definition empty.
            byte[] glyphProgram = this.parentGenerator.DetachCondition(idLength);

            if (glyphProgram != null)
            {
                // codeLength plays no part in drawing; AddStore only forwards it to the subroutine
                // lookups.
                int codeLength = this.parentGenerator.CheckPackage(idLength);

                // Running stem-hint count, shared by reference with every nested program so
                // hintmask and cntrmask can work out how many mask bytes to skip.
                int valuesCount = 0;

                // The path starts with one item of command 1 and a two-element point array, whose
                // values C# initializes to 0.
                GraphicPathItem pathItem = new GraphicPathItem();
                pathItem.ItemCommand = 1;
                pathItem.Points = new double[2];

                GraphicPath graphicPath = new GraphicPath(pathItem);

                // One argument stack serves the whole glyph, including its subroutines and accent
                // parts.
                ProjectStream stack = new ProjectStream();
                AddStore(glyphProgram, codeLength, stack, ref valuesCount, graphicPath);

                // The font's matrix is the default. The first CleanEditor entry replaces it only
                // when that entry's matrix has M11 or M22 different from 1: an entry with M11 =
                // 0.001 replaces it, while one with M11 = M22 = 1 is ignored even if its other
                // elements differ.
                PdfMatrix preTransform = this.parentGenerator.OrderBuilder.colorCount;

                if (this.parentGenerator.CleanEditor != null)
                {
                    if (this.parentGenerator.CleanEditor.Count > 0)
                    {
                        WindowQueue q = this.parentGenerator.CleanEditor[0];
                        if (q != null && q.colorCount != null)
                        {
                            if (q.colorCount.M11 != 1 || q.colorCount.M22 != 1)
                            {
                                preTransform = q.colorCount;
                            }
                        }
                    }
                }

                PdfMatrix transform = new PdfMatrix(preTransform);

                // The matrix is applied once, after every operator, subroutine and accent part has
                // added its segments.
                graphicPath.DisposeWindow(transform);

                returnValue.ChangeTemplate.Add(graphicPath);
            }

            return returnValue;
        }



        /// <summary>
        /// Executes charstring which defined by specified operators and arguments.
        /// </summary>
        /// <param name="idLength">Type 2 charstring operators.</param>
        /// <param name="parentGenerator">Code length value passed on to subroutine calls.</param>
        /// <param name="previousKeywords">Argument stack.</param>
        /// <param name="childKeywords">Number of stem hints.</param>
        /// <param name="addressCollection">Output graphic path.</param>
        void AddStore(byte[] idLength, int parentGenerator, ProjectStream previousKeywords,
            ref int childKeywords, GraphicPath addressCollection)
        {
            // The first stem or moveto handler that removes an optional leading width clears this
            // flag, so at most one width is taken per AddStore call; each nested call starts with
            // its own true value.
            bool versionPosition = true;
            int windowHandle = 0; double handlerLength = 0d;

            // The index also advances past the extra bytes of multi-byte operands, escape codes
            // and hint masks, so each byte is read either as the start of a token or as data,
            // never both.
            for (int timerLength = 0; timerLength < idLength.Length; timerLength++)
            {
                windowHandle = idLength[timerLength];

                // One-byte integer equal to the byte minus 139: 32 gives -107, 139 gives 0 and 246
                // gives 107.
                if (windowHandle >= 32 && windowHandle <= 246)
                {
                    // Because of the float cast, every decoded operand, including the 16.16 values
                    // below, passes through single precision before it is stored as a double.
                    handlerLength = (float)(windowHandle - 139);
                    previousKeywords.UnregisterResource(handlerLength);
                }
                else if (windowHandle >= 247 && windowHandle <= 250)
                {
                    // A truncated two-byte operand stops this program at once and keeps the path
                    // built so far.
                    if (timerLength + 1 >= idLength.Length)
                    {
                        return;
                    }

                    int valuesDisposed = idLength[timerLength + 1];
                    // Positive two-byte integer: bytes 247,0 give 108, and 250,255 give
                    // 3*256+255+108 = 1131.
                    handlerLength = (float)((windowHandle - 247) * 256 + valuesDisposed + 108);
                    previousKeywords.UnregisterResource(handlerLength);
                    // Skips the second byte so it is not read again as an operator.
                    timerLength += 1;
                }
                else if (windowHandle >= 251 && windowHandle <= 254)
                {
                    if (timerLength + 1 >= idLength.Length)
                    {
                        return;
                    }

                    int previousPropStore = idLength[timerLength + 1];
                    // Negative mirror of the range above: 251,0 gives -108, and 254,255 gives
                    // -1131.
                    handlerLength = (float)(-(windowHandle - 251) * 256 - previousPropStore - 108);
                    previousKeywords.UnregisterResource(handlerLength);
                    timerLength += 1;
                }
                else
                {
                    switch (windowHandle)
                    {
                        // hstem (1) and hstemhm (18) share one handler, and vstem (3) and vstemhm
                        // (23) share another; these handlers only count hints.
                        case 1:
                            UnregisterResource(previousKeywords, ref childKeywords, ref versionPosition); break;
                        case 3:
                            ReplaceBookmark(previousKeywords, ref childKeywords, ref versionPosition); break;
                        case 4:
                            ListWindow(previousKeywords, addressCollection, ref versionPosition); break;
                        case 5:
                            DeleteSelection(previousKeywords, addressCollection); break;
                        case 6:
                            FormatMenuItem(previousKeywords, addressCollection); break;
                        case 7:
                            SplitStore(previousKeywords, addressCollection); break;
                        case 8:
                            RebuildContext(previousKeywords, addressCollection); break;
                        case 10:
                            ListCommand(parentGenerator, previousKeywords, ref childKeywords, addressCollection); break;
                        // Opcode 11 does nothing; control goes back to the caller once AddStore
                        // has run through the subroutine's bytes.
                        case 11: break;
                        case 12:
                            // An escape operator needs a second byte, and a missing one stops the
                            // program. An unknown escape code is skipped together with its second
                            // byte, and its operands stay on the stack.
                            if (timerLength + 1 >= idLength.Length)
                            {
                                return;
                            }
                            switch (idLength[timerLength + 1])
                            {
                                case 3:
                                    ResolveTextFile(previousKeywords); break;
                                case 4:
                                    ReduceSymbol(previousKeywords); break;
                                case 5:
                                    RegisterClient(previousKeywords); break;
                                case 9:
                                    GenerateWindow(previousKeywords); break;
                                case 10:
                                    TestDeployment(previousKeywords); break;
                                case 11:
                                    EnableGroup(previousKeywords); break;
                                case 12:
                                    FormatDatabase(previousKeywords); break;
                                case 14:
                                    SearchAssistant(previousKeywords); break;
                                case 15:
                                    ResolveDirectory(previousKeywords); break;
                                case 18:
                                    ExitAssistant(previousKeywords); break;
                                case 20:
                                    DisconnectSymbol(previousKeywords); break;
                                case 21:
                                    NavigateClient(previousKeywords); break;
                                case 22:
                                    DeployLine(previousKeywords); break;
                                case 23:
                                    ProcessPackage(previousKeywords); break;
                                case 24:
                                    PublishRegistry(previousKeywords); break;
                                case 26:
                                    EditImage(previousKeywords); break;
                                case 27:
                                    SortImage(previousKeywords); break;
                                case 28:
                                    DisableStream(previousKeywords); break;
                                case 29:
                                    RegisterToolbar(previousKeywords); break;
                                case 30:
                                    DisableReference(previousKeywords); break;
                                case 34:
                                    DisposeWindow(previousKeywords, addressCollection); break;
                                case 35:
                                    JoinBitmap(previousKeywords, addressCollection); break;
                                case 36:
                                    SaveStore(previousKeywords, addressCollection); break;
                                case 37:
                                    ExtractDirectory(previousKeywords, addressCollection); break;
                            }
                            // Steps over the escape's second byte, whether or not its code was
                            // handled.
                            timerLength += 1;
                            break;
                        // Opcodes 13, 15, 16, 17, 2 and 9, and any value not listed, are ignored
                        // and leave the stack unchanged.
                        case 13: break;
                        case 14:
                            DetachOutline(parentGenerator, previousKeywords, ref childKeywords, addressCollection); break;
                        case 15: break;
                        case 16: break;
                        case 17: break;
                        case 18:
                            UnregisterResource(previousKeywords, ref childKeywords, ref versionPosition); break;
                        case 19:
                            // hintmask and cntrmask return the number of mask bytes that follow,
                            // and adding it here skips those bytes: 9 stem hints give 2 bytes.
                            timerLength += QuoteActivity(previousKeywords, ref childKeywords, ref versionPosition); break;
                        case 20:
                            timerLength += DetachBitmap(previousKeywords, ref childKeywords, ref versionPosition); break;
                        case 21:
                            OpenTreeNode(previousKeywords, addressCollection, ref versionPosition); break;
                        case 22:
                            OpenEmulator(previousKeywords, addressCollection, ref versionPosition); break;
                        case 23:
                            ReplaceBookmark(previousKeywords, ref childKeywords, ref versionPosition); break;
                        case 24:
                            RemoveActivator(previousKeywords, addressCollection); break;
                        case 25:
                            SearchServer(previousKeywords, addressCollection); break;
                        case 26:
                            ExitDisk(previousKeywords, addressCollection); break;
                        case 27:
                            ClearImage(previousKeywords, addressCollection); break;
                        case 29:
                            UpdateComponent(parentGenerator, previousKeywords, ref childKeywords, addressCollection); break;
                        case 30:
                            SortNetwork(previousKeywords, addressCollection); break;
                        case 31:
                            ClearDatabase(previousKeywords, addressCollection); break;
                        case 255:
                            // 16.16 fixed-point value: a signed 16-bit integer part followed by an
                            // unsigned 16-bit fraction, so FF FF 80 00 gives -1 + 32768/65536 =
                            // -0.5. Fewer than four following bytes stop the program.
                            if (timerLength + 4 >= idLength.Length)
                            {
                                return;
                            }
                            short sInt = (short)((idLength[timerLength + 1] << 8) + idLength[timerLength + 2]);
                            int frac = (idLength[timerLength + 3] << 8) + idLength[timerLength + 4];
                            handlerLength = (float)sInt + (float)frac / (float)65536;
                            previousKeywords.UnregisterResource(handlerLength);
                            timerLength += 4;
                            break;
                        case 2: break;
                        case 9: break;
                        case 28:
                            if (timerLength + 2 >= idLength.Length)
                            {
                                return;
                            }
                            // Signed 16-bit integer: 01 00 gives 256, and FF FF gives -1.
                            handlerLength = (short)((idLength[timerLength + 1] << 8) + idLength[timerLength + 2]);
                            previousKeywords.UnregisterResource(handlerLength);
                            timerLength += 2;
                            break;
                        default: break;
                    }
                }
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'hstem'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Number of stem hints.</param>
        /// <param name="previousKeywords">Specifies whether the glyph width may still be present on the stack.</param>
        void UnregisterResource(ProjectStream idLength, ref int parentGenerator, ref bool previousKeywords)
        {
            // An odd count means a width sits before the stem pairs. It is removed and discarded,
            // and the shared flag is cleared so no later operator in this program takes a width
            // again.
            if (previousKeywords && idLength.AddStore % 2 == 1)
            {
                idLength.DetachBitmap();

                previousKeywords = false;
            }

            // Each remaining pair adds one hint. The values are discarded because this class uses
            // only the count, to size the mask bytes.
            while (idLength.AddStore > 0)
            {
                parentGenerator++;
                double y = idLength.QuoteActivity();
                double dy = idLength.QuoteActivity();
            }
        }

        /// <summary>
        /// Vertical stem handler with the same width and counting rule as the horizontal one. It
        /// also handles the implicit stems that come before a hintmask or cntrmask.
        /// </summary>
        void ReplaceBookmark(ProjectStream idLength, ref int parentGenerator, ref bool previousKeywords)
        {
            if (previousKeywords && idLength.AddStore % 2 == 1)
            {
                double x = idLength.DetachBitmap();

                previousKeywords = false;
            }

            while (idLength.AddStore > 0)
            {
                parentGenerator++;
                idLength.QuoteActivity();
                idLength.QuoteActivity();
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'hintmask'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Number of stem hints.</param>
        /// <param name="previousKeywords">Specifies whether the glyph width may still be present on the stack.</param>
        /// <returns>Returns the number of mask bytes that follow the operator.</returns>
        int QuoteActivity(ProjectStream idLength, ref int parentGenerator, ref bool previousKeywords)
        {
            int additionalBytesLen = 0;

            // Operands still on the stack before hintmask count as vertical stems, so they go
            // through the vertical stem handler first, which also lets them carry the glyph width.
            if (idLength.AddStore > 0)
            {
                ReplaceBookmark(idLength, ref parentGenerator, ref previousKeywords);
            }

            if (parentGenerator > 0)
            {
                // One bit per hint, rounded up to whole bytes: 1 to 8 hints give 1 byte and 9 to
                // 16 give 2; with no hints, no bytes are skipped.
                additionalBytesLen = (parentGenerator - 1) / 8 + 1;
            }

            idLength.OpenTreeNode();

            return additionalBytesLen;
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'cntrmask'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Number of stem hints.</param>
        /// <param name="previousKeywords">Specifies whether the glyph width may still be present on the stack.</param>
        /// <returns>Returns the number of mask bytes that follow the operator.</returns>
        int DetachBitmap(ProjectStream idLength, ref int parentGenerator, ref bool previousKeywords)
        {
            int additionalBytesLen = 0;

            // Same steps as the hintmask handler: pending stems are counted first, then one mask
            // byte per eight hints is reported.
            if (idLength.AddStore > 0)
            {
                ReplaceBookmark(idLength, ref parentGenerator, ref previousKeywords);
            }

            if (parentGenerator > 0)
            {
                additionalBytesLen = (parentGenerator - 1) / 8 + 1;
            }

            idLength.OpenTreeNode();

            return additionalBytesLen;
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'rmoveto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        /// <param name="previousKeywords">Specifies whether the glyph width may still be present on the stack.</param>
        void OpenTreeNode(ProjectStream idLength, GraphicPath parentGenerator, ref bool previousKeywords)
        {
            if (previousKeywords)
            {
                // rmoveto needs two operands, so an odd count means a width is in front; [w, 10,
                // 20] drops w and moves by (10, 20).
                if (idLength.AddStore % 2 == 1)
                {
                    double dyc = idLength.DetachBitmap();
                    previousKeywords = false;
                }
            }

            double dx = idLength.DetachBitmap();
            double dy = idLength.DetachBitmap();

            // All three moveto handlers pass their relative offsets to the path's SearchServer.
            parentGenerator.SearchServer(dx, dy);

            // Each drawing operator ends with OpenTreeNode on the stack, matching the Type 2 rule
            // that these operators clear the argument stack.
            idLength.OpenTreeNode();
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'hmoveto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        /// <param name="previousKeywords">Specifies whether the glyph width may still be present on the stack.</param>
        void OpenEmulator(ProjectStream idLength, GraphicPath parentGenerator, ref bool previousKeywords)
        {
            if (previousKeywords)
            {
                // hmoveto takes a single operand, so here an even count (two values) signals a
                // leading width.
                if (idLength.AddStore % 2 == 0)
                {
                    double dxa = idLength.DetachBitmap();
                    previousKeywords = false;
                }
            }

            double dy1 = idLength.DetachBitmap();

            // Horizontal move: the operand is the x offset and y stays 0.
            parentGenerator.SearchServer(dy1, 0);

            idLength.OpenTreeNode();
        }

        /// <summary>
        /// vmoveto handler with the same even-count width test; its single operand becomes the y
        /// offset.
        /// </summary>
        void ListWindow(ProjectStream idLength, GraphicPath parentGenerator, ref bool previousKeywords)
        {
            if (previousKeywords)
            {
                if (idLength.AddStore % 2 == 0)
                {
                    double dya = idLength.DetachBitmap();
                    previousKeywords = false;
                }
            }

            double dx1 = idLength.DetachBitmap();

            parentGenerator.SearchServer(0, dx1);

            idLength.OpenTreeNode();
        }

        /// <summary>
        /// rlineto: each pair of operands draws one relative line through the path's ClearImage; a
        /// single leftover value is dropped when the stack is cleared.
        /// </summary>
        void DeleteSelection(ProjectStream idLength, GraphicPath parentGenerator)
        {
            while (idLength.AddStore >= 2)
            {
                double dxa = idLength.DetachBitmap();
                double dya = idLength.DetachBitmap();

                parentGenerator.ClearImage(dxa, dya);
            }

            idLength.OpenTreeNode();
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'hlineto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        void FormatMenuItem(ProjectStream idLength, GraphicPath parentGenerator)
        {
            // With an odd count, the first operand is a horizontal line and the rest alternate
            // vertical then horizontal: [10, 20, 30] draws (10,0), (0,20), (30,0).
            if (idLength.AddStore % 2 == 1)
            {
                double dx1 = idLength.DetachBitmap();

                parentGenerator.ClearImage(dx1, 0);

                double dy;

                while (idLength.AddStore > 0)
                {
                    dy = idLength.DetachBitmap();
                    parentGenerator.ClearImage(0, dy);

                    dx1 = idLength.DetachBitmap();
                    parentGenerator.ClearImage(dx1, 0);
                }

                return;
            }

            // Even count: pairs of horizontal then vertical lines. Both branches consume every
            // operand, so this handler does not call OpenTreeNode.
            while (idLength.AddStore > 0)
            {
                double dxa = idLength.DetachBitmap();
                parentGenerator.ClearImage(dxa, 0);

                double dyb = idLength.DetachBitmap();
                parentGenerator.ClearImage(0, dyb);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'vlineto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        void SplitStore(ProjectStream idLength, GraphicPath parentGenerator)
        {
            // Mirror of hlineto that starts vertically: [10, 20, 30] draws (0,10), (20,0), (0,30).
            if (idLength.AddStore % 2 == 1)
            {
                double dy1 = idLength.DetachBitmap();

                parentGenerator.ClearImage(0, dy1);

                double dx;

                while (idLength.AddStore > 0)
                {
                    dx = idLength.DetachBitmap();
                    parentGenerator.ClearImage(dx, 0);

                    dy1 = idLength.DetachBitmap();
                    parentGenerator.ClearImage(0, dy1);
                }

                return;
            }

            while (idLength.AddStore > 0)
            {
                double dya = idLength.DetachBitmap();
                parentGenerator.ClearImage(0, dya);

                double dxb = idLength.DetachBitmap();
                parentGenerator.ClearImage(dxb, 0);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'rrcurveto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        void RebuildContext(ProjectStream idLength, GraphicPath parentGenerator)
        {
            // Each group of six relative values becomes one curve passed to the path's
            // ClearDatabase; fewer than six leftover operands are discarded by the clear.
            while (idLength.AddStore >= 6)
            {
                double dxa = idLength.DetachBitmap(); // relative
                double dya = idLength.DetachBitmap(); // relative
                double dxb = idLength.DetachBitmap(); // relative
                double dyb = idLength.DetachBitmap(); // relative
                double dx1 = idLength.DetachBitmap(); // relative
                double dy1 = idLength.DetachBitmap(); // relative

                parentGenerator.ClearDatabase(dxa, dya, dxb, dyb, dx1, dy1);
            }

            idLength.OpenTreeNode();
        }

        /// <summary>
        /// rcurveline: curves are drawn while at least eight operands remain, then the last two
        /// form a line, so eight operands give one curve and one line.
        /// </summary>
        void RemoveActivator(ProjectStream idLength, GraphicPath parentGenerator)
        {
            while (idLength.AddStore >= 8)
            {
                double dxa = idLength.DetachBitmap();
                double dya = idLength.DetachBitmap();
                double dxb = idLength.DetachBitmap();
                double dyb = idLength.DetachBitmap();
                double dxc = idLength.DetachBitmap();
                double dyc = idLength.DetachBitmap();

                parentGenerator.ClearDatabase(dxa, dya, dxb, dyb, dxc, dyc);
            }

            double dx1 = idLength.DetachBitmap();
            double dy1 = idLength.DetachBitmap();

            parentGenerator.ClearImage(dx1, dy1);

            idLength.OpenTreeNode();
        }

        /// <summary>
        /// rlinecurve: lines are drawn while at least eight operands remain, which leaves six for
        /// the closing curve; ten operands give two lines and one curve.
        /// </summary>
        void SearchServer(ProjectStream idLength, GraphicPath parentGenerator)
        {
            while (idLength.AddStore >= 8)
            {
                double dx1 = idLength.DetachBitmap();
                double dy1 = idLength.DetachBitmap();

                parentGenerator.ClearImage(dx1, dy1);
            }

            double dxa = idLength.DetachBitmap();
            double dya = idLength.DetachBitmap();
            double dxb = idLength.DetachBitmap();
            double dyb = idLength.DetachBitmap();
            double dxc = idLength.DetachBitmap();
            double dyc = idLength.DetachBitmap();

            parentGenerator.ClearDatabase(dxa, dya, dxb, dyb, dxc, dyc);

            idLength.OpenTreeNode();
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'vvcurveto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        void ExitDisk(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dx1 = 0d;

            // An odd count supplies a leading x offset that applies only to the first curve's
            // first control point; it is reset to 0 after that curve.
            if (idLength.AddStore % 2 == 1)
            {
                dx1 = idLength.DetachBitmap();
            }

            while (idLength.AddStore >= 4)
            {
                double dya = idLength.DetachBitmap();
                double dxb = idLength.DetachBitmap();
                double dyb = idLength.DetachBitmap();
                double dyc = idLength.DetachBitmap();

                // Each group of four values is one curve whose end has no x movement; only the
                // optional leading value gives the first curve any x at its start.
                parentGenerator.ClearDatabase(dx1, dya, dxb, dyb, 0, dyc);

                dx1 = 0d;
            }

            idLength.OpenTreeNode();
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'hhcurveto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        void ClearImage(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dy1 = 0d;

            // hhcurveto, the mirror case: an odd count supplies a y offset for the first curve
            // only, and each group of four gives dxa, dxb, dyb and dxc with no y movement at the
            // end.
            if (idLength.AddStore % 2 == 1)
            {
                dy1 = idLength.DetachBitmap();
            }

            while (idLength.AddStore >= 4)
            {
                double dxa = idLength.DetachBitmap();
                double dxb = idLength.DetachBitmap();
                double dyb = idLength.DetachBitmap();
                double dxc = idLength.DetachBitmap();

                parentGenerator.ClearDatabase(dxa, dy1, dxb, dyb, dxc, 0);

                dy1 = 0;
            }

            idLength.OpenTreeNode();
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'vhcurveto'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Output graphic path.</param>
        void SortNetwork(ProjectStream idLength, GraphicPath parentGenerator)
        {
            // The operand count picks the pattern. Counts 4, 5, 12, 13 and so on begin with a
            // single curve that starts vertically; 8, 9, 16, 17 and so on go straight to
            // alternating pairs; any other count draws nothing before the clear. C# % keeps the
            // sign, so counts below 4 fail the first test, and 0 or 1 reach the second branch
            // without drawing.
            int mod = idLength.AddStore;

            if (((mod - 4) % 8 == 0) || ((mod - 4) % 8 == 1))
            {
                double dy1 = 0d;
                // With exactly five operands, the extra final value is taken first with
                // QuoteActivity and becomes the sixth argument, the end y offset of that single
                // curve.
                if (mod == 5)
                {
                    dy1 = idLength.QuoteActivity();
                }

                // C# evaluates arguments left to right, so the four DetachBitmap calls read
                // consecutive operands in order; this curve starts with x offset 0.
                parentGenerator.ClearDatabase(0, idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), dy1);

                // Each further group of eight draws a curve that starts horizontally and then one
                // that starts vertically. When exactly five values remain after the first four,
                // the fifth is the closing curve's end y offset, so 13 operands give three curves.
                while (idLength.AddStore >= 8)
                {
                    parentGenerator.ClearDatabase(idLength.DetachBitmap(), 0, idLength.DetachBitmap(), idLength.DetachBitmap(), 0, idLength.DetachBitmap());

                    dy1 = idLength.AddStore == 5 ? idLength.QuoteActivity() : 0;

                    parentGenerator.ClearDatabase(0, idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), dy1);
                }
            }
            else if (mod % 8 == 0 || mod % 8 == 1)
            {
                while (idLength.AddStore >= 8)
                {
                    parentGenerator.ClearDatabase(0, idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), 0);

                    double dy5 = idLength.AddStore == 5 ? idLength.QuoteActivity() : 0;

                    parentGenerator.ClearDatabase(idLength.DetachBitmap(), 0, idLength.DetachBitmap(), idLength.DetachBitmap(), dy5, idLength.DetachBitmap());
                }
            }

            idLength.OpenTreeNode();
        }


        /// <summary>
        /// hvcurveto: the same count rules as the vhcurveto handler with horizontal and vertical
        /// swapped, so the first curve starts horizontally. The optional trailing value becomes the
        /// closing curve's end x offset in the first branch and its end y offset in the second.
        /// </summary>
        void ClearDatabase(ProjectStream idLength, GraphicPath parentGenerator)
        {
            int mod = idLength.AddStore;

            if (((mod - 4) % 8 == 0) || ((mod - 4) % 8 == 1))
            {
                double dy1 = 0d;
                if (mod == 5)
                {
                    dy1 = idLength.QuoteActivity();
                }

                parentGenerator.ClearDatabase(idLength.DetachBitmap(), 0, idLength.DetachBitmap(), idLength.DetachBitmap(), dy1, idLength.DetachBitmap());

                while (idLength.AddStore >= 8)
                {
                    parentGenerator.ClearDatabase(0, idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), 0);

                    dy1 = idLength.AddStore == 5 ? idLength.QuoteActivity() : 0;

                    parentGenerator.ClearDatabase(idLength.DetachBitmap(), 0, idLength.DetachBitmap(), idLength.DetachBitmap(), dy1, idLength.DetachBitmap());
                }
            }
            else if (mod % 8 == 0 || mod % 8 == 1)
            {
                while (idLength.AddStore >= 8)
                {
                    parentGenerator.ClearDatabase(idLength.DetachBitmap(), 0, idLength.DetachBitmap(), idLength.DetachBitmap(), 0, idLength.DetachBitmap());

                    double dy5 = idLength.AddStore == 5 ? idLength.QuoteActivity() : 0;

                    parentGenerator.ClearDatabase(0, idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), idLength.DetachBitmap(), dy5);
                }
            }

            idLength.OpenTreeNode();
        }

        /// <summary>
        /// flex: twelve operands are drawn as two ordinary curves; any further operand, such as the
        /// Type 2 flex depth, is not read and is dropped by the clear.
        /// </summary>
        void JoinBitmap(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dx1a = idLength.DetachBitmap();
            double dy1a = idLength.DetachBitmap();
            double dx2a = idLength.DetachBitmap();
            double dy2a = idLength.DetachBitmap();
            double dx3a = idLength.DetachBitmap();
            double dy3a = idLength.DetachBitmap();

            parentGenerator.ClearDatabase(dx1a, dy1a, dx2a, dy2a, dx3a, dy3a);

            dx1a = idLength.DetachBitmap();
            dy1a = idLength.DetachBitmap();
            dx2a = idLength.DetachBitmap();
            dy2a = idLength.DetachBitmap();
            dx3a = idLength.DetachBitmap();
            dy3a = idLength.DetachBitmap();

            parentGenerator.ClearDatabase(dx1a, dy1a, dx2a, dy2a, dx3a, dy3a);

            idLength.OpenTreeNode();
        }

        /// <summary>
        /// hflex: seven operands become two curves. The second curve's middle y offset is the
        /// negated third operand, so the first curve's rise is undone and the path ends at its
        /// starting height.
        /// </summary>
        void DisposeWindow(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dx1b = idLength.DetachBitmap();
            double dy1b = idLength.DetachBitmap();
            double dx2b = idLength.DetachBitmap();
            double dx1c = idLength.DetachBitmap();
            double dx2c = idLength.DetachBitmap();
            double dy2c = idLength.DetachBitmap();
            double dy3 = idLength.DetachBitmap();

            parentGenerator.ClearDatabase(dx1b, 0, dy1b, dx2b, dx1c, 0);
            parentGenerator.ClearDatabase(dx2c, 0, dy2c, -dx2b, dy3, 0);

            idLength.OpenTreeNode();
        }

        void ExtractDirectory(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dx1b = idLength.DetachBitmap();
            double dy1b = idLength.DetachBitmap();
            double dx2b = idLength.DetachBitmap();
            double dy2b = idLength.DetachBitmap();
            double dx3b = idLength.DetachBitmap();
            double dy3b = idLength.DetachBitmap();
            double dx1c = idLength.DetachBitmap();
            double dy1c = idLength.DetachBitmap();
            double dx2c = idLength.DetachBitmap();
            double dy2c = idLength.DetachBitmap();

            // dx and dy are the summed offsets of the first five points; whichever is larger in
            // magnitude decides which axis the final operand applies to.
            double dx = dx1b + dx2b + dx3b + dx1c + dx2c;
            double dy = dy1b + dy2b + dy3b + dy1c + dy2c;

            double fd = idLength.DetachBitmap();

            double dx3 = 0d, dy3 = 0;

            // With dx = 100 and dy = 5, the last point moves fd along x and -5 along y, which
            // returns it to the start's y; on a tie the final operand goes to y.
            if (System.Math.Abs(dx) > System.Math.Abs(dy))
            {
                dx3 = fd;
                dy3 = -dy;
            }
            else
            {
                dx3 = -dx;
                dy3 = fd;
            }

            parentGenerator.ClearDatabase(dx1b, dy1b, dx2b, dy2b, dx3b, dy3b);
            parentGenerator.ClearDatabase(dx1c, dy1c, dx2c, dy2c, dx3, dy3);

            idLength.OpenTreeNode();
        }

        void SaveStore(ProjectStream idLength, GraphicPath parentGenerator)
        {
            double dx1 = idLength.DetachBitmap();
            double dy1 = idLength.DetachBitmap();
            double dx2 = idLength.DetachBitmap();
            double dy2 = idLength.DetachBitmap();
            double dx3 = idLength.DetachBitmap();
            double dx4 = idLength.DetachBitmap();
            double dx5 = idLength.DetachBitmap();
            double dy5 = idLength.DetachBitmap();
            double dx6 = idLength.DetachBitmap();

            parentGenerator.ClearDatabase(dx1, dy1, dx2, dy2, dx3, 0);
            // hflex1: the closing y offset is the negated sum of the three y offsets; dy1 = 10,
            // dy2 = 5 and dy5 = -3 give -12, so the path ends at the first curve's starting
            // height.
            parentGenerator.ClearDatabase(dx4, 0, dx5, dy5, dx6, -(dy1 + dy2 + dy5));

            idLength.OpenTreeNode();
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'endchar'.
        /// </summary>
        /// <param name="idLength">Code length value passed on to subroutine calls.</param>
        /// <param name="parentGenerator">Argument stack.</param>
        /// <param name="previousKeywords">Number of stem hints.</param>
        /// <param name="childKeywords">Output graphic path.</param>
        void DetachOutline(int idLength, ProjectStream parentGenerator, ref int previousKeywords, GraphicPath childKeywords)
        {
            byte[] subrProgram;
            byte[] patchProgram;

            double val1, val2;

            // With fewer than four operands, both programs stay null and this endchar draws
            // nothing.
            TestStream(parentGenerator, out subrProgram, out patchProgram, out val1, out val2);

            if (subrProgram != null && patchProgram != null)
            {
                // The base program (patchProgram) runs first on the same stack and path; if its
                // own endchar finds fewer than four operands, that endchar does nothing.
                ExecuteNested(patchProgram, idLength, parentGenerator, ref previousKeywords, childKeywords);

                // Before the accent runs, the path's RemoveActivator receives the two offsets and
                // the hint count is reset, so the accent's mask bytes are sized from its own stems
                // only.
                childKeywords.RemoveActivator(val1, val2);
                previousKeywords = 0;

                ExecuteNested(subrProgram, idLength, parentGenerator, ref previousKeywords, childKeywords);
            }
        }

        void ExecuteNested(byte[] program, int codeLength, ProjectStream stack, ref int hints, GraphicPath path)
        {
            // A program nested deeper than MaxNestingDepth is skipped without error, so
            // subroutines that call each other cannot recurse without limit.
            if (this.nestingDepth >= MaxNestingDepth)
            {
                return;
            }

            this.nestingDepth++;
            // The finally block restores the depth even if a nested program throws, so later calls
            // on this instance are not refused.
            try
            {
                AddStore(program, codeLength, stack, ref hints, path);
            }
            finally
            {
                this.nestingDepth--;
            }
        }


        /// <summary>
        /// Reads the accented character arguments of the 'endchar' operator.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        /// <param name="parentGenerator">Charstring of the accent glyph.</param>
        /// <param name="previousKeywords">Charstring of the base glyph.</param>
        /// <param name="childKeywords">Horizontal offset of the accent.</param>
        /// <param name="addressCollection">Vertical offset of the accent.</param>
        void TestStream(ProjectStream idLength, out byte[] parentGenerator, out byte[] previousKeywords, out double childKeywords, out double addressCollection)
        {
            int subrIndex = 0;
            int patchIndex = 0;

            parentGenerator = previousKeywords = null;
            childKeywords = addressCollection = 0;

            if (idLength.AddStore >= 4)
            {
                // Extra operands before the four accent arguments, such as a width, are taken with
                // DetachBitmap and discarded until four remain.
                while (idLength.AddStore >= 5)
                {
                    double patchArg = idLength.DetachBitmap();
                }

                childKeywords = idLength.DetachBitmap();
                addressCollection = idLength.DetachBitmap();
                patchIndex = (int)idLength.DetachBitmap();
                subrIndex = (int)idLength.DetachBitmap();

                // Both codes pass through OrderFile before DetachCondition fetches the program,
                // the same fetch UnregisterStream uses for a glyph id; a null result makes
                // DetachOutline skip the accented glyph.
                subrIndex = this.parentGenerator.OrderFile(subrIndex);
                parentGenerator = this.parentGenerator.DetachCondition(subrIndex);

                patchIndex = this.parentGenerator.OrderFile(patchIndex);
                previousKeywords = this.parentGenerator.DetachCondition(patchIndex);
            }
        }

        void ListCommand(int idLength, ProjectStream parentGenerator, ref int previousKeywords, GraphicPath childKeywords)
        {
            // The index is taken with QuoteActivity, not with DetachBitmap as path operands are.
            // codeLength, the shared stack, the hint count and the path are passed on unchanged.
            int subrIndex = (int)parentGenerator.QuoteActivity();
            byte[] subrProgram = this.parentGenerator.ConnectControl(idLength, subrIndex, true);

            // subrProgram can be null, if there is no such subroutine defined in local subroutines
            if (subrProgram != null)
            {
                ExecuteNested(subrProgram, idLength, parentGenerator, ref previousKeywords, childKeywords);
            }
        }

        /// <summary>
        /// Same as the handler for opcode 10, except that the program comes from ReduceIcon; a null
        /// result is skipped in the same way.
        /// </summary>
        void UpdateComponent(int idLength, ProjectStream parentGenerator, ref int previousKeywords, GraphicPath childKeywords)
        {
            int subrIndex = (int)parentGenerator.QuoteActivity();
            byte[] subrProgram = this.parentGenerator.ReduceIcon(subrIndex, true);

            if (subrProgram != null)
            {
                ExecuteNested(subrProgram, idLength, parentGenerator, ref previousKeywords, childKeywords);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'and'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void ResolveTextFile(ProjectStream idLength)
        {
            double num1 = idLength.QuoteActivity();
            double num2 = idLength.QuoteActivity();

            // Logical results are pushed as 1 or 0, and any nonzero value, fractions included,
            // counts as true.
            if (num1 != 0.0 && num2 != 0.0)
            {
                idLength.UnregisterResource(1);
            }
            else
            {
                idLength.UnregisterResource(0);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'or'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void ReduceSymbol(ProjectStream idLength)
        {
            double num1 = idLength.QuoteActivity();
            double num2 = idLength.QuoteActivity();

            if (num1 != 0.0 || num2 != 0.0)
            {
                idLength.UnregisterResource(1);
            }
            else
            {
                idLength.UnregisterResource(0);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'not'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void RegisterClient(ProjectStream idLength)
        {
            // Pushes 1 for a zero operand and 0 for anything else.
            if (idLength.QuoteActivity() != 0.0)
            {
                idLength.UnregisterResource(0);
            }
            else
            {
                idLength.UnregisterResource(1);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'eq'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void ResolveDirectory(ProjectStream idLength)
        {
            double num1 = idLength.QuoteActivity();
            double num2 = idLength.QuoteActivity();

            // Exact comparison: two values are equal only if their float-rounded decoded forms
            // match.
            if (num1 == num2)
            {
                idLength.UnregisterResource(1);
            }
            else
            {
                idLength.UnregisterResource(0);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'ifelse'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void DeployLine(ProjectStream idLength)
        {
            double v2 = idLength.QuoteActivity();
            double v1 = idLength.QuoteActivity();

            double s2 = idLength.QuoteActivity();
            double s1 = idLength.QuoteActivity();

            // The values are taken in the order v2, v1, s2, s1; s1 = 10, s2 = 20, v1 = 3, v2 = 5
            // pushes 10 because 3 <= 5.
            if (v1 <= v2)
            {
                idLength.UnregisterResource(s1);
            }
            else
            {
                idLength.UnregisterResource(s2);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'put'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void DisconnectSymbol(ProjectStream idLength)
        {
            int i = (int)idLength.QuoteActivity();
            double val = idLength.QuoteActivity();

            // An index outside 0..63 discards both operands and stores nothing.
            if (i >= 0 && i < this.previousKeywords.Length)
            {
                this.previousKeywords[i] = val;
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'get'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void NavigateClient(ProjectStream idLength)
        {
            int x = (int)idLength.QuoteActivity();

            // An out-of-range index pushes nothing, so the stack ends up one value shorter.
            if (x >= 0 && x < this.previousKeywords.Length)
            {
                idLength.UnregisterResource(this.previousKeywords[x]);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'abs'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void GenerateWindow(ProjectStream idLength)
        {
            double val = idLength.QuoteActivity();
            idLength.UnregisterResource(System.Math.Abs(val));
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'add'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void TestDeployment(ProjectStream idLength)
        {
            double val1 = idLength.QuoteActivity();
            double val2 = idLength.QuoteActivity();

            idLength.UnregisterResource(val2 + val1);
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'sub'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void EnableGroup(ProjectStream idLength)
        {
            double val1 = idLength.QuoteActivity();
            double val2 = idLength.QuoteActivity();

            // The result is the second value taken minus the first: if 3 is taken first and 7
            // second, 4 is pushed.
            idLength.UnregisterResource(val2 - val1);
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'div'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void FormatDatabase(ProjectStream idLength)
        {
            double divisor = idLength.QuoteActivity();
            double divident = idLength.QuoteActivity();

            // Division by zero pushes 0 instead of an infinity or NaN.
            if (divisor == 0.0)
            {
                idLength.UnregisterResource(0);
            }
            else
            {
                // As with sub, the second value taken is divided by the first; taking 4 and then
                // 10 pushes 2.5.
                idLength.UnregisterResource(divident / divisor);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'neg'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void SearchAssistant(ProjectStream idLength)
        {
            double val = idLength.QuoteActivity();
            idLength.UnregisterResource(-val);
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'random'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void ProcessPackage(ProjectStream idLength)
        {
            // A new Random is created on each call, and a float-rounded sample of 0 becomes 1, so
            // the pushed value lies in (0, 1].
            double rand = (float)new Random().NextDouble();

            if (rand == 0)
            {
                rand = 1;
            }

            idLength.UnregisterResource(rand);
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'mul'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void PublishRegistry(ProjectStream idLength)
        {
            double val1 = idLength.QuoteActivity();
            double val2 = idLength.QuoteActivity();

            idLength.UnregisterResource(val2 * val1);
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'sqrt'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void EditImage(ProjectStream idLength)
        {
            double val = idLength.QuoteActivity();

            // Negative inputs are clamped to 0 so Math.Sqrt never receives them; the root is
            // rounded to float.
            if (val < 0.0)
            {
                val = 0.0;
            }

            idLength.UnregisterResource((float)System.Math.Sqrt(val));
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'drop'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void ExitAssistant(ProjectStream idLength)
        {
            idLength.QuoteActivity();
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'exch'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void DisableStream(ProjectStream idLength)
        {
            double val1 = idLength.QuoteActivity();
            double val2 = idLength.QuoteActivity();

            // Pushing the two values back in the order they were taken reverses them.
            idLength.UnregisterResource(val1);
            idLength.UnregisterResource(val2);
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'index'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void RegisterToolbar(ProjectStream idLength)
        {
            int index = (int)idLength.QuoteActivity();

            // A negative or too large index becomes 0, which reads the element at AddStore - 1.
            // With 5 values and index 2, the element at position 5 - 2 - 1 = 2 is pushed.
            if (index < 0 || index >= idLength.AddStore)
            {
                index = 0;
            }

            idLength.UnregisterResource(idLength[idLength.AddStore - index - 1]);
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'roll'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void DisableReference(ProjectStream idLength)
        {
            int index = (int)idLength.QuoteActivity();
            int count = (int)idLength.QuoteActivity();

            // A count of zero or less skips ListWindow, but both operands have already been taken.
            // The first value taken is passed as ListWindow's second argument.
            if (count > 0)
            {
                idLength.ListWindow(count, index);
            }
        }


        /// <summary>
        /// Performs Type 2 charstring operator 'dup'.
        /// </summary>
        /// <param name="idLength">Argument stack.</param>
        void SortImage(ProjectStream idLength)
        {
            idLength.UnregisterResource(idLength.ReplaceBookmark());
        }
    }
}
