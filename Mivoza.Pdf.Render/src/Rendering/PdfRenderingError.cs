namespace Mivoza.Pdf.Rendering
{
	/// <summary>
	/// Describes a rendering operation error.
	/// </summary>
	public class PdfRenderingError
	{
		#region Fields

		int _pageNumber;

		PdfRenderingErrorType _errorType;

		string _message;
		#endregion

		#region Ctor

		/// <summary>
		/// PageNumber is -1 for a page that is not part of a document.
		/// </summary>
		internal PdfRenderingError(int pageNumber, PdfRenderingErrorType errorType, string message)
		{
			_pageNumber = pageNumber;

			_errorType = errorType;

			_message = message;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the zero-based page number of the page to which the error refers to.
		/// </summary>
		public int PageNumber
		{
			get { return _pageNumber; }
		}

		/// <summary>
		/// Gets the error type of the error.
		/// </summary>
		public PdfRenderingErrorType ErrorType
		{
			get { return _errorType; }
		}

		/// <summary>
		/// Gets the error message.
		/// </summary>
		public string Message
		{
			get { return _message; }
		}
		#endregion
	}
}
