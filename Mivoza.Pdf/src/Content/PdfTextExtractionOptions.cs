/*
 * Settings for text extraction: an optional visual rectangle that limits the area, an internal
 * standard rectangle kept in its own field, and whether partial matches count.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfTextExtractionOptions
	{
		private Mivoza.Pdf.Graphics.PdfVisualRectangle visualExtractionBounds;

		private Mivoza.Pdf.Graphics.PdfStandardRectangle standardExtractionBounds;

		private bool includePartialMatches;

		public Mivoza.Pdf.Graphics.PdfVisualRectangle VisualExtractionBounds
		{
			get
			{
				return this.visualExtractionBounds;
			}
			set
			{
				this.visualExtractionBounds = value;
			}
		}

		/// <summary>
		/// Independent of VisualExtractionBounds; setting one does not change the other.
		/// </summary>
		internal Mivoza.Pdf.Graphics.PdfStandardRectangle SearchPlugin
		{
			get
			{
				return this.standardExtractionBounds;
			}
			set
			{
				this.standardExtractionBounds = value;
			}
		}

		public bool IncludePartialMatches
		{
			get
			{
				return this.includePartialMatches;
			}
			set
			{
				this.includePartialMatches = value;
			}
		}

		/// <summary>
		/// Partial matches are included by default, and the bounded constructor chains here so it
		/// keeps that default.
		/// </summary>
		public PdfTextExtractionOptions()
		{
			this.includePartialMatches = true;
		}

		public PdfTextExtractionOptions(Mivoza.Pdf.Graphics.PdfVisualRectangle visualExtractionBounds) : this()
		{
			this.visualExtractionBounds = visualExtractionBounds;
		}
	}
}
