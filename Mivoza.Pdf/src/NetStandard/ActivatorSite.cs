using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class ActivatorSite : OtfTable
	{
		private ushort rootFilter;

		private ushort propStoreInstance;

		private uint lineCache;

		internal ActivatorSite()
		{
		}

		internal ushort EditNetwork => rootFilter;

		internal ushort DeployGroup => propStoreInstance;

		internal uint GenerateDrive => lineCache;

		/// <summary>
		/// Fixed 8-byte header of two ushorts and one uint; DomainContext switches on the first
		/// ushort.
		/// </summary>
		internal static ActivatorSite ListWindow(Stream lastVariable, uint valuesPosition)
		{
			long position = lastVariable.Position;
			var result = new ActivatorSite();
			if (valuesPosition > 0u)
			{
				result.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			result.rootFilter = DisposeBitmap(lastVariable, ref result.isValid);
			result.propStoreInstance = DisposeBitmap(lastVariable, ref result.isValid);
			result.lineCache = SortToolbox(lastVariable, ref result.isValid);
			return result;
		}
	}
}
