using System.Linq;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a set of layout graphics options to use when rendering a string on a page.
	/// </summary>
	public class PdfStringLayoutOptions
	{
		private PdfStringHorizontalAlign _horizontalAlign;
		private PdfStringVerticalAlign _verticalAlign;
		private double _x;
		private double _y;
		private double _width;
		private double _height;
		private double _rotation;
		private double _lineSpacingAdjustment;
		private bool _forceLongWordsWrap;

		/// <summary>
		/// Initializes a new instance of the PdfStringLayoutOptions class.
		/// </summary>
		public PdfStringLayoutOptions()
		{
			_horizontalAlign = PdfStringHorizontalAlign.Left;
			_verticalAlign = PdfStringVerticalAlign.Top;
			_x = 0;
			_y = 0;
			_width = 0;
			_height = 0;
			_rotation = 0;
			// _lineSpacingAdjustment is not set here and keeps the default of 0 for a double.
			_forceLongWordsWrap = false;
		}

		/// <summary>
		/// Initializes a new instance of the PdfStringLayoutOptions copying the values from another PdfStringLayoutOptions object.
		/// </summary>
		/// <param name="source">An instance of PdfStringLayoutOptions to copy values from.</param>
		public PdfStringLayoutOptions(PdfStringLayoutOptions source)
		{
			// Every field is read through source's properties, so a null source throws
			// NullReferenceException rather than ArgumentNullException.
			_horizontalAlign = source.HorizontalAlign;
			_verticalAlign = source.VerticalAlign;
			_x = source.X;
			_y = source.Y;
			_width = source.Width;
			_height = source.Height;
			_rotation = source.Rotation;
			_lineSpacingAdjustment = source.LineSpacingAdjustment;
			// Every member is a value type, so the copy shares no state with source, and later
			// changes to either object do not affect the other.
			_forceLongWordsWrap = source.ForceLongWordsWrap;
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of the string.
		/// </summary>
		public PdfStringHorizontalAlign HorizontalAlign
		{
			get
			{
				return _horizontalAlign;
			}
			set
			{
				_horizontalAlign = value;
			}
		}

		/// <summary>
		/// Gets or sets the vertical alignment of the string.
		/// </summary>
		public PdfStringVerticalAlign VerticalAlign
		{
			get
			{
				return _verticalAlign;
			}
			set
			{
				_verticalAlign = value;
			}
		}

		/// <summary>
		/// Gets or sets the horizontal location in the current user unit space where to start the rendering of the string.
		/// </summary>
		public double X
		{
			get
			{
				return _x;
			}
			set
			{
				_x = value;
			}
		}

		/// <summary>
		/// Gets or sets the vertical location in the current user unit space where to start the rendering of the string.
		/// </summary>
		public double Y
		{
			get
			{
				return _y;
			}
			set
			{
				_y = value;
			}
		}

		/// <summary>
		/// Gets or sets the width in the current user unit space of the area where the string is encapsulated. Text will wrap to the next line if the width is exceeded.
		/// A value of 0 will ignore the constraint.
		/// </summary>
		public double Width
		{
			// Zero means no width limit, so zero-width wrapping cannot be asked for; a negative
			// value is stored unchecked.
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		/// <summary>
		/// Gets or sets the height in the current user unit space of the area where the string is encapsulated. Text rendering will stop once the specified height is exceeded. No new line characters will be rendered.
		/// A value of 0 will ignore the constraint.
		/// </summary>
		public double Height
		{
			// Zero means no height limit, and the setter does not reject negative values.
			get
			{
				return _height;
			}
			set
			{
				_height = value;
			}
		}

		/// <summary>
		/// Gets or sets the start angle of the string rendering direction.
		/// </summary>
		public double Rotation
		{
			get
			{
				return _rotation;
			}
			set
			{
				_rotation = value;
			}
		}
		/// <summary>
		/// Gets or sets the number of pixels that can be compressed when width constraint is active in order to lookup for a valid line wrap suitable position. 
		/// </summary>
		public double LineSpacingAdjustment
		{
			// This value is stored here unchecked and is used by the layout code only while a
			// width limit is active.
			get
			{
				return _lineSpacingAdjustment;
			}
			set
			{
				_lineSpacingAdjustment = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether should force word wrap when the X position exceeds the required width.
		/// </summary>
		public bool ForceLongWordsWrap
		{
			get
			{
				return _forceLongWordsWrap;
			}
			set
			{
				_forceLongWordsWrap = value;
			}
		}
	}
}
