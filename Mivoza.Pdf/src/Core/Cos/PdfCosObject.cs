/*
 * Base of the COS value types. Each shown subclass sets wrapperInstance in its constructor so that
 * Type reports its kind, and overrides Save, IsLogicalMatch and, in some cases, ViewAssistant.
 */
using System;
using System.Text;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Cos
{
    public abstract class PdfCosObject
    {
        public PdfCosObject()
        {
        }

        /// <summary>
        /// Fixed ASCII markers with precomputed byte lengths of 6, 9, 8 and 10, one byte per
        /// character. Static initializers run in textual order, so each length field must stay
        /// after its array or it would read null.
        /// </summary>
        internal static byte[] containerHeader = Encoding.UTF8.GetBytes("0 obj\n");
        internal static int optionsHeader = containerHeader.Length;

        internal static byte[] activeVariable = Encoding.UTF8.GetBytes("\nendobj\r\n");
        internal static int wrapperInitialized = activeVariable.Length;

        internal static byte[] nameAvailable = Encoding.UTF8.GetBytes("\nstream\n");
        internal static int managerSet = nameAvailable.Length;

        internal static byte[] childColor = Encoding.UTF8.GetBytes("\nendstream");
        internal static int currentSyncObject = childColor.Length;

        public PdfCosObjectType Type
        {
            get { return this.wrapperInstance; }
        }

        internal void RemoveDisk()
        {
        }

        internal virtual void Save(PdfSaveContext saveContext, long objectNumber)
        {
        }

        internal virtual void UnregisterDeployment()
        {
        }

        internal virtual PdfCosObject ViewAssistant()
        {
            return this;
        }

        /// <summary>
        /// Returns false unless overridden; the value types override it to compare content.
        /// </summary>
        protected internal virtual bool IsLogicalMatch(PdfCosObject objectToMatch)
        {
            return false;
        }

        internal PdfCosObjectType wrapperInstance;
    }
}
