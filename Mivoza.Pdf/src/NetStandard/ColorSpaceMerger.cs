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
    /// Merges colour space entries that compare as logically equal, across all pages and nested
    /// form objects.
    /// </summary>
    internal class ColorSpaceMerger
    {
        internal ColorSpaceMerger()
        {
        }

        /// <summary>
        /// One registry is shared by every page, so equal colour spaces anywhere in the document
        /// collapse onto the first one kept.
        /// </summary>
        internal static void MergeColorSpaces(PdfFileParser lastVariable)
        {
            Dictionary<string, PdfCosObject> valuesPosition = new Dictionary<string, PdfCosObject>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            // The page list is cleared before it is rebuilt from the page tree root so no page is
            // visited twice.
            PdfCosDictionary root = lastVariable.Catalog[PdfNames.Pages] as PdfCosDictionary;
            lastVariable.PageDictionaries.Clear();
            lastVariable.CollectPageDictionaries(root);

            for (int t = 0; t < lastVariable.PageDictionaries.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.PageDictionaries[t][PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    MergeResources(variable, valuesPosition, variableCache);
                }
            }
        }

        internal static void MergeColorSpaces(PdfFixedDocument lastVariable)
        {
            Dictionary<string, PdfCosObject> valuesPosition = new Dictionary<string, PdfCosObject>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            for (int t = 0; t < lastVariable.Pages.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.Pages[t].CosDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    MergeResources(variable, valuesPosition, variableCache);
                }
            }
        }


        private static void MergeResources(PdfCosDictionary lastVariable, Dictionary<string, PdfCosObject> valuesPosition, HashSet<PdfCosDictionaryContainer> variableCache)
        {
            #region Processing style

            PdfCosDictionary variable1 = lastVariable[PdfNames.ColorSpace] as PdfCosDictionary;
            if (variable1 != null)
            {
                foreach (string @do in variable1.Keys)
                {
                    // Each entry is compared against every colour space kept so far; cost grows
                    // with the number of distinct entries.
                    PdfCosObject itemSet = variable1[@do];
                    bool image = false;
                    foreach (KeyValuePair<string, PdfCosObject> check in valuesPosition)
                    {
                        if (AreEqual(check.Value, itemSet))
                        {
                            // The first logically equal colour space replaces the entry; only the
                            // value for an existing key changes.
                            variable1[@do] = check.Value;
                            image = true;
                            break;
                        }
                    }

                    if (image == false)
                    {
                        // Keys come from the current count, for example the third distinct entry
                        // becomes "Cs2"; nothing is removed, so keys stay distinct.
                        valuesPosition["Cs" + valuesPosition.Count] =  itemSet;
                    }
                }
            }

            #endregion

            #region XObject

            PdfCosDictionary variable4 = lastVariable[PdfNames.XObject] as PdfCosDictionary;
            if (variable4 != null)
            {
                foreach (string @do in variable4.Keys)
                {
                    PdfCosDictionaryContainer itemSet = variable4[@do] as PdfCosDictionaryContainer;
                    if (itemSet != null)
                    {
                        if (itemSet.GetKeyValueAsString(PdfNames.Subtype, "") == "/Form")
                        {
                            PdfCosDictionary variable5 = itemSet[PdfNames.Resources] as PdfCosDictionary;
                            // A form is walked only once, which guards against shared forms and
                            // cycles between forms.
                            if (!variableCache.Contains(itemSet))
                            {
                                bool image = variableCache.Add(itemSet);

                                if (variable5 != null)
                                {
                                    MergeResources(variable5, valuesPosition, variableCache);
                                }
                            }
                        }
                    }
                }
            }

            #endregion
        }

        private static bool AreEqual(PdfCosObject lastVariable, PdfCosObject valuesPosition)
        {
            return lastVariable.IsLogicalMatch(valuesPosition);
        }
    }
}
