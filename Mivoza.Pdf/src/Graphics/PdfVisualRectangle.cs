using System;
using System.Globalization;
using System.Linq;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a rectangle with Left, Top, Width, Height properties as Double Precision Floating Point numbers.
	/// </summary>
	public class PdfVisualRectangle
	{
		private double _left;
		private double _top;
		private double _width;
		private double _height;

		/// <summary>
		/// Initializes a new instance of the PdfVisualRectangle.
		/// </summary>
		public PdfVisualRectangle()
		{

		}

		/// <summary>
		/// Initializes a new instance of the PdfVisualRectangle with specified parameters.
		/// </summary>
		/// <param name="left">The left location in the specified visual space.</param>
		/// <param name="top">The top location in the specified visual space.</param>
		/// <param name="width">The width in the specified visual space.</param>
		/// <param name="height">The height in the specified visual space.</param>
		public PdfVisualRectangle(double left, double top, double width, double height)
		{
			_left = left;
			_top = top;
			// Width and Height go through their setters, so a negative size throws; left and top
			// are stored without any check.
			Width = width;
			Height = height;
		}

		/// <summary>
		/// Initializes a new instance of the PdfVisualRectangle object copying the values from another.
		/// </summary>
		/// <param name="source">A valid PdfVisualRectangle instance that the values from will be copied.</param>
		public PdfVisualRectangle(PdfVisualRectangle source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// The fields are copied directly, so the range checks are skipped; the source already
			// passed them when its values were set.
			_left = source._left;
			_top = source._top;
			_width = source._width;
			_height = source._height;
		}

		/// <summary>
		/// Gets or sets the left location in the specified visual system.
		/// </summary>
		public double Left
		{
			get
			{
				return _left;
			}
			set
			{
				_left = value;
			}
		}

		/// <summary>
		/// Gets or sets the top location in the specified visual system.
		/// </summary>
		public double Top
		{
			get
			{
				return _top;
			}
			set
			{
				_top = value;
			}
		}

		/// <summary>
		/// Gets or sets the width in the specified visual system.
		/// </summary>
		public double Width
		{
			get
			{
				return _width;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Width cannot be less than zero.");
				}
				_width = value;
			}
		}

		/// <summary>
		/// Gets or sets the height in the specified visual system.
		/// </summary>
		public double Height
		{
			get
			{
				return _height;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("Height cannot be less than zero.");
				}
				_height = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this PdfVisualRectangle intersects with the specified PdfVisualRectangle.
		/// </summary>
		/// <param name="visualRectangle">The PdfVisualRectangle to test.</param>
		/// <returns>This method returns true if there is any intersection, otherwise false.</returns>
		public bool IntersectsWith(PdfVisualRectangle visualRectangle)
		{
			bool result = false;

			if (visualRectangle != null)
			{
				// The edges are inclusive, so rectangles that only share an edge or a corner count
				// as intersecting; for example (0,0,10,10) and (10,10,5,5) return true. A null
				// argument returns false and does not throw.
				result = visualRectangle.Left <= this.Left + this.Width &&
							visualRectangle.Left + visualRectangle.Width >= this.Left &&
							visualRectangle.Top <= this.Top + this.Height &&
							visualRectangle.Top + visualRectangle.Height >= this.Top;
			}

			return result;
		}

		/// <summary>
		/// Gets a value indicating whether the specified point is included in the current rectangle.
		/// </summary>
		/// <param name="point">An instance of PdfPoint to test.</param>
		/// <returns>true if the current rectangle includes the specified point, otherwise false.</returns>
		public bool IsPointInRectangle(PdfPoint point)
		{
			if (point == null)
			{
				throw new ArgumentNullException("point");
			}

			return IsPointInRectangle(point.X, point.Y);
		}

		/// <summary>
		/// Gets a value indicating whether the specified x,y point is included in the current rectangle.
		/// </summary>
		/// <param name="x">Horizontal position.</param>
		/// <param name="y">Vertical position.</param>
		/// <returns>true if the current rectangle includes the specified x,y location, otherwise false.</returns>
		public bool IsPointInRectangle(double x, double y)
		{
			// All four bounds are inclusive, so points on the border count as inside; with size
			// zero, only the exact corner point matches.
			if ((x >= _left) && (x <= _left + _width) && (y >= _top) && (y <= _top + _height))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// The invariant culture keeps '.' as the decimal separator on every locale; the
			// "0.######" format trims trailing zeros and rounds to 6 decimals.
			return string.Format(CultureInfo.InvariantCulture, "[L:{0:0.######} T:{1:0.######} W:{2:0.######} H:{3:0.######}]", this._left, this._top, this._width, this._height);
		}
	}
}
