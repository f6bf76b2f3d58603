using System;
using System.Collections.Generic;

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
    /// Merges graphics state entries that compare as logically equal, across all pages and nested
    /// form objects.
    /// </summary>
    internal class ExtGStateMerger
    {
        internal ExtGStateMerger()
        {
        }

        /// <summary>
        /// One registry is shared by all pages, so equal graphics states anywhere collapse onto the
        /// first one kept.
        /// </summary>
        internal static void Merge(PdfFileParser lastVariable)
        {
            Dictionary<string, PdfCosObject> valuesPosition = new Dictionary<string, PdfCosObject>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            // The page list is cleared and rebuilt from the page tree root before the walk.
            PdfCosDictionary root = lastVariable.Catalog[PdfNames.Pages] as PdfCosDictionary;
            lastVariable.PageDictionaries.Clear();
            lastVariable.CollectPageDictionaries(root);
            for (int t = 0; t < lastVariable.PageDictionaries.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.PageDictionaries[t][PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    MergeExtGStates(variable, valuesPosition, variableCache);
                }
            }
        }

        internal static void Merge(PdfFixedDocument lastVariable)
        {
            Dictionary<string, PdfCosObject> valuesPosition = new Dictionary<string, PdfCosObject>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            for (int t = 0; t < lastVariable.Pages.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.Pages[t].CosDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    MergeExtGStates(variable, valuesPosition, variableCache);
                }
            }
        }


        private static void MergeExtGStates(PdfCosDictionary lastVariable, Dictionary<string, PdfCosObject> valuesPosition, HashSet<PdfCosDictionaryContainer> variableCache)
        {
            #region PdfExtGState

            PdfCosDictionary variable1 = lastVariable[PdfNames.ExtGState] as PdfCosDictionary;
            if (variable1 != null)
            {
                foreach (string @do in variable1.Keys)
                {
                    PdfCosObject itemSet = variable1[@do];
                    bool image = false;
                    // Every graphics state kept so far is tried in turn; the first logical match
                    // replaces the entry.
                    foreach (KeyValuePair<string, PdfCosObject> check in valuesPosition)
                    {
                        if (AreEquivalent(check.Value, itemSet))
                        {
                            variable1[@do] = check.Value;
                            image = true;
                            break;
                        }
                    }

                    if (image == false)
                    {
                        // Keys come from the current count, for example the first distinct state
                        // becomes "Gs0"; nothing is removed, so keys stay distinct.
                        valuesPosition["Gs" + valuesPosition.Count] = itemSet;
                    }
                }
            }

            #endregion

            #region XObject 

            PdfCosDictionary variable2 = lastVariable[PdfNames.XObject] as PdfCosDictionary;
            if (variable2 != null)
            {
                foreach (string @do in variable2.Keys)
                {
                    PdfCosDictionaryContainer itemSet = variable2[@do] as PdfCosDictionaryContainer;
                    if (itemSet != null)
                    {
                        if (itemSet.GetKeyValueAsString(PdfNames.Subtype, "") == "/Form")
                        {
                            PdfCosDictionary variable3 = itemSet[PdfNames.Resources] as PdfCosDictionary;
                            // A form is walked only once, which guards against shared forms and
                            // cycles between forms.
                            if (!variableCache.Contains(itemSet))
                            {
                                variableCache.Add(itemSet);

                                if (variable3 != null)
                                {
                                    MergeExtGStates(variable3, valuesPosition, variableCache);
                                }
                            }
                        }
                    }
                }
            }

            #endregion
        }

        private static bool AreEquivalent(PdfCosObject lastVariable, PdfCosObject valuesPosition)
        {
            return lastVariable.IsLogicalMatch(valuesPosition);
        }
    }
}
