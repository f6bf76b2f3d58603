using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Holds the lookup context for one extraction pass: the current resource dictionary plus
    /// caches keyed by dictionary reference.
    /// </summary>
    internal class ExtractionResources
    {
        internal ExtractionResources(PdfCosDictionary resources)
        {
            // This resource dictionary can be replaced later through its setter, for example when
            // nested content uses its own resources.
            dictionary = resources;
            // Both caches compare keys by reference, so the same dictionary object is resolved
            // only once per table.
            contextObjects = new Dictionary<PdfCosDictionary, FontTextConverter>();
            cachedFonts = new Dictionary<PdfCosDictionary, PdfFontMetrics>();
        }

        #region Properties

        #region Internal

        internal PdfCosDictionary Resources
        {
            get { return dictionary; }
            set { dictionary = value; }
        }

        internal Dictionary<PdfCosDictionary, FontTextConverter> TextConverters { get { return contextObjects; }}

        internal Dictionary<PdfCosDictionary, PdfFontMetrics> FontMetrics { get { return cachedFonts; } }

        internal PdfEncodingCollection Encodings { get; set; }

        internal PdfTextExtractionOptions Options { get; set; }
        #endregion

        #endregion

        #region Fields
        private PdfCosDictionary dictionary;

        private Dictionary<PdfCosDictionary, FontTextConverter> contextObjects;

        private Dictionary<PdfCosDictionary, PdfFontMetrics> cachedFonts;
        #endregion
    }
}
