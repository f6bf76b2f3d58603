/*
 * Represents a 3D annotation whose stream and activation wrappers are mirrored into the
 * annotation's DisposeToolbar dictionary under PdfNames._3DD and PdfNames._3DA. Setting either
 * property stores the wrapped dictionary there, or null when it is cleared, so the cached object
 * and the dictionary entry stay in step.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Annotations
{
	public class Pdf3DAnnotation : PdfAnnotation
	{
		private Pdf3DStream stream;
		private Pdf3DActivation activation;
		public Pdf3DStream Stream
		{
			get
			{
				return this.stream;
			}
			set
			{
				this.stream = value;
				if (this.stream != null)
				{
					base.DisposeToolbar[PdfNames._3DD] = this.stream.UpdateAspect;
					return;
				}
				base.DisposeToolbar[PdfNames._3DD] = null;
			}
		}
		public Pdf3DActivation Activation
		{
			get
			{
				return this.activation;
			}
			set
			{
				this.activation = value;
				if (this.activation != null)
				{
					base.DisposeToolbar[PdfNames._3DA] = this.activation.UpdateRegistry;
					return;
				}
				base.DisposeToolbar[PdfNames._3DA] = null;
			}
		}
		public Pdf3DAnnotation()
		{
			base.DisposeToolbar[PdfNames.Subtype] = PdfNames._3D;
			this.annotationType = PdfAnnotationType._3D;
		}
		internal Pdf3DAnnotation(PdfCosDictionary dictionary) : base(dictionary)
		{
			// Wrappers are created only when the stored entries are dictionaries; otherwise Stream
			// and Activation start as null.
			PdfCosDictionary pdfCosDictionary = base.DisposeToolbar[PdfNames._3DD] as PdfCosDictionary;
			if (pdfCosDictionary != null)
			{
				this.stream = new Pdf3DStream(pdfCosDictionary);
			}
			PdfCosDictionary pdfCosDictionary2 = base.DisposeToolbar[PdfNames._3DA] as PdfCosDictionary;
			if (pdfCosDictionary2 != null)
			{
				this.activation = new Pdf3DActivation(pdfCosDictionary2);
			}
			this.annotationType = PdfAnnotationType._3D;
		}
	}
}
