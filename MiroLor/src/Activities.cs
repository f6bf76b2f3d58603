namespace MiroLor
{
	/// <summary>
	/// Enumeration of the activities of the app.
	/// </summary>
	public enum Activities
	{
		/// <summary>
		/// Values are explicit, so reordering members keeps each number unchanged.
		/// </summary>
		FormEditor = 0,
		Image = 1,
		GFApp = 2,
		WebView = 3,
		BarcodeScan =4
	}
}
