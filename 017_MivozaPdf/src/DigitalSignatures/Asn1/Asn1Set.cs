using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// A SET (or SET OF): its elements in the order they were read or added.
    /// </summary>
    public class Asn1Set : Asn1Object {
        private List<Asn1Object> items;

        public Asn1Set() {
            tag = Asn1Tag.Set;
            items = new List<Asn1Object>();
        }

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
            isObjectEncoded = false;
            return base.SplitQueue();
        }
    }
}
