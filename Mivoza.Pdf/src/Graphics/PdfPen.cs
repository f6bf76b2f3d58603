/*
 * Describes how lines are stroked: color, width, join, cap and dash settings. The two-argument
 * constructor assigns through the properties, so the Color setter's pattern check applies, while
 * the copy constructor writes the fields directly.
 */
using System;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// PDF pen.
	/// </summary>
	public class PdfPen
	{
		protected PdfColor color;
		private double width;
		private PdfLineJoin lineJoin;
		private PdfLineCap lineCap;
		private double dashOffset;
		private double[] dashPattern;

		/// <summary>
		/// DashPattern is assigned last, and setting it to null resets the dash offset to 0 again.
		/// </summary>
		public PdfPen(PdfColor color, double width)
		{
			Color = color;
			Width = width;
			LineJoin = PdfLineJoin.Miter;
			LineCap = PdfLineCap.Flat;
			DashOffset = 0.0f;
			DashPattern = null;
		}

		/// <summary>
		/// The default pen is a 1-unit-wide line in a default PdfRgbColor.
		/// </summary>
		public PdfPen() : this(new PdfRgbColor(), 1.0f)
		{
		}

		/// <summary>
		/// Copies the color and clones the dash array so the new pen shares no mutable state with
		/// the source; pattern pens are refused, unless the new pen is a pattern pen too.
		/// </summary>
		public PdfPen(PdfPen pen)
		{
			if (pen == null)
			{
				throw new ArgumentNullException("pen");
			}
			if (pen is PdfPatternPen && !(this is PdfPatternPen))
			{
				throw new ArgumentException("A pen cannot created from a pattern pen.");
			}
			if (pen.Color != null)
			{
				color = pen.Color.Copy();
			}
			width = pen.Width;
			lineJoin = pen.LineJoin;
			lineCap = pen.LineCap;
			if (pen.DashPattern != null)
			{
				dashPattern = (double[])pen.DashPattern.Clone();
			}
			dashOffset = pen.DashOffset;
		}

		public virtual PdfColor Color
		{
			get
			{
				return color;
			}
			set
			{
				// A null color is allowed here; only pattern colors are refused.
				if (value is PdfPatternColor)
				{
					throw new ArgumentException("A pattern color can be used only with a pattern pen.");
				}
				color = value;
			}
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

		public PdfLineJoin LineJoin
		{
			get
			{
				return lineJoin;
			}
			set
			{
				lineJoin = value;
			}
		}

		public PdfLineCap LineCap
		{
			get
			{
				return lineCap;
			}
			set
			{
				lineCap = value;
			}
		}

		public double DashOffset
		{
			get
			{
				return dashOffset;
			}
			set
			{
				dashOffset = value;
			}
		}

		/// <summary>
		/// The getter returns the stored array itself, so changing its entries changes the pen.
		/// </summary>
		public double[] DashPattern
		{
			get
			{
				return dashPattern;
			}
			set
			{
				dashPattern = value;
				// Clearing the pattern also resets the offset to 0, so an offset never stays set
				// without a dash array.
				if (dashPattern == null)
				{
					dashOffset = 0;
				}
			}
		}
	}
}
