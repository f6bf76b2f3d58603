using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// An OBJECT IDENTIFIER in dotted form, such as 1.2.840.113549.1.7.2.
    /// </summary>
    public class Asn1ObjectIdentifier : Asn1Object {
        private string value;

        public Asn1ObjectIdentifier(string value) {
            if (value == null) {
                throw new ArgumentNullException("value");
            }

            tag = Asn1Tag.ObjectIdentifier;
            this.value = value;
        }

        /// <summary>
        /// The bytes are read as base-128 subidentifiers, so they must be only the contents,
        /// without tag or length.
        /// </summary>
        internal Asn1ObjectIdentifier(byte[] contents) {
            tag = Asn1Tag.ObjectIdentifier;
            value = Decode(contents);
        }

        public string Value {
            get { return value; }
        }

        internal override byte[] GetContents() {
            string[] parts = value.Split('.');
            if (parts.Length < 2) {
                throw new InvalidOperationException("An object identifier has at least two arcs.");
            }

            List<long> arcs = new List<long>();
            for (int i = 0; i < parts.Length; i++) {
                // long.Parse throws on an empty or non-numeric arc, such as the middle arc of
                // "1..2".
                arcs.Add(long.Parse(parts[i], CultureInfo.InvariantCulture));
            }

            // The first two arcs share one subidentifier: 40 * first + second.
            MemoryStream stream = new MemoryStream();
            // For 1.2.840 the first subidentifier is 1 * 40 + 2 = 42.
            WriteArc(stream, arcs[0] * 40 + arcs[1]);
            for (int i = 2; i < arcs.Count; i++) {
                WriteArc(stream, arcs[i]);
            }
            return stream.ToArray();
        }

        private static void WriteArc(Stream stream, long arc) {
            // Base 128, most significant group first, the high bit set on all but the last.
            int groups = 1;
            // Counts the 7-bit groups, and zero still takes one byte. 840 takes two groups and is
            // written 0x86 0x48.
            for (long rest = arc >> 7; rest > 0; rest >>= 7) {
                groups++;
            }
            for (int i = groups - 1; i >= 0; i--) {
                byte b = (byte)((arc >> (7 * i)) & 0x7F);
                if (i > 0) {
                    b |= 0x80;
                }
                stream.WriteByte(b);
            }
        }

        /// <summary>
        /// Empty contents give an empty string.
        /// </summary>
        private static string Decode(byte[] contents) {
            StringBuilder text = new StringBuilder();
            long arc = 0;
            bool first = true;
            for (int i = 0; i < contents.Length; i++) {
                arc = (arc << 7) | (long)(contents[i] & 0x7F);
                if ((contents[i] & 0x80) == 0) {
                    if (first) {
                        // A first subidentifier of 80 or more always has top arc 2, whose second
                        // arc may pass 39: 42 decodes to 1.2, 100 to 2.20.
                        long top = arc < 80 ? arc / 40 : 2;
                        text.Append(top.ToString(CultureInfo.InvariantCulture));
                        text.Append('.');
                        text.Append((arc - top * 40).ToString(CultureInfo.InvariantCulture));
                        first = false;
                    }
                    else {
                        text.Append('.');
                        text.Append(arc.ToString(CultureInfo.InvariantCulture));
                    }
                    // A last byte with its high bit set leaves an arc unfinished, and that arc is
                    // dropped.
                    arc = 0;
                }
            }
            return text.ToString();
        }
    }
}
