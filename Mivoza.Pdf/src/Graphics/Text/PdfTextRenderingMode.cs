namespace Mivoza.Pdf.Graphics.Text
{
    /// <summary>
    /// Text rendering modes (Tr operator); Default leaves the mode of the graphic state.
    /// </summary>
    public enum PdfTextRenderingMode
    {
        Default = -1,
        FillText = 0,
        Fill = 0,
        StrokeText = 1,
        Stroke = 1,
        FillStrokeText = 2,
        FillStroke = 2,
        FillAndStroke = 2,
        FillAndClipText = 4,
        FillClip = 4,
        FillAndClip = 4,
        StrokeAndClipText = 5,
        StrokeClip = 5,
        StrokeAndClip = 5,
        FillStrokeAndClipText = 6,
        FillStrokeClip = 6,
        Clip = 7
    }
}
