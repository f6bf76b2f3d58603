/*
 * Wraps one double as a PDF number that is compared and hashed by value. Save hands the value to
 * WriteNumbers, while ToString applies its own invariant format.
 */
using System.Globalization;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosNumber : PdfCosObject
    {
        public PdfCosNumber()
            : base()
        {
            this.wrapperInstance = PdfCosObjectType.Number;
        }

        public PdfCosNumber(double value) : this()
        {
            this.uriMap = value;
        }

        public double Value
        {
            get { return this.uriMap; }

            set
            {
                this.uriMap = value;
                base.RemoveDisk();
            }
        }

        public override string ToString()
        {
            // Gives up to nine decimals, no grouping and a dot separator in every culture: 1.5
            // gives "1.5", 2.0 gives "2", and 1.0/3 gives "0.333333333".
            return uriMap.ToString("0.#########", CultureInfo.InvariantCulture);
        }

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.WriteNumbers(saveContext.Stream, new double[] { this.uriMap });
        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosNumber otherNumber = objectToMatch as PdfCosNumber;
            if (otherNumber == null) return false;
            return (otherNumber.Value == this.Value);
        }

        /// <summary>
        /// Returns a fresh PdfCosNumber with the same value, so setting Value on the copy leaves
        /// this one unchanged.
        /// </summary>
        internal override PdfCosObject ViewAssistant()
        {
            return new PdfCosNumber(this.uriMap);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PdfCosNumber source)) return false;

            // Uses plain double equality, so 0.0 equals -0.0 here and in IsLogicalMatch.
            return (this.uriMap == source.Value);
        }

        public override int GetHashCode()
        {
            return this.uriMap.GetHashCode();
        }

        private double uriMap;
    }
}
