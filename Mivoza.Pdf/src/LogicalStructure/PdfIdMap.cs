using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents a map of unique element identifier to it's logical structure element.
    /// </summary>
    public class PdfIdMap
    {
        /// <summary>
        /// A managed cache that sits beside the ID tree; only entries set through this instance
        /// appear in it.
        /// </summary>
        private Dictionary<string, PdfStructureElement> dictionary;
        private PdfNameTree idTree;
        private PdfFixedDocument document;

        /// <summary>
        /// Initializes a new instance of the PdfIdMap class.
        /// </summary>
        public PdfIdMap()
        {
            idTree = new PdfNameTree();
            dictionary = new Dictionary<string, PdfStructureElement>();
        }

        /// <summary>
        /// Initializes a new instance of the PdfIdMap class.
        /// </summary>
        /// <param name="cosDictionary">A PdfCosDictionary that specifies ID map.</param>
        /// <param name="document">The document the ID tree was loaded from.</param>
        internal PdfIdMap(PdfCosDictionary cosDictionary, PdfFixedDocument document)
        {
            idTree = new PdfNameTree(cosDictionary);
            dictionary = new Dictionary<string, PdfStructureElement>();
            this.document = document;
        }

        /// <summary>
        /// Exposes the ID tree's COS object so that it can be written into the structure tree root.
        /// </summary>
        internal PdfCosObject BuildBuilder
        {
            get
            {
                return idTree.UpdateRegistry;
            }
        }

        /// <summary>
        /// Gets or sets value of element identified by identifier.
        /// </summary>
        /// <param name="identifier"> A byte string representing the element identifier </param>
        /// <returns> Gets the element identified by identifier. </returns>
        public PdfStructureElement this[string identifier]
        {
            get
            {
                if (identifier == null)
                {
                    throw new ArgumentNullException("identifier cannot be null.");
                }

                PdfStructureElement structureElement = null;

                // Elements set on this instance are found in the cache; entries that exist only in a
                // loaded ID tree are read from the tree and mapped to the document's element.
                if (dictionary.ContainsKey(identifier))
                {
                    structureElement = dictionary[identifier];
                }
                else if (document != null)
                {
                    PdfCosDictionary elementDictionary = idTree.SearchPartition(identifier) as PdfCosDictionary;
                    if (elementDictionary != null && !document.SortPath.TryGetValue(elementDictionary, out structureElement))
                    {
                        structureElement = new PdfStructureElement(elementDictionary, document);
                    }
                }

                return structureElement;
            }

            set
            {
                if (identifier == null)
                {
                    throw new ArgumentNullException("identifier cannot be null.");
                }

                // Assigning null removes the entry from both the cache and the tree, so the two
                // stay in step; a new value replaces the tree's entry for the identifier.
                if (value != null)
                {
                    dictionary[identifier] = value;
                    idTree.SearchPlugin(identifier);
                    idTree.BuildBuilder(identifier, value.CosDictionary);
                }
                else
                {
                    dictionary.Remove(identifier);
                    idTree.SearchPlugin(identifier);
                }
            }
        }
    }
}
