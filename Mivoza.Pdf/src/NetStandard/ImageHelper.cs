/*
 * Extracts positioned text fragments from a PDF content stream by reacting to each operator the
 * base parser hands to HandleOperator. Graphics and text state changes update the state on top of
 * the graphicsState stack. The text-showing operators decode strings through the font's
 * ViewLayout, cached in the StoreContext, and turn them into PdfTextFragment objects. CheckConfig
 * then gives each glyph four transformed corners, advances the text line matrix, optionally keeps
 * only glyphs inside a search rectangle, and builds the fragment text with spaces inserted at wide
 * gaps. Form XObjects are parsed by a nested DatabaseType whose fragments are appended to the same
 * previousNames list, and IsFormInUse stops a form from drawing itself recursively.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.NetStandard
{
    internal class ImageHelper : PdfContentParser
    {
        /// <summary>
        /// Holds fragments in the order the text operators produce them, including those collected
        /// from nested form XObjects. DeleteNetwork hands out this same list object, so callers see
        /// later additions.
        /// </summary>
        protected List<PdfTextFragment> previousNames;

        /// <summary>
        /// Starts as Stroke and is set to the operator just handled at the end of each
        /// HandleOperator call that passes validation.
        /// </summary>
        private PdfContentStreamOperatorType variableInitialized;

        public ImageHelper()
        {
            this.previousNames = new List<PdfTextFragment>();

            this.variableInitialized = PdfContentStreamOperatorType.Stroke;
        }

        /// <summary>
        /// Same setup as the default constructor, but hands the starting graphics state to the base
        /// parser.
        /// </summary>
        internal ImageHelper(PdfGraphicsState state) : base(state)
        {
            this.previousNames = new List<PdfTextFragment>();

            this.variableInitialized = PdfContentStreamOperatorType.Stroke;
        }

        internal List<PdfTextFragment> DeleteNetwork
        {
            get
            {
                return this.previousNames;
            }
        }

        /// <summary>
        /// Dispatches one parsed operator. Invalid operators return before anything changes,
        /// including variableInitialized. The state acted on is whatever sits on top of
        /// graphicsState at entry, so operators between q and Q edit a copy, and the pop on Q
        /// discards those edits.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (!this.IsValidOperator(op, doubleOperands, objectOperands))
            {
                return;
            }

            StoreContext lShow1 = this.context as StoreContext;
            PdfGraphicsState glyphs = this.graphicsState.Peek();
            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q pushes a copy of the current state so later changes can be undone by Q.
                this.graphicsState.Push(new PdfGraphicsState(glyphs));
            }
            else
            if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                PdfGraphicsState lastEditCommand = this.graphicsState.Pop();
            }
            else
            if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                this.HandleConcatenateMatrix(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.BeginText)
            {
                HandleBeginText(glyphs);
            }
            else
            if (op == PdfContentStreamOperatorType.SetTextMatrix)
            {
                HandleSetTextMatrix(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.MoveTextPosition)
            {
                HandleMoveTextPosition(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
            {
                HandleMoveTextPositionSetLeading(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
            {
                HandleMoveStartNextTextLine(glyphs);
            }
            else
            if (op == PdfContentStreamOperatorType.SetCharacterSpacing)
            {
                HandleSetCharacterSpacing(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.SetWordSpacing)
            {
                HandleSetWordSpacing(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.SetTextHorizontalScaling)
            {
                HandleSetTextHorizontalScaling(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.SetTextLeading)
            {
                HandleSetTextLeading(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.SetTextRendering)
            {
                HandleSetTextRendering(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.SetTextRise)
            {
                HandleSetTextRise(glyphs, doubleOperands);
            }
            else
            if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // Inline images go to HandleInlineImage with the current resources; no text
                // fragment is recorded for them.
                PdfVisualImage lastNextCommand = HandleInlineImage(new PdfContentStreamContainer(lShow1.ListPackage as PdfCosDictionaryContainer), null, false);
            }
            else
            if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                StoreContext lShow2 = this.context as StoreContext;
                PdfCosDictionary lRes3 = lShow2.ListPackage;
                PdfCosName lXName4 = objectOperands[0] as PdfCosName;
                // Operand 0 names the XObject, and it is looked up in the resources currently
                // active in the context, which change while a form is being parsed.
                PdfCosStream lXObject5 = this.FindXObjectInResources(lRes3, lXName4);

                // IsFormInUse skips a form that already appears in the Parent chain of the active
                // resources, so a form that invokes itself cannot recurse without end. Non-form
                // XObjects fall through with no effect.
                if (lXObject5 != null && !IsFormInUse(lRes3, lXObject5))
                {
                    if (lXObject5.SelectSolution("/Subtype", "") == "/Form")
                    {
                        PdfCosArray lMatrixElements6 = lXObject5[PdfNames.Matrix] as PdfCosArray;
                        if (lMatrixElements6 != null)
                        {
                            PdfMatrix lXObjM7 = new PdfMatrix(lMatrixElements6.ReplaceContext());
                            // The state is copied before the form matrix is concatenated, so the
                            // caller's CTM is untouched; without a /Matrix the nested parser
                            // receives the current state object itself.
                            glyphs = new PdfGraphicsState(glyphs);
                            glyphs.CTM.Multiply(lXObjM7);
                        }

                        DatabaseType lTokenParser8 = new DatabaseType(glyphs);
                        lXObject5[PdfNames.Parent] = lRes3;// make tokenizer parser to know who to delegate missing resources.
                        // While the form is parsed, its stream dictionary acts as the resource
                        // dictionary, and its temporary Parent link lets lookups and IsFormInUse
                        // reach the enclosing resources. Both the link and the context are
                        // restored afterwards, so the next operator sees the outer resources
                        // again.
                        lShow2.ListPackage = lXObject5;
                        lTokenParser8.Context = lShow2;
                        lTokenParser8.ParseContent(lXObject5.DecodedStream, true, true);
                        lXObject5[PdfNames.Parent] = null;
                        lShow2.ListPackage = lRes3;

                        // Nested fragments are appended after everything this parser has collected
                        // so far, keeping drawing order.
                        for (int i = 0; i < lTokenParser8.DeleteNetwork.Count; i++)
                        {
                            this.previousNames.Add(lTokenParser8.DeleteNetwork[i]);
                        }
                    }
                }
            }
            else
            if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
            {
                lShow1 = this.context as StoreContext;
                // Tf carries the font name as operand 0 and the size as operand 1; a non-name
                // operand leaves an empty FontDictionaryID.
                glyphs.FontSize = doubleOperands[1];

                PdfCosName lFontName9 = objectOperands[0] as PdfCosName;
                glyphs.FontDictionaryID = null != lFontName9 ? lFontName9.Value : "";
                glyphs.FontDictionary = this.FindFontInResources(lShow1.ListPackage, lFontName9);
                // Each font dictionary gets one ViewLayout and at most one metrics object in the
                // shared context, built the first time Tf selects it and reused for every later
                // string. Metrics are stored only when TestStream returns non-null, so a failed
                // lookup is attempted again at the next Tf with that font.
                if (null != glyphs.FontDictionary)
                {
                    if (!lShow1.CloseStream.ContainsKey(glyphs.FontDictionary))
                    {
                        lShow1.CloseStream[glyphs.FontDictionary] = new ViewLayout(glyphs.FontDictionary, lShow1.ClearTreeNode);
                    }

                    if (!lShow1.ToggleDatabase.ContainsKey(glyphs.FontDictionary))
                    {
                        PdfFontMetrics lMetrics11 = PdfFontMetrics.TestStream(glyphs.FontDictionary, lShow1.CloseStream[glyphs.FontDictionary].OpenDockingPane);
                        if (lMetrics11 != null)
                        {
                            lShow1.ToggleDatabase[glyphs.FontDictionary] = lMetrics11;
                        }
                    }
                }
            }
            else
            if (op == PdfContentStreamOperatorType.ShowText)
			{
                PdfCosString lArgString1 = objectOperands[0] as PdfCosString;

                // Tj shows a single string with the current state.
                this.NavigateMenu(glyphs, this.context as StoreContext, lArgString1, op);
            }
            else
			if (PdfContentStreamOperatorType.ShowText3 == op)
			{
			    // This operator first moves to the next line, then shows its string.
			    HandleMoveStartNextTextLine(glyphs);
                PdfCosString lArgString1 = objectOperands[0] as PdfCosString;
                this.NavigateMenu(glyphs, this.context as StoreContext, lArgString1, op);
			}
			else 
			if (PdfContentStreamOperatorType.ShowText4 == op)
			{
			    // Operand 1 becomes word spacing and operand 2 character spacing before the line
			    // move, so the string is laid out with the new values.
			    glyphs.WordSpacing = doubleOperands[1];
			    glyphs.CharacterSpacing = doubleOperands[2];
				HandleMoveStartNextTextLine(glyphs);
                PdfCosString lArgString1 = objectOperands[0] as PdfCosString;
                this.NavigateMenu(glyphs, this.context as StoreContext, lArgString1, op);
			}
			else 
			if (op == PdfContentStreamOperatorType.ShowText2)
			{
                PdfCosArray lArray1 = objectOperands[0] as PdfCosArray;
                lShow1 = this.context as StoreContext;

                // Array strings are shown only when a font is set and its ViewLayout was cached by
                // Tf; otherwise the array is ignored.
                if (null != glyphs.FontDictionary)
                {
                    if (lShow1.CloseStream.ContainsKey(glyphs.FontDictionary))
                    {
                        List<PdfTextGlyph> lGlyphs2 = new List<PdfTextGlyph>();

                        ViewLayout lTokenParser3 = lShow1.CloseStream[glyphs.FontDictionary];
                        double lSummPos4 = 0.0;
                        double lSumSpace5 = 0.0;

                        // Walks the array in order: numbers add to the running adjustment, and
                        // strings are decoded with each of their glyphs getting that running total
                        // in its first corner's X. Example: [(A) -120 (B)] gives A's glyphs 0 and
                        // B's glyphs -120.
                        for (int lPageIndex6 = 0; lPageIndex6 < lArray1.Length; lPageIndex6++)
                        {
                            PdfCosString lTextObject7 = lArray1[lPageIndex6] as PdfCosString;
                            if (null != lTextObject7)
                            {
                                List<PdfTextGlyph> lCurrentGlyphs8 = lTokenParser3.DecodeToGlyphs(lTextObject7.BinaryValue);
                                for (int j = 0; j < lCurrentGlyphs8.Count; j++)
                                {
                                    lCurrentGlyphs8[j].GlyphCorners[0].X = lSummPos4;
                                }
                                // lSumSpace5 restarts after every string, so at the end it holds
                                // only the numbers after the last string.
                                lSumSpace5 = 0;

                                lGlyphs2.AddRange(lCurrentGlyphs8);
                            }
                            else
                            {
                                PdfCosNumber lNumber9 = lArray1[lPageIndex6] as PdfCosNumber;
                                if (null != lNumber9)
                                {
                                    lSummPos4 += lNumber9.Value;
                                    lSumSpace5 += lNumber9.Value;
                                }
                            }
                        }

                        // All strings of the array become one fragment, whose TransformedFontSize
                        // scales the font size by the Y of the point RemovePath returns from CTM
                        // times Tm.
                        PdfMatrix lTM10 = new PdfMatrix(glyphs.CTM);
                        lTM10.Multiply(glyphs.Tm);
                        PdfPoint lRotatedRect11 = lTM10.RemovePath();

                        PdfTextFragment lFragment12 = new PdfTextFragment();
                        lFragment12.FontSize = glyphs.FontSize;
                        lFragment12.TransformedFontSize = glyphs.FontSize * lRotatedRect11.Y;
                        lFragment12.PostScriptFontName = glyphs.AttachPath();
                        lFragment12.DisconnectServer = glyphs.FontDictionary;
                        lFragment12.Glyphs = new PdfTextGlyphCollection(lGlyphs2);
                        this.previousNames.Add(lFragment12);
                        this.RegisterConnection(lFragment12, glyphs);

                        // Without cached metrics CheckConfig is skipped, leaving the fragment
                        // without Text and the line matrix not advanced by its glyphs.
                        if (lShow1.ToggleDatabase.ContainsKey(glyphs.FontDictionary))
                        {
                            PdfFontMetrics lMetrics13 = lShow1.ToggleDatabase[glyphs.FontDictionary];
                            this.CheckConfig(lFragment12, glyphs, lMetrics13, lShow1.ExitComponent);
                        }

                        // Trailing numbers move the line matrix by -sum * size / 1000 * scaling: a
                        // trailing 250 at size 10 and scaling 1 shifts it 2.5 units left.
                        if (0 != lSumSpace5)
                        {
                            glyphs.Tlm.Translate(-lSumSpace5 * glyphs.FontSize / 1000.0 * glyphs.HorizontalScaling, 0.0);
                        }
                    }
                }
            }

            this.variableInitialized = op;
        }

        /// <summary>
        /// Builds one fragment for a single string by decoding its bytes with the font's ViewLayout
        /// through HideDisk. The fragment is recorded and handed to RegisterConnection before
        /// CheckConfig fills corners and text, so the hook sees it before its text is set. Nothing
        /// is produced when no font is set or the font has no cached ViewLayout.
        /// </summary>
        protected internal virtual void NavigateMenu(PdfGraphicsState state, StoreContext storeContext, PdfCosString text, PdfContentStreamOperatorType op)
        {
            byte[] lStringBytes0 = text.BinaryValue;
            if (null != state.FontDictionary)
            {
                if (storeContext.CloseStream.ContainsKey(state.FontDictionary))
                {
                    List<PdfTextGlyph> lGlyphs1 = storeContext.CloseStream[state.FontDictionary].HideDisk(lStringBytes0);

                    PdfMatrix lTM2 = new PdfMatrix(state.CTM);
                    lTM2.Multiply(state.Tm);
                    PdfPoint lRotatedRect3 = lTM2.RemovePath();

                    PdfTextFragment lFragment4 = new PdfTextFragment();
                    lFragment4.FontSize = state.FontSize;
                    lFragment4.TransformedFontSize = state.FontSize * lRotatedRect3.Y;
                    lFragment4.PostScriptFontName = state.AttachPath();
                    lFragment4.DisconnectServer = state.FontDictionary;
                    lFragment4.Glyphs = new PdfTextGlyphCollection(lGlyphs1);
                    this.previousNames.Add(lFragment4);
                    this.RegisterConnection(lFragment4, state);

                    if (storeContext.ToggleDatabase.ContainsKey(state.FontDictionary))
                    {
                        PdfFontMetrics lMetrics5 = storeContext.ToggleDatabase[state.FontDictionary];
                        this.CheckConfig(lFragment4, state, lMetrics5, storeContext.ExitComponent);
                    }
                }
            }
        }

        /// <summary>
        /// Hook called for each fragment as soon as it is added; it does nothing here, and
        /// overrides can read the state at that moment.
        /// </summary>
        protected virtual void RegisterConnection(PdfTextFragment fragment, PdfGraphicsState state) { }

        /// <summary>
        /// Walks resources and then each Parent link, answering true when form itself is one of
        /// those dictionaries. The visited list ends the walk with false if the chain loops back.
        /// Example: while form F is parsed the active resources are F, so a Do of F inside it finds
        /// F at the first step and is skipped.
        /// </summary>
        private static bool IsFormInUse(PdfCosDictionary resources, PdfCosStream form)
        {
            List<PdfCosDictionary> lVisited = new List<PdfCosDictionary>();
            PdfCosDictionary lCurrent = resources;
            while (lCurrent != null)
            {
                if (object.ReferenceEquals(lCurrent, form))
                {
                    return true;
                }

                for (int i = 0; i < lVisited.Count; i++)
                {
                    if (object.ReferenceEquals(lVisited[i], lCurrent))
                    {
                        return false;
                    }
                }

                lVisited.Add(lCurrent);
                lCurrent = lCurrent[PdfNames.Parent] as PdfCosDictionary;
            }

            return false;
        }

        /// <summary>
        /// Lays out a fragment's glyphs and sets its text. Widths and offsets are kept in glyph
        /// units, thousandths of the font size, and are scaled by FontSize / 1000 and
        /// HorizontalScaling only when written to the corners. lClips5 keeps a start and width pair
        /// per glyph for the gap test and the search filter.
        /// </summary>
        protected void CheckConfig(PdfTextFragment fragment, PdfGraphicsState state, PdfFontMetrics metrics, PdfTextExtractionOptions options)
        {
            PdfTextGlyphCollection lChars0 = fragment.Glyphs;
            double lWidthRect1 = 0.0;
            double lCurrentCharWidth2 = 0.0;
            // A font ascent of 1 or less falls back to 750 glyph units for the box height.
            double lHeight3 = metrics.Ascent > 1.0 ? metrics.Ascent : 750.0;
            double lScale4 = state.FontSize / 1000.0;

            double[] lClips5 = new double[lChars0.Count * 2];

            PdfMatrix lTM6 = new PdfMatrix(state.CTM);
            lTM6.Multiply(state.Tlm);
            // Corners are mapped through CTM times the text line matrix, raised by the text rise.
            lTM6.Translate(0.0, state.TextRise);

            PdfPoint[] lCorners7 = null;
            for (int lIndex8 = 0; lIndex8 < lChars0.Count; lIndex8++)
            {
                lCorners7 = lChars0[lIndex8].GlyphCorners;

                lCurrentCharWidth2 = metrics.ShowServer(lChars0[lIndex8].EditClient);
                // Only a code 32 that decodes to a space gets word spacing, converted into glyph
                // units: WordSpacing 2 at size 10 adds 200.
                if (32 == lChars0[lIndex8].EditClient)
                {
                    if (" " == lChars0[lIndex8].Text)
                    {
                        lCurrentCharWidth2 += state.WordSpacing * 1000.0 / state.FontSize;
                    }
                }

                // The glyph's start is the running width minus the value held in the first
                // corner's lastNames; the pair is saved before the corner is overwritten.
                lClips5[2 * lIndex8] = lWidthRect1 - lCorners7[0].lastNames;
                lClips5[2 * lIndex8 + 1] = lCurrentCharWidth2;

                // user space
                lCorners7[0].lastNames = (lWidthRect1 - lCorners7[0].lastNames) * lScale4 * state.HorizontalScaling;
                lCorners7[0].childUrl = 0;

                // Example: at size 12 and scaling 1, a glyph starting at 1000 with width 500 spans
                // 12 to 18 before transformation.
                lCorners7[1].lastNames = lCorners7[0].lastNames + lCurrentCharWidth2 * lScale4 * state.HorizontalScaling;
                lCorners7[1].childUrl = 0;

                lCorners7[2].lastNames = lCorners7[1].lastNames;
                lCorners7[2].childUrl = lHeight3 * lScale4;

                lCorners7[3].lastNames = lCorners7[0].lastNames;
                lCorners7[3].childUrl = lHeight3 * lScale4;

                // Character spacing is added after each glyph in glyph units, so it pushes the
                // next glyph further along.
                lWidthRect1 += lCurrentCharWidth2 + state.CharacterSpacing * 1000.0 / state.FontSize;
                lTM6.TransformPoints(lCorners7);
            }

            double lCurTransX9 = 0.0;
            if (0 < lChars0.Count)
            {
                // The advance is the end of the last glyph, its start plus its width, plus the
                // character spacing after it. An empty string leaves the position where it was.
                lCurTransX9 = lClips5[lClips5.Length - 2] + lClips5[lClips5.Length - 1];
                lCurTransX9 += state.CharacterSpacing * 1000.0 / state.FontSize;
            }

            // The advance is applied before the search filter runs, so dropping glyphs outside the
            // rectangle never changes where the next text starts.
            state.Tlm.Translate(lCurTransX9 * lScale4 * state.HorizontalScaling, 0.0);

            if (null != options && null != options.SearchPlugin)
            {
                // The filter may shorten lClips5; the loop below indexes glyphs by clip pair, so
                // the returned clips must line up with the glyph collection.
                lClips5 = this.PrintMemory(lChars0, options.SearchPlugin, options.IncludePartialMatches, lClips5);
            }

            System.Text.StringBuilder lHeaderTextBuffer10 = new System.Text.StringBuilder();
            List<int> lPositionsInsert11 = new List<int>();

            for (int lIndex12 = 0; lIndex12 < lClips5.Length; lIndex12 += 2)
            {
                // A gap wider than 170 glyph units between the end of one glyph and the start of
                // the next adds a space, unless either side is already a space. Example: an end at
                // 600 and a next start at 800 give a gap of 200 and a space.
                if (lIndex12 != 0 && (lClips5[lIndex12] - (lClips5[lIndex12 - 2] + lClips5[lIndex12 - 1]) > 170.0))
                {
                    if (" " != lChars0[lIndex12 / 2].Text)
                    {
                        if (" " != lChars0[(lIndex12 - 2) / 2].Text)
                        {
                            lHeaderTextBuffer10.Append(" ");
                            lPositionsInsert11.Add(lIndex12 / 2);
                        }
                    }
                }

                lHeaderTextBuffer10.Append(lChars0[lIndex12 / 2].Text);
            }

            // Each inserted glyph shifts later ones right by one, so the i-th recorded position is
            // offset by i: positions 3 and 7 are inserted at 3 and 8.
            for (int lIndex13 = 0; lIndex13 < lPositionsInsert11.Count; lIndex13++)
            {
                this.BatchBuildPage(lChars0, lPositionsInsert11[lIndex13] + lIndex13);
            }

            fragment.Text = lHeaderTextBuffer10.ToString();
        }

        /// <summary>
        /// Makes a space glyph with code 0 that fills the gap before glyph index, from the previous
        /// glyph's right edge to this glyph's left edge; at index 0 it starts at X 0.
        /// RebuildControl then places it at that index.
        /// </summary>
        private void BatchBuildPage(PdfTextGlyphCollection glyphs, int index)
        {
            PdfTextGlyph lVirtualGlyph0 = new PdfTextGlyph();
            lVirtualGlyph0.Text = " ";
            lVirtualGlyph0.EditClient = 0;
            lVirtualGlyph0.RegisterFunction = 1;
            lVirtualGlyph0.GlyphCorners = new PdfPoint[] { new PdfPoint(), new PdfPoint(), new PdfPoint(), new PdfPoint() };

            if (0 == index)
            {
                lVirtualGlyph0.GlyphCorners[0].X = 0.0; //top left
                lVirtualGlyph0.GlyphCorners[0].Y = glyphs[0].GlyphCorners[0].Y;

                lVirtualGlyph0.GlyphCorners[1].X = glyphs[0].GlyphCorners[0].X; // top right
                lVirtualGlyph0.GlyphCorners[1].Y = glyphs[0].GlyphCorners[0].Y;

                lVirtualGlyph0.GlyphCorners[2].X = glyphs[0].GlyphCorners[3].X; // bottom right
                lVirtualGlyph0.GlyphCorners[2].Y = glyphs[0].GlyphCorners[3].Y;

                lVirtualGlyph0.GlyphCorners[3].X = 0.0; //bottom left
                lVirtualGlyph0.GlyphCorners[3].Y = glyphs[0].GlyphCorners[3].Y;
            }
            else
            {
                lVirtualGlyph0.GlyphCorners[0].X = glyphs[index - 1].GlyphCorners[1].X; //top left
                lVirtualGlyph0.GlyphCorners[0].Y = glyphs[index - 1].GlyphCorners[1].Y;

                lVirtualGlyph0.GlyphCorners[1].X = glyphs[index].GlyphCorners[0].X; // top right
                lVirtualGlyph0.GlyphCorners[1].Y = glyphs[index].GlyphCorners[0].Y;

                lVirtualGlyph0.GlyphCorners[2].X = glyphs[index].GlyphCorners[3].X; // bottom right
                lVirtualGlyph0.GlyphCorners[2].Y = glyphs[index].GlyphCorners[3].Y;

                lVirtualGlyph0.GlyphCorners[3].X = glyphs[index - 1].GlyphCorners[2].X; //bottom left
                lVirtualGlyph0.GlyphCorners[3].Y = glyphs[index - 1].GlyphCorners[2].Y;
            }

            glyphs.RebuildControl(index, lVirtualGlyph0);
        }

        /// <summary>
        /// Tests each glyph's four corners against area. A glyph stays when all four corners are
        /// inside, or, with includePartialMatches, when any is; the partial case stops counting at
        /// the first hit. Others are passed to UpdateRegistry. The walk runs from last to first, so
        /// inserting kept pairs at the front preserves the original order and leaves lower indices
        /// unaffected.
        /// </summary>
        private double[] PrintMemory(PdfTextGlyphCollection glyphs, PdfStandardRectangle area, bool includePartialMatches, double[] clips)
        {
            int lTextIndex14, lIndex15;
            int lInsideCount1 = 0;

            List<double> lClips2 = new List<double>(clips.Length);

            for (lTextIndex14 = glyphs.Count - 1; lTextIndex14 >= 0; lTextIndex14--)
            {
                lInsideCount1 = 0;
                for (lIndex15 = 0; lIndex15 < glyphs[lTextIndex14].GlyphCorners.Length; lIndex15++)
                {
                    if (area.IsPointInRectangle(glyphs[lTextIndex14].GlyphCorners[lIndex15]))
                    {
                        lInsideCount1++;

                        if (includePartialMatches)
                        {
                            break;
                        }
                    }
                }

                if (4 == lInsideCount1 || (0 < lInsideCount1 && includePartialMatches))
                {
                    lClips2.Insert(0, clips[2 * lTextIndex14]);
                    lClips2.Insert(1, clips[2 * lTextIndex14 + 1]);
                }
                else
                {
                    glyphs.UpdateRegistry(lTextIndex14);
                }
            }

            clips = lClips2.ToArray();

            // Starts are rebased so the first kept glyph starts at 0: starts 1000 and 1500 become
            // 0 and 500.
            if (0 != clips.Length)
            {
                double lFirstt3 = clips[0];

                for (lTextIndex14 = 0; lTextIndex14 < clips.Length; lTextIndex14 += 2)
                {
                    clips[lTextIndex14] = clips[lTextIndex14] - lFirstt3;
                }
            }
            return clips;
        }
    }
}
