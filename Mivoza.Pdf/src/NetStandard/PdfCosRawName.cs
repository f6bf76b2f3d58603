namespace Mivoza.Pdf.NetStandard
{
	/// <summary>
	/// Name subclass that writes its value unchanged, bypassing the conversion the base name
	/// applies on save.
	/// </summary>
	internal class PdfCosRawName : Core.Cos.PdfCosName
	{
		public PdfCosRawName(string lastVariable) : base(lastVariable)
		{
		}

		internal override void Save(PdfSaveContext saveContext, long objectNumber)
		{
			PdfTokenWriter.ConnectPage(saveContext.Stream, this.value);
		}
	}
}
