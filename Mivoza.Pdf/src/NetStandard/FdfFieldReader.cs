using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The fields of an FDF file, as PdfForm imports them. FdfDocument reads the file; this
	/// hands its fields on.
	/// </summary>
	internal class FdfFieldReader
	{
		private List<DomainHelper> fields = new List<DomainHelper>();

		private FdfFieldReader()
		{
		}

		/// <summary>
		/// The terminal fields of the file, with their full names.
		/// </summary>
		internal List<DomainHelper> SearchPartition
		{
			get { return fields; }
		}

		/// <summary>
		/// Reads an FDF file from stream.
		/// </summary>
		internal static FdfFieldReader CopyAction(Stream stream)
		{
			FdfFieldReader reader = new FdfFieldReader();
			FdfDocument document = FdfDocument.Load(stream);
			foreach (FdfFieldData data in document.Fields)
			{
				reader.fields.Add(new DomainHelper(data));
			}
			return reader;
		}
	}
}
