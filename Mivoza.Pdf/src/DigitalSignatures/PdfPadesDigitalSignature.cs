using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.DigitalSignatures.Asn1;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Mivoza.Pdf.DigitalSignatures.TimeStamp;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.DigitalSignatures
{
	/// <summary>
	/// Represents class for controlling PDF digital signature.
	/// </summary>
	public class PdfPadesDigitalSignature : PdfCmsDigitalSignature
	{
		/// <summary>
		/// Creates new instance of the PdfPadesDigitalSignature class.
		/// </summary>
		public PdfPadesDigitalSignature()
			: base()
		{
			// Same CMS handling as the base class, only declared under the CAdES sub-filter.
			CopyStream[PdfNames.SubFilter] = new PdfCosName("/ETSI.CAdES.detached");
		}
	}
}
