/*
 * Represents an indirect reference as an object number and generation, written as two integers
 * followed by R.
 */
using Mivoza.Pdf.Core.Cos;
using System.Globalization;

namespace Mivoza.Pdf.NetStandard
{
    internal class PdfReference : PdfCosObject
    {
        private long number;
        private int generation;
        public PdfReference() { wrapperInstance = PdfCosObjectType.IndirectReference; }

        public PdfReference(int number, int generation) : this() { this.number = number; this.generation = generation; }

        public long ObjectNumber
        {
            get { return number; }
            set { number = value; }
        }

        /// <summary>
        /// Gets or sets the generation that follows the object number in the written reference.
        /// </summary>
        public int RebuildStream
        {
            get { return generation; }
            set { generation = value; }
        }

        /// <summary>
        /// Uses the invariant culture, so number 12 with generation 0 always gives "12 0 R".
        /// </summary>
        public virtual string ToReferenceString() => string.Format(CultureInfo.InvariantCulture, "{0} {1} R", number, generation);

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.WriteIntegers(saveContext.Stream, number, generation);
            PdfTokenWriter.ConnectPage(saveContext.Stream, "R");
        }

        /// <summary>
        /// Non-reference objects never match; two references match only when both ObjectNumber and
        /// RebuildStream are equal.
        /// </summary>
        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfReference other = objectToMatch as PdfReference;
            if (other == null)
            {
                return false;
            }
            if (other.ObjectNumber != ObjectNumber)
            {
                return false;
            }
            return other.RebuildStream == RebuildStream;
        }
    }
}
