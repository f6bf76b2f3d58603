namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Kinds of visual objects.
    /// </summary>
    public enum PdfVisualObjectType
    {
        FormXObject = 0,
        Image = 1,
        Path = 2,
        Shading = 3,
        Text = 4
    }
}
