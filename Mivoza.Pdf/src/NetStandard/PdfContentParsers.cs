/*
 * Collects positioned text from PDF content streams. HandleOperator keeps a stack of graphics
 * states and updates the text matrices. On Tf it resolves the font and caches a PartitionService
 * and font metrics in the shared ActivityList context. On text-showing operators it turns string
 * bytes into glyphs, wraps them in a PdfTextFragment, and passes that fragment to
 * LayoutFragmentGlyphs, which places each glyph's corners, advances the line matrix and rebuilds
 * the text with inferred spaces. Form XObjects are parsed by a child StyledTextExtractionParser
 * that shares the context, and its fragments are appended here. StyledTextExtractionParser also
 * handles colour and line operators and sets a brush and pen on each fragment.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard;

/// <summary>
/// Represents a custom content stream parser that internally uses the <see cref="Mivoza.Pdf.Content.PdfContentParser"/> to parse the content stream and detect locations of text within the content stream.
/// </summary>
internal class TextExtractionParser : Mivoza.Pdf.Content.PdfContentParser
{
    /// <summary>
    /// Only the fragment list is created here; the graphics-state stack comes from the base default
    /// constructor.
    /// </summary>
    public TextExtractionParser()
    {
        textFragments = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextFragment>();
    }

    /// <summary>
    /// Used for nested forms: the caller's state, with any form /Matrix already applied, becomes
    /// the starting state, so form text is placed in the caller's coordinate space.
    /// </summary>
    internal TextExtractionParser(Mivoza.Pdf.Graphics.PdfGraphicsState initialState) : base(initialState)
    {
        textFragments = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextFragment>();
    }

    /// <summary>
    /// Fragments are kept in the order their text operators were handled, and fragments from a
    /// nested form are added at the point of its Do operator.
    /// </summary>
    internal System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextFragment> TextFragments
    {
        get
        {
            return textFragments;
        }
    }

    /// <summary>
    /// Returned by TextFragments; derived parsers can add to it directly.
    /// </summary>
    protected System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextFragment> textFragments;

    /// <summary>
    /// Form streams being parsed on the path from the page down to this parser, compared by
    /// reference. Each child gets a copy plus its own form, so sibling forms do not see each
    /// other's entries.
    /// </summary>
    private System.Collections.Generic.List<PdfCosStream> openForms = new System.Collections.Generic.List<PdfCosStream>();

    /// <summary>
    /// Linear scan by reference identity; two distinct stream objects with equal contents count as
    /// different forms.
    /// </summary>
    private bool IsFormOpen(PdfCosStream form)
    {
        for (int i = 0; i < openForms.Count; i++)
        {
            if (object.ReferenceEquals(openForms[i], form))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Handles the parsed operators.
    /// </summary>
    /// <param name="op">The parsed operator</param>
    /// <param name="doubleOperands">Numeric operands.</param>
    /// <param name="objectOperands">Other operands.</param>
    public override void HandleOperator(Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType op, double[] doubleOperands, System.Collections.Generic.List<Mivoza.Pdf.Core.Cos.PdfCosObject> objectOperands)
    {
        // Operators that IsValidOperator rejects are ignored and leave the graphics state
        // untouched.
        if (!IsValidOperator(op, doubleOperands, objectOperands))
        {
            return;
        }
        // Handlers change the top state in place, so the changes last until a Q pops it.
        Mivoza.Pdf.Graphics.PdfGraphicsState stateGraphics = graphicsState.Peek();

        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SaveGraphicsState)
        {
            // q pushes a copy of the current state, so every change made after it is thrown away
            // by the matching Q.
            graphicsState.Push(new Mivoza.Pdf.Graphics.PdfGraphicsState(stateGraphics));
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.RestoreGraphicsState)
        {
            // Q drops the top state, which brings back the state copied by the matching q.
            graphicsState.Pop();
            return;
        }
        // The matrix and text-state operators below each hand the current state to a base handler
        // and stop there; none of them produces a fragment.
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ConcatenateMatrix)
        {
            HandleConcatenateMatrix(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.BeginText)
        {
            HandleBeginText(stateGraphics);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextMatrix)
        {
            HandleSetTextMatrix(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveTextPosition)
        {
            HandleMoveTextPosition(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveTextPositionSetLeading)
        {
            HandleMoveTextPositionSetLeading(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.MoveStartNextTextLine)
        {
            HandleMoveStartNextTextLine(stateGraphics);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetCharacterSpacing)
        {
            HandleSetCharacterSpacing(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetWordSpacing)
        {
            HandleSetWordSpacing(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextHorizontalScaling)
        {
            HandleSetTextHorizontalScaling(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextLeading)
        {
            HandleSetTextLeading(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextRendering)
        {
            HandleSetTextRendering(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextRise)
        {
            HandleSetTextRise(stateGraphics, doubleOperands);
            return;
        }
        // The inline image goes through HandleInlineImage, but the result is not kept, so images
        // add nothing to TextFragments.
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.BeginImage)
        {
            ActivityList textContext = context as ActivityList;
            Mivoza.Pdf.Content.PdfVisualImage image = HandleInlineImage(new PdfContentStreamContainer(textContext.ListWindow as PdfCosDictionaryContainer), null, false);
            return;
        }
        // Do: only streams whose /Subtype is /Form are parsed. An image XObject, or a name that is
        // not in the resources, returns without any effect.
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.DisplayXObject)
        {
            ActivityList textContext = context as ActivityList;
            PdfCosDictionary resources = textContext.ListWindow;
            PdfCosName name = objectOperands[0] as PdfCosName;

            PdfCosStream xObjectStream = FindXObjectInResources(resources, name);

            if (xObjectStream != null)
            {
                // The empty default means a stream without /Subtype is skipped like an image.
                string subType = xObjectStream.AttachPciture("/Subtype", "");

                if (subType == "/Form")
                {
                    // A form already on the current chain is skipped, so a form that draws itself,
                    // directly or through other forms, is parsed only once along that chain.
                    if (IsFormOpen(xObjectStream))
                    {
                        return;
                    }
                    // When /Matrix is present, it is multiplied into a copy of the state, so the
                    // caller's CTM stays as it was; for example, a [2 0 0 2 0 0] matrix doubles
                    // every glyph coordinate inside the form.
                    PdfCosArray matrix = xObjectStream[Mivoza.Pdf.Core.PdfNames.Matrix] as PdfCosArray;

                    Mivoza.Pdf.Graphics.PdfMatrix matrixTransormation;
                    if (matrix != null)
                    {
                        matrixTransormation = new Mivoza.Pdf.Graphics.PdfMatrix(matrix.EditNode());
                        stateGraphics = new Mivoza.Pdf.Graphics.PdfGraphicsState(stateGraphics);
                        stateGraphics.CTM.Multiply(matrixTransormation);
                    }
                    // The child is a StyledTextExtractionParser whatever the type of this parser,
                    // so text inside forms always passes through the paint-setting override.
                    TextExtractionParser parser = new StyledTextExtractionParser(stateGraphics);
                    parser.openForms = new System.Collections.Generic.List<PdfCosStream>(openForms);
                    parser.openForms.Add(xObjectStream);
                    // For the duration of the child parse, the form's /Parent points at the
                    // caller's resources and the shared context's ListWindow is the form itself.
                    // Font and XObject lookups inside the form therefore start from the form
                    // stream.
                    xObjectStream[Mivoza.Pdf.Core.PdfNames.Parent] = resources;
                    textContext.ListWindow = xObjectStream;
                    parser.Context = textContext;

                    parser.ParseContent(xObjectStream.DecodedStream, true, true);

                    // Undoing both changes after the parse matters: without it, later Tf or Do
                    // operators in this stream would resolve names against the form instead of the
                    // caller's resources.
                    xObjectStream[Mivoza.Pdf.Core.PdfNames.Parent] = null;
                    textContext.ListWindow = resources;

                    // Child fragments go after those this parser has already collected, which
                    // keeps drawing order.
                    for (int i = 0; i < parser.TextFragments.Count; i++)
                    {
                        textFragments.Add(parser.TextFragments[i]);
                    }

                    return;
                }
            }
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetTextFontAndSize)
        {
            ActivityList textContext = context as ActivityList;

            // Font size comes from the second numeric operand and the resource name from the first
            // object operand.
            stateGraphics.FontSize = doubleOperands[1];

            PdfCosName fontDictionaryID = objectOperands[0] as PdfCosName;

            // If the name operand is missing, the font id is stored as empty and the lookup below
            // gets a null name.
            stateGraphics.FontDictionaryID = (fontDictionaryID != null) ? fontDictionaryID.Value : "";

            // Lookup uses the current ListWindow, which is the form stream while a form is being
            // parsed.
            stateGraphics.FontDictionary = FindFontInResources(textContext.ListWindow, fontDictionaryID);

            if (stateGraphics.FontDictionary != null)
            {
                // DeleteSelection holds one PartitionService per font dictionary for the whole
                // shared context, so nested parsers reuse it instead of building it again.
                if (!textContext.DeleteSelection.ContainsKey(stateGraphics.FontDictionary))
                {
                    textContext.DeleteSelection[stateGraphics.FontDictionary] = new PartitionService(stateGraphics.FontDictionary, textContext.SplitStore);
                }
                // Metrics are cached only when TestStream returns a value; a null result is not
                // stored, so it is tried again on each later Tf with that font.
                if (!textContext.FormatMenuItem.ContainsKey(stateGraphics.FontDictionary))
                {
                    Mivoza.Pdf.Graphics.PdfFontMetrics fontmetrics = Mivoza.Pdf.Graphics.PdfFontMetrics.TestStream(stateGraphics.FontDictionary, textContext.DeleteSelection[stateGraphics.FontDictionary].ChangeTemplate);

                    if (fontmetrics != null)
                    {
                        textContext.FormatMenuItem[stateGraphics.FontDictionary] = fontmetrics;
                    }
                }
            }
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText)
        {
            PdfCosString rawText = objectOperands[0] as PdfCosString;
            HandleShowText(stateGraphics, context as ActivityList, rawText);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText3)
        {
            // ' moves to the next line first, then shows the string, just as Tj does.
            HandleMoveStartNextTextLine(stateGraphics);
            PdfCosString rawText = objectOperands[0] as PdfCosString;
            HandleShowText(stateGraphics, context as ActivityList, rawText);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText4)
        {
            // Word and character spacing are taken from numeric operands 1 and 2. They are stored
            // in the state before the line move, so they still apply to later text.
            stateGraphics.WordSpacing = doubleOperands[1];

            stateGraphics.CharacterSpacing = doubleOperands[2];

            HandleMoveStartNextTextLine(stateGraphics);

            PdfCosString rawText = objectOperands[0] as PdfCosString;
            HandleShowText(stateGraphics, context as ActivityList, rawText);
            return;
        }
        // TJ: every string in the array goes into one fragment. Numbers are summed into totalTx in
        // thousandths of a text unit. Without a font dictionary that has a PartitionService, the
        // array adds nothing and the line matrix stays where it is.
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ShowText2)
        {
            PdfCosArray textArray = objectOperands[0] as PdfCosArray;

            ActivityList textContext = context as ActivityList;

            if (stateGraphics.FontDictionary != null)
            {
                if (textContext.DeleteSelection.ContainsKey(stateGraphics.FontDictionary))
                {
                    System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextGlyph> glyphs = new System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextGlyph>();

                    PartitionService container = textContext.DeleteSelection[stateGraphics.FontDictionary];

                    double totalTx = 0.0, tx = 0.0;

                    for (int i = 0; i < textArray.Length; i++)
                    {
                        PdfCosString s = textArray[i] as PdfCosString;

                        if (s != null)
                        {
                            System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextGlyph> viewWord = container.ViewLine(s.BinaryValue);

                            for (int gc = 0; gc < viewWord.Count; gc++)
                            {
                                // Before layout, each glyph of this string gets the running
                                // adjustment total in the X of its first corner.
                                viewWord[gc].GlyphCorners[0].X = totalTx;
                            }
                            tx = 0.0;

                            glyphs.AddRange(viewWord);
                        }
                        else
                        {
                            PdfCosNumber n = textArray[i] as PdfCosNumber;
                            if (n != null)
                            {
                                totalTx += n.Value;
                                tx += n.Value;
                            }
                        }
                    }

                    // TransformedFontSize is FontSize times the Y of the point that OpenEmulator
                    // returns for CTM × Tm; for example, size 12 with Y 2 gives 24.
                    Mivoza.Pdf.Graphics.PdfMatrix matrix = new Mivoza.Pdf.Graphics.PdfMatrix(stateGraphics.CTM);
                    matrix.Multiply(stateGraphics.Tm);

                    Mivoza.Pdf.Graphics.PdfPoint scales = matrix.OpenEmulator();

                    Mivoza.Pdf.Content.PdfTextFragment info = new Mivoza.Pdf.Content.PdfTextFragment();
                    info.FontSize = stateGraphics.FontSize;
                    info.TransformedFontSize = stateGraphics.FontSize * scales.Y;
                    info.PostScriptFontName = stateGraphics.AttachPath();
                    info.DisconnectServer = stateGraphics.FontDictionary;
                    info.Glyphs = new Mivoza.Pdf.Content.PdfTextGlyphCollection(glyphs);
                    // The fragment is listed before paint and layout; both of those fill it in
                    // place afterwards.
                    textFragments.Add(info);

                    SetFragmentPaint(info, stateGraphics);

                    // Without cached metrics the fragment keeps its glyphs, but no layout runs, so
                    // this method never sets its Text.
                    if (textContext.FormatMenuItem.ContainsKey(stateGraphics.FontDictionary))
                    {
                        Mivoza.Pdf.Graphics.PdfFontMetrics fontMetrics = textContext.FormatMenuItem[stateGraphics.FontDictionary];
                        LayoutFragmentGlyphs(info, stateGraphics, fontMetrics, textContext.RebuildContext);
                    }

                    // Adjustments are not added to the line matrix by the layout pass, so they
                    // move the line matrix here. Example: -250 at size 12 moves it by 250 * 12 /
                    // 1000 = 3 units.
                    if (totalTx != 0)
                    {
                        stateGraphics.Tlm.Translate(-totalTx * stateGraphics.FontSize / 1000 * stateGraphics.HorizontalScaling, 0);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles a single string the way TJ does, minus the adjustments. Nothing is added when no
    /// font dictionary was set by Tf, or when it has no PartitionService in the context.
    /// </summary>
    protected internal virtual void HandleShowText(Mivoza.Pdf.Graphics.PdfGraphicsState state, ActivityList textContext, PdfCosString text)
    {
        byte[] stringBytes = text.BinaryValue;

        if (state.FontDictionary != null)
        {
            if (textContext.DeleteSelection.ContainsKey(state.FontDictionary))
            {
                System.Collections.Generic.List<Mivoza.Pdf.Content.PdfTextGlyph> glyphs = textContext.DeleteSelection[state.FontDictionary].ViewLine(stringBytes);

                Mivoza.Pdf.Graphics.PdfMatrix matrix = new Mivoza.Pdf.Graphics.PdfMatrix(state.CTM);

                matrix.Multiply(state.Tm);

                Mivoza.Pdf.Graphics.PdfPoint scales = matrix.OpenEmulator();

                Mivoza.Pdf.Content.PdfTextFragment info = new Mivoza.Pdf.Content.PdfTextFragment();
                info.FontSize = state.FontSize;
                info.TransformedFontSize = state.FontSize * scales.Y;
                info.PostScriptFontName = state.AttachPath();
                info.DisconnectServer = state.FontDictionary;
                info.Glyphs = new Mivoza.Pdf.Content.PdfTextGlyphCollection(glyphs);

                textFragments.Add(info);

                SetFragmentPaint(info, state);

                if (textContext.FormatMenuItem.ContainsKey(state.FontDictionary))
                {
                    Mivoza.Pdf.Graphics.PdfFontMetrics fontMetrics = textContext.FormatMenuItem[state.FontDictionary];
                    LayoutFragmentGlyphs(info, state, fontMetrics, textContext.RebuildContext);
                }
            }
        }
    }

    /// <summary>
    /// Default leaves Brush and Pen unset; StyledTextExtractionParser overrides this to fill them
    /// from the state.
    /// </summary>
    protected virtual void SetFragmentPaint(Mivoza.Pdf.Content.PdfTextFragment fragment, Mivoza.Pdf.Graphics.PdfGraphicsState state)
    {
    }

    /// <summary>
    /// For each glyph, computes a four-corner box in unscaled glyph units and maps it through CTM ×
    /// Tlm shifted by the text rise. It then advances Tlm, optionally drops glyphs outside an area,
    /// and builds fragment.Text with inferred spaces.
    /// </summary>
    protected void LayoutFragmentGlyphs(Mivoza.Pdf.Content.PdfTextFragment fragment, Mivoza.Pdf.Graphics.PdfGraphicsState state, Mivoza.Pdf.Graphics.PdfFontMetrics fontMetrics, Mivoza.Pdf.Content.PdfTextExtractionOptions options)
    {
        Mivoza.Pdf.Content.PdfTextGlyphCollection glyphs = fragment.Glyphs;

        double tj = 0.0, totalTj = 0.0;

        // A metrics ascent of 1 or less is treated as missing and replaced with 750.
        double ascent = (fontMetrics.Ascent > 1.0) ? fontMetrics.Ascent : 750;

        // Widths are in thousandths of a text unit; at size 12 one unit becomes 0.012.
        double unscaledFontSize = state.FontSize / 1000;

        // Two slots per glyph: start offset and advance, both in thousandths. These pairs drive
        // the space detection below.
        double[] tjs = new double[glyphs.Count * 2];

        Mivoza.Pdf.Graphics.PdfMatrix matrix = new Mivoza.Pdf.Graphics.PdfMatrix(state.CTM);
        matrix.Multiply(state.Tlm);
        matrix.Translate(0, state.TextRise);

        Mivoza.Pdf.Graphics.PdfPoint[] gc = null;

        System.Text.StringBuilder strBuilder;

        System.Collections.Generic.List<int> spaceInsertionData;

        for (int j = 0; j < glyphs.Count; j++)
        {
            gc = glyphs[j].GlyphCorners;

            // Advance is the metrics width plus the character spacing converted to thousandths; Tc
            // 1 at size 10 adds 100. Word spacing is added only for code 32 when its text is a
            // single space.
            totalTj = fontMetrics.FormatMenuItem(glyphs[j].AddStore) + (state.CharacterSpacing * 1000) / state.FontSize;

            if (glyphs[j].AddStore == 32)
            {
                if (glyphs[j].Text == " ")
                {
                    totalTj += (state.WordSpacing * 1000) / state.FontSize;
                }
            }

            // The stored start is the running advance minus whatever gc[0].idLength holds on
            // entry.
            tjs[2 * j] = tj - gc[0].idLength;
            tjs[2 * j + 1] = totalTj;

            // Corners 0 and 1 lie on the baseline at the glyph's start and end, and 2 and 3 at
            // ascent height. X values are scaled by size/1000 and horizontal scaling; a width of
            // 500 at size 12 with scaling 1 spans 6 units.
            gc[0].idLength = (tj - gc[0].idLength) * unscaledFontSize * state.HorizontalScaling;
            gc[0].parentGenerator = 0;

            gc[1].idLength = (gc[0].idLength + totalTj * unscaledFontSize * state.HorizontalScaling);
            gc[1].parentGenerator = 0;

            gc[2].idLength = gc[1].idLength;
            gc[2].parentGenerator = ascent * unscaledFontSize;

            gc[3].idLength = gc[0].idLength;
            gc[3].parentGenerator = ascent * unscaledFontSize;

            tj = (tj + totalTj);

            // Points are mapped only after all four corners are set, so the box keeps its shape
            // under the matrix.
            matrix.TransformPoints(gc);
        }

        // Moves the line matrix past every glyph, so the next show operator starts where this one
        // ended; tj 2000 at size 12 with scaling 1 moves it 24 units.
        state.Tlm.Translate(tj * unscaledFontSize * state.HorizontalScaling, 0);

        // Filtering happens only when SearchPlugin is set, and it returns a shorter tjs that
        // matches the remaining glyphs.
        if (options != null)
        {
            if (options.SearchPlugin != null)
            {
                tjs = FilterGlyphsByArea(glyphs, options.SearchPlugin, options.IncludePartialMatches, tjs);
            }
        }
        strBuilder = new System.Text.StringBuilder();

        spaceInsertionData = new System.Collections.Generic.List<int>();

        // A space is added when the gap between the previous glyph's end (start plus advance) and
        // this glyph's start exceeds 170, unless either glyph is already a space. Example:
        // previous start 0 and advance 500, next start 700, gap 200. The first glyph only needs a
        // start above 170.
        for (int j = 0; j < tjs.Length; j += 2)
        {
            if (j == 0)
            {
                if (tjs[j] > 170)
                {
                    System.Text.StringBuilder sbAddition = strBuilder.Append(" ");
                    spaceInsertionData.Add(j / 2);
                }
            }
            else
            {
                if (tjs[j] - (tjs[j - 2] + tjs[j - 1]) > 170)
                {
                    if (glyphs[j / 2].Text != " ")
                    {
                        if (glyphs[(j - 2) / 2].Text != " ")
                        {
                            System.Text.StringBuilder sbAddition = strBuilder.Append(" ");
                            spaceInsertionData.Add(j / 2);
                        }
                    }
                }
            }
            System.Text.StringBuilder sb = strBuilder.Append(glyphs[j / 2].Text);
        }
        // Recorded indexes refer to the list before insertion, and each insert shifts later ones
        // by one, hence the added j; spaces before glyphs 2 and 5 go in at 2 and then 6.
        for (int j = 0; j < spaceInsertionData.Count; j++)
        {
            InsertSpaceGlyph(glyphs, spaceInsertionData[j] + j);
        }
        fragment.Text = strBuilder.ToString();
    }

    /// <summary>
    /// Builds a code-0 space glyph that fills the gap between its neighbours. Its left corners come
    /// from the previous glyph's right edge (corners 1 and 2) and its right corners from the next
    /// glyph's left edge (corners 0 and 3). At index 0 the box starts at X 0, at the first glyph's
    /// heights.
    /// </summary>
    private void InsertSpaceGlyph(Mivoza.Pdf.Content.PdfTextGlyphCollection glyphs, int index)
    {
        Mivoza.Pdf.Content.PdfTextGlyph glyph = new Mivoza.Pdf.Content.PdfTextGlyph();
        glyph.Text = " ";
        glyph.AddStore = 0;
        glyph.UnregisterResource = 1;
        glyph.GlyphCorners = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(), new Mivoza.Pdf.Graphics.PdfPoint(), new Mivoza.Pdf.Graphics.PdfPoint(), new Mivoza.Pdf.Graphics.PdfPoint() };

        if (index == 0)
        {
            glyph.GlyphCorners[0].X = 0;
            glyph.GlyphCorners[0].Y = glyphs[0].GlyphCorners[0].Y;
            glyph.GlyphCorners[1].X = glyphs[0].GlyphCorners[0].X;
            glyph.GlyphCorners[1].Y = glyphs[0].GlyphCorners[0].Y;
            glyph.GlyphCorners[2].X = glyphs[0].GlyphCorners[3].X;
            glyph.GlyphCorners[2].Y = glyphs[0].GlyphCorners[3].Y;
            glyph.GlyphCorners[3].X = 0;
            glyph.GlyphCorners[3].Y = glyphs[0].GlyphCorners[3].Y;

        }
        else
        {
            glyph.GlyphCorners[0].X = glyphs[index - 1].GlyphCorners[1].X;
            glyph.GlyphCorners[0].Y = glyphs[index - 1].GlyphCorners[1].Y;
            glyph.GlyphCorners[1].X = glyphs[index].GlyphCorners[0].X;
            glyph.GlyphCorners[1].Y = glyphs[index].GlyphCorners[0].Y;
            glyph.GlyphCorners[2].X = glyphs[index].GlyphCorners[3].X;
            glyph.GlyphCorners[2].Y = glyphs[index].GlyphCorners[3].Y;
            glyph.GlyphCorners[3].X = glyphs[index - 1].GlyphCorners[2].X;
            glyph.GlyphCorners[3].Y = glyphs[index - 1].GlyphCorners[2].Y;
        }
        glyphs.RebuildControl(index, glyph);
    }
    /// <summary>
    /// A glyph is kept when all four corners lie in the area, or with partial matching when any
    /// corner does, in which case the scan stops at the first such corner. Glyphs that are not kept
    /// are passed to UpdateRegistry and lose their tjs pair.
    /// </summary>
    private double[] FilterGlyphsByArea(Mivoza.Pdf.Content.PdfTextGlyphCollection glyphs, Mivoza.Pdf.Graphics.PdfStandardRectangle area, bool includePartialMatches, double[] tjs)
    {
        int i, j;
        int ptsContained = 0;
        System.Collections.Generic.List<double> keptTJs = new System.Collections.Generic.List<double>(tjs.Length);

        // The loop walks from last to first and prepends each kept pair, which keeps keptTJs in
        // glyph order.
        for (i = glyphs.Count - 1; i >= 0; i--)
        {
            ptsContained = 0;

            for (j = 0; j < glyphs[i].GlyphCorners.Length; j++)
            {
                if (area.IsPointInRectangle(glyphs[i].GlyphCorners[j]))
                {
                    ptsContained++;
                    if (includePartialMatches)
                    {
                        break;
                    }
                }
            }
            if (ptsContained == 4 || (ptsContained > 0 && includePartialMatches))
            {
                keptTJs.Insert(0, tjs[2 * i]);
                keptTJs.Insert(1, tjs[2 * i + 1]);
            }
            else
            {
                glyphs.UpdateRegistry(i);
            }
        }
        tjs = keptTJs.ToArray();

        // Start offsets are shifted so the first kept glyph starts at 0; starts 300 and 800 become
        // 0 and 500. As a result no leading space is inferred after filtering.
        if (tjs.Length != 0)
        {
            double add = tjs[0];

            for (i = 0; i < tjs.Length; i += 2)
            {
                tjs[i] = tjs[i] - add;
            }
        }
        return tjs;
    }
}

/// <summary>
/// Represents a text extraction parser that also tracks the color, line width, line cap and line join state so that extracted text fragments get their brush and pen.
/// </summary>
internal class StyledTextExtractionParser : TextExtractionParser
{
    public StyledTextExtractionParser()
    {
    }

    internal StyledTextExtractionParser(Mivoza.Pdf.Graphics.PdfGraphicsState initialState) : base(initialState)
    {
    }

    /// <summary>
    /// Handles the parsed operators.
    /// </summary>
    /// <param name="op">The parsed operator</param>
    /// <param name="doubleOperands">Numeric operands.</param>
    /// <param name="objectOperands">Other operands.</param>
    public override void HandleOperator(Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType op, double[] doubleOperands, System.Collections.Generic.List<Mivoza.Pdf.Core.Cos.PdfCosObject> objectOperands)
    {
        if (!IsValidOperator(op, doubleOperands, objectOperands))
        {
            return;
        }

        // The colour-space handlers below look names up in the context's current ListWindow, so
        // inside a form they use the form's resources.
        ActivityList textContext = context as ActivityList;

        Mivoza.Pdf.Graphics.PdfGraphicsState stateGraphics = graphicsState.Peek();
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetStrokeColorSpace)
        {
            HandleSetStrokeColorSpace(stateGraphics, textContext.ListWindow, objectOperands[0] as PdfCosName);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetFillColorSpace)
        {
            HandleSetFillColorSpace(stateGraphics, textContext.ListWindow, objectOperands[0] as PdfCosName);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetStrokeColor || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetStrokeColorN)
        {
            HandleSetStrokeColor(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetFillColor || op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetFillColorN)
        {
            HandleSetFillColor(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetRgbStroke)
        {
            HandleSetRgbStroke(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetRgbFill)
        {
            HandleSetRgbFill(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetCmykStroke)
        {
            HandleSetCmykStroke(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetCmykFill)
        {
            HandleSetCmykFill(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetGrayStroke)
        {
            HandleSetGrayStroke(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetGrayFill)
        {
            HandleSetGrayFill(stateGraphics, doubleOperands);
            return;
        }
        // cm is handled here and returns before reaching base, which would otherwise handle it the
        // same way.
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.ConcatenateMatrix)
        {
            HandleConcatenateMatrix(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetLineWidth)
        {
            HandleSetLineWidth(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetLineCap)
        {
            HandleSetLineCap(stateGraphics, doubleOperands);
            return;
        }
        if (op == Mivoza.Pdf.Graphics.Operators.PdfContentStreamOperatorType.SetLineJoin)
        {
            HandleSetLineJoin(stateGraphics, doubleOperands);
            return;
        }
        // Every other operator, including q, Q, Do and all text operators, goes to the base
        // handler.
        base.HandleOperator(op, doubleOperands, objectOperands);
    }

    /// <summary>
    /// Fill modes give the fragment a brush, stroke modes give it a pen with the state's width, cap
    /// and join, and the fill-and-stroke modes give both. Any other mode leaves both unset, as does
    /// a mode whose colour space or colour is null. Pattern colour spaces produce pattern brushes
    /// and pens.
    /// </summary>
    protected override void SetFragmentPaint(Mivoza.Pdf.Content.PdfTextFragment fragment, Mivoza.Pdf.Graphics.PdfGraphicsState state)
    {
        if (state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.FillText || state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.FillAndClipText || state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.FillStrokeText || state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.FillStrokeAndClipText)
        {
            if (state.FillColorSpace != null)
            {
                if (state.FillColor != null)
                {
                    if (state.FillColorSpace.Type == Mivoza.Pdf.Graphics.PdfColorSpaceType.Pattern)
                    {
                        fragment.Brush = new Mivoza.Pdf.Graphics.PdfPatternBrush(state.FillColorSpace.DisconnectServer(state.FillColor) as Mivoza.Pdf.Graphics.PdfPatternColor);
                    }
                    else
                    {
                        fragment.Brush = new Mivoza.Pdf.Graphics.PdfBrush(state.FillColorSpace.DisconnectServer(state.FillColor));
                    }
                }
            }
        }
        if (state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.StrokeText || state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.StrokeAndClipText || state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.FillStrokeText || state.TextRenderingMode == Mivoza.Pdf.Graphics.Text.PdfTextRenderingMode.FillStrokeAndClipText)
        {
            if (state.StrokeColorSpace != null)
            {
                if (state.StrokeColor != null)
                {
                    if (state.StrokeColorSpace.Type == Mivoza.Pdf.Graphics.PdfColorSpaceType.Pattern)
                    {
                        fragment.Pen = new Mivoza.Pdf.Graphics.PdfPatternPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor) as Mivoza.Pdf.Graphics.PdfPatternColor, state.LineWidth);
                    }
                    else
                    {
                        fragment.Pen = new Mivoza.Pdf.Graphics.PdfPen(state.StrokeColorSpace.DisconnectServer(state.StrokeColor), state.LineWidth);
                    }
                    fragment.Pen.LineCap = state.LineCap;
                    fragment.Pen.LineJoin = state.LineJoin;
                }
            }
        }
    }
}
