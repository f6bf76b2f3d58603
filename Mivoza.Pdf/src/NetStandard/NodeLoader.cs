using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class NodeLoader : OtfTable
	{
		private byte lastManager;

		private byte rootLock;

		private sbyte parentUrl;

		private sbyte captionCollection;

		private byte logDisposed;

		internal byte QuoteNetwork => lastManager;

		internal byte ExtractVector => rootLock;

		internal sbyte GenerateConfig => parentUrl;

		internal sbyte InsertMethod => captionCollection;

		internal byte RegisterForm => logDisposed;

		internal NodeLoader()
		{
			tag = 1128418371;
		}

		/// <summary>
		/// Reads exactly five bytes: two unsigned, two signed, then one unsigned.
		/// </summary>
		internal static NodeLoader ListWindow(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			var nodeLoader = new NodeLoader();
			if (valuesPosition > 0u)
			{
				nodeLoader.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			nodeLoader.lastManager = EnableBuilder(lastVariable, ref nodeLoader.isValid);
			nodeLoader.rootLock = EnableBuilder(lastVariable, ref nodeLoader.isValid);
			nodeLoader.parentUrl = (sbyte)EnableBuilder(lastVariable, ref nodeLoader.isValid);
			nodeLoader.captionCollection = (sbyte)EnableBuilder(lastVariable, ref nodeLoader.isValid);
			nodeLoader.logDisposed = EnableBuilder(lastVariable, ref nodeLoader.isValid);
			return nodeLoader;
		}
	}
}
