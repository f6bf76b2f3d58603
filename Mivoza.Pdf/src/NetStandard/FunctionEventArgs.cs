namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Name subclass that writes its value unchanged, bypassing the conversion the base name
	/// applies on save.
	/// </summary>
	internal class FunctionEventArgs : Core.Cos.PdfCosName
	{
		public FunctionEventArgs(string lastVariable) : base(lastVariable)
		{
		}

		internal override void Save(DirectoryDictionary saveContext, long objectNumber)
		{
			PdfTokenWriter.ConnectPage(saveContext.QuoteResource, this.value);
		}
	}
}
