namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// A file attachment annotation: an icon on the page that stands for a file embedded in the
	/// document.
	/// </summary>
	public class PdfFileAttachmentAnnotation : PdfMarkupAnnotation
	{
		#region fields
		private PdfDocumentFileAttachment fileAttachment;
		#endregion

		#region Initialization
		public PdfFileAttachmentAnnotation()
		{
			DisposeToolbar[Core.PdfNames.Subtype] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/FileAttachment");
			DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/PushPin");
			DisposeToolbar[Core.PdfNames.Rect] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[] { 0, 0, 20, 20 });
			DisposeToolbar[Core.PdfNames.C] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[3]);

			annotationType = PdfAnnotationType.FileAttachment;
			NoZoom = true;
			NoRotate = true;
			Print = true;
			DeployNode();
		}

		public PdfFileAttachmentAnnotation(PdfDocumentFileAttachment fileAttachment) : this()
		{
			FileAttachment = fileAttachment;
		}

		internal PdfFileAttachmentAnnotation(Core.Cos.PdfCosDictionary annotationDictionary) : base(annotationDictionary)
		{
			annotationType = PdfAnnotationType.FileAttachment;

			Core.Cos.PdfCosDictionary fileSpecification = DisposeToolbar[Core.PdfNames.FS] as Core.Cos.PdfCosDictionary;
			if (fileSpecification != null)
			{
				fileAttachment = new PdfDocumentFileAttachment(fileSpecification);
			}
		}
		#endregion

		#region properties
		/// <summary>
		/// The name of the icon: Graph, PushPin, Paperclip, Tag or a name of the caller's own.
		/// </summary>
		public string IconName
		{
			get
			{
				return NetStandard.PdfSyntaxHelper.UnescapeName(DisposeToolbar.SelectSolution("/Name", "/").Substring(1));
			}
			set
			{
				if (value == null || value == "")
					throw new System.ArgumentNullException("Name");

				DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/" + NetStandard.PdfSyntaxHelper.EscapeName(value));
			}
		}

		/// <summary>
		/// The attached file; its file specification is written as the /FS entry.
		/// </summary>
		public PdfDocumentFileAttachment FileAttachment
		{
			get { return fileAttachment; }
			set
			{
				fileAttachment = value;
				DisposeToolbar[Core.PdfNames.FS] = value == null ? null : (Core.Cos.PdfCosObject)value.BuildBuilder.CosObject;
			}
		}

		/// <summary>
		/// The top left corner of the icon; the icon keeps its size when it is moved.
		/// </summary>
		public Graphics.PdfPoint Location
		{
			get
			{
				Graphics.PdfVisualRectangle rectangle = VisualRectangle;
				return new Graphics.PdfPoint(rectangle.Left, rectangle.Top);
			}
			set
			{
				Graphics.PdfVisualRectangle rectangle = VisualRectangle;
				VisualRectangle = new Graphics.PdfVisualRectangle(value.X, value.Y, rectangle.Width, rectangle.Height);
			}
		}
		#endregion
	}
}
