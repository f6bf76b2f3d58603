using System.IO;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// An ASN.1 element. Its DER encoding is the identifier octet, the length and the contents
    /// each kind supplies; an element read from a file keeps the bytes it was read from.
    /// </summary>
    public class Asn1Object {
        internal Asn1Tag tag;
        internal byte[] derEncoded;
        internal bool isObjectEncoded;

        internal Asn1Object() {
        }

        public Asn1Tag Tag {
            get { return tag; }
        }

        /// <summary>
        /// The contents octets, without identifier and length.
        /// </summary>
        internal virtual byte[] GetContents() {
            return new byte[0];
        }

        /// <summary>
        /// The DER encoding of the element.
        /// </summary>
        internal virtual byte[] SplitQueue() {
            if (isObjectEncoded) {
                return derEncoded;
            }

            byte[] contents = GetContents();
            MemoryStream stream = new MemoryStream(contents.Length + 6);
            stream.WriteByte((byte)tag);
            WriteLength(stream, contents.Length);
            stream.Write(contents, 0, contents.Length);
            return stream.ToArray();
        }

        /// <summary>
        /// The length of the DER encoding.
        /// </summary>
        internal virtual int SearchPlugin() {
            return SplitQueue().Length;
        }

        internal static void WriteLength(Stream stream, int length) {
            if (length < 0x80) {
                stream.WriteByte((byte)length);
                return;
            }

            // Long form: 0x80 plus the number of length bytes, then the length big-endian.
            int byteCount = 0;
            for (int value = length; value > 0; value >>= 8) {
                byteCount++;
            }
            stream.WriteByte((byte)(0x80 | byteCount));
            for (int i = byteCount - 1; i >= 0; i--) {
                stream.WriteByte((byte)(length >> (8 * i)));
            }
        }
    }
}
