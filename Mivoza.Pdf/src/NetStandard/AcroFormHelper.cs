using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics.Fonts.Otf;
namespace Mivoza.Pdf.NetStandard
{
    class AcroFormHelper
    {
        public AcroFormHelper()
        {
        }

        /// <summary>
        /// Splits a merged field/widget dictionary into a field with a single widget kid.
        /// Annotation keys are moved, not copied, so each key lives on exactly one of the two
        /// dictionaries.
        /// </summary>
        internal static PdfCosDictionary SplitFieldAndWidget(PdfCosDictionary widgetDict)
        {
            string subType = widgetDict.SelectSolution("/Subtype", "");
            string fieldType = widgetDict.SelectSolution("/FT", "");
            PdfCosDictionaryContainer widgetContainer = null;

            PdfCosArray kidsArray = widgetDict[PdfNames.Kids] as PdfCosArray;
            // A pure widget (no /Kids, no /FT) is already a widget node and is returned as is.
            // This only succeeds if it is a PdfCosDictionaryContainer; otherwise the result is
            // null.
            if (kidsArray == null && subType == "/Widget" && fieldType == "")
            {
                widgetContainer = widgetDict as PdfCosDictionaryContainer;
            }
            else
            {
                // A /Kids array is created only when missing; existing kids stay beside the new widget.
                if (kidsArray == null)
                {
                    kidsArray = new PdfCosArray();
                    widgetDict[PdfNames.Kids] = kidsArray;
                }

                widgetContainer = new PdfCosDictionaryContainer();
                widgetContainer[PdfNames.Type] = PdfNames.Annot;
                widgetContainer[PdfNames.Subtype] = PdfNames.Widget;
                widgetContainer[PdfNames.Parent] = widgetDict;

                kidsArray.Add(widgetContainer);

                MoveEntry("/Type", widgetDict, widgetContainer);
                MoveEntry("/Subtype", widgetDict, widgetContainer);
                MoveEntry("/Rect", widgetDict, widgetContainer);
                MoveEntry("/AP", widgetDict, widgetContainer);
                MoveEntry("/AA", widgetDict, widgetContainer);
                MoveEntry("/AS", widgetDict, widgetContainer);
                MoveEntry("/F", widgetDict, widgetContainer);
                MoveEntry("/MK", widgetDict, widgetContainer);
                MoveEntry("/BS", widgetDict, widgetContainer);
                MoveEntry("/P", widgetDict, widgetContainer);
            }

            return widgetContainer;
        }

        /// <summary>
        /// Moves a key from parent to destination. Absent keys are left untouched on both sides.
        /// </summary>
        static private void MoveEntry(string keyName, PdfCosDictionary parent, PdfCosDictionary destination)
        {
            PdfCosObject fieldValue = parent[keyName];
            if (fieldValue != null)
            {
                parent[keyName] = null;
                destination[keyName] = fieldValue;
            }
        }

        /// <summary>
        /// Walks /Parent links until a non-empty /DA is found, since the default appearance string
        /// is inheritable. Returns an empty string when no ancestor has one.
        /// </summary>
        internal static string GetDefaultAppearance(PdfCosDictionary dictionary)
        {
            PdfCosDictionary parent = dictionary[PdfNames.Parent] as PdfCosDictionary;
            string fontLines = dictionary.SelectSolution("/DA", "");
            while (fontLines == "" && parent != null)
            {
                fontLines = parent.SelectSolution("/DA", "");
                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }
            return fontLines;
        }

