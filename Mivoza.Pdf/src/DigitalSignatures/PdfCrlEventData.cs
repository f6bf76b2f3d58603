namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
	/// Represents CRL information event arguments.
	/// </summary>
    public class PdfCrlEventData
    {
        private string crlUrl;
        private byte[] crlResponse;

        /// <summary>
        /// Created by the signer for one distribution point. The handler only fills CrlResponse.
        /// </summary>
        internal PdfCrlEventData(string crlUrl)
        {
            this.crlUrl = crlUrl;
        }

        /// <summary>
        /// The URL where the CRL should be taken.
        /// </summary>
        public string CrlUrl
        {
            get
            {
                return crlUrl;
            }
        }

        /// <summary>
        /// The CRL, as the distribution point returns it.
        /// </summary>
        public byte[] CrlResponse
        {
            get
            {
                return crlResponse;
            }
            set
            {
                crlResponse = value;
            }
        }
    }
}
