namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A container encoded like its base but with a different tag.
	/// </summary>
	internal class DerSet : DerSequence
	{
		internal DerSet()
		{
			tag = DerElementTag.keywordsHandle;
		}

		internal override void WriteTo(System.IO.Stream lastNames)
		{
			base.WriteTo(lastNames);
		}
	}
}
