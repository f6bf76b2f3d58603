/*
 * Makes copies of page dictionaries and reshapes form-field dictionaries, then builds typed field
 * objects from them. StreamToken copies a page so that its own entries and its /Annots and
 * /Contents arrays can be replaced without touching the source page. DeviceHelper splits a
 * combined field and widget into a field with a widget kid, and it walks /Parent links to find
 * inherited /DA, fonts, field type and the dotted full name. It can also rebuild a parent chain
 * from a dotted name and walk a /Kids tree to create PdfField objects from /FT and /Ff. Its last
 * method swaps a font for a cached replacement, chosen by the code that QueueContext.FindDialog
 * returns for the font name.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Builds a shallow page copy in three steps that share one dictionary: the top level, then the
    /// annotations, then the content array.
    /// </summary>
    internal class StreamToken
    {
        internal static PdfCosDictionary FindDialog(PdfCosDictionary pageDictionary)
        {
            // The copy must come first, because the two later steps assign new arrays into the
            // dictionary they are given. Run on the original page, they would replace the source
            // page's /Annots and /Contents.
            pageDictionary = ConnectPage(pageDictionary);
            CloseAspect(pageDictionary);
            ProcessView(pageDictionary);
            return pageDictionary;
        }

        /// <summary>
        /// Copies only the top-level entries, so values such as nested dictionaries and arrays stay
        /// shared with the source. A PdfCosDictionaryContainer input gives a container copy, and
        /// any other input gives a plain PdfCosDictionary.
        /// </summary>
        internal static PdfCosDictionary ConnectPage(PdfCosDictionary dictionary)
        {
            PdfCosDictionary copy = dictionary as PdfCosDictionaryContainer != null ? new PdfCosDictionaryContainer() : new PdfCosDictionary();
            // Keys and values are read from PrintFile, and each one is written into the new
            // dictionary under the same key.
            foreach (var print in dictionary.PrintFile)
                copy[print.Key] = print.Value;

            return copy;
        }

        /// <summary>
        /// Runs only when /Annots is held as a PdfCosArray, and otherwise leaves the entry shared
        /// with the source. Each annotation dictionary gets its own shallow copy through
        /// ConnectPage.
        /// </summary>
        internal static void CloseAspect(PdfCosDictionary pageDictionary)
        {
            var ael = pageDictionary[PdfNames.Annots] as PdfCosArray;
            if (ael != null)
            {
                var ael2 = new PdfCosArray();
                for (int i = 0; i < ael.Length; i++)
                {
                    // Dictionary elements are copied, so later edits to an annotation do not reach
                    // the source page's annotation.
                    var ael2Dict = ael[i] as PdfCosDictionary;
                    if (ael2Dict != null)
                    {
                        ael2Dict = ConnectPage(ael2Dict);
                        ael2.Add(ael2Dict);
                    }
                    else
                    {
                        // An element that is a DriveStack is added as the same object. Elements of
                        // any other kind are left out of the new array.
                        var buf = ael[i] as DriveStack;
                        if (buf != null) ael2.Add(buf);
                    }
                }
                pageDictionary[PdfNames.Annots] = ael2;
            }
        }

        /// <summary>
        /// Swaps an array-valued /Contents for a new array holding the same elements in the same
        /// order. The elements themselves are not copied, and a /Contents value that is not a
        /// PdfCosArray stays as it was.
        /// </summary>
        internal static void ProcessView(PdfCosDictionary pageDictionary)
        {
            var cosContainerContents = pageDictionary[PdfNames.Contents] as PdfCosArray;
            if (cosContainerContents != null)
            {
                var data = new PdfCosArray();
                for (int i = 0; i < cosContainerContents.Length; i++)
                {
                    // Each element is added as the same object, so only the array itself is new.
                    data.Add(cosContainerContents[i]);
                }
                pageDictionary[PdfNames.Contents] = data;
            }
        }
    }


    /// <summary>
    /// Helpers for AcroForm field dictionaries. Most of them follow /Parent links, because a field
    /// may inherit entries from its ancestors.
    /// </summary>
    internal class DeviceHelper
    {
        /// <summary>
        /// /Ff bit values tested by NavigateStub: bit 17 is a push button, bit 16 is a radio
        /// button, and bit 18 is a combo box.
        /// </summary>
        private const int PushButtonFlag = 65536;
        private const int RadioFlag = 32768;
        private const int ComboFlag = 131072;

        /// <summary>
        /// Returns the widget dictionary for a field. It creates and attaches a new widget when the
        /// dictionary is not already a bare widget, and returns null when a bare widget is not a
        /// PdfCosDictionaryContainer.
        /// </summary>
        internal static PdfCosDictionary FindDialog(PdfCosDictionary fieldDictionary)
        {
            string subtype = fieldDictionary.SelectSolution("/Subtype", "");
            string fieldType = fieldDictionary.SelectSolution("/FT", "");
            PdfCosDictionaryContainer buf = null;
            // When /Kids is missing or is not an array, this reads as null, and the dictionary can
            // then count as a bare widget.
            PdfCosArray ael = fieldDictionary[PdfNames.Kids] as PdfCosArray;
            // Only a bare widget (no /Kids, /Subtype /Widget, no /FT) is kept as-is; anything else
            // is treated as a field and split, even a dictionary that already has /Kids, whose
            // kids stay beside the new widget.
            if (!(ael == null && subtype == "/Widget" && fieldType == ""))
            {
                // A /Kids array is installed only when the field has none.
                if (ael == null)
                {
                    ael = new PdfCosArray();
                    fieldDictionary[PdfNames.Kids] = ael;
                }

                // The new widget points back to the field through /Parent and is appended to the
                // field's /Kids, so the link runs both ways.
                buf = new PdfCosDictionaryContainer();
                buf[PdfNames.Type] = PdfNames.Annot;
                buf[PdfNames.Subtype] = PdfNames.Widget;
                buf[PdfNames.Parent] = fieldDictionary;

                ael.Add(buf);

                // Moves each widget-level key that is present from the field to the widget. If the
                // field carries /Type or /Subtype, those values replace the ones set just above.
                ConnectPage("/Type", fieldDictionary, buf);
                ConnectPage("/Subtype", fieldDictionary, buf);
                ConnectPage("/Rect", fieldDictionary, buf);
                ConnectPage("/AP", fieldDictionary, buf);
                ConnectPage("/AA", fieldDictionary, buf);
                ConnectPage("/AS", fieldDictionary, buf);
                ConnectPage("/F", fieldDictionary, buf);
                ConnectPage("/MK", fieldDictionary, buf);
                ConnectPage("/BS", fieldDictionary, buf);
                ConnectPage("/P", fieldDictionary, buf);
            }
            else
            {
                // A bare widget is returned as it is, so the result is null unless it is a
                // PdfCosDictionaryContainer.
                buf = fieldDictionary as PdfCosDictionaryContainer;
            }

            return buf;
        }


        /// <summary>
        /// Moves one entry: the value is set to null on the source and written to the target. A key
        /// whose value reads as null is left untouched on both sides.
        /// </summary>
        private static void ConnectPage(string key, PdfCosDictionary source, PdfCosDictionary target)
        {
            var cosObject = source[key];
            if (cosObject != null)
            {
                // The value is cleared on the source before it is written to the target, so the
                // entry does not end up in both dictionaries.
                source[key] = null;
                target[key] = cosObject;
            }
        }

        /// <summary>
        /// Finds the default appearance string. The field's own /DA is used first, and then the
        /// first non-empty /DA going up the /Parent chain. The result is an empty string if none is
        /// found.
        /// </summary>
        internal static string CloseAspect(PdfCosDictionary fieldDictionary)
        {
            PdfCosDictionary parentDict = fieldDictionary[PdfNames.Parent] as PdfCosDictionary;

            string defaultAppearance = fieldDictionary.SelectSolution("/DA", "");

            // The loop stops at the first non-empty value, so a nearer ancestor always wins over
            // one further up.
            while (defaultAppearance == "" && parentDict != null)
            {
                defaultAppearance = parentDict.SelectSolution("/DA", "");
                parentDict = parentDict[PdfNames.Parent] as PdfCosDictionary;
            }

            return defaultAppearance;
        }

        /// <summary>
        /// Finds the font dictionary for fontName. The first place checked is the field's normal
        /// appearance resources, /AP /N /Resources /Font. A missing level at any point just skips
        /// this step.
        /// </summary>
        internal static PdfCosDictionary ProcessView(PdfCosDictionary fieldDictionary, string fontName)
        {
            PdfCosDictionary defaultAppearanceFontDic = null;
            PdfCosDictionary apDic = fieldDictionary[PdfNames.AP] as PdfCosDictionary;
            if (apDic != null)
            {
                PdfCosDictionary nDic = apDic[PdfNames.N] as PdfCosDictionary;
                if (nDic != null)
                {
                    PdfCosDictionary resourcesDic = nDic[PdfNames.Resources] as PdfCosDictionary;
                    if (resourcesDic != null)
                    {
                        PdfCosDictionary fontDic = resourcesDic[PdfNames.Font] as PdfCosDictionary;
                        if (fontDic != null)
                        {
                            defaultAppearanceFontDic = fontDic[fontName] as PdfCosDictionary;
                        }
                    }
                }
            }

            // Candidate names, tried in order. For example, with "/Arial" the search for "/Arial"
            // covers the field and every ancestor first, and only then are "/Helv" and
            // "/Helvetica" tried.
            string[] matches = new string[] { fontName, "/Helv", "/Helvetica" };
            int i = 0;

            do
            {
                PdfCosDictionary currentDict = fieldDictionary;

                if (defaultAppearanceFontDic == null)
                {
                    // For one candidate name, checks /DR /Font on the field and then on each
                    // ancestor. It stops at the first dictionary that gives a match.
                    while (currentDict != null)
                    {
                        PdfCosDictionary resources = currentDict[PdfNames.DR] as PdfCosDictionary;
                        if (resources != null)
                        {
                            var fontDic = resources[PdfNames.Font] as PdfCosDictionary;

                            if (fontDic != null)
                                defaultAppearanceFontDic = fontDic.SelectResource(matches[i], null);
                        }
                        if (defaultAppearanceFontDic != null) break;
                        currentDict = currentDict[PdfNames.Parent] as PdfCosDictionary;
                    }
                }

                // Leaves the outer loop as soon as any lookup has found a font. This includes a
                // font found in /AP before the loop began.
                if (defaultAppearanceFontDic != null) break;

                i++;

            } while (i != matches.Length);

            // Fall back to a standard Type1 font when the named font is not found.
            if (defaultAppearanceFontDic == null && fontName != null && 
                (fontName == "/Arial" || fontName == "/ArialMT" || fontName == "/Helv" || fontName == "/Helvetica"))
            {
                // Builds a new WinAnsi Type1 font dictionary with BaseFont set to
                // PdfNames.Helvetica. This happens only for the four names listed above, and only
                // when the searches found nothing.
                defaultAppearanceFontDic = new PdfCosDictionaryContainer();
                defaultAppearanceFontDic[PdfNames.Type] = PdfNames.Font;
                defaultAppearanceFontDic[PdfNames.Subtype] = PdfNames.Type1;
                defaultAppearanceFontDic[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                defaultAppearanceFontDic[PdfNames.BaseFont] = PdfNames.Helvetica;
            }
            else if (defaultAppearanceFontDic == null && fontName != null && (fontName == "/Cour" || fontName == "/Courier"))
            {
                defaultAppearanceFontDic = new PdfCosDictionaryContainer();
                defaultAppearanceFontDic[PdfNames.Type] = PdfNames.Font;
                defaultAppearanceFontDic[PdfNames.Subtype] = PdfNames.Type1;
                defaultAppearanceFontDic[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                defaultAppearanceFontDic[PdfNames.BaseFont] = PdfNames.Courier;
            }

            return defaultAppearanceFontDic;
        }


        /// <summary>
        /// Builds one dictionary that merges a field with its named ancestors. It returns null for
        /// a null input, and also when no /FT is found on the field or on any ancestor it reads.
        /// </summary>
        internal static PdfCosDictionary RebuildPath(PdfCosDictionary fieldDictionary)
        {
            if (fieldDictionary == null)
                return null;

            // The merged dictionary is built from the field, and its /Parent is cleared because
            // the ancestors' entries are folded into it.
            var cosDictMerged = new PdfCosDictionaryContainer(fieldDictionary);
            cosDictMerged[PdfNames.Parent] = null;
            // Start of the full name. For a field /T "c" under parents "b" and then "a", it grows
            // to "b.c" and then "a.b.c".
            string fullQualifiedName = fieldDictionary.SelectSolution("/T", "");

            string fType = fieldDictionary.SelectSolution("/FT", "");

            PdfCosDictionary parent = fieldDictionary[PdfNames.Parent] as PdfCosDictionary;
            while (parent != null)
            {
                // The /FT is read before the name check, so a type can still come from an unnamed
                // ancestor even though the walk stops there.
                if (fType == "")
                    fType = parent.SelectSolution("/FT", "");
                string name = parent.SelectSolution("/T", "");
                // An ancestor without /T ends the walk. Its keys are not merged and its name is
                // not added.
                if (name == "")
                    break;

                if (fType == "")
                    fType = parent.SelectSolution("/FT", "");

                if (fullQualifiedName != "")
                    fullQualifiedName = name + "." + fullQualifiedName;
                else
                    fullQualifiedName = name;

                // Keys already in the merged dictionary keep their nearer value, and /Kids and
                // /Parent are never inherited.
                foreach (string key in parent.Keys)
                {
                    if (key == "/Kids" || key == "/Parent") continue;

                    // A key missing from the merged dictionary takes the result of ViewAssistant
                    // on the ancestor's value.
                    if (cosDictMerged[key] == null)
                    {
                        cosDictMerged[key] = parent[key].ViewAssistant();
                    }
                    else
                    {
                        // Additional actions are merged key by key instead of being skipped, so
                        // actions from every ancestor are collected and a nearer dictionary's
                        // action for the same key is kept.
                        if (key == "/AA" || parent[PdfNames.AA] != null)
                        {
                            PdfCosDictionary aa = cosDictMerged[PdfNames.AA] as PdfCosDictionary;

                            if (aa == null)
                                aa = new PdfCosDictionary();

                            PdfCosDictionary prAA = parent[PdfNames.AA] as PdfCosDictionary;

                            foreach (string child in prAA.Keys)
                            {
                                if (aa[child] == null)
                                    aa[child] = prAA[child].ViewAssistant();
                            }

                            if (aa.Count > 0)
                            {
                                cosDictMerged[PdfNames.AA] = aa;
                            }
                        }
                    }
                }

                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }

            // Only a typed field gets its /T replaced by the dotted full name.
            if (fType != "")
                cosDictMerged[PdfNames.T] = new PdfCosString(fullQualifiedName);
            else
                cosDictMerged = null;

            return cosDictMerged;
        }

        /// <summary>
        /// Walks a /Kids tree depth-first, in array order, and adds one PdfField to fields for each
        /// terminal field. Elements that are not dictionaries are skipped.
        /// </summary>
        internal static void DisconnectBuilder(PdfCosArray fieldsArray, PdfFieldCollection fields)
        {
            for (int i = 0; i < fieldsArray.Length; i++)
            {
                var cosDict = fieldsArray[i] as PdfCosDictionary;

                if (cosDict != null)
                {
                    PdfCosArray kids = cosDict[PdfNames.Kids] as PdfCosArray;
                    // A dictionary with a non-empty /Kids array is treated as a parent at first.
                    // The next check can still turn it into a terminal field.
                    bool isParent = kids != null && kids.Length > 0;

                    if (isParent)
                    {
                        // Only the first kid is checked. When it is a widget without /T, the kids
                        // are widgets, and the dictionary is a terminal field.
                        PdfCosDictionary kidsCosDict = kids[0] as PdfCosDictionary;

                        string Subtype = kidsCosDict.SelectSolution("/Subtype", "");
                        string T = kidsCosDict.SelectSolution("/T", "");
                        if (Subtype == "/Widget" && T.Length == 0)
                            isParent = false;
                    }

                    if (isParent)
                    {
                        DisconnectBuilder(kids, fields);
                    }
                    else
                    {
                        // Terminal fields are created with isNewField set to false.
                        PdfField field = CloneServer(cosDict, false);
                        fields.CloneServer(field);
                    }

                }
            }
        }

        /// <summary>
        /// Does the reverse of the dotted naming. Given /T "a.b.c", it sets the field's /T to "c",
        /// creates parents named "b" and "a" with one-element /Kids arrays, and returns the top
        /// parent "a". A name without dots returns the field itself.
        /// </summary>
        internal static PdfCosDictionary CopyBuilder(PdfCosDictionary fieldDictionary)
        {
            // An empty /T splits into one empty segment, so the loop does not run.
            var matches = fieldDictionary.SelectSolution("/T", "").Split('.');
            PdfCosDictionary currentDict = fieldDictionary;
            fieldDictionary[PdfNames.T] = new PdfCosString(matches[matches.Length - 1]);

            // The loop goes from the segment next to the leaf up to the root. Each new parent
            // becomes the current dictionary for the next step.
            for (int i = matches.Length - 2; i >= 0; i--)
            {
                PdfCosDictionaryContainer parent = new PdfCosDictionaryContainer();
                parent[PdfNames.T] = new PdfCosString(matches[i]);
                currentDict[PdfNames.Parent] = parent;

                PdfCosArray kids = new PdfCosArray();
                kids.Add(currentDict);
                parent[PdfNames.Kids] = kids;
                currentDict = parent;
            }

            return currentDict;
        }

        /// <summary>
        /// Creates the PdfField subclass that matches /FT and /Ff, and passes it the /T value as it
        /// stands in the dictionary.
        /// </summary>
        internal static PdfField CloneServer(PdfCosDictionary fieldDictionary, bool isNewField)
        {

            string fType = fieldDictionary.SelectSolution("/FT", "");
            // /Ff is read as 0 when absent. With no flags set, /Btn maps to a check box and /Ch
            // maps to a list box.
            int ff = fieldDictionary.InsertDrive("/Ff", 0);

            PdfFieldType type = NavigateStub(fType, ff);
            string fullQualifiedName = fieldDictionary.SelectSolution("/T", "");
            PdfField field = null;
            // An unknown type gets a plain PdfField that is given only the name, without the
            // dictionary.
            switch (type)
            {
                case PdfFieldType.TextBox:
                    field = new PdfTextBoxField(fullQualifiedName, fieldDictionary, isNewField);
                    break;

                case PdfFieldType.PushButton:
                    field = new PdfPushButtonField(fullQualifiedName, fieldDictionary, isNewField);
                    break;

                case PdfFieldType.CheckBox:
                    field = new PdfCheckBoxField(fullQualifiedName, fieldDictionary, isNewField);
                    break;

                case PdfFieldType.RadioButton:
                    field = new PdfRadioButtonField(fullQualifiedName, fieldDictionary, isNewField);
                    break;

                case PdfFieldType.ComboBox:
                    field = new PdfComboBoxField(fullQualifiedName, fieldDictionary, isNewField);
                    break;

                case PdfFieldType.ListBox:
                    field = new PdfListBoxField(fullQualifiedName, fieldDictionary, isNewField);
                    break;

                case PdfFieldType.Signature:
                    field = new PdfSignatureField(fullQualifiedName, fieldDictionary, isNewField);
                    break;

                case PdfFieldType.Unknown:
                    field = new PdfField(fullQualifiedName);
                    break;
            }

            return field;
        }

        /// <summary>
        /// Maps /FT and /Ff to a field type. Each test is independent, and at most one of them can
        /// match.
        /// </summary>
        private static PdfFieldType NavigateStub(string fieldType, int fieldFlags)
        {
            PdfFieldType type = PdfFieldType.Unknown;

            if (fieldType == "/Tx")
            {
                type = PdfFieldType.TextBox;
            }
            // The push button bit takes priority. For example, /Ff 98304 (65536 + 32768) gives a
            // push button and not a radio button, because the radio test needs the push bit clear.
            if (fieldType == "/Btn" && (fieldFlags & PushButtonFlag) == PushButtonFlag)
            {
                type = PdfFieldType.PushButton;
            }

            // A /Btn with neither the push bit nor the radio bit set is a check box.
            if (fieldType == "/Btn" && (fieldFlags & PushButtonFlag) != PushButtonFlag &&
                    (fieldFlags & RadioFlag) != RadioFlag)
            {
                type = PdfFieldType.CheckBox;
            }

            if (fieldType == "/Btn" && (fieldFlags & PushButtonFlag) != PushButtonFlag &&
                    (fieldFlags & RadioFlag) == RadioFlag)
            {
                type = PdfFieldType.RadioButton;
            }

            // For /Ch, the combo bit alone decides between combo box and list box.
            if (fieldType == "/Ch" && (fieldFlags & ComboFlag) == ComboFlag)
            {
                type = PdfFieldType.ComboBox;
            }

            if (fieldType == "/Ch" && (fieldFlags & ComboFlag) != ComboFlag)
            {
                type = PdfFieldType.ListBox;
            }

            if (fieldType == "/Sig")
            {
                type = PdfFieldType.Signature;
            }

            return type;

        }


        /// <summary>
        /// Chooses the font to use for fontName, and returns the input font when no case applies.
        /// fontCache holds the replacements under "Font:"-prefixed keys, so one object is reused
        /// across calls.
        /// </summary>
        internal static PdfFont DeployProject(PdfFont font, string fontName, System.Collections.Generic.Dictionary<string, object> fontCache)
        {
            PdfFont result = font;
            if (!string.IsNullOrEmpty(fontName))
            {
                // Only codes 1 to 4 change the result. Any other code leaves the input font.
                int fontIndex = QueueContext.FindDialog(fontName);
                switch (fontIndex)
                {
                    case 1:
                        // A standard font is swapped for a TrueType font loaded by family name.
                        // For example, a Courier face looks up "Font:Courier New". Any face other
                        // than the three listed maps to Arial.
                        PdfStandardFont standardFont = font as PdfStandardFont;
                        if (standardFont != null)
                        {
                            string tFontFamily = "Arial";
                            switch (standardFont.FontFace)
                            {
                                case PdfStandardFontFace.Helvetica:
                                    tFontFamily = "Arial";
                                    break;

                                case PdfStandardFontFace.Courier:
                                    tFontFamily = "Courier New";
                                    break;

                                case PdfStandardFontFace.TimesRoman:
                                    tFontFamily = "Times New Roman";
                                    break;
                            }

                            // On a cache hit, the font is returned with the size it was given when
                            // it was first stored.
                            if (fontCache.ContainsKey("Font:" + tFontFamily))
                            {
                                result = fontCache["Font:" + tFontFamily] as PdfTrueTypeFont;
                            }
                            else
                            {
                                // If no stream is found, the result stays the input font and
                                // nothing is cached.
                                var stream = Mivoza.Pdf.Graphics.Fonts.Otf.OtfParser.CopyStream(tFontFamily, 0);
                                if (stream != null)
                                {
                                    result = new PdfTrueTypeFont(stream, 0, 10, true, true, null);
                                    result.Size = font.Size;
                                    stream = null;
                                    fontCache["Font:" + tFontFamily] = result;
                                }
                            }
                        }
                        else
                        {
                            PdfTrueTypeFont trueTypeFont = font as PdfTrueTypeFont;
                            // A TrueType font is replaced only when SortFunction is true. The
                            // replacement is cached under the key built from its ChangeBookmark
                            // value.
                            if (trueTypeFont != null && trueTypeFont.SortFunction)
                            {
                                if (fontCache.ContainsKey("Font:" + trueTypeFont.ChangeBookmark))
                                {
                                    result = fontCache["Font:" + trueTypeFont.ChangeBookmark] as PdfTrueTypeFont;
                                }
                                else
                                {
                                    result = trueTypeFont.ToggleSelection();
                                    fontCache["Font:" + trueTypeFont.ChangeBookmark] = result;
                                }
                            }
                        }
                        break;
                    case 3: // SinoTypeSongLight
                        // The other cases share one pattern. A font whose AddBookmark is an
                        // ActionSerializer is kept; otherwise a cached DiskAttribute is used, or a
                        // new one is created with the input font's size and cached.
                        if (font.AddBookmark != null && font.AddBookmark is ActionSerializer)
                        {
                            result = font;
                        }
                        else if (fontCache.ContainsKey("Font:SinoTypeSongLight"))
                        {
                            result = fontCache["Font:SinoTypeSongLight"] as DiskAttribute;
                        }
                        else
                        {
                            // This font is created and cached on the first request only. Later
                            // calls reuse it whatever their font size.
                            result = new DiskAttribute(DatabaseStream.handlerLength, font.Size);
                            fontCache["Font:SinoTypeSongLight"] = result;
                        }
                        break;
                    case 4: // KozMinProVIRegular
                        if (font.AddBookmark != null && font.AddBookmark is ActionSerializer)
                        {
                            result = font;
                        }
                        else if (fontCache.ContainsKey("Font:KozMinProVIRegular"))
                        {
                            result = fontCache["Font:KozMinProVIRegular"] as DiskAttribute;
                        }
                        else
                        {
                            result = new DiskAttribute(DatabaseStream.outputDisposed, font.Size);
                            fontCache["Font:KozMinProVIRegular"] = result;
                        }
                        break;
                    case 2: // HanyangSystemsGothicMedium
                        if (font.AddBookmark != null && font.AddBookmark is ActionSerializer)
                        {
                            result = font;
                        }
                        else if (fontCache.ContainsKey("Font:HanyangSystemsGothicMedium"))
                        {
                            result = fontCache["Font:HanyangSystemsGothicMedium"] as DiskAttribute;
                        }
                        else
                        {
                            result = new DiskAttribute(DatabaseStream.parentQuery, font.Size);
                            fontCache["Font:HanyangSystemsGothicMedium"] = result;
                        }
                        break;
                }
            }

            return result;
        }
    }
}
