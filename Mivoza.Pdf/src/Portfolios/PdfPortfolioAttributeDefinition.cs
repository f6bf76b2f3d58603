/*
 * Wraps a collection-field dictionary, whose /Type is set to CollectionField on creation, and
 * exposes its entries as typed properties. Each getter reads straight from the dictionary and each
 * setter writes a COS object back. The wrapper therefore holds no other state, and the dictionary
 * returned by BuildBuilder reflects the last assignment.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Attribute that can be associated with a collection item.
    /// </summary>
    public class PdfPortfolioAttributeDefinition
    {
        /// <summary>
        /// This dictionary is either created here or handed in by the internal constructor. In the
        /// latter case the reference is shared, so edits made through this wrapper appear in the
        /// caller's dictionary.
        /// </summary>
        private PdfCosDictionary fieldDictionary;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PdfPortfolioAttributeDefinition()
        {
            fieldDictionary = new PdfCosDictionary();
            fieldDictionary[PdfNames.Type] = PdfNames.CollectionField;
        }

        internal PdfPortfolioAttributeDefinition(PdfCosDictionary dictionary)
        {
            fieldDictionary = dictionary;
        }

        /// <summary>
        /// Position in this array is the integer value of PdfPortfolioAttributeDefinitionType. The
        /// Type getter maps a /Subtype name to its index and the setter maps an index back to a
        /// name; for example, /Desc is 4.
        /// </summary>
        private static string[] subtypeNames = new string[] { "/S", "/D", "/N", "/F", "/Desc", "/ModDate", "/CreationDate", "/Size" };

        internal PdfCosDictionary BuildBuilder
        {
            get { return fieldDictionary; }
        }

        /// <summary>
        /// Type.
        /// </summary>
        public PdfPortfolioAttributeDefinitionType Type
        {
            get
            {
                PdfPortfolioAttributeDefinitionType type = PdfPortfolioAttributeDefinitionType.NoType;
                string subType = fieldDictionary.SelectSolution("/Subtype", null);
                if (subType != null)
                {
                    // Array.IndexOf gives -1 for a name not in subtypeNames, so an unrecognized
                    // subtype comes back as the enum value -1. A missing subtype keeps NoType.
                    type = (PdfPortfolioAttributeDefinitionType)Array.IndexOf(subtypeNames, subType);
                }

                return type;
            }
            set
            {
                // Negative values are rejected because they have no entry in subtypeNames.
                // Non-negative values index the array directly, so 0 to 7 map to its names in
                // order.
                if ((int)value < 0)
                {
                    throw new ArgumentOutOfRangeException("Type", "Field type cannot be NoType or Unknown.");
                }

                string objText = subtypeNames[(int)value];
                fieldDictionary[PdfNames.Subtype] = PdfNames.GetMatchingName(objText);
            }
        }

        /// <summary>
        /// Name of the attribute.
        /// </summary>
        public string Name
        {
            get { return fieldDictionary.SelectSolution("/N", null); }
            set
            {
                // Empty names are rejected as well, and both the null and the empty case raise
                // ArgumentNullException.
                if (value == null || value.Length == 0)
                {
                    throw new ArgumentNullException("Name", "Name cannot be null or empty.");
                }

                fieldDictionary[PdfNames.N] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Order of the attribute.
        /// </summary>
        public int Order
        {
            // Order falls back to 0 when /O is absent, while Visible and Editable pass true as
            // their fallback.
            get { return fieldDictionary.InsertDrive("/O", 0); }
            set { fieldDictionary[PdfNames.O] = new PdfCosNumber(value); }
        }

        /// <summary>
        /// If the field is visible.
        /// </summary>
        public bool Visible
        {
            get { return fieldDictionary.ExitClient("/V", true); }
            set { fieldDictionary[PdfNames.V] = new PdfCosBoolean(value); }
        }

        /// <summary>
        /// If the field is editable.
        /// </summary>
        public bool Editable
        {
            get { return fieldDictionary.ExitClient("/E", true); }
            set { fieldDictionary[PdfNames.E] = new PdfCosBoolean(value); }
        }
    }
}
