namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// A SET (or SET OF): its elements in the order they were read or added.
    /// </summary>
    public class Asn1Set : Asn1Constructed {
        public Asn1Set() {
            tag = Asn1Tag.Set;
        }
    }
}
