/*
 * Keeps a PDF DSS dictionary in step with three optional item collections: certificates, OCSP
 * responses and CRLs. Loading wraps any existing Certs, OCSPs and CRLs arrays, and assigning a
 * collection stores that collection's own COS array in the dictionary. Each item wraps one COS
 * stream. The collection overrides the Collection hooks, so every insert, replace, remove and
 * clear is repeated on the COS array at the same index, and the two stay aligned.
 */
using System;
using System.Linq;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Filters;
using System.Collections.ObjectModel;
using System.IO;

namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
	/// Represents class for controlling PDF-document DSS dictionary that contains 
	/// validation-related information for signatures.
	/// </summary>
    public class PdfDocumentSecurityStore
    {
        private PdfCosDictionary cosDocumentSecurityStore;
        private PdfDocumentSecurityStoreItemCollection oCertificates;
        private PdfDocumentSecurityStoreItemCollection oOCSPs;
        private PdfDocumentSecurityStoreItemCollection oCRLs;

        /// <summary>
        /// Create empty PdfDocumentSecurityStore.
        /// </summary>
        public PdfDocumentSecurityStore()
        {
            // A new store has all three collections null until one is assigned.
            cosDocumentSecurityStore = new PdfCosDictionaryContainer();
            cosDocumentSecurityStore[PdfNames.Type] = PdfNames.DSS;
        }

        /// <summary>
        /// Loads PdfDocumentSecurityStore from PdfCosDictionary.
        /// </summary>
        /// <param name="cosDocumentSecurityStore">PDF cos document security store dictionary.</param>
        public PdfDocumentSecurityStore(PdfCosDictionary cosDocumentSecurityStore)
        {
            this.cosDocumentSecurityStore = cosDocumentSecurityStore;

            // A missing entry, or one that is not an array, leaves the matching collection null.
            PdfCosArray cosCertificates = cosDocumentSecurityStore[PdfNames.Certs] as PdfCosArray;

            if (cosCertificates != null)
            {
                oCertificates = new PdfDocumentSecurityStoreItemCollection(cosCertificates);
            }

            PdfCosArray cosOCSPs = cosDocumentSecurityStore[PdfNames.OCSPs] as PdfCosArray;

            if (cosOCSPs != null)
            {
                oOCSPs = new PdfDocumentSecurityStoreItemCollection(cosOCSPs);
            }

            PdfCosArray cosCRLs = cosDocumentSecurityStore[PdfNames.CRLs] as PdfCosArray;

            if (cosCRLs != null)
            {
                oCRLs = new PdfDocumentSecurityStoreItemCollection(cosCRLs);
            }
        }

        internal PdfCosDictionary CosDocumentSecurityStore
        {
            get
            {
                return cosDocumentSecurityStore;
            }
        }

        /// <summary>
        /// Certificates collection.
        /// </summary>
        public PdfDocumentSecurityStoreItemCollection Certificates
        {
            get
            {
                return oCertificates;
            }
            set
            {
                oCertificates = value;

                // Null clears the field and writes null under the Certs key.
                if (oCertificates == null)
                {
                    cosDocumentSecurityStore[PdfNames.Certs] = null;
                    return;
                }

                // The dictionary gets the collection's own array, so later Add or Remove calls on
                // the collection change the PDF entry without assigning it again.
                cosDocumentSecurityStore[PdfNames.Certs] = oCertificates.CosDataArray;
            }
        }

        /// <summary>
        /// OCSPS collection.
        /// </summary>
        public PdfDocumentSecurityStoreItemCollection OCSPs
        {
            get
            {
                return oOCSPs;
            }
            set
            {
                oOCSPs = value;

                if (oOCSPs == null)
                {
                    cosDocumentSecurityStore[PdfNames.OCSPs] = null;
                    return;
                }

                cosDocumentSecurityStore[PdfNames.OCSPs] = oOCSPs.CosDataArray;
            }
        }

        /// <summary>
        /// CRLs collection.
        /// </summary>
        public PdfDocumentSecurityStoreItemCollection CertificateRevocationLists
        {
            get
            {
                return oCRLs;
            }
            set
            {
                oCRLs = value;

                if (oCRLs == null)
                {
                    cosDocumentSecurityStore[PdfNames.CRLs] = null;
                    return;
                }

                cosDocumentSecurityStore[PdfNames.CRLs] = oCRLs.CosDataArray;
            }
        }
    }

    /// <summary>
	/// Represents a class for data within the DSS.
	/// </summary>
    public class PdfDocumentSecurityStoreItem
    {
        private PdfCosStream cosItem;

        /// <summary>
        /// Creates new PdfDocumentSecurityStoreItem with data.
        /// </summary>
        /// <param name="data">The raw (non encoded) data.</param>
        public PdfDocumentSecurityStoreItem(byte[] data)
        {
            // Null data is refused; an empty array gives an item with an empty stream.
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            cosItem = new PdfCosStream();
            cosItem.InternalStream = new PdfBlockStream();
            cosItem.InternalStream.Write(data, 0, data.Length);
            // The written stream is replaced by the result of Filter.QuoteResource, and the Filter
            // key below is set to FlateDecode for that stored form.
            cosItem.InternalStream = Filter.QuoteResource(cosItem.InternalStream);
            cosItem[PdfNames.Filter] = PdfNames.FlateDecode;
        }

        internal PdfDocumentSecurityStoreItem(PdfCosStream cosItem)
        {
            this.cosItem = cosItem;
        }

        internal PdfCosStream CosItem
        {
            get
            {
                return cosItem;
            }
        }

        /// <summary>
        /// Gets the raw (non encoded) data <see cref="System.IO.Stream"/>.
        /// </summary>
        public Stream Data
        {
            get
            {
                // Reads through DecodedStream, so callers get the data without the Filter applied.
                return cosItem.DecodedStream;
            }
        }
    }

    /// <summary>
	/// Represents document security store item collection.
	/// </summary>
    public class PdfDocumentSecurityStoreItemCollection : Collection<PdfDocumentSecurityStoreItem>
    {
        private PdfCosArray cosDataArray;

        /// <summary>
        /// Creates new instance of the PdfDocumentSecurityStoreItemCollection class.
        /// </summary>
        public PdfDocumentSecurityStoreItemCollection()
        {
            cosDataArray = new PdfCosArray();
        }

        internal PdfDocumentSecurityStoreItemCollection(PdfCosArray cosDataArray)
        {
            this.cosDataArray = cosDataArray;

            for (int i = 0; i < cosDataArray.Length; i++)
            {
                // Entries that are not streams become items that wrap null, because the as cast
                // yields null.
                PdfDocumentSecurityStoreItem item = new PdfDocumentSecurityStoreItem(cosDataArray[i] as PdfCosStream);
                // Calls the base method directly, so the override's duplicate check and array
                // insert are skipped; the array already holds these entries.
                base.InsertItem(i, item);
            }
        }

        internal PdfCosArray CosDataArray
        {
            get
            {
                return cosDataArray;
            }
        }

        /// <summary>
        /// Inserts item.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newItem"></param>
        protected override void InsertItem(int index, PdfDocumentSecurityStoreItem newItem)
        {
            // An item already in the collection is ignored silently, leaving both lists unchanged.
            // This keeps each index pointing to the same entry in both.
            if (IndexOf(newItem) == -1)
            {
                base.InsertItem(index, newItem);

                cosDataArray.Insert(index, newItem.CosItem);
            }
        }

        /// <summary>
        /// Sets item
        /// </summary>
        /// <param name="index"></param>
        /// <param name="newItem"></param>
        protected override void SetItem(int index, PdfDocumentSecurityStoreItem newItem)
        {
            base.SetItem(index, newItem);

            // No duplicate check here, so the indexer can place the same item at two positions.
            cosDataArray[index] = newItem.CosItem;
        }

        /// <summary>
        /// Removes item at specified index.
        /// </summary>
        /// <param name="index"></param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            // Removes from both lists at the same index to keep them aligned.
            cosDataArray.RemoveAt(index);
        }

        /// <summary>
        /// Clears item collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            cosDataArray.Clear();
        }
    }
}
