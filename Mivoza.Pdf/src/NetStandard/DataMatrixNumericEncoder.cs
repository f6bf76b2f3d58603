using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.NetStandard
{

	class DataMatrixNumericEncoder : DataMatrixEncoder
	{
		internal DataMatrixNumericEncoder()
		{

		}

		/// <summary>
		/// Packs each pair of ASCII digits into one codeword as value + 130, so "42" becomes 172.
		/// An odd-length input gets a leading '0' first.
		/// </summary>
		internal override byte[] Encode(byte[] data)
		{
			if (data == null)
			{
				return null;
			}

			byte[] digits = data;
			if (digits.Length % 2 == 1)
			{
				digits = new byte[data.Length + 1];
				digits[0] = 48;
				System.Array.Copy(data, 0, digits, 1, data.Length);
			}

			byte[] codewords = new byte[digits.Length / 2];
			for (int i = 0; i < codewords.Length; i++)
			{
				// Throws for any byte outside '0'..'9', reporting its index in the padded buffer.
				if (digits[2 * i] < 48 || digits[2 * i] > 57)
				{
					throw new PdfBarcodeException("Data can not be encoded using DataMatrix Numeric encoding because it contains an invalid character in position " + (2 * i));
				}

				if (digits[2 * i + 1] < 48 || digits[2 * i + 1] > 57)
				{
					throw new PdfBarcodeException("Data can not be encoded using DataMatrix Numeric encoding because it contains an invalid character in position " + (2 * i + 1));
				}

				codewords[i] = (byte)(((digits[2 * i] - 48) * 10) + (digits[2 * i + 1] - 48) + 130);
			}

			return codewords;
		}
	}

}
