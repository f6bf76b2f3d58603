namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Creates JBIG2 decoding contexts and hands them data (see Jbig2Context).
	/// </summary>
	internal static class Jbig2Decoding
	{
		/// <summary>
		/// A new context; options 1 (Jbig2Options.lastVariable) is the embedded stream organisation
		/// PDF uses, and globals, if any, holds the JBIG2Globals segments.
		/// </summary>
		internal static Jbig2Context CreateContext(Jbig2Options options, Jbig2Context globals)
		{
			return new Jbig2Context((int)options, globals);
		}

		/// <summary>
		/// Adds data to the context; 0 on success.
		/// </summary>
		internal static int AddData(Jbig2Context context, byte[] data)
		{
			if (context == null || data == null)
			{
				return -1;
			}
			context.Data.Write(data, 0, data.Length);
			return 0;
		}
	}
}
