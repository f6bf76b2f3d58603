namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// A container encoded like its base but with a different tag.
	/// </summary>
	internal class ActionList : ConnectionContext
	{
		internal ActionList()
		{
			childUrl = AssemblyCollection.keywordsHandle;
		}

		internal override void WriteTo(System.IO.Stream lastNames)
		{
			base.WriteTo(lastNames);
		}
	}
}
