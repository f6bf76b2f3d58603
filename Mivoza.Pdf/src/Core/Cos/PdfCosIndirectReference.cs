/*
 * Represents a reference to an indirect object by object number and generation number, as in "12 0
 * R". ToString and Save both emit the two numbers followed by R. IsLogicalMatch treats two
 * references as the same when both numbers agree.
 */
using System.Globalization;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosIndirectReference : PdfCosObject
    {
        public PdfCosIndirectReference() : base()
        {
            this.wrapperInstance = PdfCosObjectType.IndirectReference;
        }

        public PdfCosIndirectReference(int objectNumber, int generationNumber) : this()
        {
            this.valuesPosition = objectNumber;
            this.nextFilter = generationNumber;
        }
        public long ObjectNumber
        {
            get { return this.valuesPosition; }
            set { this.valuesPosition = value; }
        }

        public int GenerationNumber
        {
            get { return this.nextFilter; }
            set { this.nextFilter = value; }
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1} R", this.valuesPosition, this.nextFilter);
        }

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.WriteIntegers(saveContext.Stream, new long[] { this.valuesPosition, this.nextFilter });
            PdfTokenWriter.ConnectPage(saveContext.Stream, "R");
        }

        /// <summary>
        /// Compares the number pair, so 5 0 R matches another 5 0 R but not 5 1 R or 6 0 R. Equals
        /// is not overridden, so two references with the same numbers are still distinct objects
        /// outside this method, for example as hash keys.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosIndirectReference otherIndRef = objectToMatch as PdfCosIndirectReference;
            if (otherIndRef == null) return false;
            if (otherIndRef.ObjectNumber == this.ObjectNumber)
            {
                if (otherIndRef.GenerationNumber == this.GenerationNumber)
                {
                    return true;
                }
            }
            return false;
        }

        private long valuesPosition;
        private int nextFilter;
    }
}
