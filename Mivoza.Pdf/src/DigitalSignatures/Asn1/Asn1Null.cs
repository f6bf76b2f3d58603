namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// NULL, as the parameters of an algorithm identifier.
    /// </summary>
    public class Asn1Null : Asn1Object {
        public Asn1Null() {
            tag = Asn1Tag.Null;
        }
    }
}
