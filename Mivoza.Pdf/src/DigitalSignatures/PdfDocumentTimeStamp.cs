/*
 * Turns the base signature into a document time stamp. It changes Type and SubFilter and drops the
 * signing time. It reserves a fixed 0x1080 (4224) bytes whatever OCSP or CRL data is present. The
 * signed data comes from ComputeDocumentTimeStamp, using the time stamp digest and handler.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures.Asn1;
using System.Security.Cryptography.X509Certificates;
using Mivoza.Pdf.DigitalSignatures.TimeStamp;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
	/// Represents class for controlling PDF-document time stamp signature.
	/// </summary>
    public class PdfDocumentTimeStamp : PdfDigitalSignature
    {
        /// <summary>
        /// Creates new instance of the PdfDocumentTimeStamp class.
        /// </summary>
        public PdfDocumentTimeStamp()
        {
            CopyStream[PdfNames.Type] = PdfNames.DocTimeStamp;
            CopyStream[PdfNames.SubFilter] = new PdfCosName("/ETSI.RFC3161");
            // Writes null under M, overriding the signing time set by the base constructor.
            CopyStream[PdfNames.M] = null;
        }

        internal override int SearchPlugin()
        {

            CopyAction = 0x1080;
            return CopyAction;
        }

        internal override byte[] BuildBuilder(ByteRangeStream source)
        {
            CmsSignatureBuilder hashComputer = new CmsSignatureBuilder(source);
            // OnSignatureTimestampNeeded is passed as is, even when no handler is attached.
            return hashComputer.ComputeDocumentTimeStamp(timeStampDigestAlgorithm, OnSignatureTimestampNeeded);
        }
    }
}
