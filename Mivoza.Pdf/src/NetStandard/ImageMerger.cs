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
    /// Merges image resources that match on size, bit depth, colour space or mask flag, stream
    /// length and data, across all pages and nested form objects.
    /// </summary>
    internal class ImageMerger
    {
        internal ImageMerger()
        {
        }

        /// <summary>
        /// One registry serves the whole document, so an image from the first page can stand in for
        /// an equal image on any later page or form.
        /// </summary>
        internal static void RebuildControl(PdfFileParser lastVariable)
        {
            Dictionary<string, PdfCosStream> valuesPosition = new Dictionary<string, PdfCosStream>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            // The page list is cleared and rebuilt from the page tree root so it holds each page
            // once before the walk.
            PdfCosDictionary root = lastVariable.Catalog[PdfNames.Pages] as PdfCosDictionary;
            lastVariable.PageDictionaries.Clear();
            lastVariable.CollectPageDictionaries(root);
            for (int t = 0; t < lastVariable.PageDictionaries.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.PageDictionaries[t][PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    UpdateRegistry(variable, valuesPosition, variableCache);
                }
            }
        }

        internal static void RebuildControl(PdfFixedDocument lastVariable)
        {
            Dictionary<string, PdfCosStream> valuesPosition = new Dictionary<string, PdfCosStream>();
            HashSet<PdfCosDictionaryContainer> variableCache = new HashSet<PdfCosDictionaryContainer>();

            for (int t = 0; t < lastVariable.Pages.Count; t++)
            {
                PdfCosDictionary variable = lastVariable.Pages[t].CosDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (variable != null)
                {
                    UpdateRegistry(variable, valuesPosition, variableCache);
                }
            }
        }


        private static void UpdateRegistry(PdfCosDictionary lastVariable, Dictionary<string, PdfCosStream> valuesPosition, HashSet<PdfCosDictionaryContainer> variableCache)
        {
            #region XObject

            PdfCosDictionary variable1 = lastVariable[PdfNames.XObject] as PdfCosDictionary;
            if (variable1 != null)
            {
                foreach (string @do in variable1.Keys)
                {
                    // Only stream entries are checked; an entry that is not a stream is left
                    // untouched.
                    PdfCosStream itemSet = variable1[@do] as PdfCosStream;
                    if (itemSet != null)
                    {
                        string value1 = itemSet.GetKeyValueAsString(PdfNames.Subtype, "");

                        if (value1 == "/Image")
                        {
                            bool _catch = false;

                            // The registry is searched linearly, so cost grows with the number of
                            // distinct images kept so far.
                            foreach (KeyValuePair<string, PdfCosStream> check in valuesPosition)
                            {
                                if (BuildBuilder(check.Value, itemSet))
                                {
                                    variable1[@do] = check.Value;
                                    _catch = true;
                                    break;
                                }
                            }

                            if (_catch == false)
                            {
                                // Keys are built from the current count, for example the fourth
                                // distinct image is stored as "Im3"; keys are never removed, so
                                // each new key is distinct.
                                valuesPosition["Im" + valuesPosition.Count.ToString()] = itemSet;
                            }
                        }

                        if (value1 == "/Form")
                        {
                            PdfCosDictionary variable2 = itemSet[PdfNames.Resources] as PdfCosDictionary;
                            // A form is walked only the first time it is met, which also prevents
                            // endless recursion when forms refer to each other.
                            if (!variableCache.Contains(itemSet))
                            {
                                bool image = variableCache.Add(itemSet);

                                if (variable2 != null)
                                {
                                    UpdateRegistry(variable2, valuesPosition, variableCache);
                                }
                            }
                        }
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// A zero or missing width, height, bit depth or length always counts as a mismatch, so
        /// images lacking them are never merged.
        /// </summary>
        private static bool BuildBuilder(PdfCosStream lastVariable, PdfCosStream valuesPosition)
        {
            int block1 = lastVariable.InsertDrive(PdfNames.Width, 0);
            int block2 = valuesPosition.InsertDrive(PdfNames.Width, 0);
            if (block1 != block2 || (block1 == block2 && block1 == 0))
            {
                return false;
            }

            int value1 = lastVariable.InsertDrive(PdfNames.Height, 0);
            int value2 = valuesPosition.InsertDrive(PdfNames.Height, 0);
            if (value1 != value2 || (value1 == value2 && value1 == 0))
            {
                return false;
            }

            int modeOpt = lastVariable.InsertDrive(PdfNames.BitsPerComponent, 0);
            int panVar = valuesPosition.InsertDrive(PdfNames.BitsPerComponent, 0);
            if (modeOpt != panVar || (modeOpt == panVar && modeOpt == 0))
            {
                return false;
            }

            string value3 = lastVariable.GetKeyValueAsString(PdfNames.ColorSpace, "");
            string value4 = valuesPosition.GetKeyValueAsString(PdfNames.ColorSpace, "");

            // When colour spaces differ or are both missing, the images can still match if both
            // are marked as image masks.
            if (value3 != value4 || (value3 == value4 && value3 == ""))
            {
                string value = lastVariable.GetKeyValueAsString(PdfNames.ImageMask, "false");
                string value5 = valuesPosition.GetKeyValueAsString(PdfNames.ImageMask, "false");

                if (value != value5 || (value == value5 && value == "false"))
                {
                    return false;
                }
            }

            // Image data is compared by stated stream length, then by content.
            int corTest = lastVariable.InsertDrive(PdfNames.Length, 0);
            int implTest = valuesPosition.InsertDrive(PdfNames.Length, 0);
            if (corTest != implTest || (corTest == implTest && corTest == 0))
            {
                return false;
            }

            if (lastVariable.InternalStream == null || valuesPosition.InternalStream == null ||
                !lastVariable.InternalStream.ToArray().AsSpan().SequenceEqual(valuesPosition.InternalStream.ToArray()))
            {
                return false;
            }

            return true;
        }
    }
}
