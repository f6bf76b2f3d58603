using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>Represents structure element attribute.</summary>
	public class PdfStructureElementAttribute
    {
        private PdfCosDictionary cosDictionary;

        /// <summary>Creates a new instance of the <see cref="PdfStructureElementAttribute"/> class.</summary>
        public PdfStructureElementAttribute()
        {
            // A new attribute starts as an empty dictionary; derived types add their owner key.
            cosDictionary = new PdfCosDictionaryContainer();
        }

        /// <summary>
        /// Wraps an existing attribute dictionary without copying it, so edits go to the document's
        /// object.
        /// </summary>
        internal PdfStructureElementAttribute(PdfCosDictionary attributeDictionary)
        {
            cosDictionary = attributeDictionary;
        }

        /// <summary>Gets the internal Cos object (for internal use).</summary>
        public PdfCosDictionary CosDictionary
        {
            get
            {
                return cosDictionary;
            }
        }
    }
}
