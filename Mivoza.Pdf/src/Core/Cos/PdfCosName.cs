/*
 * Holds a PDF name such as /Type, checked on every assignment to be non-empty and to start with a
 * slash. Save escapes the name through EscapeName, while ToString returns the raw text.
 * Value-based Equals and GetHashCode let names serve as dictionary keys, as in the entries walked
 * during saving.
 */
using System;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public class PdfCosName : PdfCosObject
    {
        public PdfCosName() : base()
        {
            this.wrapperInstance = PdfCosObjectType.Name;
        }

        public PdfCosName(string value) : this()
        {
            this.Value = value;
        }

        public string Value
        {
            get { return this.value; }

            set
            {
                // Null and "" throw ArgumentNullException, "Type" throws ArgumentException, and
                // "/Type" is stored. The constructor assigns through this property, so the same
                // checks apply there.
                if (value == null || value.Length == 0)
                {
                    throw new ArgumentNullException("Value cannot be null or empty.");
                }

                if (!value.StartsWith("/"))
                {
                    throw new ArgumentException("PDF names must start with /.");
                }

                this.value = value;
                base.RemoveDisk();
            }
        }

        public override string ToString()
        {
            return this.value;
        }

        internal override void Save(PdfSaveContext saveContext, long objectNumber)
        {
            PdfTokenWriter.ConnectPage(saveContext.Stream, PdfSyntaxHelper.EscapeName(this.value, true));
        }

        protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            PdfCosName otherName = objectToMatch as PdfCosName;
            if (otherName == null) return false;
            return (otherName.Value == this.Value);
        }

        /// <summary>
        /// Returns a new PdfCosName with the same text, where the base version returns this same
        /// instance.
        /// </summary>
        internal override PdfCosObject ViewAssistant()
        {
            return new PdfCosName(this.value);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PdfCosName source)) return false;

            return (this.value.CompareTo(source.Value) == 0);
        }

        public override int GetHashCode()
        {
            return this.value.GetHashCode();
        }

        protected string value;
    }
}
