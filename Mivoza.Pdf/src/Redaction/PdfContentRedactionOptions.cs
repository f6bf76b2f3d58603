using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Redaction
{
	/// <summary>
	/// Supply common options for content redaction
	/// </summary>
	public class PdfContentRedactionOptions
	{
		#region Private Fields

		private bool includePartialCharacters;
		private PdfColor redactionColor;
		private PdfContentRedactType contentRedactType;

		#endregion Private Fields

		#region Public Constructors

		/// <summary>
		/// Create an options instance
		/// </summary>
		public PdfContentRedactionOptions()
		{
			// Defaults redact partially covered glyphs and both text and images, with no fill
			// color set.
			includePartialCharacters = true;
			redactionColor = null;
			// This is a flag set; text and image redaction each happen only when their flag is
			// present.
			contentRedactType = PdfContentRedactType.Text | PdfContentRedactType.Image;
		}
		#endregion Public Constructors

		#region Public Properties


		/// <summary>
		/// Gets or sets value that specifies if a text glyphs that only partially overlaps the content redaction shape should also be redacted
		/// </summary>
		public bool IncludePartialCharacters
		{
			get
			{
				return includePartialCharacters;
			}
			set
			{
				includePartialCharacters = value;
			}
		}

		/// <summary>
		/// Gets or sets the color to replace redacted content.
		/// </summary>
		public PdfColor RedactionColor
		{
			get
			{
				return redactionColor;
			}
			set
			{
				redactionColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the types of contents to be redacted
		/// </summary>
		public PdfContentRedactType ContentRedactType
		{
			get
			{
				return contentRedactType;
			}
			set
			{
				contentRedactType = value;
			}
		}

		#endregion Public Properties
	}
}
