namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Named actions (/N of a named action).
    /// </summary>
    public enum PdfActionName
    {
        FirstPage = 0,
        LastPage = 1,
        NextPage = 2,
        PrevPage = 3,
        Print = 4
    }
}
