using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    // Simple reference to indirect object. During loading is allocated. Saving operation uses assigned numbers (stable after each save operation).
    internal class PdfCosObjectReference : PdfCosObject
    {
        private long objectNumber = 0;
        private int generationNumber = 0;

        public PdfCosObjectReference() : base()
        {
            // Written as "n g R"; it refers to a numbered object but holds no content.
            this.wrapperInstance = PdfCosObjectType.IndirectReference;
        }

        public PdfCosObjectReference(int objectNumber, int generationNumber) : this()
        {
            this.objectNumber = objectNumber;
            this.generationNumber = generationNumber;
        }

        // Gets or sets object number.
        public long ObjectNumber
        {
            get
            {
                return this.objectNumber;
            }
            set
            {
                this.objectNumber = value;
            }
        }

        // Gets or sets generation number.
        public int GenerationNumber
        {
            get
            {
                return this.generationNumber;
            }
            set
            {
                this.generationNumber = value;
            }
        }

        public virtual string ToReferenceString()
        {
            // Always uses invariant culture so numbers never carry locale separators, for example
            // "12 0 R".
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} R", this.objectNumber, this.generationNumber);
        }

        // Serializes object as PDF object.
        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.WriteIntegers(saveContext.Stream, this.objectNumber, this.generationNumber);
            PdfTokenWriter.ConnectPage(saveContext.Stream, "R");
        }
        /// <summary>
        /// Two references match only when both object and generation numbers are equal; any other
        /// type never matches.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            var innerObject = objectToMatch as PdfCosObjectReference;

            if (innerObject == null)
            {
                return false;
            }

            if (innerObject.ObjectNumber == this.ObjectNumber)
            {
                return innerObject.GenerationNumber == this.GenerationNumber;
            }

            return false;
        }
    }
}
