namespace Mivoza.Pdf.DigitalSignatures
{
    /// <summary>
    /// Changes a certifying signature allows (/P of the DocMDP transform parameters).
    /// </summary>
    public enum PdfDigitalSignatureAllowedChanges
    {
        NoChanges = 1,
        FillFormFields = 2,
        FillFormFieldsAndAnnotate = 3
    }
}
