namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// A SEQUENCE: its elements in order.
    /// </summary>
    public class Asn1Sequence : Asn1Constructed {
        public Asn1Sequence() {
            tag = Asn1Tag.Sequence;
        }
    }
}
