namespace Mivoza.Pdf.Core.Security
{
    /// <summary>
    /// Encryption algorithms.
    /// </summary>
    public enum PdfEncryptionAlgorithm
    {
        /// <summary>
        /// Zero is Unknown, so an unset value is never read as None.
        /// </summary>
        Unknown = 0,
        None = 1,
        AES = 2,
        RC4 = 3
    }
}
