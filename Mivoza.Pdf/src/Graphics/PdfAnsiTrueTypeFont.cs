using System.IO;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents PDF TrueType font (Windows ANSI encoding).
	/// </summary>
	public class PdfAnsiTrueTypeFont : PdfTrueTypeFont
	{
		/// <summary>
		/// Creates instance of <see cref="PdfAnsiTrueTypeFont" /> from font dictionary.
		/// </summary>
        internal PdfAnsiTrueTypeFont(PdfCosDictionary fontDictionary, bool extractEmbeddedData)
			: base(fontDictionary, extractEmbeddedData)
		{
		}

		/// <summary>
		/// Creates instance of <see cref="PdfAnsiTrueTypeFont" />.
		/// </summary>
		public PdfAnsiTrueTypeFont(string path, double size, bool embed)
			: this(path, 0, size, embed)
		{
		}

		/// <summary>
		/// Creates instance of <see cref="PdfAnsiTrueTypeFont" />.
		/// </summary>
        public PdfAnsiTrueTypeFont(string path, int index, double size, bool embed)
			: base(path, index, size, embed, false, new PdfTrueTypeFontFeatures())
		{
		}

		/// <summary>
		/// Creates instance of <see cref="PdfAnsiTrueTypeFont" />.
		/// </summary>
		/// <param name="stream">Font binary data.</param>
		/// <param name="size">The size of font.</param>
		/// <param name="embed">True - to embed font data, False - to use external font.</param>
		public PdfAnsiTrueTypeFont(Stream stream, double size, bool embed)
			: this(stream, 0, size, embed)
		{
		}

		/// <summary>
		/// Creates instance of <see cref="PdfAnsiTrueTypeFont" />.
		/// </summary>
		/// <param name="stream">Font binary data.</param>
		/// <param name="index">The zero based index of font in font file.</param>
		/// <param name="size">The size of font.</param>
		/// <param name="embed">True - to embed font data, False - to use external font.</param>
        public PdfAnsiTrueTypeFont(Stream stream, int index, double size, bool embed)
			: base(stream, index, size, embed, false, new PdfTrueTypeFontFeatures())
		{
		}

		/// <summary>
		/// Creates instance of <see cref="PdfAnsiTrueTypeFont" />.
		/// </summary>
		public PdfAnsiTrueTypeFont(PdfAnsiTrueTypeFont font)
			: base(font)
		{
		}

        /// <summary>
        /// Creates instance of <see cref="PdfAnsiTrueTypeFont" />.
        /// </summary>
        public PdfAnsiTrueTypeFont(PdfAnsiTrueTypeFont font, double size)
            : this(font)
        {
            // Only the size differs from the copied font; the dictionary, metrics and encoding are
            // shared with it.
            this.Size = size;
        }
	}
}
