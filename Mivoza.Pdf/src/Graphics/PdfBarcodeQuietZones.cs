namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represent a PdfBarcode quiet zones.
	/// </summary>
	public class PdfBarcodeQuietZones
	{
		/// <summary>
		/// Nothing is validated here and all zones start at zero; PdfBarcode sets all four to 3,
		/// and Pdf1DBarcode then sets Left and Right to 2.
		/// </summary>
		private double left;
		protected double right;
		protected double top;
		protected double bottom;
		/// <summary>
		/// Create new instance of PdfBarcodeQuietZones class.
		/// </summary>
		public PdfBarcodeQuietZones()
		{
		}
 

		
		/// <summary>
		/// Left quiet zone, in multiples of the X dimension. 
		/// </summary>
		public double Left { get { return left; } set { left = value; } }
		
		/// <summary>
		/// Right quiet zone, in multiples of the X dimension.
		/// </summary>
		public double Right { get { return right; } set { right = value; } }
		
		/// <summary>
		/// Top quiet zone, in multiples of the X dimension.
		/// </summary>
		public double Top { get { return top; } set { top = value; } }
		
		/// <summary>
		/// Bottom quiet zone, in multiples of the X dimension.
		/// </summary>
		public double Bottom { get { return bottom; } set { bottom = value; } }
	}
}
