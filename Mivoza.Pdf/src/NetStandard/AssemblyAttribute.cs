using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
	internal class AssemblyAttribute : OtfTable
	{
		/// <summary>
		/// Sets the table tag only and parses no data.
		/// </summary>
		internal AssemblyAttribute()
		{
			tag = 1195656518;
		}
	}
}
