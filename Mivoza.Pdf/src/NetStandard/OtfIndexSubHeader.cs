using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubHeader : OtfTable
	{
		private ushort indexFormat;

		private ushort propStoreInstance;

		private uint imageDataOffset;

		internal OtfIndexSubHeader()
		{
		}

		internal ushort IndexFormat => indexFormat;

		/// <summary>
		/// Backed by the second ushort of the header.
		/// </summary>
		internal ushort ImageFormat => propStoreInstance;

		internal uint ImageDataOffset => imageDataOffset;

		/// <summary>
		/// Fixed 8-byte header of two ushorts and one uint; OtfIndexSubtable switches on the first
		/// ushort.
		/// </summary>
		internal static OtfIndexSubHeader Parse(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			var result = new OtfIndexSubHeader();
			// valuesPosition is a byte length here. Zero skips the bounds check, so only a known
			// length can mark the header invalid.
			if (valuesPosition > 0u)
			{
				result.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			result.indexFormat = DisposeBitmap(lastVariable, ref result.isValid);
			result.propStoreInstance = DisposeBitmap(lastVariable, ref result.isValid);
			result.imageDataOffset = SortToolbox(lastVariable, ref result.isValid);
			return result;
		}
	}
}
