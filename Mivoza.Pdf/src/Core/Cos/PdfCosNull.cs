/*
 * Models the PDF null object, which is written and printed as null, with a lazily created shared
 * instance exposed by FormatNode.
 */
namespace Mivoza.Pdf.Core.Cos
{
	public class PdfCosNull : PdfCosObject
	{
		private static PdfCosNull logHeader;

		public PdfCosNull() : base()
		{
			this.wrapperInstance = PdfCosObjectType.Null;
		}

		internal static PdfCosNull FormatNode
		{
			get
			{
				if (logHeader == null) logHeader = new PdfCosNull();
				return logHeader;
			}
		}

		public override string ToString()
		{
			return "null";
		}

		internal override void Save(Mivoza.Pdf.NetStandard.PdfSaveContext saveContext, long objectNumber)
		{
			Mivoza.Pdf.NetStandard.PdfTokenWriter.ConnectPage(saveContext.Stream, "null");
		}

		/// <summary>
		/// Any PdfCosNull matches, so instances made with the public constructor compare the same
		/// as the shared one.
		/// </summary>
		protected internal override bool IsLogicalMatch(PdfCosObject objectToMatch)
		{
			if (objectToMatch is PdfCosNull) return true;
			return false;
		}
	}
}
