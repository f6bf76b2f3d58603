using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The embedded-file dictionary. F holds the stream of the embedded file.
	/// </summary>
	internal class EmbeddedFileDictionary
	{
		internal EmbeddedFileDictionary()
		{
			this._dictionary = new Core.Cos.PdfCosDictionary();
		}

		internal EmbeddedFileDictionary(Core.Cos.PdfCosDictionary dictionary)
		{
			this._dictionary = dictionary;
			Core.Cos.PdfCosStream pdfCosStream = dictionary[PdfNames.F] as Core.Cos.PdfCosStream;
			if (pdfCosStream != null)
			{
				this._embeddedFile = new EmbeddedFileStream(pdfCosStream);
			}
		}

		internal Core.Cos.PdfCosDictionary Dictionary
		{
			get
			{
				return this._dictionary;
			}
		}

		internal EmbeddedFileStream EmbeddedFile
		{
			get
			{
				return this._embeddedFile;
			}
			set
			{
				this._embeddedFile = value;
				// The F entry always follows the assigned object, and null removes it.
				if (this._embeddedFile != null)
				{
					this._dictionary[PdfNames.F] = this._embeddedFile.CosStream;
					return;
				}
				this._dictionary[PdfNames.F] = null;
			}
		}

		private Core.Cos.PdfCosDictionary _dictionary;

		private EmbeddedFileStream _embeddedFile;
	}
}
