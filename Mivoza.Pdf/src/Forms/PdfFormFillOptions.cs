namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents PDF AcroForm fill options.
	/// </summary>
	public class PdfFormFillOptions
	{
		private bool _paddingForMultilineTextBoxFields;

		/// <summary>
		/// Padding is on by default, so multiline text box values are padded unless a caller turns
		/// this option off.
		/// </summary>
		public PdfFormFillOptions()
		{
			_paddingForMultilineTextBoxFields = true;
		}

		/// <summary>
		/// Gets or sets a boolean value which indicates if field value is padded for PdfMultilineTextBoxField to simulate paragraph spacing.
		/// </summary>
		/// <value>
		/// Default value is true.
		/// </value>
		public bool PaddingForMultilineTextBoxFields
		{
			get { return _paddingForMultilineTextBoxFields; }
			set { _paddingForMultilineTextBoxFields = value; }
		}
	}
}
