using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents a reference to a graphics object of PDF file to be used as structure element content.
    /// </summary>
    public class PdfMarkedContentReference : IPdfStructureElementContent
    {
        private PdfCosDictionary cosDictionary;
        private PdfPage page;
        /// <summary>
        /// Stream is not read back from Stm on load, so it is null until it is assigned.
        /// </summary>
        private PdfFormXObject stream;

        /// <summary>
        /// Initializes a new instance of the PdfMarkedContentReference class.
        /// </summary>
        public PdfMarkedContentReference()
        {
            cosDictionary = new PdfCosDictionaryContainer();
            // A new reference is marked with the MCR type, which sets it apart from a bare integer
            // MCID.
            cosDictionary[PdfNames.Type] = PdfNames.MCR;
        }

        /// <summary>
        /// Initializes a new instance of the PdfMarkedContentReference class.
        /// </summary>
        /// <param name="cosDictionary">A PdfCosDictionary that represents a reference to a graphics object</param>
        /// <param name="document">A PdfFixedDocument that the PdfCosDictionary references to.</param>
        internal PdfMarkedContentReference(PdfCosDictionary cosDictionary, PdfFixedDocument document)
        {
            this.cosDictionary = cosDictionary;

            // When Pg is missing or is not a dictionary, Page stays null.
            var pageDictionary = cosDictionary[PdfNames.Pg] as PdfCosDictionary; // Page can be indirect object.

            if (pageDictionary != null)
            {
                // We need to find page in this document.
                var pageIndex = document.Pages.IndexOf(pageDictionary);

                // A page dictionary that is not part of this document leaves Page null, although
                // Pg stays in the dictionary.
                if (pageIndex != -1)
                {
                    page = document.Pages[pageIndex];
                }
            }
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
                // Setting null writes null under Pg, keeping the object and the dictionary
                // consistent.
                cosDictionary[PdfNames.Pg] = (page != null) ? page.CosDictionary : null;
            }
        }

        /// <summary>
        /// Gets or sets graphics object that is referenced.
        /// </summary>
        public PdfFormXObject Stream
        {
            get
            {
                return stream;
            }

            set
            {
                stream = value;
                cosDictionary[PdfNames.Stm] = (stream != null) ? stream.CosDictionary : null;
            }
        }

        /// <summary>
        /// Gets or sets marked-content sequence identifier.
        /// </summary>
        public int Identifier
        {
            get
            {
                // A missing MCID reads as 0, which cannot be told apart from an explicit 0.
                return cosDictionary.InsertDrive(PdfNames.MCID, 0);
            }
            set
            {
                cosDictionary[PdfNames.MCID] = new PdfCosNumber(value);
            }
        }
    }
}
