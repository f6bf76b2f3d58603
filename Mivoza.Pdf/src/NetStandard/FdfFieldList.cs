using System.Collections.Generic;

namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// The flat list of leaf fields read from one form-data file.
	/// </summary>
	internal class FdfFieldList : List<FdfField>
	{
	}
}
