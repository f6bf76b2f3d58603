namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	///		Specifies standard icon names for the Sound annotation.
	/// </summary>
	public class PdfSoundAnnotationName
	{
		/// <summary>
		///		Identifies the Speaker icon to be used for the Sound annotation.
		/// </summary>
		public const string Speaker = "Speaker";
		/// <summary>
		///		Identifies the Microphone icon to be used for the Sound annotation.
		/// </summary>
		public const string Microphone = "Microphone";

		/// <summary>
		///		Initializes a new instance of the PdfSoundAnnotationName class.
		/// </summary>
		public PdfSoundAnnotationName()
		{
		}

		#region internal methods
		/// <summary>
		/// Returns true only for the exact, case-sensitive names Speaker and Microphone.
		/// </summary>
		internal static bool RebuildControl(string name)
		{
			switch (name)
			{
				case PdfSoundAnnotationName.Speaker:
				case PdfSoundAnnotationName.Microphone:
					return true;
			}

			return false;
		}
		#endregion
	}
}
