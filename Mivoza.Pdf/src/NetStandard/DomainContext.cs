using System.IO;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class DomainContext : OtfTable
	{
		protected OtfIndexSubHeader urlMap;

		internal DomainContext()
		{
		}

		internal OtfIndexSubHeader NavigateSolution => urlMap;

		/// <summary>
		/// Reads the 8-byte header and then the body chosen by its first ushort; unknown values 0
		/// or above 5 return null.
		/// </summary>
		internal static DomainContext ListWindow(Stream lastVariable, uint valuesPosition)
		{
			DomainContext domainContext = null;
			OtfIndexSubHeader activatorSite = OtfIndexSubHeader.Parse(lastVariable, 0u);
			switch (activatorSite.IndexFormat)
			{
				case 1:
					domainContext = DeviceContext.ListWindow(lastVariable, valuesPosition);
					break;
				case 2:
					domainContext = DeviceEditor.ListWindow(lastVariable);
					break;
				case 3:
					domainContext = OtfIndexSubtableFormat3.ListWindow(lastVariable, valuesPosition);
					break;
				case 4:
					domainContext = NodeSettings.ListWindow(lastVariable);
					break;
				case 5:
					domainContext = ImageEventArgs.ListWindow(lastVariable);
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
		internal virtual uint UnregisterTemplate(ushort lastVariable, ushort valuesPosition)
		{
			return 0u;
		}
	}
}
