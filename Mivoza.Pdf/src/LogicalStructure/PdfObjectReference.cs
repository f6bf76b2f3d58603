using System;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents a reference to an entire PDF object to be treated as a structure element content.
    /// </summary>
    public class PdfObjectReference : IPdfStructureElementContent
    {
        private PdfCosDictionary cosDictionary;
        /// <summary>
        /// Page is never filled from Pg when loading, so for loaded references it is null until
        /// set.
        /// </summary>
        private PdfPage page;

        /// <summary>
        /// Initializes a new instance of the PdfObjectReference class.
        /// </summary>
        public PdfObjectReference()
        {
            cosDictionary = new PdfCosDictionaryContainer();
            // A new reference is typed OBJR, which sets it apart from MCR references in the kids
            // of a structure element.
            cosDictionary[PdfNames.Type] = PdfNames.OBJR;
        }

        /// <summary>
        /// Initializes a new instance of the PdfObjectReference class.
        /// </summary>
        /// <param name="cosDictionary">A PdfCosDictionary that represents a reference to an entire PDF object.</param>
        internal PdfObjectReference(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
        }

        /// <summary>
        /// Gets internal data abstraction that drives the structure element.
        /// </summary>
        public PdfCosObject CosContent
        {
            get { return cosDictionary; }
        }

        /// <summary>
        /// Gets or sets page that is referenced.
        /// </summary>
        public PdfPage Page
        {
            get
            {
                return page;
            }

            set
            {
                page = value;
                cosDictionary[PdfNames.Pg] = (page != null) ? page.CosDictionary : null;
            }
        }

        /// <summary>
        /// Gets or sets stream that is referenced.
        /// </summary>
        public PdfCosDictionaryContainer Stream
        {
            get
            {
                // Returns null when Obj is absent or is not a dictionary container.
                return cosDictionary[PdfNames.Obj] as PdfCosDictionaryContainer;
            }

            set
            {
                cosDictionary[PdfNames.Obj] = value;
            }
        }
    }
}
