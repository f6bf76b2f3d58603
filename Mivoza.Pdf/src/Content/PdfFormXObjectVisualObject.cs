/*
 * Represents a form XObject drawn on a page as one visual object. It records the form's
 * identifier, width, height, the visual objects it contains, its four on-page corners and an
 * optional transparency group. All setters are internal, so library code fills these values while
 * reading content. VisualBounds is not stored: each read passes the corners to
 * PdfMath.BuildBuilder again.
 */
namespace Mivoza.Pdf.Content
{
	public class PdfFormXObjectVisualObject : PdfVisualObject
	{
		private string formXObjectID;

		private double width;

		private double height;

		private PdfVisualObjectCollection visualObjects;

		private Mivoza.Pdf.Graphics.PdfPoint[] formXObjectCorners;

		private Mivoza.Pdf.Graphics.PdfGroupXObject transparencyGroup;

		public string FormXObjectID
		{
			get
			{
				return this.formXObjectID;
			}
			internal set
			{
				this.formXObjectID = value;
			}
		}

		public double Width
		{
			get
			{
				return this.width;
			}
			internal set
			{
				this.width = value;
			}
		}

		public double Height
		{
			get
			{
				return this.height;
			}
			internal set
			{
				this.height = value;
			}
		}

		public PdfVisualObjectCollection VisualObjects
		{
			get
			{
				return this.visualObjects;
			}
			internal set
			{
				this.visualObjects = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfPoint[] FormXObjectCorners
		{
			get
			{
				return this.formXObjectCorners;
			}
			internal set
			{
				this.formXObjectCorners = value;
			}
		}

		public Mivoza.Pdf.Graphics.PdfGroupXObject TransparencyGroup
		{
			get
			{
				return this.transparencyGroup;
			}
			internal set
			{
				this.transparencyGroup = value;
			}
		}

		public override Mivoza.Pdf.Graphics.PdfVisualRectangle VisualBounds
		{
			get
			{
				return Mivoza.Pdf.NetStandard.PdfMath.BuildBuilder(this.formXObjectCorners);
			}
		}

		/// <summary>
		/// The base constructor takes the owning container, and the type tag inherited from
		/// PdfVisualObject is fixed to FormXObject here.
		/// </summary>
		internal PdfFormXObjectVisualObject(PdfContentStreamContainer container) : base(container)
		{
			this.type = PdfVisualObjectType.FormXObject;
		}
	}
}
