using System;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// An OCTET STRING.
    /// </summary>
    public class Asn1OctetString : Asn1Object {
        private byte[] value;

        public Asn1OctetString(byte[] value) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            tag = Asn1Tag.OctetString;
            this.value = value;
        }

        /// <summary>
        /// Returns the array passed in, not a copy, so later changes to it show in the encoding.
        /// </summary>
        public byte[] Value {
            get { return value; }
        }

        internal override byte[] GetContents() {
            return value;
        }
    }
}
