namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Which certificates of the chain a signature includes.
    /// </summary>
    public enum PdfX509CertificateIncludeOption
    {
        EndCertOnly = 0,
        ExcludeRoot = 1,
        WholeChain = 2
    }
}
