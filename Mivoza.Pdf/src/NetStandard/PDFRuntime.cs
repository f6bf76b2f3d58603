/*
 * Normalises PDF form field dictionaries and turns them into typed field objects. RegisterFunction
 * walks a /Kids tree recursively and sends each terminal field through ProcessControl, which picks
 * a field class from the /FT name and the /Ff flag bits. Several helpers walk the /Parent chain to
 * find inherited values: the default appearance string, a font from /DR resources, and a flattened
 * copy with a dotted full name. CloseSolution swaps a font for a substitute chosen from a kind
 * code, storing each substitute in the caller's dictionary under a "Font:" key so later calls
 * reuse the same instance. Options holds two numeric helpers: a rounded scaled product and a
 * linear interpolation.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Forms;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Stateless static helpers over field dictionaries; every method works only on the
    /// dictionaries and cache passed in.
    /// </summary>
    class ProcessScope
    {
        /// <summary>
        /// Returns the widget annotation for a field. A dictionary with no /Kids, /Subtype /Widget
        /// and no /FT is already a bare widget and is returned as is. Anything else gets a new
        /// widget added to its kids, and the annotation keys move onto that widget. A /Kids array
        /// is created only when missing, so earlier kids stay.
        /// </summary>
        internal static PdfCosDictionary CheckDialog(PdfCosDictionary field)
        {
            string subtype = field.SelectSolution("/Subtype", "");
            string fieldType = field.SelectSolution("/FT", "");
            PdfCosDictionaryContainer widget = null;
            PdfCosArray kids = field[PdfNames.Kids] as PdfCosArray;
            // Only a leaf with no kids, a /Subtype of /Widget and no field type of its own is
            // treated as its own widget.
            if (kids == null && subtype == "/Widget" && fieldType == "")
            {
                // The as cast gives null when the dictionary is not a PdfCosDictionaryContainer,
                // and that null is returned.
                widget = field as PdfCosDictionaryContainer;
            }
            else
            {
                if (kids == null)
                {
                    kids = new PdfCosArray();
                    field[PdfNames.Kids] = kids;
                }
                // The new widget is linked both ways: it points to the field through /Parent and
                // is appended to the field's kids.
                widget = new PdfCosDictionaryContainer();
                widget[PdfNames.Type] = PdfNames.Annot;
                widget[PdfNames.Subtype] = PdfNames.Widget;
                widget[PdfNames.Parent] = field;
                kids.Add(widget);
                // Each listed key is moved: it is removed from the field and set on the widget. A
                // /Type or /Subtype already on the field replaces the values just written above,
                // and keys the field lacks leave the widget as it is.
                OpenDockingPane("/Type", field, widget);
                OpenDockingPane("/Subtype", field, widget);
                OpenDockingPane("/Rect", field, widget);
                OpenDockingPane("/AP", field, widget);
                OpenDockingPane("/AA", field, widget);
                OpenDockingPane("/AS", field, widget);
                OpenDockingPane("/F", field, widget);
                OpenDockingPane("/MK", field, widget);
                OpenDockingPane("/BS", field, widget);
                OpenDockingPane("/P", field, widget);
            }
            return widget;
        }
        /// <summary>
        /// Moves one key from parentField to annot. Clearing the source first means the value ends
        /// up in only one of the two dictionaries; a missing key changes neither.
        /// </summary>
        private static void OpenDockingPane(string valOffset, PdfCosDictionary parentField, PdfCosDictionary annot)
        {
            PdfCosObject value = parentField[valOffset];
            if (value != null)
            {
                parentField[valOffset] = null;
                annot[valOffset] = value;
            }
        }
        /// <summary>
        /// Returns the field's own non-empty /DA, or else the first non-empty /DA found climbing
        /// /Parent links. For example, a field and parent with no /DA under a grandparent with
        /// "/Helv 0 Tf g" returns that grandparent string; the result is "" when no ancestor has
        /// one.
        /// </summary>
        internal static string HideDisk(PdfCosDictionary field)
        {
            PdfCosDictionary parent = field[PdfNames.Parent] as PdfCosDictionary;
            string defaultAppearance = field.SelectSolution("/DA", "");
            while (defaultAppearance == "" && parent != null)
            {
                defaultAppearance = parent.SelectSolution("/DA", "");
                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }
            return defaultAppearance;
        }
        /// <summary>
        /// Resolves a font dictionary for fontName. It looks first in the /Font resources of the
        /// normal appearance stream (/AP /N), then in /DR fonts up the parent chain, and finally
        /// builds a standard font dictionary for a few known names; otherwise it returns null.
        /// </summary>
        internal static PdfCosDictionary ClearDialog(PdfCosDictionary parentField, string fontName)
        {
            PdfCosDictionary font = null;
            PdfCosDictionary appearance = parentField[PdfNames.AP] as PdfCosDictionary;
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
                            font = fonts[fontName] as PdfCosDictionary;
                        }
                    }
                }
            }
            // Fallback order for the /DR search: the requested name first, then the two Helvetica
            // aliases.
            string[] fontNames = new string[] { fontName, "/Helv", "/Helvetica" };
            int index = 0;
            // For each candidate name the whole ancestor chain is searched before the next name is
            // tried. So fontName in a grandparent's /DR wins over /Helv in the field's own /DR. If
            // the appearance lookup already found a font, the loop ends on its first pass.
            do
            {
                PdfCosDictionary current = parentField;
                if (font == null)
                {
                    while (current != null)
                    {
                        PdfCosDictionary defaultResources = current[PdfNames.DR] as PdfCosDictionary;
                        if (defaultResources != null)
                        {
                            PdfCosDictionary resourceFonts = defaultResources[PdfNames.Font] as PdfCosDictionary;
                            if (resourceFonts != null)
                            {
                                font = resourceFonts.SelectResource(fontNames[index], null);
                            }
                        }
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
            } while (index != fontNames.Length);
            // Reached only when no resource matched. Arial and Helvetica names map to a Type 1
            // Helvetica dictionary, Courier names to Type 1 Courier, both with WinAnsiEncoding;
            // any other name stays null.
            if (font == null && fontName != null)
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
            return font;
        }
        /// <summary>
        /// Builds a flattened copy of a field. Ancestor keys the field lacks are copied in,
        /// inherited /AA actions are merged, and /T is replaced by the dotted full name. It returns
        /// null when no /FT is found on the field or any ancestor it reaches.
        /// </summary>
        internal static PdfCosDictionary EditClient(PdfCosDictionary field)
        {
            if (field == null)
            {
                return null;
            }
            PdfCosDictionaryContainer result = new PdfCosDictionaryContainer(field);
            // The copy has no /Parent, so later lookups on it see only the values collected here.
            result[PdfNames.Parent] = null;
            string fullName = field.SelectSolution("/T", "");
            string fieldType = field.SelectSolution("/FT", "");
            PdfCosDictionary parent = field[PdfNames.Parent] as PdfCosDictionary;
            while (parent != null)
            {
                if (fieldType == "")
                {
                    fieldType = parent.SelectSolution("/FT", "");
                }
                string parentName = parent.SelectSolution("/T", "");
                // The climb stops at the first ancestor with no /T. That ancestor's /FT has
                // already been checked above, but none of its other keys are copied.
                if (parentName == "")
                {
                    break;
                }
                if (fieldType == "")
                {
                    fieldType = parent.SelectSolution("/FT", "");
                }
                // Names are prefixed outward, e.g. /T "city" under "address" under "form" gives
                // "form.address.city". An empty child /T becomes just the parent name.
                fullName = fullName != "" ? (parentName + "." + fullName) : parentName;
                foreach (string key in parent.Keys)
                {
                    if (key != "/Kids" && key != "/Parent")
                    {
                        // A key is inherited only when the copy does not have it yet, so the
                        // nearest ancestor's value wins.
                        if (result[key] == null)
                        {
                            result[key] = parent[key].ViewAssistant();
                            continue;
                        }
                        // Past this check, the key already exists in the copy and this parent has
                        // an /AA dictionary. The parent's actions are then merged, adding only
                        // trigger keys the copy lacks so the field's own actions take precedence.
                        // The merge can run once per such key, but passes after the first add
                        // nothing.
                        if (key != "/AA" && parent[PdfNames.AA] == null)
                        {
                            continue;
                        }
                        PdfCosDictionary actions = result[PdfNames.AA] as PdfCosDictionary;
                        if (actions == null)
                        {
                            actions = new PdfCosDictionary();
                        }
                        PdfCosDictionary parentActions = parent[PdfNames.AA] as PdfCosDictionary;
                        foreach (string actionKey in parentActions.Keys)
                        {
                            if (actions[actionKey] == null)
                                actions[actionKey] = parentActions[actionKey].ViewAssistant();
                        }
                        // A freshly created actions dictionary is stored only when the merge put
                        // something in it.
                        if (actions.Count > 0)
                        {
                            result[PdfNames.AA] = actions;
                        }
                    }
                }
                parent = parent[PdfNames.Parent] as PdfCosDictionary;
            }
            if (fieldType != "")
            {
                result[PdfNames.T] = new PdfCosString(fullName);
            }
            else
            {
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Recursively collects terminal fields from a /Kids array into collection. Entries that
        /// are not dictionaries are skipped.
        /// </summary>
        internal static void RegisterFunction(PdfCosArray fields, PdfFieldCollection collection)
        {
            for (int i = 0; i < fields.Length; i++)
            {
                PdfCosDictionary fieldDictionary = fields[i] as PdfCosDictionary;
                if (fieldDictionary != null)
                {
                    PdfCosArray kids = fieldDictionary[PdfNames.Kids] as PdfCosArray;
                    // Non-empty /Kids usually means child fields. When the first kid is a widget
                    // without its own /T, the kids are taken as this field's widgets, and the
                    // field itself is registered instead of descending.
                    bool processVector = kids != null && kids.Length > 0;
                    if (processVector)
                    {
                        PdfCosDictionary firstKid = kids[0] as PdfCosDictionary;
                        string kidSubtype = firstKid.SelectSolution("/Subtype", "");
                        string kidName = firstKid.SelectSolution("/T", "");
                        if (kidSubtype == "/Widget" && kidName.Length == 0)
                        {
                            processVector = false;
                        }
                    }
                    if (processVector)
                    {
                        RegisterFunction(kids, collection);
                        continue;
                    }
                    // A terminal field becomes a typed field object with false as the second
                    // argument before it is added to the collection.
                    PdfField field = ProcessControl(fieldDictionary, false);
                    collection.ProcessControl(field);
                }
            }
        }
        /// <summary>
        /// Expands a dotted /T into a chain of new parent fields and returns the topmost one. For
        /// "a.b.c" the field's /T becomes "c" under a new "b", which sits under a new "a", each
        /// with a one-element /Kids; "a" is returned. A name without dots gives back the field
        /// itself.
        /// </summary>
        internal static PdfCosDictionary RegisterBookmark(PdfCosDictionary field)
        {
            string[] nameParts = field.SelectSolution("/T", "").Split('.');
            PdfCosDictionary current = field;
            field[PdfNames.T] = new PdfCosString(nameParts[nameParts.Length - 1]);
            for (int i = nameParts.Length - 2; i >= 0; i--)
            {
                PdfCosDictionaryContainer parent = new PdfCosDictionaryContainer();
                parent[PdfNames.T] = new PdfCosString(nameParts[i]);
                current[PdfNames.Parent] = parent;
                PdfCosArray kids = new PdfCosArray();
                kids.Add(current);
                parent[PdfNames.Kids] = kids;
                current = parent;
            }
            return current;
        }
        /// <summary>
        /// Creates the field object whose class matches the field type. The name passed on is the
        /// field's own /T, not a full dotted name, and volPath is handed on unchanged.
        /// </summary>
        internal static PdfField ProcessControl(PdfCosDictionary field, bool volPath)
        {
            string fieldTypeName = field.SelectSolution("/FT", "");
            // A missing /Ff counts as 0, so a /Btn without flags becomes a check box.
            int flags = field.InsertDrive("/Ff", 0);
            PdfFieldType fieldType = IncreaseTreeNode(fieldTypeName, flags);
            string name = field.SelectSolution("/T", "");
            PdfField result = null;
            switch (fieldType)
            {
                case PdfFieldType.TextBox:
                    result = new PdfTextBoxField(name, field, volPath);
                    break;
                case PdfFieldType.PushButton:
                    result = new PdfPushButtonField(name, field, volPath);
                    break;
                case PdfFieldType.CheckBox:
                    result = new PdfCheckBoxField(name, field, volPath);
                    break;
                case PdfFieldType.RadioButton:
                    result = new PdfRadioButtonField(name, field, volPath);
                    break;
                case PdfFieldType.ComboBox:
                    result = new PdfComboBoxField(name, field, volPath);
                    break;
                case PdfFieldType.ListBox:
                    result = new PdfListBoxField(name, field, volPath);
                    break;
                case PdfFieldType.Signature:
                    result = new PdfSignatureField(name, field, volPath);
                    break;
                case PdfFieldType.Unknown:
                    result = new PdfField(name);
                    break;
            }
            return result;
        }
        /// <summary>
        /// Maps /FT and the /Ff bits to a field kind. The standard flag positions are used: 65536
        /// for push button (bit 17), 32768 for radio (bit 16) and 131072 for combo (bit 18). Push
        /// button wins over radio, so a /Btn with Ff 98304 is a push button and one with Ff 32768
        /// is a radio button. An unknown /FT gives Unknown.
        /// </summary>
        private static PdfFieldType IncreaseTreeNode(string fType, int ff)
        {
            PdfFieldType fieldType = PdfFieldType.Unknown;
            if (fType == "/Tx")
            {
                fieldType = PdfFieldType.TextBox;
            }
            if (fType == "/Btn" && (ff & 65536) == 65536)
            {
                fieldType = PdfFieldType.PushButton;
            }
            if (fType == "/Btn" && (ff & 65536) != 65536 && (ff & 32768) != 32768)
            {
                fieldType = PdfFieldType.CheckBox;
            }
            if (fType == "/Btn" && (ff & 65536) != 65536 && (ff & 32768) == 32768)
            {
                fieldType = PdfFieldType.RadioButton;
            }
            if (fType == "/Ch" && (ff & 131072) == 131072)
            {
                fieldType = PdfFieldType.ComboBox;
            }
            if (fType == "/Ch" && (ff & 131072) != 131072)
            {
                fieldType = PdfFieldType.ListBox;
            }
            if (fType == "/Sig")
            {
                fieldType = PdfFieldType.Signature;
            }
            return fieldType;
        }
        /// <summary>
        /// Returns a substitute font for the text enhName, or parElement when no substitute
        /// applies. Each substitute is stored in keyName under a "Font:" key, so the first instance
        /// created for a key is reused afterwards. An empty or null enhName and kind 0 both keep
        /// the original.
        /// </summary>
        internal static PdfFont CloseSolution(PdfFont parElement, string enhName, Dictionary<string, object> keyName)
        {
            PdfFont result = parElement;
            if (!string.IsNullOrEmpty(enhName))
            {
                int fontKind = WindowInfo.CheckDialog(enhName);
                switch (fontKind)
                {
                    case 0:
                        break;
                    case 1:
                        {
                            // For a standard font, the face picks a system family, and any face
                            // not listed falls back to "Arial". That family is then loaded as a
                            // TrueType font.
                            PdfStandardFont standardFont = parElement as PdfStandardFont;
                            if (standardFont != null)
                            {
                                string familyName = "Arial";
                                switch (standardFont.FontFace)
                                {
                                    case PdfStandardFontFace.Helvetica:
                                        familyName = "Arial";
                                        break;
                                    case PdfStandardFontFace.Courier:
                                        familyName = "Courier New";
                                        break;
                                    case PdfStandardFontFace.TimesRoman:
                                        familyName = "Times New Roman";
                                        break;
                                }
                                if (keyName.ContainsKey("Font:" + familyName))
                                {
                                    result = keyName["Font:" + familyName] as PdfTrueTypeFont;
                                    break;
                                }
                                Stream fontStream = Mivoza.Pdf.Graphics.Fonts.Otf.OtfParser.CopyStream(familyName, 0);
                                if (fontStream == null)
                                {
                                    // When no stream is found for the family, the original font is
                                    // kept and nothing is cached.
                                    break;
                                }
                                // The new TrueType font takes the original's size, and it is
                                // cached so later calls with the same family share it.
                                result = new PdfTrueTypeFont(fontStream, 0, 10, true, true, null);
                                result.Size = parElement.Size;
                                fontStream = null;
                                keyName["Font:" + familyName] = result;
                                break;
                            }
                            PdfTrueTypeFont trueTypeFont = parElement as PdfTrueTypeFont;
                            // A TrueType font is replaced only when NavigatePackage is true. The
                            // replacement comes from ToggleSelection and is cached under the
                            // font's EditForm value.
                            if (trueTypeFont == null || !trueTypeFont.NavigatePackage)
                            {
                                break;
                            }
                            if (keyName.ContainsKey("Font:" + trueTypeFont.EditForm))
                            {
                                result = keyName["Font:" + trueTypeFont.EditForm] as PdfTrueTypeFont;
                                break;
                            }
                            result = trueTypeFont.ToggleSelection();
                            keyName["Font:" + trueTypeFont.EditForm] = result;
                            break;
                        }
                    case 2:
                        {
                            // Kinds 2 to 4 keep a font whose ReplaceDisk is a ConnectionStack.
                            // Otherwise each kind creates one DatabaseHelper from its own
                            // XmlFileStack member, sized like the first font that needed it.
                            if (parElement.ReplaceDisk != null && parElement.ReplaceDisk is ConnectionStack)
                            {
                                result = parElement;
                                break;
                            }
                            if (keyName.ContainsKey("Font:HanyangSystemsGothicMedium"))
                            {
                                result = keyName["Font:HanyangSystemsGothicMedium"] as DatabaseHelper;
                                break;
                            }
                            result = new DatabaseHelper(XmlFileStack.rootCancel, parElement.Size);
                            keyName["Font:HanyangSystemsGothicMedium"] = result;
                            break;
                        }
                    case 3:
                        {
                            if (parElement.ReplaceDisk != null && parElement.ReplaceDisk is ConnectionStack)
                            {
                                result = parElement;
                                break;
                            }
                            if (keyName.ContainsKey("Font:SinoTypeSongLight"))
                            {
                                result = keyName["Font:SinoTypeSongLight"] as DatabaseHelper;
                                break;
                            }
                            result = new DatabaseHelper(XmlFileStack.timerMap, parElement.Size);
                            keyName["Font:SinoTypeSongLight"] = result;
                            break;
                        }
                    case 4:
                        {
                            if (parElement.ReplaceDisk != null && parElement.ReplaceDisk is ConnectionStack)
                            {
                                result = parElement;
                                break;
                            }
                            if (keyName.ContainsKey("Font:KozMinProVIRegular"))
                            {
                                result = keyName["Font:KozMinProVIRegular"] as DatabaseHelper;
                                break;
                            }
                            result = new DatabaseHelper(XmlFileStack.fontCache, parElement.Size);
                            keyName["Font:KozMinProVIRegular"] = result;
                            break;
                        }
                }
            }
            return result;
        }
    }
    /// <summary>
    /// Small numeric helpers with no state.
    /// </summary>
    class Options
    {
        /// <summary>
        /// Multiplies two values and divides by 255 with rounding, using shifts instead of
        /// division. For example, 255×255 gives 65153 after adding 128; 65153&gt;&gt;8 is 254, and
        /// (254+65153)&gt;&gt;8 is 255. Likewise 128×255 gives 128.
        /// </summary>
        internal static int CheckDialog(int signatureName, int ellipse)
        {
            int product = signatureName * ellipse + 128;
            return ((product >> 8) + product) >> 8;
        }
        /// <summary>
        /// Maps guid linearly from the range claimState..litDisposed onto
        /// adsXoffset..loadingDisposed. For example, 5 in 0..10 onto 100..200 gives 100 + 5×100/10
        /// = 150. An input range of zero width returns the start value, which avoids dividing by
        /// zero, and values outside the range are extrapolated, not clamped.
        /// </summary>
        internal static double OpenDockingPane(double guid, double claimState, double litDisposed, double adsXoffset, double loadingDisposed)
        {
            if (claimState == litDisposed)
            {
                return adsXoffset;
            }
            if (adsXoffset == loadingDisposed)
            {
                return adsXoffset;
            }
            return adsXoffset + (guid - claimState) *
              (loadingDisposed - adsXoffset) /
              (litDisposed - claimState);
        }
    }
}
