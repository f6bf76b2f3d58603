/*
 * Turns raw PDF form dictionaries into the library's field objects and reshapes them.
 * UnregisterResource walks a field array recursively and treats each leaf dictionary as a field.
 * QuoteActivity builds a typed field from each leaf, using DetachBitmap to read /FT and /Ff, and
 * hands it to the collection. LoadMenu splits widget keys off a merged field into a kid, and
 * ReplaceBookmark turns a dotted /T into a chain of parents. ViewLine, UnregisterStream and
 * AddStore climb /Parent links for inherited values, each with a MarkVisited list so a cyclic
 * chain ends. OpenTreeNode picks a substitute font for text, sharing instances through a cache the
 * caller owns.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Primitives;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Interactive;
using Mivoza.Pdf.Forms;

namespace Mivoza.Pdf.NetStandard
{
    internal class ControlConverter
    {
        /// <summary>
        /// Bit masks tested against the /Ff field flags. 0x10000 marks a push button, 0x8000 a
        /// radio group, and 0x20000 a combo box among /Ch fields; only DetachBitmap reads them.
        /// </summary>
        private const int PushButtonFlag = 0x10000;
        private const int RadioFlag = 0x8000;
        private const int ComboFlag = 0x20000;

        /// <summary>
        /// Codes compared with the value LineAttribute.LoadMenu returns for a text in OpenTreeNode;
        /// any other value leaves the font unchanged.
        /// </summary>
        private const int WesternCodepage = 1;
        private const int KoreanCodepage = 2;
        private const int ChineseCodepage = 3;
        private const int JapaneseCodepage = 4;

        public ControlConverter()
        {
        }

        /// <summary>
        /// Returns the widget dictionary for a field, creating one when the field and widget are
        /// merged. A dictionary with no /Kids, /Subtype /Widget and no /FT is already a pure widget
        /// and is returned as is. In every other case a new widget kid is appended under /Kids, and
        /// the widget-only keys are moved into it.
        /// </summary>
        internal static PdfCosDictionary LoadMenu(PdfCosDictionary dictionary)
        {

            String subtype = dictionary.SelectSolution("/Subtype", "");
            String fieldType = dictionary.SelectSolution("/FT", "");
            PdfCosDictionaryContainer widget = null;

            PdfCosArray kids = dictionary[PdfNames.Kids] as PdfCosArray;

            // The three tests together mark a dictionary that carries only widget data; a missing
            // /FT is read as the empty string default.
            if (kids == null && subtype == "/Widget" && fieldType == "")
            {
                //dictionary already is a widget dictionary, ready to associate the widget dictionary with the key
                //dictionary now represents the widget dictionary.
                widget = dictionary as PdfCosDictionaryContainer;

            }
            else
            {
                //create the kids array and add the widget dictionary
                if (kids == null)
                {
                    // A field with no kids gets a fresh array stored back on it, so the new widget
                    // becomes its first kid.
                    kids = new PdfCosArray();
                    dictionary[PdfNames.Kids] = kids;
                }

                //create a field dictionary that contains a widget dictionary and actual field information. This dictionary becomes a widget
                //dictionary with child widget dictionaries in kids array.
                widget = new PdfCosDictionaryContainer();

                // These defaults apply only when the field itself has no /Type or /Subtype,
                // because the ChangeTemplate calls below overwrite them with the field's own
                // values when present.
                widget[PdfNames.Type] = PdfNames.Annot;
                widget[PdfNames.Subtype] = PdfNames.Widget;
                // The back link lets inherited lookups such as ViewLine and UnregisterStream climb
                // from the new widget to the field.
                widget[PdfNames.Parent] = dictionary;

                kids.Add(widget);

                //move widget properties from field dictionary  to kid widget dictionary

                ChangeTemplate("/Type", dictionary, widget);
                // Each call moves one key and removes it from the field, so after this block the
                // field keeps only field data and the kid holds appearance, action, flag, border
                // and page entries.
                ChangeTemplate("/Subtype", dictionary, widget);
                ChangeTemplate("/Rect", dictionary, widget);
                ChangeTemplate("/AP", dictionary, widget);
                ChangeTemplate("/AA", dictionary, widget);
                ChangeTemplate("/AS", dictionary, widget);
                ChangeTemplate("/F", dictionary, widget);
                ChangeTemplate("/MK", dictionary, widget);
                ChangeTemplate("/BS", dictionary, widget);
                ChangeTemplate("/P", dictionary, widget);

            }

            return (widget);
        }

        /// <summary>
        /// Moves one entry from source to target. A missing key leaves both dictionaries untouched,
        /// and an existing target entry is overwritten only when the source has a value.
        /// </summary>
        private static void ChangeTemplate(String key, PdfCosDictionary source, PdfCosDictionary target)
        {
            PdfCosObject value = source[key];

            if (value != null)
            {
                //remove from field dictionary
                source[key] = null;

                //add to widget dictionary
                target[key] = value;
            }
        }

        /// <summary>
        /// Resolves the default appearance string (/DA). It takes the dictionary's own value first,
        /// then the first non-empty /DA found up the /Parent chain. It returns the empty string
        /// when none is found or when the chain loops back to a dictionary already seen.
        /// </summary>
        internal static String ViewLine(PdfCosDictionary dictionary)
        {
            //can be inherited from parents local dictionary.

            PdfCosDictionary parent = dictionary[PdfNames.Parent] as PdfCosDictionary;

            String appearance = dictionary.SelectSolution("/DA", "");

            List<PdfCosDictionary> visited = new List<PdfCosDictionary>();
            // The start dictionary is seeded into the visited list, so a parent link pointing back
            // to it stops the loop at once.
            MarkVisited(visited, dictionary);

            while (appearance == "" && parent != null && MarkVisited(visited, parent))
            {
                appearance = parent.SelectSolution("/DA", "");
                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }

            return (appearance);
        }

        /// <summary>
        /// Finds the font dictionary for a font resource name. It looks first in the normal
        /// appearance resources of /AP, then in the /DR resources of the dictionary and its
        /// ancestors. If both fail it builds a standard Type1 dictionary for Helvetica- or
        /// Courier-like names, and returns null for any other unresolved name.
        /// </summary>
        internal static PdfCosDictionary UnregisterStream(PdfCosDictionary dictionary, String fontName)
        {
            PdfCosDictionary font = null;

            PdfCosDictionary appearance = dictionary[PdfNames.AP] as PdfCosDictionary;

            if (appearance != null)
            {
                PdfCosDictionary normalAppearance = appearance[PdfNames.N] as PdfCosDictionary;

                if (normalAppearance != null)
                {
                    PdfCosDictionary resources = normalAppearance[PdfNames.Resources] as PdfCosDictionary;

                    if (resources != null)
                    {
                        PdfCosDictionary fonts = resources[PdfNames.Font] as PdfCosDictionary;

                        if (fonts != null)
                        {
                            // A font found here skips the whole inherited search, because the loop
                            // below only searches while font is null.
                            font = fonts[fontName] as PdfCosDictionary;
                        }
                    }
                }
            }

            // Fallback order for the inherited search: the requested name first, then the two
            // Helvetica resource names. For example, a missing "/F1" is retried as "/Helv" and
            // then "/Helvetica" in every /DR up the chain.
            String[] names = new String[] { fontName, "/Helv", "/Helvetica" };
            int index = 0;

            do
            {
                PdfCosDictionary current = dictionary;

                if (font == null)
                {
                    // A fresh visited list is made for each candidate name, since every name
                    // restarts the climb from the original dictionary.
                    List<PdfCosDictionary> visited = new List<PdfCosDictionary>();

                    while (current != null && MarkVisited(visited, current))
                    {
                        //look for resource dictionary at parent hierarchy
                        PdfCosDictionary defaultResources = current[PdfNames.DR] as PdfCosDictionary;

                        if (defaultResources != null)
                        {
                            PdfCosDictionary resourceFonts = defaultResources[PdfNames.Font] as PdfCosDictionary;
                            if (resourceFonts != null)
                            {
                                font = resourceFonts.SelectResource(names[index], null);
                            }
                        }

                        // The nearest ancestor whose /DR holds the name wins; farther ancestors
                        // are not consulted.
                        if (font != null)
                        {
                            break;
                        }

                        current = current[PdfNames.Parent] as PdfCosDictionary;
                    }
                }

                if (font != null)
                {
                    break;
                }

                index++;
            }
            while (index != names.Length);

            // Only names that map to a built-in base font are synthesized. "/F1" with no resource
            // anywhere still returns null even though Helvetica was tried.
            if (font == null)
            {
                if (fontName == "/Arial" || fontName == "/ArialMT" || fontName == "/Helv" || fontName == "/Helvetica")
                {
                    font = new PdfCosDictionaryContainer();

                    font[PdfNames.Type] = PdfNames.Font;
                    font[PdfNames.Subtype] = PdfNames.Type1;
                    font[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                    font[PdfNames.BaseFont] = PdfNames.Helvetica;
                }
                else if (fontName == "/Cour" || fontName == "/Courier")
                {
                    font = new PdfCosDictionaryContainer();

                    font[PdfNames.Type] = PdfNames.Font;
                    font[PdfNames.Subtype] = PdfNames.Type1;
                    font[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                    font[PdfNames.BaseFont] = PdfNames.Courier;
                }
            }

            return (font);
        }

        /// <summary>
        /// Builds a standalone field dictionary that merges a widget with its ancestors' inherited
        /// entries. It is seeded from the dictionary, detached from its /Parent and given the fully
        /// qualified name as /T. It returns null when the input is null or when no /FT is found on
        /// the dictionary or any named ancestor.
        /// </summary>
        internal static PdfCosDictionary AddStore(PdfCosDictionary dictionary)
        {
            if (dictionary == null)
                return (null);

            //create the new field dictionary (not a widget dictionary) to represent the entire hierarchical field
            PdfCosDictionaryContainer field = new PdfCosDictionaryContainer(dictionary);
            // The merged result stands alone, so its parent link is cleared; the input dictionary
            // keeps its own /Parent.
            field[PdfNames.Parent] = null;

            String fullName = dictionary.SelectSolution("/T", "");
            String fieldType = dictionary.SelectSolution("/FT", "");

            PdfCosDictionary parent = dictionary[PdfNames.Parent] as PdfCosDictionary;

            List<PdfCosDictionary> visited = new List<PdfCosDictionary>();
            MarkVisited(visited, dictionary);

            // Each pass prefixes one ancestor's partial name. For example, a widget with /T "name"
            // under parents "group" and then "form" ends with "form.group.name".
            while (parent != null && MarkVisited(visited, parent))
            {
                if (fieldType == "")
                {
                    // /FT comes from the nearest ancestor that defines it; once set it is never
                    // replaced by a farther ancestor.
                    fieldType = parent.SelectSolution("/FT", "");
                }

                String partialName = parent.SelectSolution("/T", "");

                // An ancestor without /T ends the climb, so its entries and its own parents take
                // no part in the name or the merge.
                if (partialName == "")
                {
                    //reached other widgets hierarchy
                    break;
                }

                if (fieldType == "")
                {
                    fieldType = parent.SelectSolution("/FT", "");
                }

                fullName = fullName != "" ? partialName + "." + fullName : partialName;

                // Keys already set on the field win over the ancestor's, which gives nearer
                // dictionaries priority. /Kids and /Parent are skipped so the result carries no
                // tree links.
                foreach (String key in parent.Keys)
                {
                    if (key != "/Kids" && key != "/Parent")
                    {
                        if (field[key] == null)
                        {
                            // The ancestor's value is stored through ViewAssistant rather than as
                            // the raw entry object.
                            field[key] = parent[key].ViewAssistant();
                        }
                        else if (key == "/AA" || parent[PdfNames.AA] != null)
                        {
                            //special case. copy additional actions dictionary entries to attribute dictionary

                            PdfCosDictionary actions = field[PdfNames.AA] as PdfCosDictionary;

                            // A field whose /AA is missing or not a dictionary gets a new one; it
                            // is stored back only if the merge left it non-empty.
                            if (actions == null)
                                actions = new PdfCosDictionary();

                            PdfCosDictionary parentActions = parent[PdfNames.AA] as PdfCosDictionary;

                            foreach (String actionKey in parentActions.Keys)
                            {
                                if (actions[actionKey] == null)
                                    actions[actionKey] = parentActions[actionKey].ViewAssistant();
                            }

                            if (actions.Count > 0)
                            {
                                field[PdfNames.AA] = actions;
                            }
                        }
                    }
                }

                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }


            // A hierarchy with no field type anywhere is not a field, so the caller gets null
            // instead of a half-built dictionary.
            if (fieldType != "")
            {
                field[PdfNames.T] = new PdfCosString(fullName);
            }
            else
            {
                field = null;
            }

            return (field);
        }

        /// <summary>
        /// Starts the recursive walk with an empty ancestor path, so each top-level call gets its
        /// own cycle check.
        /// </summary>
        internal static void UnregisterResource(PdfCosArray fields, PdfFieldCollection collection)
        {
            UnregisterResource(fields, collection, new List<PdfCosDictionary>());
        }

        /// <summary>
        /// Adds the dictionary to the list and returns true, or returns false if the same instance
        /// is already there. It compares by reference identity, so two distinct but equal
        /// dictionaries both count as new. The scan is linear in the list length.
        /// </summary>
        private static bool MarkVisited(List<PdfCosDictionary> visited, PdfCosDictionary dictionary)
        {
            foreach (PdfCosDictionary item in visited)
            {
                if (Object.ReferenceEquals(item, dictionary))
                    return (false);
            }

            visited.Add(dictionary);
            return (true);
        }

        /// <summary>
        /// Walks a field array depth first. Entries with kids are descended into, and every other
        /// dictionary is built into a field with QuoteActivity and passed to
        /// collection.QuoteActivity. Array entries that are not dictionaries are skipped.
        /// </summary>
        private static void UnregisterResource(PdfCosArray fields, PdfFieldCollection collection, List<PdfCosDictionary> ancestors)
        {
            int index = 0;

            while (index < fields.Length)
            {
                PdfCosDictionary fieldDictionary = fields[index] as PdfCosDictionary;

                if (fieldDictionary != null)
                {
                    //a dictionary with kids and no FT.

                    PdfCosArray kids = fieldDictionary[PdfNames.Kids] as PdfCosArray;

                    // A missing or empty /Kids array counts as a leaf.
                    bool hasKids = kids != null ? (kids.Length > 0) : false;

                    if (hasKids)
                    {
                        PdfCosDictionary firstKid = kids[0] as PdfCosDictionary;

                        //special case. dictionary is a widget dictionary impersonating a field dictionary.
                        //has a kid with subtype widget and no FT attribute. This hierarchy is treated as a widget dictionary.

                        String kidSubtype = firstKid.SelectSolution("/Subtype", "");
                        String kidName = firstKid.SelectSolution("/T", "");

                        // A first kid that is a widget with no /T means the kids are only widgets
                        // of this field. The entry is then treated as a leaf, so one field is
                        // produced rather than one per widget.
                        if (kidSubtype == "/Widget" && kidName.Length == 0)
                        {
                            hasKids = false;
                        }
                    }

                    if (hasKids)
                    {
                        // The ancestors list holds the current path from the root. A dictionary
                        // already on the path is not entered again, which stops cyclic /Kids.
                        // RemoveAt pops it after its subtree, so the same dictionary can still be
                        // reached through another branch.
                        if (MarkVisited(ancestors, fieldDictionary))
                        {
                            UnregisterResource(kids, collection, ancestors);
                            ancestors.RemoveAt(ancestors.Count - 1);
                        }
                    }
                    else
                    {
                        // Fields read here pass false as the flag to the field constructors.
                        PdfField field = QuoteActivity(fieldDictionary, false);

                        collection.QuoteActivity(field);
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Splits a dotted /T into a chain of new parent dictionaries and returns the root of that
        /// chain. For "a.b.c" the dictionary keeps /T "c", gets a new parent "b" whose /Kids is
        /// [dictionary], and "b" gets a parent "a"; "a" is returned. A name with no dots, or no /T,
        /// gets no parents and the dictionary itself is returned, with /T rewritten to the whole
        /// name.
        /// </summary>
        internal static PdfCosDictionary ReplaceBookmark(PdfCosDictionary dictionary)
        {
            String[] names = dictionary.SelectSolution("/T", "").Split('.');
            PdfCosDictionary current = dictionary;

            dictionary[PdfNames.T] = new PdfCosString(names[names.Length - 1]);


            // Builds from the leaf upward, so each new dictionary becomes the parent of the one
            // made in the step before.
            for (int index = names.Length - 2; index >= 0; index--)
            {
                PdfCosDictionaryContainer parent = new PdfCosDictionaryContainer();

                parent[PdfNames.T] = new PdfCosString(names[index]);

                current[PdfNames.Parent] = parent;

                PdfCosArray kids = new PdfCosArray();

                kids.Add(current);

                parent[PdfNames.Kids] = kids;

                current = parent;
            }

            return (current);
        }

        /// <summary>
        /// Builds the field subclass that matches the dictionary's /FT and /Ff, passing the /T
        /// name, the dictionary and the flag to its constructor. /Ff defaults to 0 when absent, and
        /// /FT is read only from this dictionary. An unrecognized or missing type yields a plain
        /// PdfField that holds only the name.
        /// </summary>
        internal static PdfField QuoteActivity(PdfCosDictionary dictionary, bool flag)
        {
            String fieldTypeName = dictionary.SelectSolution("/FT", "");
            int flags = dictionary.Allocate("/Ff", 0);
            PdfFieldType fieldType = DetachBitmap(fieldTypeName, flags);

            String name = dictionary.SelectSolution("/T", "");

            PdfField field = null;

            switch (fieldType)
            {
                case PdfFieldType.TextBox:

                    field = new PdfTextBoxField(name, dictionary, flag);
                    break;

                case PdfFieldType.PushButton:

                    field = new PdfPushButtonField(name, dictionary, flag);
                    break;

                case PdfFieldType.CheckBox:

                    field = new PdfCheckBoxField(name, dictionary, flag);
                    break;

                case PdfFieldType.RadioButton:

                    field = new PdfRadioButtonField(name, dictionary, flag);
                    break;

                case PdfFieldType.ComboBox:

                    field = new PdfComboBoxField(name, dictionary, flag);
                    break;
                case PdfFieldType.ListBox:

                    field = new PdfListBoxField(name, dictionary, flag);
                    break;

                case PdfFieldType.Signature:

                    field = new PdfSignatureField(name, dictionary, flag);
                    break;

                case PdfFieldType.Unknown:
                    {
                        //this is not a widget dictionary so widget dictionary is null.
                        field = new PdfField(name);
                        break;
                    }
            }

            return (field);
        }

        /// <summary>
        /// Maps /FT and the /Ff bits to a field type. Each test is independent, but the conditions
        /// exclude one another, so at most one assignment runs. /Btn with 0x18000 gives PushButton,
        /// since the push bit wins over the radio bit; /Btn with 0x8000 gives RadioButton; /Btn
        /// with 0 gives CheckBox. /Ch with 0x20000 gives ComboBox, and /Ch otherwise gives ListBox.
        /// </summary>
        private static PdfFieldType DetachBitmap(String fieldTypeName, int flags)
        {
            PdfFieldType fieldType = PdfFieldType.Unknown;

            if (fieldTypeName == "/Tx")
            {
                fieldType = PdfFieldType.TextBox;
            }
            if (fieldTypeName == "/Btn")
            {
                if ((flags & PushButtonFlag) == PushButtonFlag)
                {
                    fieldType = PdfFieldType.PushButton;
                }
            }
            if (fieldTypeName == "/Btn" && (flags & PushButtonFlag) != PushButtonFlag && (flags & RadioFlag) != RadioFlag)
            {
                fieldType = PdfFieldType.CheckBox;
            }
            if (fieldTypeName == "/Btn" && (flags & PushButtonFlag) != PushButtonFlag && (flags & RadioFlag) == RadioFlag)
            {
                fieldType = PdfFieldType.RadioButton;
            }
            if (fieldTypeName == "/Ch" && (flags & ComboFlag) == ComboFlag)
            {
                fieldType = PdfFieldType.ComboBox;
            }
            if (fieldTypeName == "/Ch" && (flags & ComboFlag) != ComboFlag)
            {
                fieldType = PdfFieldType.ListBox;
            }
            if (fieldTypeName == "/Sig")
            {
                fieldType = PdfFieldType.Signature;
            }

            return (fieldType);
        }


        /// <summary>
        /// Chooses the font to draw text with, based on the code LineAttribute.LoadMenu returns for
        /// the text. Null or empty text, or an unlisted code, returns the given font. The cache is
        /// keyed by "Font:" plus a face or fixed name and is filled here, so later calls with the
        /// same caller-supplied dictionary reuse the same instances.
        /// </summary>
        internal static PdfFont OpenTreeNode(PdfFont font, String text, Dictionary<String, Object> fontCache)
        {
            PdfFont result = font;

            if (!String.IsNullOrEmpty(text))
            {
                int codepage = LineAttribute.LoadMenu(text);

                switch (codepage)
                {
                    case KoreanCodepage:
                        {
                            // The given font is kept when its ResolveTextFile is a
                            // PartitionOptions. Otherwise the shared font for this code is used,
                            // created at the given font's size on the first miss.
                            if (font.ResolveTextFile == null || !(font.ResolveTextFile is PartitionOptions))
                            {
                                if (fontCache.ContainsKey("Font:HanyangSystemsGothicMedium"))
                                {
                                    result = fontCache["Font:HanyangSystemsGothicMedium"] as PdfNetStandardFont;
                                }
                                else
                                {
                                    result = new PdfNetStandardFont(FunctionInvoker.colorCount, font.Size);
                                    fontCache["Font:HanyangSystemsGothicMedium"] = result;
                                }
                            }
                            else
                            {
                                result = font;
                            }
                        }
                        break;
                    case WesternCodepage:
                        {
                            // A standard font is replaced by a TrueType face chosen from its
                            // FontFace; faces not listed keep the default name.
                            PdfStandardFont standardFont = font as PdfStandardFont;

                            if (standardFont != null)
                            {

                                String faceName = "Arial";

                                switch (standardFont.FontFace)
                                {
                                    case PdfStandardFontFace.Courier://Courier
                                        {
                                            faceName = "Courier New";
                                        }
                                        break;

                                    case PdfStandardFontFace.Helvetica://Helvetica (arial)
                                        {
                                            faceName = "Arial";
                                        }
                                        break;

                                    case PdfStandardFontFace.TimesRoman://TimesRoman (times new roman)
                                        {
                                            faceName = "Times New Roman";
                                        }
                                        break;
                                }

                                if (fontCache.ContainsKey("Font:" + faceName))
                                {
                                    result = fontCache["Font:" + faceName] as PdfTrueTypeFont;
                                    // A cache hit leaves the switch at once, so no font stream is
                                    // loaded.
                                    break;
                                }

                                Stream fontStream = DiskTable.InsertTemplate(faceName, 0);

                                // When no stream is found for the face, result stays the given
                                // font and nothing is cached.
                                if (fontStream != null)
                                {
                                    result = new PdfTrueTypeFont(fontStream, 0, 10, true, true, null);
                                    result.Size = font.Size;

                                    fontStream = null;
                                    fontCache["Font:" + faceName] = result;
                                }

                                break;
                            }

                            PdfTrueTypeFont trueTypeFont = font as PdfTrueTypeFont;

                            if (trueTypeFont != null)
                            {
                                // Only TrueType fonts with SortNetwork set are swapped, for the
                                // ToggleSelection result cached under their RegisterClient key.
                                // Other TrueType fonts and other font classes keep the given font.
                                if (trueTypeFont.SortNetwork == true)
                                {
                                    String key = "Font:" + trueTypeFont.RegisterClient;

                                    if (fontCache.ContainsKey(key))
                                    {
                                        result = fontCache[key] as PdfTrueTypeFont;
                                    }
                                    else
                                    {
                                        result = trueTypeFont.ToggleSelection();
                                        fontCache[key] = result;
                                    }
                                }
                                break;
                            }
                        }
                        break;
                    case ChineseCodepage:
                        {
                            // Same rule as the Korean case, with its own fixed cache key and font
                            // source.
                            if (font.ResolveTextFile == null || !(font.ResolveTextFile is PartitionOptions))
                            {
                                if (fontCache.ContainsKey("Font:SinoTypeSongLight"))
                                {
                                    result = fontCache["Font:SinoTypeSongLight"] as PdfNetStandardFont;
                                }
                                else
                                {
                                    result = new PdfNetStandardFont(FunctionInvoker.valuesInstance, font.Size);
                                    fontCache["Font:SinoTypeSongLight"] = result;
                                }
                            }
                            else
                            {
                                result = font;
                            }
                        }
                        break;
                    case JapaneseCodepage:
                        {

                            // Same rule again for the Japanese code, under a third fixed cache
                            // key.
                            if (font.ResolveTextFile == null || !(font.ResolveTextFile is PartitionOptions))
                            {
                                if (fontCache.ContainsKey("Font:KozMinProVIRegular"))
                                {
                                    result = fontCache["Font:KozMinProVIRegular"] as PdfNetStandardFont;
                                }
                                else
                                {
                                    result = new PdfNetStandardFont(FunctionInvoker.timerLength, font.Size);
                                    fontCache["Font:KozMinProVIRegular"] = result;
                                }
                            }
                            else
                            {
                                result = font;
                            }
                        }
                        break;
                }
            }
            return (result);
        }

    }
}
