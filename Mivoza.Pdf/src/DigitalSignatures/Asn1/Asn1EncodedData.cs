using System;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// Provides access to omnitted ASN.1 stream.
    /// </summary>
    public class Asn1EncodedData : Asn1Object {

        internal Asn1EncodedData(byte[] encodedData) {
            // The whole identifier octet is the tag, so a context-specific [6] (0x86) stays
            // apart from an OBJECT IDENTIFIER (0x06).
            tag = (Asn1Tag)encodedData[0];
            // A private copy is kept, so later changes to the caller's array do not reach it.
            derEncoded = new byte[encodedData.Length];
            Array.Copy(encodedData, 0, derEncoded, 0, encodedData.Length);
            isObjectEncoded = true;
        }

        internal override int SearchPlugin() {
            return derEncoded.Length;
        }

        /// <summary>
        /// Returns value of encoded stream.
        /// </summary>
        public byte[] Value {
            get { return derEncoded; }
        }

        internal byte[] QuoteResource() {
            int headerLength = 2;

            // A length byte above 0x7F gives, in its low seven bits, how many length bytes follow.
            if (derEncoded[1] > 0x7F) {
                int lengthBytes = derEncoded[1] & 0x7F;
                headerLength += lengthBytes;
            }

            // Content is everything after the tag and length bytes; with 0x30 0x82 followed by two
            // length bytes the header is 4 bytes.
            byte[] content = new byte[derEncoded.Length - headerLength];
            Buffer.BlockCopy(derEncoded, headerLength, content, 0, content.Length);
            return content;
        }
    }
}
