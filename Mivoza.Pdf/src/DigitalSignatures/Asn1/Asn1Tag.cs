namespace Mivoza.Pdf.DigitalSignatures.Asn1 {
    /// <summary>
    /// The identifier octet of an ASN.1 element (X.690): class, constructed bit and tag number
    /// together, so a SEQUENCE is 0x30 and a context-specific [6] primitive is 0x86.
    /// </summary>
    public enum Asn1Tag {
        Boolean = 0x01,
        Integer = 0x02,
        BitString = 0x03,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Utf8String = 0x0C,
        PrintableString = 0x13,
        IA5String = 0x16,
        UtcTime = 0x17,
        GeneralizedTime = 0x18,
        Sequence = 0x30,
        Set = 0x31
    }
}
