using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class OtfIndexSubtable : OtfTable
	{
		protected OtfIndexSubHeader urlMap;

		internal OtfIndexSubtable()
		{
		}

		internal OtfIndexSubHeader Header => urlMap;

		/// <summary>
		/// Reads the 8-byte header and then the body chosen by its first ushort; unknown values 0
		/// or above 5 return null.
		/// </summary>
		internal static OtfIndexSubtable Read(Stream lastVariable, uint valuesPosition)
		{
			OtfIndexSubtable domainContext = null;
			OtfIndexSubHeader activatorSite = OtfIndexSubHeader.Parse(lastVariable, 0u);
			switch (activatorSite.IndexFormat)
			{
				case 1:
					domainContext = OtfIndexSubtableFormat1.Read(lastVariable, valuesPosition);
					break;
				case 2:
					domainContext = OtfIndexSubtableFormat2.Read(lastVariable);
					break;
				case 3:
					domainContext = OtfIndexSubtableFormat3.ListWindow(lastVariable, valuesPosition);
					break;
				case 4:
					domainContext = OtfIndexSubtableFormat4.Parse(lastVariable);
					break;
				case 5:
					domainContext = OtfIndexSubtableFormat5.Read(lastVariable);
					break;
			}
			if (domainContext != null)
			{
				// The header is attached only after the body is read, because each subclass
				// constructs a fresh instance.
				domainContext.urlMap = activatorSite;
			}
			return domainContext;
		}

		/// <summary>
		/// The base lookup yields zero for every input.
		/// </summary>
		internal virtual uint GetImageOffset(ushort lastVariable, ushort valuesPosition)
		{
			return 0u;
		}
	}
}
