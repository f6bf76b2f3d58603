using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents mark information on the page.
    /// </summary>
    public class PdfMarkInformation
    {
        private PdfCosDictionary cosDictionary;

        /// <summary>
        /// Initializes a new instance of the PdfMarkInformation class.
        /// </summary>
        public PdfMarkInformation()
        {
            // Unlike the other types here, this uses a plain PdfCosDictionary rather than a
            // container.
            cosDictionary = new PdfCosDictionary();
        }

        /// <summary>
        /// Initializes a new instance of the PdfMarkInformation class.
        /// </summary>
        /// <param name="cosDictionary">A PdfCosDictionary that specifies the mark information.</param>
        internal PdfMarkInformation(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
        }

        /// <summary>
        /// Exposes the underlying dictionary so that it can be attached to the document catalog.
        /// </summary>
        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return cosDictionary;
            }
        }

        /// <summary>
        /// Gets or sets whether page is tagged pdf.
        /// </summary>
        public bool IsTaggedPdf
        {
            get
            {
                // Missing keys read as false, so a new instance reports the document as untagged
                // until Marked is set.
                return cosDictionary.GetKeyValueAsBool(PdfNames.Marked, false);
            }
            set
            {
                cosDictionary[PdfNames.Marked] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets whether page has user properties.
        /// </summary>
        public bool HasUserProperties
        {
            get
            {
                return cosDictionary.GetKeyValueAsBool(PdfNames.UserProperties, false);
            }
            set
            {
                cosDictionary[PdfNames.UserProperties] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets whether page has tag suspects.
        /// </summary>
        public bool HasTagSuspects
        {
            get
            {
                return cosDictionary.GetKeyValueAsBool(PdfNames.Suspects, false);
            }
            set
            {
                // Each setter writes an explicit boolean even when the value is false, so the key
                // is always present after a set.
                cosDictionary[PdfNames.Suspects] = new PdfCosBoolean(value);
            }
        }
    }
}
