using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a vector path.
	/// </summary>
	public class PdfPath
	{
		double left, top, right, bottom;

		PdfBlockStream streamPlugin;

		PdfPoint startPoint;
		PdfPoint startSubpath;
		PdfPoint nextControlPoint;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPath"/> class.
		/// </summary>
		public PdfPath()
		{
			streamPlugin = new PdfBlockStream();

			startPoint = new PdfPoint();
			startSubpath = new PdfPoint();
			nextControlPoint = null;

			// The extremes start inverted, so the first recorded point sets all four bounds; until
			// a point is recorded, SplitQueue yields a rectangle of negative size.
			this.left = this.top = double.MaxValue;
			this.right = this.bottom = double.MinValue;
		}

		internal PdfBlockStream SplitControl
		{
			get
			{
				return streamPlugin;
			}
		}

		internal PdfPoint QuoteResource
		{
			get
			{
				return startPoint;
			}
		}

		internal PdfVisualRectangle SplitQueue
		{
			get
			{
				// Here top is the smallest y and bottom the largest, so the height is bottom -
				// top.
				return new PdfVisualRectangle(left, top, right - left, bottom - top);
			}
		}

		/// <summary>
		/// Widens the bounding box to take in (x, y).
		/// </summary>
		void PublishServer(double x, double y)
		{
			if (x < this.left)
				this.left = x;

			if (y < this.top)
				this.top = y;

			if (x > this.right)
				this.right = x;

			if (y > this.bottom)
				this.bottom = y;
		}

		/// <summary>
		/// Adds the specified path.
		/// </summary>
		/// <param name="path">The path to add.</param>
		public void AddPath(PdfPath path)
		{
			// Only the other path's operators are copied; its bounds and current point are not
			// merged into this path.
			path.SplitControl.WriteTo(streamPlugin);
		}

		/// <summary>
		/// Starts the subpath.
		/// </summary>
		/// <param name="x">The x-coordinate of the subpath starting point.</param>
		/// <param name="y">The y-coordinate of the subpath starting point.</param>
		public void StartSubpath(double x, double y)
		{
			this.startPoint.X = x;
			this.startPoint.Y = y;

			this.startSubpath.X = x;
			this.startSubpath.Y = y;

			PdfOperatorWriter.MoveTo(streamPlugin, x, y);
			// A move ends any curve chain, so no reflected control point carries into the next
			// segment.
			this.nextControlPoint = null;

			PublishServer(x, y);
		}

		/// <summary>
		/// Relative move: the offset is added to the current point, which then also becomes the
		/// subpath start.
		/// </summary>
		internal void ChangePlugin(double x, double y)
		{
			this.startPoint.X += x;
			this.startPoint.Y += y;

			this.startSubpath.X = this.startPoint.X;
			this.startSubpath.Y = this.startPoint.Y;

			PdfOperatorWriter.MoveTo(streamPlugin, this.startPoint.X, this.startPoint.Y);
			this.nextControlPoint = null;

			PublishServer(this.startPoint.X, this.startPoint.Y);
		}

		/// <summary>
		/// Adds a straight line continuing from the last point to the defined endpoint.
		/// </summary>
		/// <param name="x">The x-coordinate of the endpoint.</param>
		/// <param name="y">The y-coordinate of the endpoint.</param>
		public void AddLineTo(double x, double y)
		{
			this.startPoint.X = x;
			this.startPoint.Y = y;

			PdfOperatorWriter.LineTo(streamPlugin, x, y);
			this.nextControlPoint = null;

			PublishServer(this.startPoint.X, this.startPoint.Y);
		}

		/// <summary>
		/// Relative line: the offset is added to the current point.
		/// </summary>
		internal void JoinSymbol(double x, double y)
		{
			this.startPoint.X += x;
			this.startPoint.Y += y;

			PdfOperatorWriter.LineTo(streamPlugin, this.startPoint.X, this.startPoint.Y);
			this.nextControlPoint = null;

			PublishServer(this.startPoint.X, this.startPoint.Y);
		}

		/// <summary>
		/// Adds a series of line segments that continue from the last point.
		/// </summary>
		/// <param name="points">The polyline points.</param>
		public void AddPolyLineTo(PdfPoint[] points)
		{
			if (points == null)
			{
				throw new ArgumentNullException("points", "points cannot be null.");
			}

			for (int i = 0; i < points.Length; i++)
			{
				PdfOperatorWriter.LineTo(streamPlugin, points[i].X, points[i].Y);
				PublishServer(points[i].X, points[i].Y);
			}

			// An empty array passes the null check and fails at this index.
			this.startPoint.X = points[points.Length - 1].X;
			this.startPoint.Y = points[points.Length - 1].Y;

			this.nextControlPoint = null;
		}

		/// <summary>
		/// Adds a closed polygon.
		/// </summary>
		/// <param name="points">The polygon points.</param>
		public void AddPolygon(PdfPoint[] points)
		{
			if (points == null || points.Length == 0)
			{
				throw new ArgumentNullException("points", "points cannot be null or empty.");
			}

			// The first point starts the subpath and, like the later points, is added to the bounds.
			PdfOperatorWriter.MoveTo(streamPlugin, points[0].X, points[0].Y);
			PublishServer(points[0].X, points[0].Y);

			for (int i = 1; i < points.Length; i++)
			{
				PdfOperatorWriter.LineTo(streamPlugin, points[i].X, points[i].Y);
				PublishServer(points[i].X, points[i].Y);
			}

			PdfOperatorWriter.ClosePath(streamPlugin);

			this.startPoint.X = points[points.Length - 1].X;
			this.startPoint.Y = points[points.Length - 1].Y;

			this.nextControlPoint = null;
		}

		/// <summary>
		/// Adds an arc to the current path.
		/// </summary>
		/// <param name="left">The x-coordinate of the upper-left corner of the bounding retangle.</param>
		/// <param name="top">The y-coordinate of the upper-left corner of the bounding retangle.</param>
		/// <param name="width">The width of the bounding retangle.</param>
		/// <param name="height">The height of the bounding retangle.</param>
		/// <param name="startAngle">The start angle in degree.</param>
		/// <param name="sweepAngle">The sweep angle in degree.</param>
		public void AddArc(double left, double top, double width, double height, double startAngle, double sweepAngle)
		{
			PdfOperatorWriter.Arc(streamPlugin, left, top, width, height, startAngle, sweepAngle, 0, 0, false);

			// Bounds take the full bounding rectangle, not the extent of the arc itself, so they
			// can be larger than the drawn curve. The current point is not moved.
			PublishServer(left, top);
			PublishServer(left + width, top + height);
		}

		/// <summary>
		/// Adds an arc to the current path.
		/// </summary>
		/// <param name="left">The x-coordinate of the upper-left corner of the bounding retangle.</param>
		/// <param name="top">The y-coordinate of the upper-left corner of the bounding retangle.</param>
		/// <param name="width">The width of the bounding retangle.</param>
		/// <param name="height">The height of the bounding retangle.</param>
		/// <param name="startAngle">The start angle in degree.</param>
		/// <param name="sweepAngle">The sweep angle in degree.</param>
		/// <param name="fromCurrentPoint">Use of the current point as the start point.</param>
		public void AddArcFromCurrentPoint(double left, double top, double width, double height, double startAngle, double sweepAngle, bool fromCurrentPoint)
		{
			PdfOperatorWriter.ReverseArc(streamPlugin, left, top, width, height, startAngle, sweepAngle, 0, fromCurrentPoint);

			PublishServer(left, top);
			PublishServer(left + width, top + height);
		}

		/// <summary>
		/// Adds a rectangle.
		/// </summary>
		/// <param name="left">The x-coordinate of the upper-left corner of the rectangle.</param>
		/// <param name="top">The y-coordinate of the upper-left corner of rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		public void AddRectangle(double left, double top, double width, double height)
		{
			PdfOperatorWriter.Rectangle(streamPlugin, left, top, width, height, 0);

			PublishServer(left, top);
			PublishServer(left + width, top + height);
		}

		/// <summary>
		/// Adds an rounded rectangle.
		/// </summary>
		/// <param name="left">The x-coordinate of the upper-left corner of the rectangle.</param>
		/// <param name="top">The y-coordinate of the upper-left corner of rectangle.</param>
		/// <param name="width">The width of the rectangle.</param>
		/// <param name="height">The height of the rectangle.</param>
		/// <param name="ellipseWidth">The width of the ellipse used to round the corners.</param>
		/// <param name="ellipseHeight">The height of the ellipse used to round the corners.</param>
		public void AddRoundRectangle(double left, double top, double width, double height, double ellipseWidth, double ellipseHeight)
		{
			PdfOperatorWriter.RoundedRectangle(streamPlugin, left, top, width, height, ellipseWidth, ellipseHeight, 0);

			PublishServer(left, top);
			PublishServer(left + width, top + height);
		}

		/// <summary>
		/// Adds the a Bézier curve, drawn from the curent point to the defined end point.
		/// </summary>
		/// <param name="x1">The x-coordinate of the first control point.</param>
		/// <param name="y1">The y-coordinate of the first control point.</param>
		/// <param name="x2">The x-coordinate of the second control point.</param>
		/// <param name="y2">The y-coordinate of the second control point.</param>
		/// <param name="x3">The x-coordinate of the end point.</param>
		/// <param name="y3">The y-coordinate of the end point.</param>
		public void AddBezierTo(double x1, double y1, double x2, double y2, double x3, double y3)
		{
			PdfOperatorWriter.CurveTo(streamPlugin, x1, y1, x2, y2, x3, y3);

			this.startPoint.X = x3;
			this.startPoint.Y = y3;
			// Reflects the second control point through the end point, for a smooth following
			// curve. For example, (x2, y2) = (4,5) and end (6,6) give (8,7).
			this.nextControlPoint = new PdfPoint((x3 + (x3 - x2)), (y3 + (y3 - y2)));

			PublishServer(x1, y1);
			PublishServer(x2, y2);
			PublishServer(x3, y3);
		}

		/// <summary>
		/// Cubic curve with every point given relative to the current point.
		/// </summary>
		internal void SortConnection(double x, double y, double deltaX1, double deltaY1, double deltaX2, double deltaY2)
		{
			AddBezierTo(this.startPoint.X + x, this.startPoint.Y + y, this.startPoint.X + deltaX1, this.startPoint.Y + deltaY1, this.startPoint.X + deltaX2, this.startPoint.Y + deltaY2);
		}

		/// <summary>
		/// Smooth cubic curve: the first control point is the reflected one kept from the previous
		/// curve, or the current point if there is none.
		/// </summary>
		internal void DisconnectServer(double deltaX1, double deltaY1, double deltaX2, double deltaY2)
		{
			if (this.nextControlPoint != null)
			{
				PdfOperatorWriter.CurveTo(streamPlugin, this.nextControlPoint.X, this.nextControlPoint.Y, deltaX1, deltaY1, deltaX2, deltaY2);
				PublishServer(this.nextControlPoint.X, this.nextControlPoint.Y);
			}
			else
			{
				PdfOperatorWriter.CurveTo(streamPlugin, this.startPoint.X, this.startPoint.Y, deltaX1, deltaY1, deltaX2, deltaY2);
				PublishServer(this.startPoint.X, this.startPoint.Y);
			}


			PublishServer(deltaX1, deltaY1);
			PublishServer(deltaX2, deltaY2);

			this.startPoint.X = deltaX2;
			this.startPoint.Y = deltaY2;

			this.nextControlPoint = new PdfPoint((deltaX2 + (deltaX2 - deltaX1)), (deltaY2 + (deltaY2 - deltaY1)));
		}

		internal void SearchOutline(double deltaX1, double deltaY1, double deltaX2, double deltaY2)
		{
			DisconnectServer(this.startPoint.X + deltaX1, this.startPoint.Y + deltaY1, this.startPoint.X + deltaX2, this.startPoint.Y + deltaY2);
		}

		/// <summary>
		/// Quadratic curve raised to a cubic. Each cubic control point is 2/3 of the way from an
		/// end point toward the quadratic control point. For example, start 0, control 3 and end 6
		/// give 2 and 4.
		/// </summary>
		internal void AllocateAspect(double deltaX1, double deltaY1, double deltaX2, double deltaY2)
		{
			double x1 = ((deltaX1 * 2) + this.startPoint.X) / 3;
			double y1 = ((deltaY1 * 2) + this.startPoint.Y) / 3;
			double x2 = ((deltaX1 * 2) + deltaX2) / 3;
			double y2 = ((deltaY1 * 2) + deltaY2) / 3;

			PdfOperatorWriter.CurveTo(streamPlugin, x1, y1, x2, y2, deltaX2, deltaY2);

			this.startPoint.X = deltaX2;
			this.startPoint.Y = deltaY2;
			PublishServer(x1, y1);
			PublishServer(x2, y2);
			PublishServer(deltaX2, deltaY2);
			this.nextControlPoint = new PdfPoint((deltaX2 + (deltaX2 - deltaX1)), (deltaY2 + (deltaY2 - deltaY1)));
		}

		internal void ShowServer(double deltaX1, double deltaY1, double deltaX2, double deltaY2)
		{
			AllocateAspect(this.startPoint.X + deltaX1, this.startPoint.Y + deltaY1, this.startPoint.X + deltaX2, this.startPoint.Y + deltaY2);
		}

		/// <summary>
		/// Smooth quadratic curve: the control point is the reflected one or the current point. The
		/// reflection here is of a cubic control point, not of the quadratic control point.
		/// </summary>
		internal void CopyCondition(double deltaX1, double deltaY1)
		{
			if (this.nextControlPoint != null)
			{
				AllocateAspect(this.nextControlPoint.X, this.nextControlPoint.Y, deltaX1, deltaY1);
			}
			else
			{
				AllocateAspect(this.startPoint.X, this.startPoint.Y, deltaX1, deltaY1);
			}
		}

		internal void TestStream(double deltaX1, double deltaY1)
		{
			CopyCondition(this.startPoint.X + deltaX1, this.startPoint.Y + deltaY1);
		}

		/// <summary>
		/// Adds a series of Bézier curves that continue from the last point.
		/// </summary>
		/// <param name="points">The Bézier control points.</param>
		public void AddPolyBezierTo(PdfPoint[] points)
		{
			if (points == null)
			{
				throw new ArgumentNullException("points", "points cannot be null.");
			}

			if (points.Length < 3)
			{
				throw new ArgumentException("points", "points array must have at least 3 elements.");
			}

			// Points are read in groups of three; a length that is not a multiple of 3 runs past
			// the end of the array.
			for (int i = 0; i < points.Length; i += 3)
			{
				AddBezierTo(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
			}
		}

		/// <summary>
		/// Adds a ellipse.
		/// </summary>
		/// <param name="left">The x-coordinate of the ellipse bounding rectangle upper-left corner.</param>
		/// <param name="top">The y-coordinate of the ellipse bounding rectangle upper-left corner.</param>
		/// <param name="width">The width of the ellipse bounding rectangle.</param>
		/// <param name="height">The height of the ellipse bounding rectangle.</param>
		public void AddEllipse(double left, double top, double width, double height)
		{
			PdfOperatorWriter.Ellipse(streamPlugin, left, top, width, height, 0);

			PublishServer(left, top);
			PublishServer(left + width, top + height);
		}

		/// <summary>
		/// Closes the current subpath.
		/// </summary>
		public void CloseSubpath()
		{
			// The current point goes back to the subpath start, as closing the subpath does in the
			// drawn path.
			this.startPoint.X = this.startSubpath.X;
			this.startPoint.Y = this.startSubpath.Y;
			
			PdfOperatorWriter.ClosePath(streamPlugin);
		}
	}
}
