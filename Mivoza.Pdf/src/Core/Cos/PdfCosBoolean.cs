/*
 * Represents a COS boolean that serializes as the keyword true or false, with one shared instance
 * kept for each value.
 */
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosBoolean : PdfCosObject
    {
        private bool boolValue;

        /// <summary>
        /// Both shared instances are created when the type loads, so the null checks in True and
        /// False only fire if these private fields are later set to null.
        /// </summary>
        private static PdfCosBoolean trueInstance = new PdfCosBoolean(true);

        private static PdfCosBoolean falseInstance = new PdfCosBoolean(false);

        public PdfCosBoolean()
        {
            wrapperInstance = PdfCosObjectType.Bool;
        }

        public PdfCosBoolean(bool value)
            : this()
        {
            boolValue = value;
        }

        public static PdfCosBoolean True
        {
            get
            {
                if (trueInstance == null)
                {
                    trueInstance = new PdfCosBoolean(true);
                }
                return trueInstance;
            }
        }

        public static PdfCosBoolean False
        {
            get
            {
                if (falseInstance == null)
                {
                    falseInstance = new PdfCosBoolean(false);
                }
                return falseInstance;
            }
        }

        public bool Value
        {
            get
            {
                return boolValue;
            }
            set
            {
                boolValue = value;
                // Every write goes through RemoveDisk, even when the new value equals the old one.
                RemoveDisk();
            }
        }

        public override string ToString()
        {
            if (!boolValue)
            {
                return "false";
            }
            return "true";
        }

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.ConnectPage(saveContext.Stream, boolValue ? "true" : "false");
        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosBoolean pdfCosBoolean = objectToMatch as PdfCosBoolean;
            if (pdfCosBoolean == null)
            {
                return false;
            }
            // Matches only another PdfCosBoolean holding the same value.
            return pdfCosBoolean.Value == Value;
        }

        /// <summary>
        /// Returns a new instance, so a copy of True is not the shared True object.
        /// </summary>
        internal override PdfCosObject ViewAssistant()
        {
            return new PdfCosBoolean(boolValue);
        }
    }
}
