using System;
using System.Globalization;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// An INTEGER, kept as its two's-complement big-endian contents.
    /// </summary>
    public class Asn1Integer : Asn1Object {
        private byte[] value;

        /// <summary>
        /// A non-negative integer from its hexadecimal digits, as a certificate's serial number
        /// gives them.
        /// </summary>
        public Asn1Integer(string hexValue) {
            if (hexValue == null) {
                throw new ArgumentNullException("hexValue");
            }

            tag = Asn1Tag.Integer;
            string digits = hexValue.Replace(" ", "");
            if (digits.Length % 2 == 1) {
                digits = "0" + digits;
            }
            if (digits.Length == 0) {
                digits = "00";
            }

            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++) {
                bytes[i] = byte.Parse(digits.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            // A leading byte with the high bit set would read as negative, so a zero goes first.
            if ((bytes[0] & 0x80) != 0) {
                byte[] padded = new byte[bytes.Length + 1];
                Array.Copy(bytes, 0, padded, 1, bytes.Length);
                bytes = padded;
            }
            value = bytes;
        }

        internal Asn1Integer(byte[] contents) {
            tag = Asn1Tag.Integer;
            value = contents;
        }

        public byte[] Value {
            get { return value; }
        }

        internal override byte[] GetContents() {
            return value;
        }

        /// <summary>
        /// Two integers are equal when their values are, whatever leading zero bytes either
        /// encoding has.
        /// </summary>
        public override bool Equals(object obj) {
            Asn1Integer other = obj as Asn1Integer;
            if (other == null) {
                return false;
            }

            int start = FirstSignificantByte(value);
            int otherStart = FirstSignificantByte(other.value);
            if (value.Length - start != other.value.Length - otherStart) {
                return false;
            }
            for (int i = 0; i < value.Length - start; i++) {
                if (value[start + i] != other.value[otherStart + i]) {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode() {
            int hash = 17;
            for (int i = FirstSignificantByte(value); i < value.Length; i++) {
                hash = hash * 31 + value[i];
            }
            return hash;
        }

        private static int FirstSignificantByte(byte[] bytes) {
            int start = 0;
            while (start < bytes.Length - 1 && bytes[start] == 0) {
                start++;
            }
            return start;
        }
    }
}
