using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfSignatureBlock : OtfTable
	{
		private ushort currentReason;

		private ushort lineCollection;

		private uint queryEnabled;

		private byte[] lineHandle;

		internal OtfSignatureBlock()
		{
		}

		internal ushort Reserved1
		{
			get
			{
				return currentReason;
			}
			set
			{
				currentReason = value;
			}
		}

		internal ushort Reserved2
		{
			get
			{
				return lineCollection;
			}
			set
			{
				lineCollection = value;
			}
		}

		internal uint SignatureLength
		{
			get
			{
				return queryEnabled;
			}
			set
			{
				queryEnabled = value;
			}
		}

		internal byte[] Signature
		{
			get
			{
				return lineHandle;
			}
			set
			{
				lineHandle = value;
			}
		}

		/// <summary>
		/// Two ushorts and a uint length followed by that many raw bytes.
		/// </summary>
		internal static OtfSignatureBlock Parse(Stream lastVariable, int valuesPosition)
		{
			var pcitureFactory = new OtfSignatureBlock();
			// A non-positive length skips this check. The remaining-bytes check below still limits
			// the signature array.
			if (valuesPosition > 0)
			{
				pcitureFactory.IsValid = lastVariable.Position + valuesPosition <= lastVariable.Length;
			}
			pcitureFactory.currentReason = DisposeBitmap(lastVariable, ref pcitureFactory.isValid);
			pcitureFactory.lineCollection = DisposeBitmap(lastVariable, ref pcitureFactory.isValid);
			pcitureFactory.queryEnabled = SortToolbox(lastVariable, ref pcitureFactory.isValid);
			// Copied so the stored SignatureLength keeps the declared value even when fewer bytes
			// are actually read.
			uint dataLength = pcitureFactory.queryEnabled;
			long available = lastVariable.Length - lastVariable.Position;
			// A length past the end of the stream is cut to the bytes remaining and marks the
			// block invalid.
			if (dataLength > available)
			{
				pcitureFactory.isValid = false;
				// If Position is at or past Length, available is zero or negative. Clamping to 0
				// stops a negative long from becoming a huge uint array size. Example: Length 100,
				// Position 90 and a declared 50 give a 10-byte array.
				dataLength = available > 0 ? (uint)available : 0u;
			}
			pcitureFactory.lineHandle = new byte[dataLength];
			EditWindow(lastVariable, pcitureFactory.lineHandle, ref pcitureFactory.isValid);
			return pcitureFactory;
		}
	}
}
