/*
 * Names the digest algorithms a signature hash can use; Unknown, being zero, is the default value.
 */
namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Signature digest algorithms.
    /// </summary>
    public enum PdfDigitalSignatureDigestAlgorithm
    {
        Unknown = 0,
        Sha1 = 1,
        Sha256 = 2,
        Sha384 = 3,
        Sha512 = 4
    }
}
