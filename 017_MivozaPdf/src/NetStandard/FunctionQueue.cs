using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The single-byte WinAnsiEncoding (Windows code page 1252) encoding: code i stands for character i of the
	/// table, which it shares with PdfWinAnsiSimpleEncoding.
	/// </summary>
	internal class FunctionQueue : PackageConverter
	{
		private static FunctionQueue instance;

		internal FunctionQueue()
		{
			this.activeOptions = PdfWinAnsiSimpleEncoding.Characters;
			for (int i = 0; i < 0x100; i++)
			{
				this.timerAvailable[i] = (byte)i;
			}
		}

		/// <summary>
		/// The shared instance, for encoding and decoding without Differences.
		/// </summary>
		internal static FunctionQueue DeployMenuItem
		{
			get
			{
				if (instance == null)
				{
					instance = new FunctionQueue();
				}
				return instance;
			}
		}
	}
}
