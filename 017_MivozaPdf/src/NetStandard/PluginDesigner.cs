using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The single-byte MacRomanEncoding (Mac OS Roman) encoding: code i stands for character i of the
	/// table, which it shares with PdfMacRomanSimpleEncoding.
	/// </summary>
	internal class PluginDesigner : PackageConverter
	{
		private static PluginDesigner instance;

		internal PluginDesigner()
		{
			this.activeOptions = PdfMacRomanSimpleEncoding.Characters;
			for (int i = 0; i < 0x100; i++)
			{
				this.timerAvailable[i] = (byte)i;
			}
		}

		/// <summary>
		/// The shared instance, for encoding and decoding without Differences.
		/// </summary>
		internal static PluginDesigner DeployMenuItem
		{
			get
			{
				if (instance == null)
				{
					instance = new PluginDesigner();
				}
				return instance;
			}
		}
	}
}
