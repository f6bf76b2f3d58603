/*
 * Base for two-dimensional barcodes whose content comes from raw bytes or text, with the bytes
 * taking precedence.
 */
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	public abstract class Pdf2DBarcode : PdfBarcode
	{
		protected byte[] binaryData;

		public Pdf2DBarcode()
		{
			data = null;
			xDimension = 0.8640000224113464;
			yDimension = 9;
		}

		public byte[] BinaryData
		{
			get => binaryData;
			set => binaryData = value;
		}

		/// <summary>
		/// Uses binaryData if set, else converts data through WinAnsiEncoding, else returns null.
		/// </summary>
		protected byte[] GetData()
		{
			if (binaryData != null)
			{
				return binaryData;
			}

			if (data != null)
			{
				return WinAnsiEncoding.DeployMenuItem.SortConnection(data);
			}

			return null;
		}

		protected internal override bool ValidateData(string rawData)
		{
			// Every string passes, including null or empty.
			return true;
		}
	}
}
