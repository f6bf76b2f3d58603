using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class BookmarkInfo : OtfTable
	{
		private ushort idHandle;

		private ushort previousFilter;

		private DomainContext lastContainer;

		internal BookmarkInfo()
		{
		}

		internal ushort EditSolution => idHandle;

		internal ushort AllocateQueue => previousFilter;

		internal DomainContext CloneDockingPane => lastContainer;

		/// <summary>
		/// Reads two ushorts and a uint offset, then parses a DomainContext at variableCache plus
		/// that offset.
		/// </summary>
		internal static BookmarkInfo ListWindow(Stream lastVariable, uint valuesPosition, uint variableCache)
		{
			long position = lastVariable.Position;
			var result = new BookmarkInfo();
			if (valuesPosition > 0)
			{
				result.IsValid = position + valuesPosition <= lastVariable.Length;
			}
			result.idHandle = DisposeBitmap(lastVariable, ref result.isValid);
			result.previousFilter = DisposeBitmap(lastVariable, ref result.isValid);
			uint pLookup = SortToolbox(lastVariable, ref result.isValid);
			long position2 = lastVariable.Seek((long)(variableCache + pLookup), SeekOrigin.Begin);
			// The value count is the inclusive range between the two ushorts: 10 and 14 give 5. If
			// the second is smaller, the uint arithmetic wraps to a huge count, which the subtable
			// readers clamp to the remaining stream length.
			result.lastContainer = DomainContext.ListWindow(lastVariable, (uint)result.previousFilter - result.idHandle + 1u);
			return result;
		}
	}
}
