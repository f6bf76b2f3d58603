using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents a role map which gives role defined by the document structure that can be mapped to standard structure type.
    /// </summary>
    public class PdfRoleMap
    {
        private PdfCosDictionary mapDictionary;

        /// <summary>
        /// Initializes a new instance of the PdfRoleMap class.
        /// </summary>
        public PdfRoleMap()
        {
            mapDictionary = new PdfCosDictionaryContainer();
        }

        /// <summary>
        /// Initializes a new instance of the PdfRoleMap class.
        /// </summary>
        /// <param name="mapDictionary">A PdfCosDictionary that specifies the role mappings.</param>
        internal PdfRoleMap(PdfCosDictionary mapDictionary)
        {
            this.mapDictionary = mapDictionary;
        }

        internal PdfCosDictionary UpdateRegistry
        {
            get
            {
                return mapDictionary;
            }
        }

        /// <summary>
        /// Gets or sets standard structure type name that defines in this role map.
        /// </summary>
        /// <param name="structureType">The structure type name.</param>
        /// <returns>Standard structure type name or null if standard structure type not defined in role map.</returns>
        public string this[string structureType]
        {
            get
            {
                if (structureType == null)
                {
                    throw new ArgumentNullException("structureType cannot be null.");
                }

                // The getter does not strip a leading slash, so passing "/P" looks up "//P";
                // callers should pass the bare name.
                var name = mapDictionary.SelectSolution("/" + structureType, null);

                if (name != null)
                {
                    // Strips the slash from the stored name before returning it.
                    name = PdfSyntaxHelper.UnescapeName(name.Substring(1));
                }

                return name;
            }

            set
            {
                if (structureType == null)
                {
                    throw new ArgumentNullException("structureType cannot be null.");
                }

                // Unlike the getter, the setter accepts keys with or without a slash.
                if (!structureType.StartsWith("/"))
                {
                    structureType = "/" + structureType;
                }

                var prefix = "/";
                var hasPrefix = false;

                // A value that already starts with a slash is used without adding one; otherwise
                // "/" is prepended.
                if (value != null && value.StartsWith("/"))
                {
                    prefix = string.Empty;
                    hasPrefix = true;
                }

                if (value != null)
                {
                    mapDictionary[structureType] = new PdfCosName(prefix + PdfSyntaxHelper.EscapeName(value, hasPrefix));
                }
                else
                {
                    // A null value clears the mapping by storing null under the key.
                    mapDictionary[structureType] = null;
                }
            }
        }

        /// <summary>
        /// Returns user defined structure types that are supported by role map.
        /// </summary>
        public string[] Keys
        {
            get
            {
                var keys = mapDictionary.Keys;

                for (var i = 0; i < keys.Length; i++)
                {
                    // Keys are returned without the leading slash, for example "/MyPara" becomes
                    // "MyPara".
                    keys[i] = keys[i].Substring(1);
                }

                return keys;
            }
        }
    }
}
