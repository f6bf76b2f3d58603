/*
 * A mutable width and height pair with no range checks.
 */
namespace Mivoza.Pdf.Graphics
{
	public class PdfSize
	{
		private double width;
		private double height;

		public PdfSize()
		{
			width = 0.0f;
			height = 0.0f;
		}

		public PdfSize(double width, double height)
		{
			this.width = width;
			this.height = height;
		}

		public double Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		public double Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}

		/// <summary>
		/// No culture is passed, so the current culture sets the decimal separator.
		/// </summary>
		public override string ToString()
		{
			return string.Format("[{0:0.########}, {1:0.########}]", width, height);
		}
	}
}
