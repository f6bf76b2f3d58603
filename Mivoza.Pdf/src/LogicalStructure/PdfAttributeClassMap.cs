using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents class map.
    /// </summary>
    public class PdfAttributeClassMap
    {
        private PdfCosDictionary pdfCosDictionary;

        /// <summary>
        /// Initializes a new instance of the PdfAttributeClassMap class.
        /// </summary>
        public PdfAttributeClassMap()
        {
            pdfCosDictionary = new PdfCosDictionaryContainer();
        }

        /// <summary>
        /// Initializes a new instance of the PdfAttributeClassMap class.
        /// </summary>
        /// <param name="pdfCosDictionary">The PdfCosDictionary object that contains attribute class map.</param>
        internal PdfAttributeClassMap(PdfCosDictionary pdfCosDictionary)
        {
            this.pdfCosDictionary = pdfCosDictionary;
        }

        /// <summary>
        /// Gets internal dictionary value abstraction that drives the logical structure.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get { return pdfCosDictionary; }
        }

        /// <summary>
        /// Creates mapping for the specified name using specified attribute.
        /// </summary>
        /// <param name="name">The name of attribute.</param>
        /// <param name="attribute">The attribute instance.</param>
        public void CreateMapping(string name, PdfStructureElementAttribute attribute)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            // Key normalisation: for example " Heading " becomes "/Heading" before it is passed to
            // EscapeName, so "Heading" and "/Heading" address the same entry.
            name = name.Trim();

            if (!name.StartsWith("/"))
            {
                name = "/" + name;
            }

            name = PdfSyntaxHelper.EscapeName(name, true);

            pdfCosDictionary[name] = attribute.CosDictionary;
        }

        /// <summary>
        /// Creates mapping for the specified name and value represented by collection.
        /// </summary>
        /// <param name="name">The name of attribute collection.</param>
        /// <param name="attributes">The attribute collection.</param>
        public void CreateMapping(string name, PdfStructureElementAttributeCollection attributes)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (attributes == null)
            {
                throw new ArgumentNullException("attribute");
            }

            name = name.Trim();

            if (!name.StartsWith("/"))
            {
                name = "/" + name;
            }

            name = PdfSyntaxHelper.EscapeName(name, true);

            // The stored value may be a single attribute dictionary or an array, depending on what
            // the collection holds.
            pdfCosDictionary[name] = attributes.UpdateRegistry; // either attribute either attribute array.
        }

        /// <summary>
        /// Removes attribute or attributes array from map.
        /// </summary>
        /// <param name="name">The name of attribute or array to remove.</param>
        public void RemoveMapping(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            name = name.Trim();

            if (!name.StartsWith("/"))
            {
                name = "/" + name;
            }

            name = PdfSyntaxHelper.EscapeName(name, true);
            // The key is normalised exactly as in CreateMapping so that removal finds the stored
            // entry.
            pdfCosDictionary.HideServer(name);
        }

        /// <summary>
        /// Returns array of names that can be used for attribute or sequence of attributes look up.
        /// </summary>
        /// <returns>An array of names that can be used for attribute or sequence of attributes look up.</returns>
        public string[] GetNames()
        {
            var keys = pdfCosDictionary.Keys;

            for (var i = 0; i < keys.Length; i++)
            {
                // Drops the leading slash that every key carries, so for example "/Heading" is
                // returned as "Heading".
                keys[i] = keys[i].Substring(1);
            }

            return keys;
        }
    }
}
