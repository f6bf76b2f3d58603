namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// PrintField attribute Role.
    /// </summary>
    public enum PdfStandardPrintFieldRole
    {
        /// <summary>
        /// Zero means no role was given; the other values run alphabetically.
        /// </summary>
        NotSet = 0,
        Checkbox = 1,
        Listbox = 2,
        Pushbutton = 3,
        Radiobutton = 4,
        Textbox = 5
    }
}
