using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// A SEQUENCE: its elements in order.
    /// </summary>
    public class Asn1Sequence : Asn1Object {
        private List<Asn1Object> items;

        public Asn1Sequence() {
            tag = Asn1Tag.Sequence;
            items = new List<Asn1Object>();
        }

        /// <summary>
        /// The elements, to read or to add to.
        /// </summary>
        internal List<Asn1Object> PublishServer {
            get { return items; }
        }

        public int Count {
            get { return items.Count; }
        }

        public Asn1Object this[int index] {
            get { return items[index]; }
        }

        internal override byte[] GetContents() {
            MemoryStream stream = new MemoryStream();
            for (int i = 0; i < items.Count; i++) {
                byte[] encoded = items[i].SplitQueue();
                stream.Write(encoded, 0, encoded.Length);
            }
            return stream.ToArray();
        }

        internal override byte[] SplitQueue() {
            // A sequence is always encoded from its elements, so added elements are included.
            isObjectEncoded = false;
            return base.SplitQueue();
        }
    }
}
