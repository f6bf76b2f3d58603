/*
 * Extracts the content of one optional content group from a page content stream into a separate
 * stream, along with the resources that content uses. The base parser feeds each operator to
 * HandleOperator. That method updates the tracked graphics and text state, counts marked-content
 * nesting inside the matching /OC section, and re-serializes every operator seen while that depth
 * is above zero into nodeList. On entering the section it first writes the saved and current
 * graphics states, so the extracted fragment draws with the state it had on the page. On leaving,
 * it closes any open text object and writes a Q for each q it emitted. Resources named by
 * operators are copied into sub-dictionaries of the dictionary exposed by RegisterDomain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Parsing state lives in fields that persist across operators: the nesting depth, the
    /// text-object flag, the output stream and the resource collections.
    /// </summary>
    internal class AddinSet : PdfContentParser
    {
        /// <summary>
        /// Name of the optional content group to extract. It is compared with the /Name entry of
        /// the property list named by each /OC BDC.
        /// </summary>
        private string nodeToken;
        /// <summary>
        /// Marked-content depth inside the matched group. Zero means outside the group, and
        /// operators are copied to nodeList only while it is above zero.
        /// </summary>
        private int addressSet;
        /// <summary>
        /// True between BT and ET. The entry prelude uses it to reopen a text object, and the
        /// closing EMC uses it to write ET.
        /// </summary>
        private bool addressDisposed;
        /// <summary>
        /// Serializer bound to nodeList that is passed to Save and DeployBookmark when COS objects
        /// are written. It must be rebuilt whenever nodeList is replaced, or objects would go to
        /// the old stream.
        /// </summary>
        private DirectoryDictionary containerList;
        private PdfBlockStream nodeList;
        /// <summary>
        /// Top-level resource dictionary of the extracted content. The constructor links the seven
        /// collection dictionaries below into it under their standard keys.
        /// </summary>
        private PdfCosDictionary pathDisposed;
        /// <summary>
        /// Collections keyed by the resource name used in the content stream. XObjects, shadings
        /// and properties are added only inside the group; fonts, ExtGStates, colour spaces and
        /// patterns are added whenever they are used.
        /// </summary>
        private PdfCosDictionary colorSet;
        private PdfCosDictionary rootFilter;
        private PdfCosDictionary sessionInstance;
        private PdfCosDictionary lineToken;
        private PdfCosDictionary nameID;
        private PdfCosDictionary messageInstance;
        private PdfCosDictionary nextOptions;

        /// <summary>
        /// Starts from a fresh graphics state when no inherited state is supplied.
        /// </summary>
        internal AddinSet() : this(new PdfGraphicsState())
        {
        }

        internal AddinSet(PdfGraphicsState categoryInstance) : base(categoryInstance)
        {
            nodeList = new PdfBlockStream();
            containerList = new DirectoryDictionary(0, nodeList, new DomainResolver(), false);

            // Parsing begins outside the group and outside any text object.
            addressSet = 0;
            addressDisposed = false;

            colorSet = new PdfCosDictionary();
            rootFilter = new PdfCosDictionary();
            sessionInstance = new PdfCosDictionary();
            lineToken = new PdfCosDictionary();
            nameID = new PdfCosDictionary();
            messageInstance = new PdfCosDictionary();
            nextOptions = new PdfCosDictionary();

            // The sub-dictionaries are linked by reference, so entries added later through the
            // fields appear in the resource dictionary without further copying.
            pathDisposed = new PdfCosDictionary();
            pathDisposed[PdfNames.XObject] = colorSet;
            pathDisposed[PdfNames.Font] = rootFilter;
            pathDisposed[PdfNames.ColorSpace] = sessionInstance;
            pathDisposed[PdfNames.ExtGState] = lineToken;
            pathDisposed[PdfNames.Shading] = nameID;
            pathDisposed[PdfNames.Pattern] = messageInstance;
            pathDisposed[PdfNames.Properties] = nextOptions;
        }

        /// <summary>
        /// Must be set before parsing, because the BDC branch compares property-list names against
        /// it.
        /// </summary>
        internal string BuildStore
        {
            get { return nodeToken; }
            set { nodeToken = value; }
        }

        internal PdfBlockStream ListBuilder
        {
            get { return nodeList; }
            // Replacing the stream also rebuilds containerList so that serialized operands and
            // inline-image dictionaries follow it.
            set
            {
                nodeList = value;
                containerList = new DirectoryDictionary(0, nodeList, new DomainResolver(), false);
            }
        }

        internal PdfCosDictionary RegisterDomain
        {
            get { return pathDisposed; }
            set { pathDisposed = value; }
        }

        /// <summary>
        /// Handles one parsed operator in two phases. The if-chain updates state, depth and
        /// resources, and then, if the depth is still above zero, the operator is written out.
        /// Because the depth test comes after the chain, the BDC that opens the group is written by
        /// the generic tail. The EMC that closes it has already dropped the depth to zero, so the
        /// EMC branch writes it itself.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // The branches modify this object in place, so changes land in the state on top of the
            // stack.
            PdfGraphicsState currentGraphicsState = graphicsState.Peek();

            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q pushes a copy, so the matching Q restores the earlier values simply by
                // popping.
                graphicsState.Push(new PdfGraphicsState(currentGraphicsState));
            }
            else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                graphicsState.Pop();
            }
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                HandleConcatenateMatrix(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineWidth)
            {
                HandleSetLineWidth(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineCap)
            {
                HandleSetLineCap(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineJoin)
            {
                HandleSetLineJoin(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                // Form and image XObjects are collected only when drawn inside the group.
                if (addressSet > 0)
                {
                    PdfCosName objName = objectOperands[0] as PdfCosName;
                    PdfCosStream obj = FindXObjectInResources(context as PdfCosDictionary, objName);
                    if (obj != null)
                    {
                        colorSet[objName] = obj;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginText)
            {
                addressDisposed = true;
                // A new text object starts its text matrix at identity; the CTM is written
                // apart, by cm, at layer entry.
                HandleBeginText(currentGraphicsState);
            }
            else if (op == PdfContentStreamOperatorType.EndText)
            {
                addressDisposed = false;
            }
            else if (op == PdfContentStreamOperatorType.SetTextRendering)
            {
                HandleSetTextRendering(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextMatrix)
            {
                HandleSetTextMatrix(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
            {
                HandleMoveStartNextTextLine(currentGraphicsState);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPosition)
            {
                HandleMoveTextPosition(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
            {
                HandleMoveTextPositionSetLeading(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
            {
                // Fonts are collected even outside the group, because a Tf set before the group is
                // replayed in the prelude and needs its resource.
                PdfCosName objName = objectOperands[0] as PdfCosName;
                PdfCosDictionary fontDict = FindFontInResources(context as PdfCosDictionary, objName);
                if (fontDict != null)
                {
                    rootFilter[objName] = fontDict;
                }
                // doubleOperands[0] holds the count of numeric operands, so the size sits at index
                // 1; for "/F1 12 Tf" the array is [1, 12]. The font ID and size are kept in the
                // state so that Tf can be re-emitted later.
                currentGraphicsState.FontSize = doubleOperands[1];
                currentGraphicsState.FontDictionaryID = objName.Value;
            }
            else if (op == PdfContentStreamOperatorType.SetGraphicsState)
            {
                // ExtGState dictionaries are collected wherever they are used.
                PdfCosName objName = objectOperands[0] as PdfCosName;
                PdfCosDictionary graphicsStateDict = FindExtGStateInResources(context as PdfCosDictionary, objName);
                if (graphicsStateDict != null)
                {
                    lineToken[objName] = graphicsStateDict;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                HandleSetStrokeColorSpace(currentGraphicsState, context as PdfCosDictionary, objectOperands[0] as PdfCosName);
                PdfCosName colorSpaceName = objectOperands[0] as PdfCosName;
                // The name string is kept for DisposePage, where "/Pattern" selects the pattern
                // colour path.
                currentGraphicsState.StrokeColorSpaceID = colorSpaceName.Value;
                // Device colour spaces are referenced directly and need no resource entry, so only
                // named spaces are looked up.
                if (colorSpaceName.Value != "/DeviceRGB" &&
                    colorSpaceName.Value != "/DeviceCMYK" &&
                    colorSpaceName.Value != "/DeviceGray")
                {
                    PdfCosObject colorSpaceDict = FindColorSpaceInResources(context as PdfCosDictionary, colorSpaceName);
                    if (colorSpaceDict != null)
                    {
                        sessionInstance[colorSpaceName] = colorSpaceDict;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                HandleSetFillColorSpace(currentGraphicsState, context as PdfCosDictionary, objectOperands[0] as PdfCosName);
                PdfCosName colorSpaceName = objectOperands[0] as PdfCosName;
                currentGraphicsState.FillColorSpaceID = colorSpaceName.Value;
                if (colorSpaceName.Value != "/DeviceRGB" &&
                    colorSpaceName.Value != "/DeviceCMYK" &&
                    colorSpaceName.Value != "/DeviceGray")
                {
                    PdfCosObject colorSpaceDict = FindColorSpaceInResources(context as PdfCosDictionary, colorSpaceName);
                    if (colorSpaceDict != null)
                    {
                        sessionInstance[colorSpaceName] = colorSpaceDict;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetShading)
            {
                // Shadings painted by sh are collected only inside the group.
                if (addressSet > 0)
                {
                    PdfCosName objName = objectOperands[0] as PdfCosName;
                    PdfCosDictionary obj = FindShadingInResources(context as PdfCosDictionary, objName);
                    if (obj != null)
                    {
                        nameID[objName] = obj;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // The inline image dictionary is taken from the parse buffer before any raw bytes
                // are read, because the image data follows it directly in the stream.
                PdfCosDictionary imageDict = handlerLength.CloneServer(workBuffer, 0, 0);

                if (addressSet > 0)
                {
                    // Writes BI, the dictionary and ID, but only inside the group; outside it the
                    // image bytes are consumed and discarded.
                    StoreCollection.ConnectPage(nodeList, "\nBI\n");
                    imageDict.DeployBookmark(containerList, 0);
                    StoreCollection.ConnectPage(nodeList, "\nID");
                }

                // The single byte after ID is the separator before the data. A CR followed by LF
                // is consumed as one separator.
                int c = handlerLength.ProcessView.ReadByte();

                if (addressSet > 0)
                {
                    nodeList.WriteByte((byte)c);
                }

                if (c == '\r')
                {
                    if (handlerLength.ProcessView.Peek() == '\n')
                    {
                        c = handlerLength.ProcessView.ReadByte();
                        if (addressSet > 0)
                        {
                            nodeList.WriteByte((byte)c);
                        }
                    }
                }

                // Zero means the data length is unknown, and the code then falls back to scanning
                // for EI.
                long imageDataLength = 0;

                int width = imageDict.InsertDrive(PdfNames.W, 0);
                int height = imageDict.InsertDrive(PdfNames.H, 0);
                int bits = imageDict.InsertDrive("/BPC", 0);
                // Only the /CS value is used to pick a byte layout; "/Mask" is one of the values
                // the 1-bit case accepts.
                string colorSpace = imageDict.SelectSolution("/CS", "/Mask");

                if (width > 0 && height > 0 && bits != 0)
                {
                    // Computed as long so that large dimensions do not overflow int before the
                    // multiplication.
                    long pixelCount = (long)width * height;

                    if (bits == 8 && colorSpace != null)
                    {
                        switch (colorSpace)
                        {
                            case "/RGB":
                                // For example, an 8-bit RGB image of 100 by 50 pixels gives 5000
                                // pixels times 3, which is 15000 bytes.
                                imageDataLength = MultiplyClamped(pixelCount, 3);
                                break;
                            case "/CMYK":
                                imageDataLength = MultiplyClamped(pixelCount, 4);
                                break;
                            case "/Gray":
                                imageDataLength = pixelCount;
                                break;
                        }
                    }

                    // For 1-bit images each row is padded to whole bytes; a width of 10 and a
                    // height of 4 give (10 + 7) / 8 = 2 bytes per row, 8 bytes in all.
                    if (bits == 1)
                    {
                        switch (colorSpace)
                        {
                            case "/Gray":
                            case "/Mask":
                                imageDataLength = (((long)width + 7) / 8) * height;
                                break;
                        }
                    }
                }

                if (imageDataLength > 0)
                {
                    // The buffer is capped at 65536 bytes and reused for each chunk. The loop
                    // stops early if the stream ends before the expected length.
                    byte[] imageData = new byte[(int)Math.Min(imageDataLength, 65536L)];
                    long remaining = imageDataLength;
                    while (remaining > 0)
                    {
                        int l = handlerLength.ProcessView.Read(imageData, 0, (int)Math.Min(remaining, (long)imageData.Length));
                        if (l <= 0)
                        {
                            break;
                        }
                        if (addressSet > 0)
                        {
                            nodeList.Write(imageData, 0, l);
                        }
                        remaining -= l;
                    }
                }
                else
                {
                    // With no known length, the first data byte is read here so that the EI scan
                    // below starts on the data.
                    c = handlerLength.ProcessView.ReadByte();
                    if (addressSet > 0)
                    {
                        nodeList.WriteByte((byte)c);
                    }
                }

                // k holds the byte read before the current one, so the code can check what
                // precedes a candidate E.
                int k = 0;
                while (c != -1)
                {
                    if (c == 'E')
                    {
                        c = handlerLength.ProcessView.ReadByte();
                        if (addressSet > 0)
                        {
                            nodeList.WriteByte((byte)c);
                        }

                        if (c == 'I')
                        {
                            if (RegistryInfo.CloseAspect(handlerLength.ProcessView.Peek()))
                            {
                                // '>' and '~' are the closing characters of hex and ASCII85
                                // encoded data, which may run straight into EI.
                                if (RegistryInfo.CloseAspect(k) ||
                                    k == '>' ||
                                    k == '~')
                                {
                                    if (addressSet > 0)
                                    {
                                        nodeList.WriteByte((byte)'\n');
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // Each byte is copied to the output as it is read, so inside the group the
                    // output reproduces the image bytes, including EI itself.
                    k = c;
                    c = handlerLength.ProcessView.ReadByte();

                    if (addressSet > 0)
                    {
                        nodeList.WriteByte((byte)c);
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColor)
            {
                HandleSetStrokeColor(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                HandleSetStrokeColor(currentGraphicsState, doubleOperands);

                // SCN/scn carry a pattern name only for pattern colours. The pattern is collected
                // and its name is kept for the prelude.
                if (objectOperands.Count > 0)
                {
                    PdfCosName objName = objectOperands[0] as PdfCosName;
                    PdfCosDictionary patternDict = FindPatternInResources(context as PdfCosDictionary, objName);
                    if (patternDict != null)
                    {
                        messageInstance[objName] = patternDict;
                    }
                    currentGraphicsState.StrokePatternColorID = objName.Value;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetFillColor)
            {
                HandleSetFillColor(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorN)
            {
                HandleSetFillColor(currentGraphicsState, doubleOperands);

                if (objectOperands.Count > 0)
                {
                    PdfCosName objName = objectOperands[0] as PdfCosName;
                    PdfCosDictionary patternDict = FindPatternInResources(context as PdfCosDictionary, objName);
                    if (patternDict != null)
                    {
                        messageInstance[objName] = patternDict;
                    }
                    currentGraphicsState.FillPatternColorID = objName.Value;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke)
            {
                HandleSetRgbStroke(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetRgbFill)
            {
                HandleSetRgbFill(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke)
            {
                HandleSetCmykStroke(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykFill)
            {
                HandleSetCmykFill(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke)
            {
                HandleSetGrayStroke(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayFill)
            {
                HandleSetGrayFill(currentGraphicsState, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                // Inside the group, every BDC raises the depth, so nested sections stay balanced
                // against their EMCs.
                bool isOCMark = addressSet > 0;

                PdfCosDictionary dictPropertyList = null;
                PdfCosName tag = objectOperands[0] as PdfCosName;
                PdfCosName properties = objectOperands[1] as PdfCosName;

                if (properties != null)
                {
                    dictPropertyList = FindPropertyInResources(context as PdfCosDictionary, properties);
                }

                // Only an /OC tag whose property list has a /Name equal to BuildStore starts
                // extraction.
                if (tag.Value == "/OC")
                {
                    if (dictPropertyList != null)
                    {
                        string propName = dictPropertyList.SelectSolution("/Name", "");
                        if (propName == this.nodeToken)
                        {
                            isOCMark = true;
                            // The prelude is written only on the outermost entry; a matching BDC
                            // nested inside the group just increments the depth.
                            if (addressSet == 0)
                            {
                                StoreCollection.ConnectPage(nodeList, "\n");
                                // The stack is emptied into a list and refilled so that it can be
                                // read bottom first. With three states (page state plus two q
                                // levels), the output is state0 q state1 q followed by the current
                                // state.
                                int graphicsStateCount = graphicsState.Count;
                                List<PdfGraphicsState> graphicsStateList = new List<PdfGraphicsState>();
                                while (graphicsState.Count > 0)
                                {
                                    graphicsStateList.Insert(0, graphicsState.Pop());
                                }
                                for (int i = 0; i < graphicsStateCount - 1; i++)
                                {
                                    DisposePage(nodeList, graphicsStateList[i]);
                                    StoreCollection.ConnectPage(nodeList, "q\n");
                                }
                                for (int i = 0; i < graphicsStateList.Count; i++)
                                {
                                    graphicsState.Push(graphicsStateList[i]);
                                }
                                DisposePage(nodeList, currentGraphicsState);
                                // If the group starts inside BT, a text object is reopened with
                                // the current font, render mode and text matrix, so the extracted
                                // text operators stay valid.
                                if (addressDisposed)
                                {
                                    StoreCollection.ConnectPage(nodeList, "BT\n");
                                    if (!string.IsNullOrEmpty(currentGraphicsState.FontDictionaryID))
                                    {
                                        StoreCollection.ConnectPage(nodeList, currentGraphicsState.FontDictionaryID + " ");
                                        StoreCollection.RebuildPath(nodeList, currentGraphicsState.FontSize);
                                        StoreCollection.ConnectPage(nodeList, "Tf\n");
                                    }
                                    StoreCollection.DisconnectBuilder(nodeList, (int)currentGraphicsState.TextRenderingMode);
                                    StoreCollection.ConnectPage(nodeList, "Tr\n");
                                    StoreCollection.RebuildPath(nodeList, currentGraphicsState.Tm.M11, currentGraphicsState.Tm.M12, currentGraphicsState.Tm.M21, currentGraphicsState.Tm.M22, currentGraphicsState.Tm.TX, currentGraphicsState.Tm.TY);
                                    StoreCollection.ConnectPage(nodeList, "Tm\n");
                                }
                            }
                        }
                    }
                }

                // Entering the group raises the depth from zero, so this BDC is written by the
                // generic tail below.
                if (isOCMark)
                {
                    addressSet++;
                }

                // The property list is collected only once the depth is above zero, so a
                // non-matching /OC outside the group is not recorded.
                if (addressSet > 0 && dictPropertyList != null)
                {
                    nextOptions[properties] = dictPropertyList;
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
            {
                // BMC is counted only inside the group, so that its EMC does not close the group
                // early.
                if (addressSet > 0)
                {
                    addressSet++;
                }
            }
            else if (op == PdfContentStreamOperatorType.EndMarkedContent)
            {
                // The outermost EMC closes a still-open text object, writes EMC, and then writes
                // one Q for each saved state below the current one, mirroring the q operators of
                // the prelude.
                if (addressSet == 1)
                {
                    if (addressDisposed)
                    {
                        StoreCollection.ConnectPage(nodeList, "ET\n");
                    }
                    StoreCollection.ConnectPage(nodeList, "\nEMC\n");
                    for (int i = 0; i < graphicsState.Count - 1; i++)
                    {
                        StoreCollection.ConnectPage(nodeList, "Q\n");
                    }
                }
                if (addressSet > 0)
                {
                    addressSet--;
                }
            }

            // BI is excluded here because its branch has already copied the whole inline image.
            if (addressSet > 0 && (op != PdfContentStreamOperatorType.BeginImage))
            {
                // SCN and scn put their colour components before the optional pattern name, as in
                // "0.5 /P1 scn", so numbers are written first.
                if (op == PdfContentStreamOperatorType.SetStrokeColorN ||
                    op == PdfContentStreamOperatorType.SetFillColorN)
                {
                    // Values start at index 1 and index 0 gives their count; for "0.2 0.4 0.6 rg"
                    // the array is [3, 0.2, 0.4, 0.6].
                    if (doubleOperands[0] > 0)
                    {
                        StoreCollection.RebuildPath(nodeList, doubleOperands, 1, (int)doubleOperands[0]);
                    }

                    for (int i = 0; i < objectOperands.Count; i++)
                    {
                        objectOperands[i].Save(containerList, 0);
                        nodeList.WriteByte(32);
                    }
                }
                else
                {
                    // Other operators are written names first, as in "/F1 12 Tf" or "/OC /MC0
                    // BDC", and each object operand is followed by a space.
                    for (int i = 0; i < objectOperands.Count; i++)
                    {
                        objectOperands[i].Save(containerList, 0);
                        nodeList.WriteByte(32);
                    }

                    if (doubleOperands[0] > 0)
                    {
                        StoreCollection.RebuildPath(nodeList, doubleOperands, 1, (int)doubleOperands[0]);
                    }
                }

                // The operator keyword ends the line, so each copied operator occupies its own
                // line.
                string opName = PdfContentStreamOperator.UncheckCommand(op);
                StoreCollection.ConnectPage(nodeList, opName + "\n");
            }
        }

        /// <summary>
        /// Returns the product, or long.MaxValue if the product would overflow. For example, 2^62
        /// times 3 gives long.MaxValue, and the chunked read then simply runs until the stream
        /// ends.
        /// </summary>
        private static long MultiplyClamped(long value, long factor)
        {
            if (value == 0 || factor <= long.MaxValue / value)
            {
                return value * factor;
            }
            return long.MaxValue;
        }

        /// <summary>
        /// Writes one graphics state as content operators: the CTM, line cap, line join, line
        /// width, miter limit, stroke and fill colour spaces and colours, the dash pattern, and
        /// then the text settings. The prelude calls it once per stacked state.
        /// </summary>
        private void DisposePage(Stream categoryInstance, PdfGraphicsState fontEnabled)
        {
            ProcessFactory.SortFunction(categoryInstance, fontEnabled.CTM.M11, fontEnabled.CTM.M12, fontEnabled.CTM.M21, fontEnabled.CTM.M22, fontEnabled.CTM.TX, fontEnabled.CTM.TY);
            ProcessFactory.QuoteDialog(categoryInstance, (int)fontEnabled.LineCap);
            ProcessFactory.RebuildDrive(categoryInstance, (int)fontEnabled.LineJoin);
            ProcessFactory.PrintProject(categoryInstance, fontEnabled.LineWidth);
            ProcessFactory.NavigateAspect(categoryInstance, fontEnabled.MiterLimit);
            ProcessFactory.DetachNetwork(categoryInstance, fontEnabled.StrokeColorSpaceID);
            // A pattern colour needs the pattern name as well as the components, so it takes a
            // separate writer. The same choice is made for fill below.
            if (fontEnabled.StrokeColorSpaceID == "/Pattern" ||
                (fontEnabled.StrokeColorSpace != null && fontEnabled.StrokeColorSpace.Type == PdfColorSpaceType.Pattern))
            {
                ProcessFactory.AllocatePlugin(categoryInstance, fontEnabled.StrokeColorSpace, fontEnabled.StrokePatternColorID, fontEnabled.StrokeColor, 0, fontEnabled.StrokeColor.Length);
            }
            else
            {
                ProcessFactory.ChangeBitmap(categoryInstance, fontEnabled.StrokeColorSpace, fontEnabled.StrokeColor, 0, fontEnabled.StrokeColor.Length);
            }
            ProcessFactory.QuotePciture(categoryInstance, fontEnabled.FillColorSpaceID);
            if (fontEnabled.FillColorSpaceID == "/Pattern" ||
                (fontEnabled.FillColorSpace != null && fontEnabled.FillColorSpace.Type == PdfColorSpaceType.Pattern))
            {
                ProcessFactory.AddBookmark(categoryInstance, fontEnabled.FillColorSpace, fontEnabled.FillPatternColorID, fontEnabled.FillColor, 0, fontEnabled.FillColor.Length);
            }
            else
            {
                ProcessFactory.NavigateAction(categoryInstance, fontEnabled.FillColorSpace, fontEnabled.FillColor, 0, fontEnabled.FillColor.Length);
            }
            ProcessFactory.HideDialog(categoryInstance, fontEnabled.DashPattern, fontEnabled.DashPhase);
            // Tm is only allowed inside a text object, so the font, render mode and text matrix
            // are written within their own BT and ET.
            StoreCollection.ConnectPage(categoryInstance, "BT\n");
            if (!string.IsNullOrEmpty(fontEnabled.FontDictionaryID))
            {
                StoreCollection.ConnectPage(categoryInstance, fontEnabled.FontDictionaryID + " ");
                StoreCollection.RebuildPath(categoryInstance, fontEnabled.FontSize);
                StoreCollection.ConnectPage(categoryInstance, "Tf\n");
            }
            StoreCollection.DisconnectBuilder(categoryInstance, (int)fontEnabled.TextRenderingMode);
            StoreCollection.ConnectPage(categoryInstance, "Tr\n");
            StoreCollection.RebuildPath(categoryInstance, fontEnabled.Tm.M11, fontEnabled.Tm.M12, fontEnabled.Tm.M21, fontEnabled.Tm.M22, fontEnabled.Tm.TX, fontEnabled.Tm.TY);
            StoreCollection.ConnectPage(categoryInstance, "Tm\n");
            StoreCollection.ConnectPage(categoryInstance, "ET\n");
        }
    }
}