        /// <summary>
        /// Resolves a font resource by name. The widget's /AP /N /Resources is tried first, then
        /// /DR up the parent chain, trying the requested name, then /Helv, then /Helvetica.
        /// </summary>
        internal static PdfCosDictionary FindFontResource(PdfCosDictionary pdfDic, string domainNames)
        {
            //find in a appearance state N Resources
            PdfCosDictionary innerSource = null;
            PdfCosDictionary application = pdfDic[PdfNames.AP] as PdfCosDictionary;
            if (application != null)
            {
                PdfCosDictionary normal = application[PdfNames.N] as PdfCosDictionary;
                if (normal != null)
                {
                    PdfCosDictionary medium = normal[PdfNames.Resources] as PdfCosDictionary;
                    if (medium != null)
                    {
                        PdfCosDictionary requestData = medium[PdfNames.Font] as PdfCosDictionary;
                        if (requestData != null)
                        {
                            innerSource = requestData[domainNames] as PdfCosDictionary;
                        }
                    }
                }
            }
            //search in inheritance-chain DR Resources or find any
            //some broken Pdf files doesn't have Resources in field widget so fix it
            string[] listButton = new string[] { domainNames, "/Helv", "/Helvetica" };
            int value = 0;
            bool modification = false;
            do
            {
                PdfCosDictionary fieldNode = pdfDic;
                if (innerSource == null)
                {
                    while (fieldNode != null)
                    {
                        PdfCosDictionary DR = fieldNode[PdfNames.DR] as PdfCosDictionary;
                        if (DR != null)
                        {
                            PdfCosDictionary font = DR[PdfNames.Font] as PdfCosDictionary;
                            if (font != null)
                            {
                                innerSource = font.SelectResource(listButton[value], null);
                            }
                        }
                        if (innerSource != null)
                        {
                            break;
                        }
                        // A dictionary whose /Parent points to itself would loop forever, so the
                        // walk stops there.
                        if (fieldNode[PdfNames.Parent] == fieldNode)
                            break;
                        fieldNode = fieldNode[PdfNames.Parent] as PdfCosDictionary;
                        // Set when the walk has moved past the starting dictionary, even if the
                        // font is later found on the start node in a retry pass. This makes the
                        // found font get copied into the node's own /DR.
                        modification = true;
                    }
                }
                if (innerSource != null)
                    break;
                value++;
            }
            while (value != listButton.Length);
            //if can't find anything use 14 standard font
            if (innerSource == null)
            {
                // Only Helvetica- and Courier-like names get a synthesized standard Type1 font.
                // Any other unresolved name returns null.
                if (domainNames == "/Arial" || domainNames == "/ArialMT" || domainNames == "/Helv"|| domainNames == "/Helvetica")
                {
                    innerSource = new PdfCosDictionaryContainer();
                    innerSource[PdfNames.Type] = PdfNames.Font;
                    innerSource[PdfNames.Subtype] = PdfNames.Type1;
                    innerSource[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                    innerSource[PdfNames.BaseFont] = PdfNames.Helvetica;
                }
                else if (domainNames == "/Cour" || domainNames == "/Courier")
                {
                    innerSource = new PdfCosDictionaryContainer();
                    innerSource[PdfNames.Type] = PdfNames.Font;
                    innerSource[PdfNames.Subtype] = PdfNames.Type1;
                    innerSource[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
                    innerSource[PdfNames.BaseFont] = PdfNames.Courier;
                }
            }
            else
            {
                if (modification == true)
                {
                    // A font found on an ancestor (or under a fallback name) is cached in this
                    // dictionary's /DR /Font under the requested name, so later lookups resolve
                    // locally.
                    PdfCosDictionary DR = pdfDic[PdfNames.DR] as PdfCosDictionary;
                    if (DR == null)
                    {
                        DR = new PdfCosDictionary();
                        pdfDic[PdfNames.DR] = DR;
                    }
                    PdfCosDictionary font = DR[PdfNames.Font] as PdfCosDictionary;
                    if (font == null)
                    {
                        font = new PdfCosDictionary();
                        DR[PdfNames.Font] = font;
                    }
                    font[domainNames] = innerSource;
                }
            }

            return innerSource;
        }

        /// <summary>
        /// Builds a detached copy of a terminal field that merges inherited keys from ancestors and
        /// carries its fully qualified name in /T. Returns null when no /FT is found anywhere in
        /// the chain.
        /// </summary>
        internal static PdfCosDictionary CreateMergedField(PdfCosDictionary dictionary)
        {
            //widget node inherited keys will be returned in collection
            //Annotation inherited keys will be ignored, but can replace inherited keys /AA /AP /AS /DA /V
            if (dictionary == null)
                return null;
            PdfCosDictionaryContainer viewer = new PdfCosDictionaryContainer(dictionary);
            viewer[PdfNames.Parent] = null;//break reference
            string pageName = dictionary.SelectSolution("/T", "");
            string titleKind = dictionary.SelectSolution("/FT", "");
            PdfCosDictionary currentParent = dictionary[PdfNames.Parent] as PdfCosDictionary;
            while (currentParent != null)
            {
                if (titleKind == "")
                {
                    titleKind = currentParent.SelectSolution("/FT", "");
                }
                string bidName = currentParent.SelectSolution("/T", "");
                // An ancestor without /T ends the walk, so keys above an unnamed node are not
                // inherited.
                if (bidName == "")
                    break;
                if (titleKind == "")
                {
                    titleKind = currentParent.SelectSolution("/FT", "");
                }
                // Qualified names are built leaf-last, e.g. parents "form", "addr" and leaf "city"
                // give "form.addr.city".
                pageName = pageName != "" ? bidName + "." + pageName : bidName;
               
                var keys = currentParent.Keys;
                foreach (string key in keys)
                {
                    if (key == "/Kids")
                        continue;
                    if (key == "/Parent")
                        continue;
                    // Keys already present on the nearer node win; ancestors only fill in keys
                    // that are absent.
                    if (viewer[key] == null)
                    {
                        //copy references
                        viewer[key] = currentParent[key].ViewAssistant();
                    }
                    else if (key == "/AA" || currentParent[PdfNames.AA] != null)
                    {
                        PdfCosDictionary sourceQuote = viewer[PdfNames.AA] as PdfCosDictionary;
                        if (sourceQuote == null)
                        {
                            sourceQuote = new PdfCosDictionary();
                        }
                        PdfCosDictionary additional = currentParent[PdfNames.AA] as PdfCosDictionary;
                        var additionalKeys = additional.Keys;
                        foreach (string dKey in additionalKeys)
                        {
                            if (sourceQuote[dKey] == null)
                                sourceQuote[dKey] = additional[dKey].ViewAssistant();
                        }
                        if (sourceQuote.Count > 0)
                        {
                            viewer[PdfNames.AA] = sourceQuote;
                        }
                    }
                }
                currentParent = currentParent[PdfNames.Parent] as PdfCosDictionary;
            }
            if (titleKind != "")
            {
                viewer[PdfNames.T] = new PdfCosString(pageName);
            }
            else
            {
                viewer = null;
            }
            return viewer;
        }

        /// <summary>
        /// Flattens a /Kids tree into the collection. A node is treated as a terminal field when it
        /// has no kids, or when its first kid is an unnamed widget.
        /// </summary>
        internal static void AddFields(PdfCosArray kidArray, PdfFieldCollection receiverCollection)
        {
            //copy field set - save field only if it has source or widget node 
            for (int value = 0; value < kidArray.Length; value++)
            {
                PdfCosDictionary iDict = kidArray[value] as PdfCosDictionary;
                if (iDict == null)
                    continue;
                PdfCosArray arr = iDict[PdfNames.Kids] as PdfCosArray;
                bool kidCheck = arr != null && arr.Length != 0;
                if (kidCheck)
                {
                    //check if kid is target widget or field
                    PdfCosDictionary kidDict = arr[0] as PdfCosDictionary;
                    if (kidDict != null)
                    {
                        string subtype = kidDict.SelectSolution("/Subtype", "");
                        string kidName = kidDict.SelectSolution("/T", "");
                        if (subtype == "/Widget" && kidName.Length == 0)
                        {
                            kidCheck = false;
                        }
                    }
                    else
                    {
                        kidCheck = false;
                    }
                }
                if (kidCheck)
                {
                    //recursive call
                    AddFields(arr, receiverCollection);
                }
                else
                {
                    PdfField addition = CreateField(iDict, false);
                    receiverCollection.CopyAction(addition);
                }
            }

        }

        /// <summary>
        /// Expands a dotted /T such as "a.b.c" into nested dictionaries a -&gt; b -&gt; c. The leaf
        /// keeps "c", and the topmost new node is returned. A name without dots returns the input
        /// unchanged.
        /// </summary>
        internal static PdfCosDictionary ExpandDottedName(PdfCosDictionary pdfDic)
        {
            string[] modules = pdfDic.SelectSolution("/T", "").Split('.');
            //rebuild hierarchy - create a parent-child hierarchy and  set child fields in its parents /Kid arrays
            PdfCosDictionary inheritedStream = pdfDic;
            pdfDic[PdfNames.T] = new PdfCosString(modules[modules.Length - 1]);
            for (int value = modules.Length - 2; value >= 0; value--)
            {
                PdfCosDictionaryContainer cnt = new PdfCosDictionaryContainer();
                cnt[PdfNames.T] = new PdfCosString(modules[value]);
                inheritedStream[PdfNames.Parent] = cnt;
                PdfCosArray karr = new PdfCosArray();
                karr.Add(inheritedStream);
                cnt[PdfNames.Kids] = karr;
                inheritedStream = cnt;
            }
            return inheritedStream;
        }

        /// <summary>
        /// Creates the typed field wrapper. An undetermined type falls back to the parent's /T, /FT
        /// and /Ff, and a missing name is replaced by a random GUID string so names stay unique.
        /// </summary>
        internal static PdfField CreateField(PdfCosDictionary pdfDic, bool loaded)
        {
            string value = pdfDic.SelectSolution("/T", "");
            string name = pdfDic.SelectSolution("/FT", "");
            int count = pdfDic.InsertDrive("/Ff", 0);
            PdfFieldType offset = GetFieldType(name, count);
            if (offset == PdfFieldType.Unknown)
            {
                //if cannot determine field type use parent values
                if (pdfDic[PdfNames.Parent] != null)
                {
                    PdfCosDictionary parentDict = pdfDic[PdfNames.Parent] as PdfCosDictionary;
                    if (parentDict != null)
                    {
                        value = parentDict.SelectSolution("/T", "");
                        name = parentDict.SelectSolution("/FT", "");
                        count = parentDict.InsertDrive("/Ff", 0);
                        offset = GetFieldType(name, count);
                    }
                }
            }
            if (value == "")
            {
                //generate a field name
                Guid conveyor = Guid.NewGuid();
                value = conveyor.ToString();
            }
            PdfField iField = null;
            switch (offset)
            {
                case PdfFieldType.TextBox:
                    iField = new PdfTextBoxField(value, pdfDic, loaded);
                    break;
                case PdfFieldType.PushButton:
                    iField = new PdfPushButtonField(value, pdfDic, loaded);
                    break;
                case PdfFieldType.CheckBox:
                    iField = new PdfCheckBoxField(value, pdfDic, loaded);
                    break;
                case PdfFieldType.RadioButton:
                    iField = new PdfRadioButtonField(value, pdfDic, loaded);
                    break;
                case PdfFieldType.ComboBox:
                    iField = new PdfComboBoxField(value, pdfDic, loaded);
                    break;
                case PdfFieldType.ListBox:
                    iField = new PdfListBoxField(value, pdfDic, loaded);
                    break;
                case PdfFieldType.Signature:
                    iField = new PdfSignatureField(value, pdfDic, loaded);
                    break;
                case PdfFieldType.Unknown:
                    iField = new PdfField(value);
                    break;
            }
            return iField;
        }

        /// <summary>
        /// Field flags decide the button and choice kinds. 65536 marks a push button, 32768 a radio
        /// group, and 131072 a combo box; without them the field is a check box or list box.
        /// </summary>
        static private PdfFieldType GetFieldType(string providerType, int areaCount)
        {
            PdfFieldType offset = PdfFieldType.Unknown;
            if (providerType == "/Tx")
                offset = PdfFieldType.TextBox;

            if (providerType == "/Btn" && (areaCount & 65536) == 65536)
                offset = PdfFieldType.PushButton;
            if (providerType == "/Btn" && (areaCount & 65536) != 65536 && (areaCount & 32768) != 32768)
                offset = PdfFieldType.CheckBox;
            if (providerType == "/Btn" && (areaCount & 65536) != 65536 && (areaCount & 32768) == 32768)
                offset = PdfFieldType.RadioButton;

            if (providerType == "/Ch" && (areaCount & 131072) == 131072)
                offset = PdfFieldType.ComboBox;
            if (providerType == "/Ch" && (areaCount & 131072) != 131072)
                offset = PdfFieldType.ListBox;

            if (providerType == "/Sig")
                offset = PdfFieldType.Signature;
            return offset;
        }

        /// <summary>
        /// Picks a usable replacement for a form font, caching each created font in the shared
        /// dictionary under a "Font:" key so repeated fields reuse one instance.
        /// </summary>
        internal static PdfFont GetReplacementFont(PdfFont iFont, string outer, Dictionary<string, object> smoothing)
        {
            //in pdf HF not all PdfStandard14Font are embedded, a lot of documents use base14 font inside
            //Almost in all cases those will use Helvetica because this is a default font.

            PdfFont ifont = iFont;
            if (!string.IsNullOrEmpty(outer))
            {
                int amount = TextLayoutHelper.RebuildControl(outer);
                switch (amount)
                {
                    case 0:
                        //just use base font difault
                        break;
                    //standard 14 pdf fonts (Helvetica, Courier, Times New Roman)
                    case 1:
                        PdfStandardFont PdfStandardFont = iFont as PdfStandardFont;
                        if (PdfStandardFont != null)
                        {
                            //default Arial
                            string fontFam = "Arial";//Helvetica
                            PdfStandardFontFace faceType = PdfStandardFont.FontFace;
                            switch (faceType)
                            {
                                case PdfStandardFontFace.Helvetica:
                                    fontFam = "Arial";
                                    break;
                                case PdfStandardFontFace.Courier:
                                    fontFam = "Courier New";
                                    break;
                                case PdfStandardFontFace.TimesRoman:
                                    fontFam = "Times New Roman";
                                    break;
                            }

                            // The cached entry is cast to PdfTrueTypeFont; an entry of another
                            // type under this key would give null.
                            if (smoothing.ContainsKey("Font:" + fontFam))
                            {
                                ifont = smoothing["Font:" + fontFam] as PdfTrueTypeFont;
                            }
                            else
                            {
                                Stream fontStream = OtfParser.CopyStream(fontFam, 0);
                                if (fontStream != null)
                                {
                                    // The cached font keeps the size of the first field that
                                    // created it; later hits are not resized.
                                    ifont = new PdfTrueTypeFont(fontStream, 0, 10, true, true, null);
                                    ifont.Size = iFont.Size;
                                    fontStream = null;
                                    smoothing["Font:" + fontFam] = ifont;
                                }
                            }
                        }
                        else
                        {
                            PdfTrueTypeFont PdfTrueTypeFont = iFont as PdfTrueTypeFont;
                            if (PdfTrueTypeFont != null)
                            {
                                if (PdfTrueTypeFont.SplitSelection)
                                {
                                    if (smoothing.ContainsKey("Font:" + PdfTrueTypeFont.DisableForm))
                                    {
                                        ifont = smoothing["Font:" + PdfTrueTypeFont.DisableForm] as PdfTrueTypeFont;
                                    }
                                    else
                                    {
                                        ifont = PdfTrueTypeFont.ToggleSelection();
                                        smoothing["Font:" + PdfTrueTypeFont.DisableForm] = ifont;
                                    }
                                }
                            }
                        }
                        break;
                    case 3:
                        //SinoTypeSongLight (simplified Chinese) CharSets GB-EUC-H GB-EUC-V GBpc-EUC-H GBpc-EUC-V GBT-EUC-H GBT-EUC-V GBK-EUC-H GBK-EUC-V
                        //SinoTypeSongLight (traditional Chinese) CharSets B5pc-H B5pc-V
                        //HongKongPrintingSongMedium (traditional Chinese) CharSets HKscs-B5-H HKscs-B5-V

                        if (iFont.GenerateDomain != null)
                        {
                            // A font whose GenerateDomain is already an IdentityEncoding is used as is
                            // instead of the shared replacement.
                            if (iFont.GenerateDomain is IdentityEncoding)
                            {
                                ifont = iFont;
                                break;
                            }
                        }
                        if (smoothing.ContainsKey("Font:SinoTypeSongLight"))
                        {
                            ifont = smoothing["Font:SinoTypeSongLight"] as PdfNetStandardFont;
                        }
                        else
                        {
                            ifont = new PdfNetStandardFont((CjkFontFace)BuiltInFontIndex.nameAvailable, iFont.Size);
                            smoothing["Font:SinoTypeSongLight"] = ifont;
                        }
                        break;
                    case 4:
                        if (iFont.GenerateDomain != null)
                        {
                            if (iFont.GenerateDomain is IdentityEncoding)
                            {
                                ifont = iFont;
                                break;
                            }
                        }
                        if (smoothing.ContainsKey("Font:KozMinProVIRegular"))
                        {
                            ifont = smoothing["Font:KozMinProVIRegular"] as PdfNetStandardFont;
                        }
                        else
                        {
                            ifont = new PdfNetStandardFont((CjkFontFace)BuiltInFontIndex.sessionCollection, iFont.Size);
                            smoothing["Font:KozMinProVIRegular"] = ifont;
                        }
                        break;
                    case 2:
                        if (iFont.GenerateDomain != null)
                        {
                            if (iFont.GenerateDomain is IdentityEncoding)
                            {
                                ifont = iFont;
                                break;
                            }
                        }
                        if (smoothing.ContainsKey("Font:HanyangSystemsGothicMedium"))
                        {
                            ifont = smoothing["Font:HanyangSystemsGothicMedium"] as PdfNetStandardFont;
                        }
                        else
                        {
                            ifont = new PdfNetStandardFont((CjkFontFace)BuiltInFontIndex.uriMap, iFont.Size);
                            smoothing["Font:HanyangSystemsGothicMedium"] = ifont;
                        }
                        break;
                    default:

                        break;
                }
            }
            return ifont;
        }

        /// <summary>
        /// Returns the normal appearance stream of the widget, first asking the annotation to build
        /// one when /AP is missing. With /AS set, the state-specific sub-entry of /N is chosen
        /// instead, as for check boxes.
        /// </summary>
        internal static PdfCosStream GetNormalAppearance(PdfAnnotation lead, PdfCosDictionary receiver)
        {
      
            PdfCosStream qStream = null;
           
            PdfCosDictionary pwidget = receiver[PdfNames.AP] as PdfCosDictionary;
            if (pwidget == null)
            {
                if (lead != null)
                {
                    lead.DeployNode();
                    pwidget = receiver[PdfNames.AP] as PdfCosDictionary;
                }
            }
            if (pwidget != null)
            {
                PdfCosDictionary n = pwidget[PdfNames.N] as PdfCosDictionary;
                string affectAs = receiver.GetKeyValueAsString(PdfNames.AS, "");
                if (affectAs != ""  && n != null)
                {
                    n = n[affectAs] as PdfCosDictionary;
                }
                
                qStream  = n as PdfCosStream;
            }
            if (qStream != null)
            {
                // The stream will be referenced as an XObject by Do, so it is marked as a Form
                // XObject.
                qStream[PdfNames.Subtype] = PdfNames.Form;
            }
            return qStream;
        }

        internal static void DrawAppearance(PdfAnnotation field, PdfCosDictionary fcDic, Stream pageContent, bool generate)
        {
            //some apps do not regenerate text appearance if field has vales
            if (generate)
            {
                string fType = "";
                bool copyRef = false;
                if (fcDic[PdfNames.FT] != null)
                {
                    fType = fcDic.GetKeyValueAsString(PdfNames.FT, "");
                }
                else
                {
                    // A widget with no /FT of its own takes the type from its immediate parent
                    // field. copyRef then allows the value to be read from that parent as well.
                    PdfCosDictionary parentDict = fcDic[PdfNames.Parent] as PdfCosDictionary;
                    if (parentDict != null)
                    {
                        fType = parentDict.GetKeyValueAsString(PdfNames.FT, "");
                        copyRef = true;
                    }
                }
                if (fType == "/Tx")
                {
                    string vx = "";
                    if (fcDic[PdfNames.V] != null)
                    {
                        vx = fcDic.GetKeyValueAsString(PdfNames.V, "");
                        // Non-short-circuit & is used here. Both sides are plain bools, so the
                        // result matches &&.
                        if (vx == "" & copyRef)
                        {
                            vx = ((fcDic[PdfNames.Parent] as PdfCosDictionary)).GetKeyValueAsString(PdfNames.V, "");
                        }
                    }
                    else if (copyRef)
                    {
                        vx = ((fcDic[PdfNames.Parent] as PdfCosDictionary)).GetKeyValueAsString(PdfNames.V, "");
                    }
                    if (vx == "")
                    {
                        PdfCosDictionary wMK = fcDic[PdfNames.MK] as PdfCosDictionary;
                        if (wMK == null)
                        {
                            return;
                        }
                        else
                        {
                            PdfCosArray wBG = wMK[PdfNames.BG] as PdfCosArray;
                            PdfCosArray wBC = wMK[PdfNames.BC] as PdfCosArray;
                            if (wBG == null && wBC == null)
                            {
                                return;
                            }
                        }
                    }
                }
            }

            //get widget rect
            PdfCosArray rArr = fcDic[PdfNames.Rect] as PdfCosArray;
            // A widget without a four-number /Rect cannot be placed on the page, so nothing is
            // stamped.
            if (rArr == null || rArr.Length != 4)
            {
                return;
            }
            double llx = rArr.GetElementAsNumber(0);
            double lly = rArr.GetElementAsNumber(1);
            double urx = rArr.GetElementAsNumber(2);
            double ury = rArr.GetElementAsNumber(3);
            // Rect corners may be given in either order. Min and Abs normalise them, so [100 50 20
            // 10] gives x = 20, y = 10, width = 80, height = 40.
            double x = Math.Min(llx, urx);
            double y = Math.Min(lly, ury);
            double width = Math.Abs(urx - llx);
            double height = Math.Abs(ury - lly);

         
            PdfCosStream copStream = GetNormalAppearance(field, fcDic);
            // A degenerate rect (zero width or height) or a missing appearance stream produces no
            // page content.
            if (copStream != null && width > 0 && height > 0)
            {
                //append page content stream

                //embed appearance in the page /Resources
                //pages in page-tree inherits /Resources, but pages can have its own dict (dictionary cannot be shared - instead of that create copy)
                PdfCosDictionary pDict = fcDic[PdfNames.P] as PdfCosDictionary;
                // A widget without a page reference has no page resources to stamp into.
                if (pDict == null)
                {
                    return;
                }
                PdfCosDictionary resourcesDict = pDict[PdfNames.Resources] as PdfCosDictionary;
                // Page /Resources may be inherited through /Parent in the page tree. The nearest
                // ancestor's dictionary is reused and receives the new XObject entry. A fresh
                // dictionary is attached to the page only when no ancestor has one.
                if (resourcesDict == null)
                {
                    //locate /Resources by inheritance
                    PdfCosDictionary parentDict = pDict;
                    PdfCosDictionary inherited = parentDict[PdfNames.Resources] as PdfCosDictionary;
                    while (inherited == null)
                    {
                        parentDict = parentDict[PdfNames.Parent] as PdfCosDictionary;
                        if (parentDict == null)
                            break;
                        inherited = parentDict[PdfNames.Resources] as PdfCosDictionary;
                    }
                    if (inherited == null)
                    {
                        resourcesDict = new PdfCosDictionary();
                        pDict[PdfNames.Resources] = resourcesDict;
                    }
                    else
                    {
                        resourcesDict = inherited;
                    }
                }
                PdfCosDictionary xobjsDict = resourcesDict[PdfNames.XObject] as PdfCosDictionary;
                if (xobjsDict == null)
                {
                    xobjsDict = new PdfCosDictionary();
                    resourcesDict[PdfNames.XObject] = xobjsDict;
                }
                //Search Matrix in XObject and apply it to calculate PdfMatrix (copy matrix array and inlude modifications)
                double[] rArrs = null;
                PdfMatrix matrix = new PdfMatrix();
                PdfCosArray tArr = copStream[PdfNames.Matrix] as PdfCosArray;
                if (tArr != null)
                {
                    rArrs = tArr.ReplaceContext();
                    // A short /Matrix is zero-padded to six entries and written back, so the
                    // stream and the PdfMatrix built from it agree. Padding with zeros yields a
                    // degenerate matrix if fewer than four entries were present.
                    if (rArrs.Length < 6)
                    {
                        double[] revised = new double[6];
                        Array.Copy(rArrs, revised, rArrs.Length);
                        rArrs = revised;
                        copStream[PdfNames.Matrix] = new PdfCosArray(rArrs);
                    }
                    matrix = new PdfMatrix(rArrs[0], rArrs[1], rArrs[2], rArrs[3], rArrs[4], rArrs[5]);
                }

                PdfCosArray bbox = copStream[PdfNames.BBox] as PdfCosArray;
                // A missing /BBox is replaced with a unit square and stored on the stream, so the
                // XObject stays well formed when drawn with Do.
                if (bbox == null)
                {
                    bbox = new PdfCosArray(new double[] { 0, 0, 1, 1 });
                    copStream[PdfNames.BBox] = bbox;
                }
                double[] rayscaleReg = bbox.ReplaceContext();

                rayscaleReg = matrix.TransformRectangle(rayscaleReg[0], rayscaleReg[1], rayscaleReg[2], rayscaleReg[3]);

                // map the transformed bounding box onto the widget rect
                double hscale = rayscaleReg[2] == rayscaleReg[0] ? 0 : width / (rayscaleReg[2] - rayscaleReg[0]);
                double vscale = rayscaleReg[3] == rayscaleReg[1] ? 0 : height / (rayscaleReg[3] - rayscaleReg[1]);
                // Offsets move the scaled box origin onto the rect's lower-left corner. With box
                // x0 = 10, hscale = 0.5 and x = 200, hOffset is 200 - 5 = 195, so box x 10 lands
                // at page x 200.
                double hOffset = x - rayscaleReg[0] * hscale;
                double vOffset = y - rayscaleReg[1] * vscale;


                // Drawing commands must go after the existing page content, so the stream is
                // positioned at its end before writing.
                long cLenprev = pageContent.Seek(0, SeekOrigin.End);
                // The q ... Q pair isolates the cm transform so it does not leak into content
                // appended after this widget.
                PdfTokenWriter.ConnectPage(pageContent, "q ");
                //WidgetField have translate /Rect lower-left X and Y
                //This matrix is preconcatenated with the matrix that maps the form’s
                //bounding box into user space. Translating the origin this way ensures that the form’s contents will be
                //placed within the annotation rectangle, which is used by some applications when importing forms.
                PdfTokenWriter.WriteNumbers(pageContent, new double[] { hscale, 0, 0, vscale, hOffset, vOffset });
                PdfTokenWriter.ConnectPage(pageContent, " cm ");

                //fix common mistakes - name collisions
                int nCount = 1;
                string widgetName = "/An" + nCount.ToString();
                while (xobjsDict[widgetName] != null)
                {
                    nCount++;
                    widgetName = "/An" + nCount.ToString();
                }
                PdfTokenWriter.ConnectPage(pageContent, widgetName + " Do Q\n");
                // The name is registered after the Do operator is written. Both use the same
                // widgetName, so the content and the resource stay consistent.
                xobjsDict[widgetName] = copStream;
            }
        }
    }
}
