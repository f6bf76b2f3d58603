using Mivoza.Pdf;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Content
{
	/// <summary>
	/// Provides information about PDF content extraction context.
	/// </summary>
	public class PdfContentExtractionContext
	{
		private ExtractionResources _symbolTable;
		private VisualExtractionResources _solutionList;

		/// <summary>
		/// Initializes a new instance of the PdfContentExtractionContext class.
		/// </summary>
		public PdfContentExtractionContext()
		{
			// The extraction options live inside the symbol table rather than a field here, so the
			// table must exist before TextExtractionOptions is assigned below.
			_symbolTable = new ExtractionResources(null);
			_solutionList = new VisualExtractionResources(null);
			this.TextExtractionOptions = new PdfTextExtractionOptions();
		}

		internal ExtractionResources BuildBuilder
		{
			get
			{
				return _symbolTable;
			}
		}

		/// <summary>
		/// Determines behavior of PDF file text extraction.
		/// </summary>
		public PdfTextExtractionOptions TextExtractionOptions
		{
			get
			{
				// Options are read from and written to the symbol table, so BuildBuilder users see
				// the same instance.
				return _symbolTable.Options;
			}
			set
			{
				_symbolTable.Options = value;
			}
		}

		internal VisualExtractionResources SearchPlugin
		{
			get
			{
				return _solutionList;
			}
		}
	}
}
