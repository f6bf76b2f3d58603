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
		private List<FdfFieldValues> fields = new List<FdfFieldValues>();

		private FdfFieldReader()
		{
		}

		/// <summary>
		/// The terminal fields of the file, with their full names.
		/// </summary>
		internal List<FdfFieldValues> Fields
		{
			get { return fields; }
		}

		/// <summary>
		/// Reads an FDF file from stream.
		/// </summary>
		internal static FdfFieldReader Read(Stream stream)
		{
			FdfFieldReader reader = new FdfFieldReader();
			FdfDocument document = FdfDocument.Load(stream);
			foreach (FdfFieldData data in document.Fields)
			{
				reader.fields.Add(new FdfFieldValues(data));
			}
			return reader;
		}
	}
}
