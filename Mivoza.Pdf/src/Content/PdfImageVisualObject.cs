/*
 * Wraps one image drawn in a content stream as a visual object, tags it as Image, and derives its
 * bounds from the image's corners each time VisualBounds is read.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfImageVisualObject : PdfVisualObject
	{
		private PdfVisualImage image;

		public PdfVisualImage Image
		{
			get
			{
				return this.image;
			}
		}

		public override Mivoza.Pdf.Graphics.PdfVisualRectangle VisualBounds
		{
			get
			{
				return Mivoza.Pdf.NetStandard.PdfMath.BuildBuilder(this.image.ImageCorners);
			}
		}

		internal PdfImageVisualObject(PdfVisualImage image, PdfContentStreamContainer container) : base(container)
		{
			this.image = image;
			this.type = PdfVisualObjectType.Image;
		}
	}
}
