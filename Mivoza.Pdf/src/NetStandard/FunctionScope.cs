namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Creates JBIG2 decoding contexts and hands them data (see FileLayout).
	/// </summary>
	internal static class FunctionScope
	{
		/// <summary>
		/// A new context; options 1 (DatabaseSet.lastVariable) is the embedded stream organisation
		/// PDF uses, and globals, if any, holds the JBIG2Globals segments.
		/// </summary>
		internal static FileLayout RebuildControl(DatabaseSet options, FileLayout globals)
		{
			return new FileLayout((int)options, globals);
		}

		/// <summary>
		/// Adds data to the context; 0 on success.
		/// </summary>
		internal static int SearchPlugin(FileLayout context, byte[] data)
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
