namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
	/// Represents OCSP information event arguments.
	/// </summary>
    public class PdfOcspEventData
    {
        private string ocspUrl;
        private byte[] ocspRequest;
        private byte[] ocspResponse;

        /// <summary>
        /// Created by the signer with the request already encoded. The handler only fills
        /// OcspResponse.
        /// </summary>
        internal PdfOcspEventData(string ocspUrl, byte[] ocspRequest)
        {
            this.ocspUrl = ocspUrl;
            this.ocspRequest = ocspRequest;
        }

        /// <summary>
        /// The URL where response should be taken.
        /// </summary>
        public string OcspUrl
        {
            // Empty when the signing certificate names no OCSP responder.
            get
            {
                return ocspUrl;
            }
        }

        /// <summary>
        /// Data which must be send to OCSP server.
        /// <remarks>
        /// You should assign value to OcspResponse property before handling this event is completed.
        /// </remarks>
        /// </summary>
        public byte[] OcspRequest
        {
            get
            {
                return ocspRequest;
            }
        }

        /// <summary>
        /// OCSP response.
        /// </summary>
        public byte[] OcspResponse
        {
            get
            {
                return ocspResponse;
            }
            set
            {
                ocspResponse = value;
            }
        }
    }
}
