/*
 * Wraps a dictionary of named attribute values for one portfolio item and exposes it through a
 * string indexer and a key list. Callers pass plain strings, and every access escapes them with
 * PdfSyntaxHelper and prefixes a slash to form the stored name; Keys reverses that. The Type entry
 * is reserved: a new instance writes it, the setter refuses it and Keys hides it.
 */
using System;

using System.Collections.Generic;

using Mivoza.Pdf.NetStandard;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents portfolio item attributes.
    /// </summary>
    public class PdfPortfolioItemAttributes
    {
        /// <summary>
        /// Either created here or the dictionary handed to the internal constructor, so writes
        /// through the indexer land in that same dictionary object.
        /// </summary>
        private PdfCosDictionary dictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.Portfolios.PdfPortfolioItemAttributes"/> class.
        /// </summary>
        public PdfPortfolioItemAttributes()
        {
            this.dictionary = new PdfCosDictionary();
            this.dictionary[PdfNames.Type] = PdfNames.CollectionItem;
        }

        /// <param name="info">Collection item dictionary.</param>
        internal PdfPortfolioItemAttributes(PdfCosDictionary info)
        {
            this.dictionary = info;
        }

        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return this.dictionary;
            }
        }

        /// <summary>
        /// Gets or sets item attribute value.
        /// </summary>
        /// <param name="attributeKey">Attribute key.</param>
        public PdfCosObject this[string attributeKey]
        {
            get
            {
                // Null or empty keys fail before escaping, in both the getter and the setter.
                if (string.IsNullOrEmpty(attributeKey))
                {
                    throw new ArgumentNullException("attributeKey", "Attribute key cannot be null or empty.");
                }

                // Keys are stored as PDF names, so the lookup adds the leading slash after
                // converting the key through PdfSyntaxHelper.
                attributeKey = "/" + PdfSyntaxHelper.EscapeName(attributeKey);
                return this.dictionary[attributeKey];
            }
            set
            {
                if (string.IsNullOrEmpty(attributeKey))
                {
                    throw new ArgumentNullException("attributeKey", "Attribute key cannot be null or empty.");
                }

                // The check runs on the unescaped string and is case-sensitive, so only exactly
                // "Type" is refused. The getter has no such check and can read the type entry.
                if (attributeKey == "Type")
                {
                    throw new ArgumentException("'Type' is a reserved key, it cannot be used as an attribute key.", "attributeKey");
                }

                attributeKey = "/" + PdfSyntaxHelper.EscapeName(attributeKey);
                // A null value removes the entry through HideServer rather than storing a null.
                if (value != null)
                {
                    this.dictionary[attributeKey] = value;
                }
                else
                {
                    this.dictionary.HideServer(attributeKey);
                }
            }
        }

        /// <summary>
        /// Gets all keys.
        /// </summary>
        public string[] Keys
        {
            get
            {
                List<string> result = new List<string>();

                string[] keys = this.dictionary.Keys;
                for (int n = 0; n < keys.Length; n++)
                {
                    // Stored keys carry a leading slash, which Substring(1) strips before
                    // unescaping. For a key without escaped characters, a stored "/Author" comes
                    // back as "Author".
                    if (keys[n] != "/Type")
                    {
                        string key = PdfSyntaxHelper.UnescapeName(keys[n].Substring(1));
                        result.Add(key);
                    }
                }

                return result.ToArray();
            }
        }
    }
}
