namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Artifact subtypes.
    /// </summary>
    public enum PdfStandardArtifactSubtype
    {
        Unknown = 0
    }
}
