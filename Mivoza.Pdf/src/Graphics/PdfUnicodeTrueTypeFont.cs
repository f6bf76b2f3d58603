namespace Mivoza.Pdf.Graphics
{
    using System.IO;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core.Encodings;
    using Mivoza.Pdf.NetStandard;

    /// <summary>
    /// Defines a TrueTypeFont.
    /// </summary>
    public class PdfUnicodeTrueTypeFont : PdfTrueTypeFont
    {
        /// <summary>
        /// Used when reading an existing dictionary. Every public constructor instead builds from a
        /// font file and always passes true where this one forwards flag.
        /// </summary>
        internal PdfUnicodeTrueTypeFont(PdfCosDictionary fontDictionary, bool flag) : base(fontDictionary, flag)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file path, size and embed flags.
        /// </summary>
        /// <param name="path">The path to true type font file(*.ttf) in a file system.</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        public PdfUnicodeTrueTypeFont(string path, double size, bool embed ) : base(path, 0, size, embed, true, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file path, size and embed flags.
        /// </summary>
        /// <param name="path">The path to true type font file(*.ttf) in a file system.</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        /// <param name="fontFeatures">The TrueType font features.</param>
        public PdfUnicodeTrueTypeFont(string path, double size, bool embed, PdfTrueTypeFontFeatures fontFeatures) : base(path, 0, size, embed, true, fontFeatures)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file path, size and embed flags.
        /// </summary>
        /// <param name="path">The path to true type font file(*.ttf) in a file system.</param>
        /// <param name="index">The offset within FontFile to Offset Table.</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        public PdfUnicodeTrueTypeFont(string path, int index, double size, bool embed) : base(path, index, size, embed, true, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file path, size and embed flags.
        /// </summary>
        /// <param name="path">The path to true type font file(*.ttf) in a file system.</param>
        /// <param name="index">The offset within FontFile to Offset Table.</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        /// <param name="fontFeatures">The TrueType font features.</param>
        public PdfUnicodeTrueTypeFont(string path, int index, double size, bool embed, PdfTrueTypeFontFeatures fontFeatures) : base(path, index, size, embed, true, fontFeatures)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file stream, size and embed flags.
        /// </summary>
        /// <param name="stream">The stream of true type font file(*.ttf).</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        public PdfUnicodeTrueTypeFont(Stream stream, double size, bool embed) : base(stream, 0, size, embed, true, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file stream, size and embed flags.
        /// </summary>
        /// <param name="stream">The stream of true type font file(*.ttf).</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        /// <param name="fontFeatures">The TrueType font features.</param>
        public PdfUnicodeTrueTypeFont(Stream stream, double size, bool embed, PdfTrueTypeFontFeatures fontFeatures) : base(stream, 0, size, embed, true, fontFeatures)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file stream, size and embed flags.
        /// </summary>
        /// <param name="stream">The stream of true type font file(*.ttf).</param>
        /// <param name="index">The offset within FontFile to Offset Table.</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        public PdfUnicodeTrueTypeFont(Stream stream, int index, double size, bool embed) : base(stream, index, size, embed, true, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class with a specified font file stream, size and embed flags.
        /// </summary>
        /// <param name="stream">The stream of true type font file(*.ttf).</param>
        /// <param name="index">The offset within FontFile to Offset Table.</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        /// <param name="embed">The flag indicating whether a font should be embedded into the PDF file.</param>
        /// <param name="fontFeatures">The TrueType font features.</param>
        public PdfUnicodeTrueTypeFont(Stream stream, int index, double size, bool embed, PdfTrueTypeFontFeatures fontFeatures) : base(stream, index, size, embed, true, fontFeatures)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class using specified TrueType font.
        /// </summary>
        /// <param name="font">The TrueType PDF font to use.</param>
        public PdfUnicodeTrueTypeFont(PdfUnicodeTrueTypeFont font) : base(font)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfUnicodeTrueTypeFont" /> class using specified TrueType font.
        /// </summary>
        /// <param name="font">The TrueType PDF font to use.</param>
        /// <param name="size">The size of font in PDF Units(1 unit = 1/72 inch).</param>
        public PdfUnicodeTrueTypeFont(PdfUnicodeTrueTypeFont font, double size) : this(font)
        {
            // The copy is made first and only the size is then overridden, so every other setting
            // comes from the source font.
            Size = size;
        }

        /// <summary>
        /// Gets or sets a value indicating whether text can be copied from resulting PDF document.
        /// </summary>
        public bool EnableTextCopy
        {
            // This exposes a field held by the base type, so the value is shared with the
            // base-class logic that reads it.
            get { return this.enableTextCopy; }

            set { this.enableTextCopy = value; }
        }
    }
}
