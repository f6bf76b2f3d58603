namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// A text annotation: a note shown as an icon on the page, whose text opens in a pop-up
	/// window.
	/// </summary>
	public class PdfTextAnnotation : PdfMarkupAnnotation
	{
		#region Initialization
		public PdfTextAnnotation()
		{
			DisposeToolbar[Core.PdfNames.Subtype] = (Core.Cos.PdfCosObject)Core.PdfNames.Text;
			DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)Core.PdfNames.Note;
			DisposeToolbar[Core.PdfNames.Rect] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[] { 0, 0, 20, 20 });
			DisposeToolbar[Core.PdfNames.C] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosArray(new double[3]);

			annotationType = PdfAnnotationType.Text;
			NoZoom = true;
			NoRotate = true;
			Print = true;
			DeployNode();
		}

		internal PdfTextAnnotation(Core.Cos.PdfCosDictionary annotationDictionary) : base(annotationDictionary)
		{
			annotationType = PdfAnnotationType.Text;
		}
		#endregion

		#region properties
		/// <summary>
		/// The name of the icon, one of PdfTextAnnotationName or a name of the caller's own.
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

				if (value != IconName)
				{
					if (PdfTextAnnotationName.RebuildControl(value))
					{
						DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/" + value);
						DeployNode();
					}
					else
					{
						DisposeToolbar[Core.PdfNames.Name] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosName("/" + NetStandard.PdfSyntaxHelper.EscapeName(value));
					}
				}
			}
		}

		/// <summary>
		/// Whether the note is shown open when the page is displayed.
		/// </summary>
		public bool Open
		{
			get { return DisposeToolbar.ExitClient("/Open", false); }
			set { DisposeToolbar["/Open"] = (Core.Cos.PdfCosObject)new Core.Cos.PdfCosBoolean(value); }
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
