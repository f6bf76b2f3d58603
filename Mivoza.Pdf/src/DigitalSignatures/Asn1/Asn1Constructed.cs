using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// A constructed element (SEQUENCE or SET): its elements in the order they were read or added.
    /// </summary>
    public abstract class Asn1Constructed : Asn1Object {
        private List<Asn1Object> items;

        internal Asn1Constructed() {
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
            // Always encoded from its elements, so added elements are included.
            isObjectEncoded = false;
            return base.SplitQueue();
        }
    }
}
