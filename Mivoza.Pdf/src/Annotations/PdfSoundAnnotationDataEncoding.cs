namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Sound sample encodings (/E); each name is the PDF name it writes.
    /// </summary>
    public enum PdfSoundAnnotationDataEncoding
    {
        ALaw = 0,
        MuLaw = 1,
        Raw = 2,
        Signed = 3
    }
}
