namespace Mivoza.Pdf.NetStandard
{
	using System;
	using System.Resources;

    using Mivoza.Pdf.Standards;
    using Mivoza.Pdf.Core.Security;

    /// <summary>
    /// Holds the state used while writing one document: the formatter, the output stream, the
    /// security handler, per-object byte offsets and the trailer position.
    /// </summary>
    internal class PdfSaveContext
    {
        private PdfStandardFormatter standardFormatter;
        private int index;
        private System.IO.Stream valuesStream;
        private PdfSecurityHandler securityHandler;
        private long[] objectBytes;
        private long trailerBytePosition;
        private bool lockEncryption;

        internal PdfSaveContext(int index, System.IO.Stream valuesStream, PdfSecurityHandler securityHandler, bool lockEncryption)
        {
            this.index = index;
            this.valuesStream = valuesStream;
            // JoinSymbol exposes this value read-only, so it cannot change after construction.
            this.lockEncryption = lockEncryption;
            this.securityHandler = securityHandler;
        }

        internal PdfStandardFormatter StandardFormatter
        {
            get
            {
                return this.standardFormatter;
            }

            set
            {
                this.standardFormatter = value;
            }
        }

        internal int SaveId
        {
            get
            {
                return this.index;
            }
        }

        internal System.IO.Stream Stream
        {
            get
            {
                return this.valuesStream;
            }
        }

        internal PdfSecurityHandler SecurityHandler
        {
            get
            {
                return this.securityHandler;
            }

            set
            {
                this.securityHandler = value;
            }
        }

        internal long[] ObjectOffsets
        {
            get
            {
                return this.objectBytes;
            }

            set
            {
                this.objectBytes = value;
            }
        }

        internal long TrailerPosition
        {
            get
            {
                return this.trailerBytePosition;
            }

            set
            {
                this.trailerBytePosition = value;
            }
        }

        internal bool JoinSymbol
        {
            get
            {
                return this.lockEncryption;
            }
        }

        /// <summary>
        /// Grows the offset table so that index value is valid; the table length becomes value + 1,
        /// and existing entries keep their offsets.
        /// </summary>
        internal void EnsureObjectOffsetCapacity(long value)
        {
            Array.Resize<long>(ref this.objectBytes, (int)(value + 1));
        }
    }
}
