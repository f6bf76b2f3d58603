using System;

namespace Mivoza.Pdf.Transforms
{
	/// <summary>
	/// Represents a pdf page transformer.
	/// </summary>
	public class PdfPageTransformer
	{
		private PdfPage page;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPageTransformer"/> class.
		/// </summary>
		/// <param name="page">A PDF page to transform.</param>
		public PdfPageTransformer(PdfPage page)
		{
			if (page == null)
			{
				throw new ArgumentNullException("page");
			}

			this.page = page;
		}

		/// <summary>
		/// Applies page transformation.
		/// </summary>
		/// <param name="pageTransform">The page transform.</param>
		public void ApplyTransform(PdfPageTransform pageTransform)
		{
			// The page becomes the root context; nested forms and patterns are reached from its
			// operators.
			pageTransform.Context = page;
			pageTransform.SplitControl();
		}
	}
}
