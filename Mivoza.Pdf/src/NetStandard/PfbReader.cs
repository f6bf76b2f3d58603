namespace Mivoza.Pdf.NetStandard
{
	using System;
	using System.IO;
	using Core;

	internal class PfbReader
	{
		public PfbReader()
		{
		}

		/// <summary>
		/// Parses the specified input stream.
		/// </summary>
		/// <returns>Parsed PdfBlockStream.</returns>
		internal static PdfBlockStream CheckDialog(Stream ts, out int[] lengths)
		{
			int tsLength = (int)ts.Length;

			int length = 0;

			PdfBlockStream result = new PdfBlockStream();

			lengths = new int[3];

			// Parsed section types as per the PDF specification.
			byte[] sectionTypes = { 1, 2, 1 };

			// Each of the three sections starts with a 6-byte header: a 128 byte, a type byte (1,
			// 2, 1 in turn) and a 4-byte little-endian length.
			for (int i = 0; i < 3; i++)
			{
				int sectionID = ts.ReadByte();

				if (sectionID != 128)
				{
					throw new Exception("Section " + i + " identifier is invalid in PDF stream");
				}

				int sectionType = ts.ReadByte();

				if (sectionType != sectionTypes[i])
				{
					throw new Exception("Section " + i + " type is invalid in PFB stream");
				}

				length = ts.ReadByte();
				length = length + (ts.ReadByte() << 8);
				length = length + (ts.ReadByte() << 16);
				length = length + (ts.ReadByte() << 24);

				lengths[i] = length;

				int lengthToRead = length;

				if (i == 2)
				{
					// The third section reads all remaining bytes instead of its stored length. A
					// 1000-byte stream with sections of 200 and 700 reads 1000 - 18 - 200 - 700 =
					// 82.
					lengthToRead = tsLength - 18 - lengths[0] - lengths[1];
				}

				if (lengthToRead < 0 || lengthToRead > ts.Length - ts.Position)
				{
					throw new Exception("Section " + i + " length is invalid in PFB stream");
				}

				byte[] buffer = new byte[lengthToRead];

				int bytesRead = ts.Read(buffer, 0, buffer.Length);

				result.Write(buffer, 0, lengthToRead);
			}

			return result;
		}
	}
}
