using System;
using System.Collections.Generic;
using System.Text;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Annots;
using Mivoza.Pdf.Core.Outlines;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Forms;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Merges font resources that share a base font name and match on subtype, encoding, embedded
    /// font program lengths and widths, across all pages and nested form objects.
    /// </summary>
    internal class DuplicateFontMerger
    {
        internal DuplicateFontMerger()
        {
        }

        /// <summary>
        /// The registry and the visited set are created once per call and shared by every page, so
        /// a font seen on an early page can replace an equal font on any later page or form.
        /// </summary>
        internal static void Merge(PdfFileParser lastVariable)
        {
            Dictionary<string, PdfCosDictionary> valuesPosition = new Dictionary<string, PdfCosDictionary>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            // The page list is rebuilt from the page tree root before walking; it is cleared first
            // so pages left from an earlier walk are not visited twice.
            PdfCosDictionary root = lastVariable.Catalog[PdfNames.Pages] as PdfCosDictionary;
            lastVariable.PageDictionaries.Clear();
            lastVariable.CollectPageDictionaries(root);
            for (int t = 0; t < lastVariable.PageDictionaries.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.PageDictionaries[t][PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    MergeFonts(variable, valuesPosition, variableCache);
                }
            }
        }

        /// <summary>
        /// Same walk as the other overload, but over the pages the fixed document already exposes,
        /// so no page tree traversal is needed.
        /// </summary>
        internal static void Merge(PdfFixedDocument lastVariable)
        {
            Dictionary<string, PdfCosDictionary> valuesPosition = new Dictionary<string, PdfCosDictionary>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            for (int t = 0; t < lastVariable.Pages.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.Pages[t].CosDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    MergeFonts(variable, valuesPosition, variableCache);
                }
            }
        }


        /// <summary>
        /// Fonts are keyed by base font name alone; the first font seen under a name becomes the
        /// candidate, and a later font with that name is replaced only when the full comparison
        /// agrees.
        /// </summary>
        private static void MergeFonts(PdfCosDictionary lastVariable, Dictionary<string, PdfCosDictionary> valuesPosition, HashSet<PdfCosDictionaryContainer> variableCache)
        {
            #region Processing style

            PdfCosDictionary variable1 = lastVariable[PdfNames.Font] as PdfCosDictionary;
            if (variable1 != null)
            {
                foreach (string @do in variable1.Keys)
                {
                    PdfCosDictionaryContainer itemSet = variable1[@do] as PdfCosDictionaryContainer;
                    if (itemSet != null)
                    {
                        // A font with no base font name is never registered or replaced.
                        string value1 = itemSet.GetKeyValueAsString(PdfNames.BaseFont, "");
                        if (value1 != "")
                        {
                            if (valuesPosition.ContainsKey(value1))
                            {
                                if (AreEquivalent(valuesPosition[value1], itemSet))
                                {
                                    // Assigning to an existing key while enumerating Keys is
                                    // assumed to be allowed by this dictionary type; only the
                                    // value changes, never the key set.
                                    variable1[@do] = valuesPosition[value1];
                                }
                            }
                            else
                            {
                                // When the comparison fails, the first font stays as the
                                // candidate, so a third font with the same name is only ever
                                // compared with the first, not the second.
                                valuesPosition[value1] = itemSet;
                            }
                        }
                    }
                }
            }

            #endregion

            #region XObject

            PdfCosDictionary variable3 = lastVariable[PdfNames.XObject] as PdfCosDictionary;
            if (variable3 != null)
            {
                foreach (string @do in variable3.Keys)
                {
                    PdfCosDictionaryContainer itemSet = variable3[@do] as PdfCosDictionaryContainer;
                    if (itemSet != null)
                    {
                        // The visited set stops a form that is referenced from several pages, or
                        // from itself, from being walked again and recursing without end.
                        if (!variableCache.Contains(itemSet))
                        {
                            variableCache.Add(itemSet);

                            if (itemSet.GetKeyValueAsString(PdfNames.Subtype, "") == "/Form")
                            {
                                PdfCosDictionary variable4 = itemSet[PdfNames.Resources] as PdfCosDictionary;
                                if (variable4 != null)
                                {
                                    MergeFonts(variable4, valuesPosition, variableCache);
                                }
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns true only when both fonts agree on every checked property; a missing value on
        /// both sides counts as a mismatch for subtype and encoding, so fonts lacking them are
        /// never merged.
        /// </summary>
        private static bool AreEquivalent(PdfCosDictionary lastVariable, PdfCosDictionary valuesPosition)
        {
            string block1 = lastVariable.GetKeyValueAsString(PdfNames.Subtype, "");
            string block2 = valuesPosition.GetKeyValueAsString(PdfNames.Subtype, "");
            if (block1 != block2 || (block1 == block2 && block1 == ""))
            {
                return false;
            }

            string value1 = lastVariable.GetKeyValueAsString(PdfNames.Encoding, "");
            string value2 = valuesPosition.GetKeyValueAsString(PdfNames.Encoding, "");
            if (value1 != value2 || (value1 == value2 && value1 == ""))
            {
                return false;
            }

            PdfCosArray modeOpt = lastVariable[PdfNames.DescendantFonts] as PdfCosArray;
            PdfCosArray panVar = valuesPosition[PdfNames.DescendantFonts] as PdfCosArray;
            // One composite and one simple font can never match.
            if ((modeOpt == null && panVar != null) || (modeOpt != null && panVar == null))
            {
                return false;
            }
            if (modeOpt != null && panVar != null)
            {
                // For composite fonts only the first descendant is compared from here on, so the
                // descriptor and width checks below apply to that descendant.
                lastVariable = modeOpt[0] as PdfCosDictionary;
                valuesPosition = panVar[0] as PdfCosDictionary;
            }

            PdfCosDictionary varModel = lastVariable[PdfNames.FontDescriptor] as PdfCosDictionary;
            PdfCosDictionary keyPath = valuesPosition[PdfNames.FontDescriptor] as PdfCosDictionary;
            if ((varModel == null && keyPath != null) || (varModel != null && keyPath == null))
            {
                return false;
            }
            if (varModel != null && keyPath != null)
            {
                PdfCosDictionary corTest = varModel[PdfNames.FontFile] as PdfCosDictionary;
                PdfCosDictionary implTest = keyPath[PdfNames.FontFile] as PdfCosDictionary;
                if ((corTest == null && implTest != null) || (corTest != null && implTest == null)) { return false; }

                if (corTest != null && implTest != null)
                {
                    // Embedded font programs are compared by stated length only, not by content;
                    // -1 stands for a missing length, so two programs both lacking it still pass
                    // this step.
                    int varJSON = corTest.InsertDrive(PdfNames.Length, -1);
                    int keyJSON = implTest.InsertDrive(PdfNames.Length, -1);
                    if (varJSON != keyJSON) { return false; }
                }

                PdfCosDictionary corTest2 = varModel[PdfNames.FontFile2] as PdfCosDictionary;
                PdfCosDictionary implTest2 = keyPath[PdfNames.FontFile2] as PdfCosDictionary;
                if ((corTest2 == null && implTest2 != null) || (corTest2 != null && implTest2 == null)) { return false; }

                if (corTest2 != null && implTest2 != null)
                {
                    int jsonOpts = corTest2.InsertDrive(PdfNames.Length, -1);
                    int jsonArgs = implTest2.InsertDrive(PdfNames.Length, -1);
                    if (jsonOpts != jsonArgs) { return false; }
                }

                PdfCosDictionary corTest3 = varModel[PdfNames.FontFile3] as PdfCosDictionary;
                PdfCosDictionary implTest3 = keyPath[PdfNames.FontFile3] as PdfCosDictionary;
                if ((corTest3 == null && implTest3 != null) || (corTest3 != null && implTest3 == null)) { return false; }

                if (corTest3 != null && implTest3 != null)
                {
                    int cssJSON = corTest3.InsertDrive(PdfNames.Length, -1);
                    int cssJSON2 = implTest3.InsertDrive(PdfNames.Length, -1);
                    if (cssJSON != cssJSON2) { return false; }
                }
            }

            // Widths must match element by element; for example two arrays of 95 entries that
            // differ only at the last entry are rejected.
            PdfCosArray name1 = lastVariable[PdfNames.Widths] as PdfCosArray;
            PdfCosArray name2 = valuesPosition[PdfNames.Widths] as PdfCosArray;
            if ((name1 == null && name2 != null) || (name1 != null && name2 == null))
            {
                return false;
            }
            if (name1 != null && name2 != null)
            {
                if (name1.Length != name2.Length)
                {
                    return false;
                }

                int elNum2 = name1.Length;
                for (int t = 0; t < elNum2; t++)
                {
                    if (name1.GetElementAsNumber(t) != name2.GetElementAsNumber(t))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
