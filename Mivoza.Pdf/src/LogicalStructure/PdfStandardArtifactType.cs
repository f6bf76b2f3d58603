namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Artifact types.
    /// </summary>
    public enum PdfStandardArtifactType
    {
        Layout = 0
    }
}
