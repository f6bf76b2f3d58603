namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Called during the last save of a signed document when the signing key is held outside
    /// the certificate (a token or a signing service): given the digest of the signed
    /// attributes and the digest algorithm, it returns the signature value (RSA PKCS #1 v1.5).
    /// </summary>
    public delegate byte[] ComputeSignature(byte[] hash, PdfDigitalSignatureDigestAlgorithm digestAlgorithm);
}
