using System;
using System.Security.Cryptography.X509Certificates;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Specifies the abstract base class that represents value of a signature dictionary.
    /// </summary>
    public abstract class PdfBaseDigitalSignature
    {
        /// <summary>
        /// Contains stream object for this signature.
        /// </summary>
        private SignaturePlaceholderDictionary signatureStream;

        /// <summary>
        /// Contains certificate used to sign the document.
        /// </summary>
        protected X509Certificate2 certificate;

        /// <summary>
        /// Specifies digest algorithm used to sign the document.
        /// </summary>
        protected PdfDigitalSignatureDigestAlgorithm digestAlgorithm;

        /// <summary>
        /// Value of Contents key of signature dictionary.
        /// </summary>
        protected int contentsLength = 4;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the PdfBaseDigitalSignature class.
        /// </summary>
        protected PdfBaseDigitalSignature()
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the stream object which contains the signature dictionary.
        /// </summary>
        internal SignaturePlaceholderDictionary CopyStream
        {
            get { return this.signatureStream; }
            set { this.signatureStream = value; }
        }

        /// <summary>
        /// Gets signature dictionary.
        /// </summary>
        public PdfCosDictionary SignatureDictionary
        {
            // This returns the stream itself, so any change made through the dictionary changes
            // the signature stream directly.
            get { return this.signatureStream; }
        }

        /// <summary>
        /// Gets or sets the physical location of the signer.
        /// </summary>
        public string Location
        {
            // These accessors read and write the signature stream directly, so CopyStream must be
            // set before any of them is used.
            get { return this.signatureStream.GetKeyValueAsString(PdfNames.Location, ""); }
            // Assigning null removes the entry through a null value, and the getter then returns
            // an empty string.
            set { this.signatureStream[PdfNames.Location] = value != null ? new PdfCosString(value) : null; }
        }

        /// <summary>
        /// Gets or sets the signing reason.
        /// </summary>
        public string Reason
        {
            get { return this.signatureStream.GetKeyValueAsString(PdfNames.Reason, ""); }
            set { this.signatureStream[PdfNames.Reason] = value != null ? new PdfCosString(value) : null; }
        }

        /// <summary>
        /// Gets or sets the name of signer.
        /// </summary>
        /// <remarks>If actual signer certificate set the email address in signer certificate will be read and set automatically.</remarks>
        public string Name
        {
            get { return this.signatureStream.GetKeyValueAsString(PdfNames.Name, ""); }
            set { this.signatureStream[PdfNames.Name] = value != null ? new PdfCosString(value) : null; }
        }

        /// <summary>
        /// Gets or sets the information provided by the signer to enable a recipient to contact the signer to verify the signature. For example, a telephone number.
        /// </summary>
        public string ContactInfo
        {
            get { return this.signatureStream.GetKeyValueAsString(PdfNames.ContactInfo, ""); }
            set { this.signatureStream[PdfNames.ContactInfo] = value != null ? new PdfCosString(value) : null; }
        }

        /// <summary>
        /// Gets or sets time of signing.
        /// </summary>
        public DateTime SignatureDate
        {
            get
            {
                // A missing M entry reads as DateTime.MinValue; this is separate from how the
                // setter treats MinValue.
                string dateString = this.signatureStream.GetKeyValueAsString(PdfNames.M, null);

                if (dateString != null)
                {
                    return PdfValueConverter.ParsePdfDate(dateString);
                }
                else
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                // Assigning DateTime.MinValue stores the current local time instead, so the value
                // read back differs from the value set.
                string dString = PdfValueConverter.FormatPdfDate(value == DateTime.MinValue ? DateTime.Now : value);
                this.signatureStream[PdfNames.M] = new PdfCosString(dString);
            }
        }

        /// <summary>
        /// Gets or sets a certificate which is used to sign a document.
        /// </summary>
        /// <remarks>If Certificate is initialized Name will be set automatically.</remarks>
        public virtual X509Certificate2 Certificate
        {
            get
            {
                return this.certificate;
            }
            set
            {
                this.certificate = value;

                if (this.certificate != null)
                {
                    // Setting a certificate replaces Name with the email name from its subject,
                    // overwriting any name set earlier. Setting Name after the certificate keeps
                    // the manual value. A null certificate leaves Name unchanged.
                    this.Name = this.certificate.GetNameInfo(X509NameType.EmailName, false);
                }
            }
        }

        /// <summary>
        /// Gets or sets the digest algorithm used to sign the document.
        /// </summary>
        public virtual PdfDigitalSignatureDigestAlgorithm SignatureDigestAlgorithm
        {
            get
            {
                return this.digestAlgorithm;
            }
            set
            {
                // Unknown is rejected here, but the field starts at the enum's default value,
                // which this setter does not check.
                if (value == PdfDigitalSignatureDigestAlgorithm.Unknown)
                {
                    throw new ArgumentOutOfRangeException("SignatureDigestAlgorithm cannot be Unknown.");
                }

                this.digestAlgorithm = value;
            }
        }

        /// <summary>
        /// Gets or sets the length of a PdfCosString value of the Contents key of a signature dictionary before signing is invoked.
        /// </summary>
        internal int CopyAction
        {
            get { return this.contentsLength; }
            set { this.contentsLength = value; }
        }

        #endregion

        #region Methods

        internal long SplitControl
        {
            get { return this.signatureStream.ProcessPackage; }
        }

        internal long QuoteResource
        {
            get { return this.signatureStream.ClearProject; }
        }

        internal long SplitQueue
        {
            get { return this.signatureStream.UncheckCommand; }
        }

        internal virtual byte[] BuildBuilder(ByteRangeStream source) { return null; }

        /// <summary>
        /// The base implementation returns a fixed 4096, which derived types may override.
        /// </summary>
        internal virtual int SearchPlugin(){ return 4096;}

        #endregion
    }
}
