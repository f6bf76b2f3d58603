using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents the identifier of a marked-content sequence within a content stream.
    /// </summary>
    public class PdfMarkedContentSequenceIdentifier : IPdfStructureElementContent
    {
        private PdfCosNumber cosNumber;

        /// <summary>
        /// Initializes a new instance of the PdfMarkedContentSequenceIdentifier class.
        /// </summary>
        public PdfMarkedContentSequenceIdentifier()
        {
            cosNumber = new PdfCosNumber();
        }

        /// <summary>
        /// Initializes a new instance of the PdfMarkedContentSequenceIdentifier class.
        /// </summary>
        /// <param name="id">The marked-content sequence identifier.</param>
        public PdfMarkedContentSequenceIdentifier(int id)
        {
            cosNumber = new PdfCosNumber(id);
        }

        /// <summary>
        /// Initializes a new instance of the PdfMarkedContentSequenceIdentifier class.
        /// </summary>
        /// <param name="cosNumber">A PdfCosNumber that represents marked-content sequence identifier .</param>
        internal PdfMarkedContentSequenceIdentifier(PdfCosNumber cosNumber)
        {
            this.cosNumber = cosNumber;
        }

        /// <summary>
        /// Gets internal data abstraction that drives the structure element.
        /// </summary>
        public PdfCosObject CosContent
        {
            get
            {
                return cosNumber;
            }
        }

        /// <summary>
        /// Gets or sets marked-content sequence identifier.
        /// </summary>
        public int Identifier
        {
            get
            {
                // The value is truncated to int; a fractional or out-of-range number in the file
                // does not round-trip.
                return (int)cosNumber.Value;
            }
            set
            {
                // Changes the shared COS number in place, so every holder of CosContent sees the
                // new value.
                cosNumber.Value = value;
            }
        }
    }
}
