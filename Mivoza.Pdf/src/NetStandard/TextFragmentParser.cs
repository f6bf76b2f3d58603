using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using System;
using System.Collections.Generic;
using System.Text;

namespace Mivoza.Pdf.NetStandard
{

    internal class TextFragmentParser : PdfContentParser
    {
        protected List<PdfTextFragment> fragments;
        private PdfContentStreamOperatorType lastOperator;
        private int markedContentId;
        private int markedContentDepth;

        public TextFragmentParser()
            : base(null)
        {
            fragments = new List<PdfTextFragment>();
            lastOperator = PdfContentStreamOperatorType.Stroke;
            markedContentId = -1;
            markedContentDepth = 0;
        }

        internal TextFragmentParser(PdfContentStreamContainer lastVariable, PdfGraphicsState valuesPosition, int variableCache)
            : base(lastVariable, valuesPosition)
        {
            fragments = new List<PdfTextFragment>();
            lastOperator = PdfContentStreamOperatorType.Stroke;
            markedContentId = variableCache;
            markedContentDepth = variableCache != -1 ? 1 : 0;
        }

        internal List<PdfTextFragment> Fragments
        {
            get
            {
                return fragments;
            }
        }

        internal void SetMarkedContentId(int lastVariable)
        {
            markedContentId = lastVariable;
        }

        internal void SetContentStreamContainer(PdfContentStreamContainer lastVariable)
        {
            contentStreamContainer = lastVariable;
        }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Operators that fail validation are dropped before any state changes, so they neither
            // move the text position nor count as the last operator.
            if (!IsValidOperator(op, doubleOperands, objectOperands)) return;

            ExtractionResources resourceDictionary = context as ExtractionResources;
            PdfGraphicsState state = graphicsState.Peek();

            // The MCID is kept only while no outer one is active, so text in nested tagged
            // sections keeps the outermost identifier. Depth is counted only once an MCID is
            // active.
            if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                if (objectOperands.Count > 1)
                {
                    PdfCosDictionary props = objectOperands[1] as PdfCosDictionary;
                    if (props != null)
                    {
                        var mcid = props.InsertDrive(PdfNames.MCID, -1);
                        if (mcid != -1)
                        {
                            if (markedContentId == -1) markedContentId = mcid;
                        }

                    }
                }

