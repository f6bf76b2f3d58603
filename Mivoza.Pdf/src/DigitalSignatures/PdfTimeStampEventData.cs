namespace Mivoza.Pdf.DigitalSignatures {
    /// <summary>
    /// Provides context when PdfCryptographicStandard.TimeStamp is called.
    /// </summary>
    public class PdfTimeStampEventData {
        /// <summary>
        /// The request, hashed message and token are raw bytes with no format check here.
        /// </summary>
        byte[] hashedMessage;
        byte[] timeStampRequest;
        byte[] timeStampResponse;
        byte[] timeStampToken;

        /// <summary>
        /// Response and token start null and are filled in through their setters while the time
        /// stamp is obtained.
        /// </summary>
        internal PdfTimeStampEventData(byte[] hashedMessage, byte[] timeStampRequest) {
            this.hashedMessage = hashedMessage;
            this.timeStampRequest = timeStampRequest;
        }

        /// <summary>
        /// Hashed message.
        /// </summary>
        public byte[] HashedMessage {
            get { return hashedMessage; }
        }

        /// <summary>
        /// Time stamp request data.
        /// </summary>
        public byte[] TimeStampRequest {
            get { return timeStampRequest; }
        }

        /// <summary>
        /// Returns time stamp response.
        /// </summary>
        public byte[] TimeStampResponse {
            get { return timeStampResponse; }
            // Settable so the party obtaining the time stamp can hand back the response bytes.
            set { timeStampResponse = value; }
        }

        /// <summary>
        /// Returns containted in time stamp response token.
        /// </summary>
        public byte[] TimeStampToken {
            get { return timeStampToken; }
            // Settable so the token taken from the response can be stored with the rest of the
            // exchange data.
            set { timeStampToken = value; }
        }
    }
}
