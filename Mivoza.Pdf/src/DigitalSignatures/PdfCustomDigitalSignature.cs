using System;
using System.IO;
using System.Runtime.CompilerServices;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Signature dictionary to work with digital signature providers.
    /// </summary>
    public class PdfCustomDigitalSignature : PdfBaseDigitalSignature
    {
        #region Fields

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfCustomDigitalSignature"/> class.
        /// </summary>
        /// <param name="signatureSize">The reserved signature size.</param>
        protected PdfCustomDigitalSignature(int signatureSize) 
        {
            // signatureSize is the number of reserved bytes. The Contents placeholder is built
            // from that many zero bytes, so the real signature must fit inside it.
            contentsLength = signatureSize;
            CopyStream = new SignaturePlaceholderDictionary(this);
            // This is a blank placeholder wide enough for the real ByteRange values to be written
            // over it in place, without shifting any file offsets.
            CopyStream[PdfNames.ByteRange] = new PdfCosRawString("[                                ]");
            CopyStream[PdfNames.Type] = PdfNames.Sig;
            CopyStream[PdfNames.Filter] = new PdfCosName("/Adobe.PPKLite");
            CopyStream[PdfNames.SubFilter] = new PdfCosName("/adbe.pkcs7.detached");
            // The signing time is taken from the local clock when the object is constructed, not
            // when the signature is computed.
            CopyStream[PdfNames.M] = new PdfCosString(PdfValueConverter.FormatPdfDate(DateTime.Now));
            string value = PdfValueConverter.ToHexString(new byte[signatureSize]);
            CopyStream[PdfNames.Contents] = new PdfCosRawString(value);
        }

        internal override byte[] BuildBuilder(ByteRangeStream content)
        {
            return CreateSignature(content);
        }

        internal override int SearchPlugin()
        {
            return contentsLength;
        }

        /// <summary>
        /// Implement this method to provide your own digital signature computation.
        /// </summary>
        /// <param name="contentToBeSigned">Content to be signed.</param>
        /// <returns>Returns digital signature as byte array.</returns>
        public virtual byte[] CreateSignature(Stream contentToBeSigned)
        {
            // The default returns an empty signature, so subclasses must override this to produce
            // a real one.
            return new byte[0];
        }
    }
}
