namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Annotation types.
    /// </summary>
    public enum PdfAnnotationType
    {
        /// <summary>
        /// Each value is fixed explicitly. New kinds should take new numbers so the existing ones
        /// keep theirs.
        /// </summary>
        Unknown = 0,
        Circle = 1,
        CloudPolygon = 2,
        CloudSquare = 3,
        FormField = 4,
        FreeText = 5,
        Ink = 6,
        Line = 7,
        Link = 8,
        Polygon = 9,
        Polyline = 10,
        Popup = 11,
        Redaction = 12,
        RichMedia = 13,
        RubberStamp = 14,
        Screen = 15,
        Sound = 16,
        Square = 17,
        TextMarkup = 18,
        Widget = 19,
        /// <summary>
        /// The leading underscore is there because a C# identifier cannot start with a digit.
        /// </summary>
        _3D = 20,
        Text = 21,
        FileAttachment = 22
    }
}
