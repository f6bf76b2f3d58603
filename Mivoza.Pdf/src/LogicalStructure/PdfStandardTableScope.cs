namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Table attribute Scope.
    /// </summary>
    public enum PdfStandardTableScope
    {
        Both = 0
    }
}
