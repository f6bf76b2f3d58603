using System;
using System.Collections.ObjectModel;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents collection of attribute class names.
    /// </summary>
    public class PdfAttributeClassCollection : Collection<string>
    {
        // either cosArray or cosName has value, the other may be null.
        private PdfCosArray cosArray;
        /// <summary>
        /// Exactly one of cosArray and cosName backs the list; a single bare name stays a name
        /// until the first edit promotes it to an array.
        /// </summary>
        private PdfCosName cosName;

        /// <summary>
        /// Initializes a new instance of the PdfAttributeClassCollection class.
        /// </summary>
        public PdfAttributeClassCollection()
        {
            cosArray = new PdfCosArray();
        }

        /// <summary>
        /// Initializes a new instance of the PdfAttributeClassCollection class.
        /// </summary>
        /// <param name="cosArray">The PdfCosArray object that contains attribute class names array.</param>
        internal PdfAttributeClassCollection(PdfCosArray cosArray)
        {
            // Non-name entries are kept as null items so that managed indexes stay aligned with
            // array positions.
            this.cosArray = cosArray;

            for (var i = 0; i < cosArray.Length; i++)
            {
                if (cosArray[i] is PdfCosName name)
                {
                    // The base insert is used here so that loading does not go through the
                    // validating override or write back into the array.
                    base.InsertItem(i, name.Value);
                }
                else
                {
                    base.InsertItem(i, null);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the PdfAttributeClassCollection class.
        /// </summary>
        /// <param name="cosName">The PdfCosName object that contains attribute class name.</param>
        internal PdfAttributeClassCollection(PdfCosName cosName)
        {
            this.cosName = cosName;
            // A single name is loaded as a one-item list without building an array, so an unedited
            // single class is written back as a name.
            base.InsertItem(0, cosName.Value);
        }

        /// <summary>
        /// Returns whichever COS object currently backs the collection: the name while it is still
        /// single, otherwise the array.
        /// </summary>
        internal PdfCosObject BuildBuilder
        {
            get
            {
                // either cosName or cosArray has value.
                if (cosArray == null)
                {
                    return cosName;
                }

                return cosArray;
            }
        }

        /// <summary>
        /// Promotes a single name to a one-element array so that index-based edits have an array to
        /// work on.
        /// </summary>
        private void EnsureArray()
        {
            if (cosArray == null)
            {
                cosArray = new PdfCosArray();

                if (cosName != null)
                {
                    cosArray.Add(cosName);
                    cosName = null;
                }
            }
        }

        /// <summary>
        /// Inserts an element named in this collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which newItem should be inserted.</param>
        /// <param name="newItem">The class name to insert in the collection</param>
        protected override void InsertItem(int index, string newItem)
        {
            // Empty strings are rejected as well, because a name written to the file must have a
            // body after the slash.
            if (string.IsNullOrEmpty(newItem))
            {
                throw new ArgumentNullException("Attribute class name cannot be null or empty.");
            }

            // The same promotion as EnsureArray, but done inline; the parameterless constructor
            // already creates an array, so this branch only runs for a single loaded name.
            if (cosArray == null)
            {
                if (cosName != null)
                {
                    cosArray = new PdfCosArray();
                    cosArray.Add(cosName);
                    cosName = null;
                }
            }

            // The managed list keeps the trimmed name without a slash, while the COS array gets
            // the slash-prefixed form.
            newItem = newItem.Trim();

            // insert value in the collection
            base.InsertItem(index, newItem);

            if (!newItem.StartsWith("/"))
            {
                newItem = "/" + newItem;
            }

            newItem = PdfSyntaxHelper.EscapeName(newItem, true);

            // The index is shared by both lists; this holds only while they stay the same length.
            cosArray.Insert(index, new PdfCosName(newItem));
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="newItem">The class name to insert in the collection</param>
        protected override void SetItem(int index, string newItem)
        {
            if (string.IsNullOrEmpty(newItem))
            {
                throw new ArgumentNullException("Attribute class name cannot be null or empty.");
            }

            newItem = newItem.Trim();

            base.SetItem(index, newItem);

            if (!newItem.StartsWith("/"))
            {
                newItem = "/" + newItem;
            }

            newItem = PdfSyntaxHelper.EscapeName(newItem, true);

            EnsureArray();
            // Promotion to an array must happen before the indexed write, because a lone name has
            // no indexer.
            cosArray[index] = new PdfCosName(newItem);
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove</param>
        protected override void RemoveItem(int index)
        {
            // The managed list and the COS array are updated together so that positions keep
            // matching.
            base.RemoveItem(index);
            EnsureArray();
            cosArray.RemoveAt(index);
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            EnsureArray();
            cosArray.Clear();
        }
    }
}
