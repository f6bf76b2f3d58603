namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Form field types.
    /// </summary>
    public enum PdfFieldType
    {
        /// <summary>
        /// Zero is Unknown, the value of an unset field type.
        /// </summary>
        Unknown = 0,
        CheckBox = 1,
        ComboBox = 2,
        ListBox = 3,
        PushButton = 4,
        RadioButton = 5,
        Signature = 6,
        TextBox = 7
    }
}