                // Depth counting starts with the first property-list section that supplies an
                // MCID, or with one opened while an inherited MCID is active.
                if (markedContentId != -1)
                    markedContentDepth++;
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
            {
                // A plain section adds a level only inside an active tagged section, so its
                // matching end does not close the outer one early.
                if (markedContentDepth > 0)
                    markedContentDepth++;
            }
            else if (op == PdfContentStreamOperatorType.EndMarkedContent)
            {
                if (markedContentDepth > 0)
                    markedContentDepth--;

                // Once depth is back to zero, later text gets -1, meaning it has no MCID. This
                // also clears an MCID passed in by the constructor when the form closes a section
                // it did not open.
                if (markedContentDepth == 0)
                    markedContentId = -1;

            }
            else if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // Push a copy so changes inside the group can be thrown away by the matching
                // restore.
                graphicsState.Push(new PdfGraphicsState(state));
            }
            else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                if (graphicsState.Count > 1)
                    graphicsState.Pop();
            }
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                HandleConcatenateMatrix(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.BeginText)
            {
                HandleBeginText(state);
            }
            else if (op == PdfContentStreamOperatorType.SetTextMatrix)
            {
                HandleSetTextMatrix(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPosition)
            {
                HandleMoveTextPosition(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
            {
                HandleMoveTextPositionSetLeading(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
            {
                HandleMoveStartNextTextLine(state);
            }
            else if (op == PdfContentStreamOperatorType.SetCharacterSpacing)
            {
                HandleSetCharacterSpacing(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetWordSpacing)
            {
                HandleSetWordSpacing(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextHorizontalScaling)
            {
                HandleSetTextHorizontalScaling(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextLeading)
            {
                HandleSetTextLeading(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextRendering)
            {
                HandleSetTextRendering(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextRise)
            {
                HandleSetTextRise(state, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                PdfVisualImage image = HandleInlineImage(new PdfContentStreamContainer(resourceDictionary.Resources as PdfCosDictionaryContainer), null, false, null);
            }
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                resourceDictionary = context as ExtractionResources;
                PdfCosDictionary resources = resourceDictionary.Resources;

                PdfCosName xobjectName = objectOperands[0] as PdfCosName;
                PdfCosStream xobject = PdfContentStreamContainer.SaveEditor(resources, PdfNames.XObject, xobjectName) as PdfCosStream;

                if (xobject != null)
                {
                    string stype = xobject.SelectSolution("/Subtype", "");
                    // The form's Parent link is set only while it is parsed. A form that is
                    // already on the current chain is skipped, so a form that draws itself cannot
                    // recurse without end.
                    if (stype == "/Form" && !IsFormInParentChain(resources, xobject))
                    {
                        // The form matrix is applied to a copy of the state, so the caller's CTM
                        // is unchanged after the form.
                        PdfCosArray matrix = xobject[PdfNames.Matrix] as PdfCosArray;
                        if (matrix != null)
                        {
                            PdfMatrix test = new PdfMatrix(matrix.ReplaceContext());
                            state = new PdfGraphicsState(state);
                            state.CTM.Multiply(test);
                        }

                        // The nested parser starts with the current MCID, so text inside the form
                        // inherits the caller's tagged section.
                        TextFragmentExtractionParser parser = new TextFragmentExtractionParser(new PdfFormXObject(xobject) as PdfContentStreamContainer, state, markedContentId);

                        // Link to the caller's resources and make the form's dictionary current so
                        // nested lookups resolve against the form. Both are undone right after
                        // parsing, and that order must hold for later operators on this page.
                        xobject[PdfNames.Parent] = resources;
                        resourceDictionary.Resources = xobject;
                        parser.Context = resourceDictionary;

                        parser.ParseContent(xobject.DecodedStream, true, true);

                        xobject[PdfNames.Parent] = null;
                        resourceDictionary.Resources = resources;

                        // Form fragments are appended after fragments already collected, in the
                        // order the form drew them.
                        for (int i = 0; i < parser.Fragments.Count; i++)
                        {
                            fragments.Add(parser.Fragments[i]);
                        }

                    }
                }

            }
            else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
            {
                resourceDictionary = context as ExtractionResources;
                state.FontSize = doubleOperands[1];
                PdfCosName fontName = objectOperands[0] as PdfCosName;
                state.FontDictionaryID = fontName != null ? fontName.Value : "";
                // A font name missing from the resources gets a Helvetica Type1 WinAnsi
                // dictionary. Text is then still decoded and measured, not dropped.
                state.FontDictionary = PdfContentStreamContainer.SaveEditor(resourceDictionary.Resources, PdfNames.Font, fontName) as PdfCosDictionary;
                if (state.FontDictionary == null)
                {
                    state.FontDictionary = new PdfCosDictionaryContainer();
                    state.FontDictionary[PdfNames.Type] = PdfNames.Font;
                    state.FontDictionary[PdfNames.Subtype] = PdfNames.Type1;
                    state.FontDictionary[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                    state.FontDictionary[PdfNames.BaseFont] = new PdfCosName("/Helvetica");
                }

                // Decoders and metrics are cached per font dictionary, so each font is set up once
                // per shared table. Fallback dictionaries are new each time, so they are never
                // shared.
                if (!resourceDictionary.TextConverters.ContainsKey(state.FontDictionary))
                {
                    resourceDictionary.TextConverters[state.FontDictionary] = new FontTextConverter(state.FontDictionary, resourceDictionary.Encodings);
                }

                if (!resourceDictionary.FontMetrics.ContainsKey(state.FontDictionary))
                {
                    PdfFontMetrics fontMetrics = PdfFontMetrics.TestStream(state.FontDictionary, resourceDictionary.TextConverters[state.FontDictionary].Encoding);
                    // Metrics are cached only when found. A font without metrics is looked up
                    // again at each font change, and its fragments get no boxes.
                    if (fontMetrics != null)
                    {
                        resourceDictionary.FontMetrics[state.FontDictionary] = fontMetrics;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.ShowText)
            {
                PdfCosString text = objectOperands[0] as PdfCosString;


                AddStringFragment(state, context as ExtractionResources, text, op, markedContentId);

            }
            else if (op == PdfContentStreamOperatorType.ShowText3)
            {
                // This form first moves to the next line, then shows the string like the plain
                // show operator.
                HandleMoveStartNextTextLine(state);

                PdfCosString text = objectOperands[0] as PdfCosString;

                AddStringFragment(state, context as ExtractionResources, text, op, markedContentId);
            }
            else if (op == PdfContentStreamOperatorType.ShowText4)
            {
                // Word spacing, then character spacing, are set before the line move, so they
                // apply to this string.
                state.WordSpacing = doubleOperands[1];
                state.CharacterSpacing = doubleOperands[2];

                HandleMoveStartNextTextLine(state);

                PdfCosString text = objectOperands[0] as PdfCosString;

                AddStringFragment(state, context as ExtractionResources, text, op, markedContentId);
            }
            else if (op == PdfContentStreamOperatorType.ShowText2)
            {
                PdfCosArray array = objectOperands[0] as PdfCosArray;

                resourceDictionary = context as ExtractionResources;

                // Without a current font or its decoder, the whole array is skipped and the text
                // position does not move.
                if (state.FontDictionary != null)
                {
                    
                    if (resourceDictionary.TextConverters.ContainsKey(state.FontDictionary))
                    {
                        List<PdfTextGlyph> allGlyphs = new List<PdfTextGlyph>();
                        FontTextConverter encoding = resourceDictionary.TextConverters[state.FontDictionary];
                        double total = 0;
                        double spacing = 0;
                        // Each number is an adjustment in thousandths of text space. The running
                        // total is stored in the first corner's X of every glyph in the next
                        // string, and LayoutFragment subtracts it from that glyph's start. Example:
                        // [(A) 120 (B)] starts B 120 units to the left.
                        for (int i = 0; i < array.Length; i++)
                        {
                            PdfCosString pdray = array[i] as PdfCosString;
                            if (pdray != null)
                            {
                                List<PdfTextGlyph> glyphs = encoding.DecodeToGlyphs(pdray.BinaryValue);
                                for (int j = 0; j < glyphs.Count; j++)
                                {
                                    glyphs[j].GlyphCorners[0].X = total;
                                }
                                // Adjustments are reset after each string, so only numbers after
                                // the last string are left to shift the line matrix at the end.
                                spacing = 0;
                                allGlyphs.AddRange(glyphs);
                            }
                            else
                            {
                                PdfCosNumber number = array[i] as PdfCosNumber;
                                if (number != null)
                                {
                                    total += number.Value;
                                    spacing += number.Value;
                                }
                            }
                        }

                        // Scale of CTM times Tm gives the font size as rendered. Example: size 10
                        // with a vertical scale of 2 gives 20.
                        PdfMatrix matrix = new PdfMatrix(state.CTM);
                        matrix.Multiply(state.Tm);

                        PdfPoint renderScale = matrix.GetScaleFactor();

                        PdfTextFragment fragment = new PdfTextFragment(contentStreamContainer);
                        fragment.FontSize = state.FontSize;
                        fragment.TransformedFontSize = state.FontSize * renderScale.Y;
                        fragment.PostScriptFontName = state.AttachPath();
                        fragment.DisconnectServer = state.FontDictionary;
                        fragment.Glyphs = new PdfTextGlyphCollection(allGlyphs);
                        fragment.MarkedContentIdentifier = markedContentId;

                        fragments.Add(fragment);

                        // The hook runs after the fragment is listed but before boxes and Text are
                        // filled in.
                        OnFragmentAdded(fragment, state);

                        if (resourceDictionary.FontMetrics.ContainsKey(state.FontDictionary))
                        {
                            PdfFontMetrics fontMetrics = resourceDictionary.FontMetrics[state.FontDictionary];
                            LayoutFragment(fragment, state, fontMetrics, resourceDictionary.Options);
                        }

                        // A trailing adjustment moves the position left by spacing*FontSize/1000.
                        // Example: -250 at size 12 moves it 3 units right.
                        if (spacing != 0)
                        {
                            state.Tlm.Translate(-spacing * state.FontSize / 1000.0 * state.HorizontalScaling, 0);
                        }
                    }
                }


            }

            lastOperator = op;
        }

        /// <summary>
        /// Builds one fragment for a single string. It makes nothing when there is no font or
        /// decoder. When there are no metrics, the fragment is kept without boxes or Text, and the
        /// line matrix is not advanced.
        /// </summary>
        protected internal virtual void AddStringFragment(PdfGraphicsState lastVariable, ExtractionResources valuesPosition, PdfCosString variableCache, PdfContentStreamOperatorType variableLength, int userDataID)
        {
            byte[] stringValue = variableCache.BinaryValue;
            if (lastVariable.FontDictionary != null)
            {
                if (valuesPosition.TextConverters.ContainsKey(lastVariable.FontDictionary))
                {
                    List<PdfTextGlyph> glyphs = valuesPosition.TextConverters[lastVariable.FontDictionary].DecodeToGlyphs(stringValue);

                    PdfMatrix matrix = new PdfMatrix(lastVariable.CTM);
                    matrix.Multiply(lastVariable.Tm);

                    PdfPoint renderScale = matrix.GetScaleFactor();

                    PdfTextFragment fragment = new PdfTextFragment(contentStreamContainer);
                    fragment.FontSize = lastVariable.FontSize;
                    fragment.TransformedFontSize = lastVariable.FontSize * renderScale.Y;
                    fragment.PostScriptFontName = lastVariable.AttachPath();
                    fragment.DisconnectServer = lastVariable.FontDictionary;
                    fragment.Glyphs = new PdfTextGlyphCollection(glyphs);
                    fragment.MarkedContentIdentifier = userDataID;

                    fragments.Add(fragment);
                    OnFragmentAdded(fragment, lastVariable);

                    if (valuesPosition.FontMetrics.ContainsKey(lastVariable.FontDictionary))
                    {
                        PdfFontMetrics fontMetrics = valuesPosition.FontMetrics[lastVariable.FontDictionary];
                        LayoutFragment(fragment, lastVariable, fontMetrics, valuesPosition.Options);
                    }

                }
            }
        }

        protected virtual void OnFragmentAdded(PdfTextFragment lastVariable, PdfGraphicsState valuesPosition)
        {

        }

        /// <summary>
        /// Follows Parent links set during form parsing. A dictionary that is not a stream ends the
        /// walk.
        /// </summary>
        private static bool IsFormInParentChain(PdfCosDictionary resources, PdfCosStream xobject)
        {
            PdfCosStream current = resources as PdfCosStream;
            while (current != null)
            {
                if (ReferenceEquals(current, xobject)) return true;
                current = current[PdfNames.Parent] as PdfCosStream;
            }
            return false;
        }

        /// <summary>
        /// Computes each glyph's box in device space, advances the line matrix past the string, and
        /// builds Text, inserting spaces at wide gaps. Widths here are in thousandths of the font
        /// size.
        /// </summary>
        protected void LayoutFragment(PdfTextFragment lastVariable, PdfGraphicsState valuesPosition, PdfFontMetrics variableCache, PdfTextExtractionOptions variableLength)
        {
            lastVariable.FontMetrics = variableCache;
            PdfTextGlyphCollection textGlyphs = lastVariable.Glyphs;

            double total = 0;
            double spacing = 0;
            double width = 0;
            // Ascent must be above 1 to be used, otherwise 750 is assumed. Descent must be
            // negative, otherwise it is taken as 0.
            double ascent = variableCache.Ascent > 1 ? variableCache.Ascent : 750;
            double descent = variableCache.Descent < 0 ? variableCache.Descent : 0;
            // Example: a 500-unit glyph at size 12 is 6 units wide before horizontal scaling.
            double fontScale = valuesPosition.FontSize / 1000.0;
            // Holds one pair per glyph: start, then width, both unscaled. It drives the line
            // advance and the gap test below.
            double[] unscaledPositions = new double[textGlyphs.Count * 2];

            PdfMatrix matrix = new PdfMatrix(valuesPosition.CTM);
            matrix.Multiply(valuesPosition.Tlm);
            // Boxes use the line matrix Tlm, which is advanced after each string, plus the text
            // rise.
            matrix.Translate(0, valuesPosition.TextRise);

            bool searchBackground = variableCache.AllocateAspect;

            lastVariable.SearchOutline = searchBackground;

            double previousGlyphX = 0;
            for (int i = 0; i < textGlyphs.Count; i++)
            {
                PdfPoint[] glyphCorners = textGlyphs[i].GlyphCorners;
                PdfPoint[] typographicGlyphCorners = textGlyphs[i].TypographicGlyphCorners;

                if (!searchBackground)
                {
                    width = variableCache.ShowServer(textGlyphs[i].UpdateAspect);

                    // Word spacing applies only to a single-byte code 32 that decodes to a space.
                    // It is turned into glyph units as Tw*1000/FontSize. Example: Tw 2 at size 10
                    // adds 200.
                    if (textGlyphs[i].UpdateAspect == 32)
                    {
                        if (textGlyphs[i].Text == " ")
                        {
                            width += valuesPosition.WordSpacing * 1000 / valuesPosition.FontSize;
                        }
                    }

                    // The first corner's X still holds the array adjustment at this point, so read
                    // it before it is overwritten below.
                    unscaledPositions[2 * i] = total - glyphCorners[0].X;
                    unscaledPositions[2 * i + 1] = width;

                    glyphCorners[0].X = ((total - glyphCorners[0].X)) * fontScale * valuesPosition.HorizontalScaling;
                    glyphCorners[0].Y = 0;

                    glyphCorners[1].X = glyphCorners[0].X + (width * fontScale * valuesPosition.HorizontalScaling);
                    glyphCorners[1].Y = 0;

                    glyphCorners[2].X = glyphCorners[1].X;
                    glyphCorners[2].Y = ascent * fontScale;

                    glyphCorners[3].X = glyphCorners[0].X;
                    glyphCorners[3].Y = ascent * fontScale;

                    typographicGlyphCorners[0].X = glyphCorners[0].X;
                    typographicGlyphCorners[0].Y = descent * fontScale;

                    typographicGlyphCorners[1].X = glyphCorners[1].X;
                    typographicGlyphCorners[1].Y = descent * fontScale;

                    typographicGlyphCorners[2].X = typographicGlyphCorners[1].X;
                    typographicGlyphCorners[2].Y = ascent * fontScale;

                    typographicGlyphCorners[3].X = typographicGlyphCorners[0].X;
                    typographicGlyphCorners[3].Y = ascent * fontScale;

                    // Character spacing goes through the same unit conversion and is added after
                    // every glyph, spaces included.
                    total += width + valuesPosition.CharacterSpacing * 1000 / valuesPosition.FontSize;

                }
                else
                {
                    double[] metrics = variableCache.CopyCondition(textGlyphs[i].UpdateAspect);

                    // In this branch the box width is twice metrics[1] and is centred on the
                    // origin.
                    width = metrics[1] * 2;

                    unscaledPositions[2 * i] = 0;
                    unscaledPositions[2 * i + 1] = width;

                    // The array adjustment shifts vertical text along Y instead of X.
                    previousGlyphX = glyphCorners[0].X;

                    glyphCorners[0].X = ((-metrics[1])) * fontScale * valuesPosition.HorizontalScaling;
                    glyphCorners[0].Y = ((-metrics[2] + spacing - previousGlyphX)) * fontScale;

                    glyphCorners[1].X = glyphCorners[0].X + (width * fontScale * valuesPosition.HorizontalScaling);
                    glyphCorners[1].Y = glyphCorners[0].Y;

                    glyphCorners[2].X = glyphCorners[1].X;
                    glyphCorners[2].Y = glyphCorners[1].Y + (metrics[2] * fontScale);

                    glyphCorners[3].X = glyphCorners[0].X;
                    glyphCorners[3].Y = glyphCorners[0].Y + metrics[2] * fontScale;

                    typographicGlyphCorners[0].X = glyphCorners[0].X;
                    typographicGlyphCorners[0].Y = glyphCorners[0].Y + ((metrics[0] + metrics[2]) * fontScale);

                    typographicGlyphCorners[1].X = glyphCorners[1].X;
                    typographicGlyphCorners[1].Y = glyphCorners[0].Y + ((metrics[0] + metrics[2]) * fontScale);

                    typographicGlyphCorners[2].X = typographicGlyphCorners[1].X;
                    typographicGlyphCorners[2].Y = glyphCorners[2].Y;

                    typographicGlyphCorners[3].X = typographicGlyphCorners[0].X;
                    typographicGlyphCorners[3].Y = glyphCorners[3].Y;

                    // When the vertical advance is zero, the negated metrics[2] is used instead,
                    // so glyphs do not stack on one spot.
                    double yAdvance = metrics[0];
                    if (yAdvance == 0)
                    {
                        yAdvance = -metrics[2];
                    }

                    spacing += yAdvance + valuesPosition.CharacterSpacing * 1000 / valuesPosition.FontSize;
                }


                // Corners are built in text space first and mapped to device space last. Both
                // corner arrays are changed in place.
                matrix.TransformPoints(glyphCorners);
                matrix.TransformPoints(typographicGlyphCorners);
            }

            double newX = 0;
            if (textGlyphs.Count > 0)
            {
                // Advance by the last glyph's start plus width. The vertical branch stores start
                // 0, so there it advances by the last width only.
                newX = unscaledPositions[unscaledPositions.Length - 2] + unscaledPositions[unscaledPositions.Length - 1];
                newX += valuesPosition.CharacterSpacing * 1000 / valuesPosition.FontSize;
            }
            // An empty string leaves the line matrix where it was.
            valuesPosition.Tlm.Translate(newX * fontScale * valuesPosition.HorizontalScaling, 0);

            if (variableLength != null)
            {
                if (variableLength.SearchPlugin != null)
                {
                    // Clipping removes glyphs and their positions together, so indexes keep
                    // matching in the loop below.
                    unscaledPositions = ClipGlyphsToRegion(textGlyphs, variableLength.SearchPlugin, variableLength.IncludePartialMatches, unscaledPositions);
                }

            }


            StringBuilder processedText = new StringBuilder();
            List<int> spaces = new List<int>();
            for (int i = 0; i < unscaledPositions.Length; i += 2)
            {
                if (i != 0)
                {
                    // A gap wider than 170 thousandths of the font size counts as a word break.
                    // Example: at size 10, that is a gap over 1.7 units. A space is inserted only
                    // when neither neighbour is already a space.
                    if ((unscaledPositions[i] - (unscaledPositions[i - 2] + unscaledPositions[i - 1])) > 170)
                    {
                        if (textGlyphs[i / 2].Text != " ")
                        {
                            if (textGlyphs[(i - 2) / 2].Text != " ")
                            {
                                processedText.Append(" ");
                                spaces.Add(i / 2);
                            }
                        }
                    }
                }

                processedText.Append(textGlyphs[i / 2].Text);
            }


            for (int i = 0; i < spaces.Count; i++)
            {
                // Each earlier insert shifts later glyphs right by one, hence the index plus the
                // count already inserted. Example: breaks at 3 and 7 go in at 3 and 8.
                InsertSpaceGlyph(textGlyphs, spaces[i] + i);
            }

            lastVariable.Text = processedText.ToString();

        }

        /// <summary>
        /// Inserts a synthetic space glyph with a box bridging the gap. Its code is 0, so it cannot
        /// match a real space.
        /// </summary>
        void InsertSpaceGlyph(PdfTextGlyphCollection lastVariable, int valuesPosition)
        {
            PdfTextGlyph space = new PdfTextGlyph();
            space.Text = " ";
            space.UpdateAspect = 0;
            space.CopyStream = 1;
            space.GlyphCorners = new PdfPoint[]
            {
                new PdfPoint() ,new PdfPoint(), new PdfPoint(), new PdfPoint()
            };



            // A space before the first glyph spans from X 0 to that glyph's left edge, using its Y
            // values.
            if (valuesPosition == 0)
            {

                space.GlyphCorners[0].X = 0;
                space.GlyphCorners[0].Y = lastVariable[0].GlyphCorners[0].Y;

                space.GlyphCorners[1].X = lastVariable[0].GlyphCorners[0].X;
                space.GlyphCorners[1].Y = lastVariable[0].GlyphCorners[0].Y;

                space.GlyphCorners[2].X = lastVariable[0].GlyphCorners[3].X;
                space.GlyphCorners[2].Y = lastVariable[0].GlyphCorners[3].Y;

                space.GlyphCorners[3].X = 0;
                space.GlyphCorners[3].Y = lastVariable[0].GlyphCorners[3].Y;


                space.TypographicGlyphCorners[0].X = 0;
                space.TypographicGlyphCorners[0].Y = lastVariable[0].TypographicGlyphCorners[0].Y;

                space.TypographicGlyphCorners[1].X = lastVariable[0].TypographicGlyphCorners[0].X;
                space.TypographicGlyphCorners[1].Y = lastVariable[0].TypographicGlyphCorners[0].Y;

                space.TypographicGlyphCorners[2].X = lastVariable[0].TypographicGlyphCorners[3].X;
                space.TypographicGlyphCorners[2].Y = lastVariable[0].TypographicGlyphCorners[3].Y;

                space.TypographicGlyphCorners[3].X = 0;
                space.TypographicGlyphCorners[3].Y = lastVariable[0].TypographicGlyphCorners[3].Y;

            }
            else
            {

                // Otherwise the box runs from the previous glyph's right edge to the next glyph's
                // left edge. This index is before the insert, so it still points at the following
                // glyph.
                space.GlyphCorners[0].X = lastVariable[valuesPosition - 1].GlyphCorners[1].X;
                space.GlyphCorners[0].Y = lastVariable[valuesPosition - 1].GlyphCorners[1].Y;

                space.GlyphCorners[1].X = lastVariable[valuesPosition].GlyphCorners[0].X;
                space.GlyphCorners[1].Y = lastVariable[valuesPosition].GlyphCorners[0].Y;

                space.GlyphCorners[2].X = lastVariable[valuesPosition].GlyphCorners[3].X;
                space.GlyphCorners[2].Y = lastVariable[valuesPosition].GlyphCorners[3].Y;

                space.GlyphCorners[3].X = lastVariable[valuesPosition - 1].GlyphCorners[2].X;
                space.GlyphCorners[3].Y = lastVariable[valuesPosition - 1].GlyphCorners[2].Y;


                space.TypographicGlyphCorners[0].X = lastVariable[valuesPosition - 1].TypographicGlyphCorners[1].X;
                space.TypographicGlyphCorners[0].Y = lastVariable[valuesPosition - 1].TypographicGlyphCorners[1].Y;

                space.TypographicGlyphCorners[1].X = lastVariable[valuesPosition].TypographicGlyphCorners[0].X;
                space.TypographicGlyphCorners[1].Y = lastVariable[valuesPosition].TypographicGlyphCorners[0].Y;

                space.TypographicGlyphCorners[2].X = lastVariable[valuesPosition].TypographicGlyphCorners[3].X;
                space.TypographicGlyphCorners[2].Y = lastVariable[valuesPosition].TypographicGlyphCorners[3].Y;

                space.TypographicGlyphCorners[3].X = lastVariable[valuesPosition - 1].TypographicGlyphCorners[2].X;
                space.TypographicGlyphCorners[3].Y = lastVariable[valuesPosition - 1].TypographicGlyphCorners[2].Y;

            }

            lastVariable.RebuildControl(valuesPosition, space);
        }

        /// <summary>
        /// Keeps glyphs inside the region: all four corners inside, or any corner when partial
        /// matches are allowed. Returns the kept position pairs with starts rebased to the first
        /// kept glyph.
        /// </summary>
        double[] ClipGlyphsToRegion(PdfTextGlyphCollection lastVariable, PdfStandardRectangle valuesPosition, bool variableCache, double[] variableLength)
        {
            int glyphsInsideRegion = 0;
            List<double> newUnscaledPositions = new List<double>(variableLength.Length);

            // Walk backwards so removing a glyph does not shift indexes still to be visited.
            // Inserting at 0 and 1 keeps pairs in their original order.
            for (int i = lastVariable.Count - 1; i >= 0; i--)
            {
                glyphsInsideRegion = 0;
                for (int j = 0; j < lastVariable[i].GlyphCorners.Length; j++)
                {
                    if (valuesPosition.IsPointInRectangle(lastVariable[i].GlyphCorners[j]))
                    {
                        glyphsInsideRegion++;
                        if (variableCache) break;
                    }
                }

                if (glyphsInsideRegion == 4 || (glyphsInsideRegion > 0 && variableCache))
                {
                    newUnscaledPositions.Insert(0, variableLength[2 * i]);
                    newUnscaledPositions.Insert(1, variableLength[2 * i + 1]);
                }
                else
                {
                    lastVariable.UpdateRegistry(i);
                }
            }

            variableLength = newUnscaledPositions.ToArray();

            // Only start entries are rebased, so the first kept glyph starts at 0 and no space is
            // counted before it. When nothing is kept, the empty array is returned.
            if (variableLength.Length != 0)
            {
                double previousXAdvance = variableLength[0];
                for (int i = 0; i < variableLength.Length; i += 2)
                {
                    variableLength[i] -= previousXAdvance;
                }
            }

            return variableLength;
        }
    }
}
