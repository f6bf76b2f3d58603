using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Five-byte record; only the two bearings are signed.
	/// </summary>
	internal class OtfSmallGlyphMetrics : OtfTable
	{
		private byte lastManager;

		private byte rootLock;

		private sbyte parentUrl;

		private sbyte captionCollection;

		private byte logDisposed;

		internal byte Height => lastManager;

		internal byte Width => rootLock;

		internal sbyte BearingX => parentUrl;

		internal sbyte BearingY => captionCollection;

		internal byte Advance => logDisposed;

		internal OtfSmallGlyphMetrics()
		{
			tag = 1128418371;
		}

		/// <summary>
		/// Reads exactly five bytes: two unsigned, two signed, then one unsigned.
		/// </summary>
		internal static OtfSmallGlyphMetrics Parse(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			var nodeLoader = new OtfSmallGlyphMetrics();
			// A zero length skips the bounds check and leaves validity as it already was.
			if (valuesPosition > 0u)
			{
				nodeLoader.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			nodeLoader.lastManager = EnableBuilder(lastVariable, ref nodeLoader.isValid);
			nodeLoader.rootLock = EnableBuilder(lastVariable, ref nodeLoader.isValid);
			// 0xFE reads as -2 in the bearings but as 254 in the height, width and advance fields.
			nodeLoader.parentUrl = (sbyte)EnableBuilder(lastVariable, ref nodeLoader.isValid);
			nodeLoader.captionCollection = (sbyte)EnableBuilder(lastVariable, ref nodeLoader.isValid);
			nodeLoader.logDisposed = EnableBuilder(lastVariable, ref nodeLoader.isValid);
			return nodeLoader;
		}
	}
}
