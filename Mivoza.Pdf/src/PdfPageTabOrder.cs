namespace Mivoza.Pdf
{
    /// <summary>
    /// Tab order of a page (/Tabs).
    /// </summary>
    public enum PdfPageTabOrder
    {
        None = 0,
        Annotations = 1,
        Column = 2,
        Row = 3,
        Structure = 4,
        Widgets = 5
    }
}
