using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Draws into the content stream of a page, form, pattern or Type 3 glyph. Coordinates are
	/// visual: the origin is the top-left corner of the container and y grows downwards, because
	/// the container writes that coordinate system at the start of its stream. Pen and brush
	/// settings are written only when they differ from the current graphics state.
	/// </summary>
	public class PdfGraphics
	{
		protected PdfContentStreamContainer graphicsContainer;

		protected PdfCosStream cosContentStream;

		protected Stack<PdfGraphicsState> graphicsState;

		protected int mcidCount;

		internal PdfGraphics(PdfContentStreamContainer container)
		{
			graphicsContainer = container;
			graphicsState = new Stack<PdfGraphicsState>();
			graphicsState.Push(new PdfGraphicsState());
			mcidCount = 0;
			cosContentStream = new PdfCosStream();
			cosContentStream.InternalStream = new PdfBlockStream();
		}

		#region Properties

		/// <summary>
		/// Gets or sets the COS stream the drawing is written to.
		/// </summary>
		public PdfCosStream ContentStream
		{
			get { return cosContentStream; }
			set { cosContentStream = value; }
		}

		/// <summary>
		/// The COS stream the drawing is written to; the same stream as ContentStream.
		/// </summary>
		internal PdfCosStream SearchPlugin
		{
			get { return cosContentStream; }
			set { cosContentStream = value; }
		}

		/// <summary>
		/// The page, form or glyph whose resources the drawing registers fonts, images and states in.
		/// </summary>
		internal PdfContentStreamContainer BuildBuilder
		{
			get { return graphicsContainer; }
		}

		/// <summary>
		/// The current graphics state.
		/// </summary>
		internal PdfGraphicsState SearchPartition
		{
			get { return graphicsState.Peek(); }
		}

		private Stream Output
		{
			get { return cosContentStream.InternalStream; }
		}

		#endregion

		#region Content stream

		/// <summary>
		/// Empties the content stream and starts again from a fresh graphics state.
		/// </summary>
		internal virtual void RebuildControl()
		{
			cosContentStream[PdfNames.Filter] = null;
			cosContentStream.InternalStream = new PdfBlockStream();
			graphicsState.Clear();
			graphicsState.Push(new PdfGraphicsState());
			mcidCount = 0;
		}

		/// <summary>
		/// Flate-compresses the content written so far; nothing should be drawn afterwards. A
		/// stream that already has a filter is left as it is.
		/// </summary>
		public virtual void CompressAndClose()
		{
			PdfStream stream = cosContentStream.InternalStream;
			if (stream != null && cosContentStream[PdfNames.Filter] == null)
			{
				cosContentStream[PdfNames.Filter] = PdfNames.FlateDecode;
				cosContentStream.InternalStream = Filter.QuoteResource(stream);
			}
		}

		#endregion

		#region Graphics state and transformations

		public void SaveGraphicsState()
		{
			graphicsState.Push(new PdfGraphicsState(graphicsState.Peek()));
			PdfOperatorWriter.SaveGraphicsState(Output);
		}

		/// <summary>
		/// The first state is never removed, so an unmatched restore keeps a state to compare
		/// against.
		/// </summary>
		public void RestoreGraphicsState()
		{
			if (graphicsState.Count > 1)
			{
				graphicsState.Pop();
			}
			PdfOperatorWriter.RestoreGraphicsState(Output);
		}

		public void TranslateTransform(double tx, double ty)
		{
			PdfOperatorWriter.ConcatMatrix(Output, 1, 0, 0, 1, tx, ty);
		}

		public void ScaleTransform(double sx, double sy)
		{
			PdfOperatorWriter.ConcatMatrix(Output, sx, 0, 0, sy, 0, 0);
		}

		public void MultiplyTransform(double m11, double m12, double m21, double m22, double tx, double ty)
		{
			PdfOperatorWriter.ConcatMatrix(Output, m11, m12, m21, m22, tx, ty);
		}

		public void SetExtendedGraphicState(PdfExtendedGraphicState gs)
		{
			if (gs == null)
			{
				throw new ArgumentNullException("gs");
			}
			string name = graphicsContainer.SaveOptions(gs);
			PdfOperatorWriter.WriteGraphicsState(Output, name);
		}

		/// <summary>
		/// Intersects the clipping path with the path, using the non-zero winding rule.
		/// </summary>
		public void SetClip(PdfPath path)
		{
			SetClip(path, PdfFillMode.Winding);
		}

		public void SetClip(PdfPath path, PdfFillMode fillMode)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			path.SplitControl.WriteTo(Output);
			if (fillMode == PdfFillMode.Alternate)
			{
				PdfOperatorWriter.ClipEvenOdd(Output);
			}
			else
			{
				PdfOperatorWriter.Clip(Output);
			}
		}

		#endregion

		#region Shapes

		public void DrawLine(PdfPen pen, double x1, double y1, double x2, double y2)
		{
			if (pen == null)
			{
				throw new ArgumentNullException("pen");
			}
			graphicsState.Peek().ListResource(Output, pen, graphicsContainer);
			PdfOperatorWriter.Line(Output, x1, y1, x2, y2);
			PdfOperatorWriter.Stroke(Output);
		}

		public void DrawRectangle(PdfPen pen, double x, double y, double width, double height)
		{
			DrawRectangle(pen, null, x, y, width, height, 0);
		}

		public void DrawRectangle(PdfBrush brush, double x, double y, double width, double height)
		{
			DrawRectangle(null, brush, x, y, width, height, 0);
		}

		public void DrawRectangle(PdfPen pen, PdfBrush brush, double x, double y, double width, double height)
		{
			DrawRectangle(pen, brush, x, y, width, height, 0);
		}

		/// <summary>
		/// The rectangle is turned by the angle, in degrees, about its top-left corner.
		/// </summary>
		public void DrawRectangle(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double angle)
		{
			WritePaint(pen, brush);
			PdfOperatorWriter.Rectangle(Output, x, y, width, height, angle);
			Paint(pen, brush);
		}

		/// <summary>
		/// ellipseWidth and ellipseHeight are the size of the ellipse that rounds each corner.
		/// </summary>
		public void DrawRoundRectangle(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double ellipseWidth, double ellipseHeight)
		{
			WritePaint(pen, brush);
			PdfOperatorWriter.BezierRoundedRectangle(Output, x, y, width, height, ellipseWidth, ellipseHeight, 0);
			Paint(pen, brush);
		}

		public void DrawEllipse(PdfPen pen, double x, double y, double width, double height)
		{
			DrawEllipse(pen, null, x, y, width, height);
		}

		public void DrawEllipse(PdfBrush brush, double x, double y, double width, double height)
		{
			DrawEllipse(null, brush, x, y, width, height);
		}

		/// <summary>
		/// Draws the ellipse that fills the box.
		/// </summary>
		public void DrawEllipse(PdfPen pen, PdfBrush brush, double x, double y, double width, double height)
		{
			WritePaint(pen, brush);
			PdfOperatorWriter.Ellipse(Output, x, y, width, height, 0);
			Paint(pen, brush);
		}

		public void DrawPath(PdfPen pen, PdfPath path)
		{
			DrawPath(pen, null, path);
		}

		public void DrawPath(PdfBrush brush, PdfPath path)
		{
			DrawPath(null, brush, path);
		}

		public void DrawPath(PdfPen pen, PdfBrush brush, PdfPath path)
		{
			if (path == null)
			{
				throw new ArgumentNullException("path");
			}
			WritePaint(pen, brush);
			path.SplitControl.WriteTo(Output);
			Paint(pen, brush);
		}

		/// <summary>
		/// Draws a cloudy border through the points: each side of the polygon is covered with
		/// half circles of the given radius that bulge away from the polygon's centre. With
		/// closed set, the last point is joined back to the first.
		/// </summary>
		public void DrawCloud(PdfPen pen, PdfBrush brush, PdfPoint[] points, double intensity, double linkRadius, bool closed)
		{
			if (points == null)
			{
				throw new ArgumentNullException("points");
			}
			if (points.Length < 2)
			{
				return;
			}
			double radius = intensity > 0 ? intensity : linkRadius;
			double centerX = 0;
			double centerY = 0;
			for (int i = 0; i < points.Length; i++)
			{
				centerX += points[i].X;
				centerY += points[i].Y;
			}
			centerX /= points.Length;
			centerY /= points.Length;

			WritePaint(pen, brush);
			Stream output = Output;
			PdfOperatorWriter.MoveTo(output, points[0].X, points[0].Y);
			int sides = closed ? points.Length : points.Length - 1;
			for (int i = 0; i < sides; i++)
			{
				PdfPoint start = points[i];
				PdfPoint end = points[(i + 1) % points.Length];
				double dx = end.X - start.X;
				double dy = end.Y - start.Y;
				double length = Math.Sqrt(dx * dx + dy * dy);
				if (length == 0)
				{
					continue;
				}
				int count = Math.Max(1, (int)Math.Round(length / (2 * radius)));
				double ux = dx / length;
				double uy = dy / length;
				double nx = -uy;
				double ny = ux;
				// The bulge points away from the centre of the polygon.
				double midX = (start.X + end.X) / 2 - centerX;
				double midY = (start.Y + end.Y) / 2 - centerY;
				if (nx * midX + ny * midY < 0)
				{
					nx = -nx;
					ny = -ny;
				}
				double r = length / count / 2;
				double k = 0.5523 * r;
				for (int j = 0; j < count; j++)
				{
					double ax = start.X + ux * 2 * r * j;
					double ay = start.Y + uy * 2 * r * j;
					double px = ax + ux * r + nx * r;
					double py = ay + uy * r + ny * r;
					double bx = ax + ux * 2 * r;
					double by = ay + uy * 2 * r;
					PdfOperatorWriter.CurveTo(output, ax + nx * k, ay + ny * k, px - ux * k, py - uy * k, px, py);
					PdfOperatorWriter.CurveTo(output, px + ux * k, py + uy * k, bx + nx * k, by + ny * k, bx, by);
				}
			}
			if (closed)
			{
				PdfOperatorWriter.ClosePath(output);
			}
			Paint(pen, brush);
		}

		private void WritePaint(PdfPen pen, PdfBrush brush)
		{
			PdfGraphicsState state = graphicsState.Peek();
			state.ListResource(Output, pen, graphicsContainer);
			state.ListResource(Output, brush, graphicsContainer);
		}

		/// <summary>
		/// Fills and strokes, fills, strokes or only ends the path, depending on which of the pen
		/// and brush are given.
		/// </summary>
		private void Paint(PdfPen pen, PdfBrush brush)
		{
			if (pen != null && brush != null)
			{
				PdfOperatorWriter.FillStroke(Output);
			}
			else if (brush != null)
			{
				PdfOperatorWriter.Fill(Output);
			}
			else if (pen != null)
			{
				PdfOperatorWriter.Stroke(Output);
			}
			else
			{
				PdfOperatorWriter.EndPath(Output);
			}
		}

		#endregion

		/// <summary>
		/// Draws the barcode with its top-left corner at (x, y).
		/// </summary>
		public void DrawBarcode(PdfBarcode barcode, double x, double y)
		{
			barcode.FreeStream = this;
			barcode.ProcessDrive = x;
			barcode.ReplaceDisk = y;
			barcode.Render();
		}

		#region Images and forms

		/// <summary>
		/// Draws the image into the box and returns the size it was drawn at.
		/// </summary>
		public PdfSize DrawImage(PdfImage image, double x, double y, double width, double height)
		{
			DrawImage(image, x, y, width, height, 0);
			return new PdfSize(width, height);
		}

		/// <summary>
		/// The image is turned by the angle, in degrees, about the top-left corner of the box.
		/// </summary>
		public void DrawImage(PdfImage image, double x, double y, double width, double height, double angle)
		{
			DrawImage(image, x, y, width, height, angle, 1, 1, false);
		}

		public void DrawImage(PdfImage image, double x, double y, double width, double height, double angle, PdfFlipDirection flipDirection)
		{
			int hFlip = flipDirection == PdfFlipDirection.HorizontalFlip ? -1 : 1;
			int vFlip = flipDirection == PdfFlipDirection.VerticalFlip ? -1 : 1;
			DrawImage(image, x, y, width, height, angle, vFlip, hFlip, true);
		}

		/// <summary>
		/// An image whose orientation is not TopLeft is drawn through a form that turns it
		/// upright, so the box receives the image as it is meant to be seen.
		/// </summary>
		private void DrawImage(PdfImage image, double x, double y, double width, double height, double angle, int vFlip, int hFlip, bool hasFlip)
		{
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}
			string name;
			double scaleX = width;
			double scaleY = height;
			if (image.Orientation != PdfImageOrientation.TopLeft)
			{
				PdfFormXObject upright = new PdfFormXObject(image);
				name = graphicsContainer.ListResource(upright.CosDictionary);
				scaleX = upright.Width != 0 ? width / upright.Width : 1;
				scaleY = upright.Height != 0 ? height / upright.Height : 1;
			}
			else
			{
				name = graphicsContainer.ListResource(image.CosDictionary);
			}
			PdfOperatorWriter.DrawImage(Output, name, x, y, width, height, angle, scaleX, scaleY, vFlip, hFlip, hasFlip);
		}

		/// <summary>
		/// Draws the form scaled so that its bounding box fills the box.
		/// </summary>
		public void DrawFormXObject(PdfFormXObject formXObject, double x, double y, double width, double height)
		{
			if (formXObject == null)
			{
				throw new ArgumentNullException("formXObject");
			}
			string name = graphicsContainer.ListResource(formXObject.CosDictionary);
			double formWidth = formXObject.Width;
			double formHeight = formXObject.Height;
			double scaleX = formWidth != 0 ? width / formWidth : 1;
			double scaleY = formHeight != 0 ? height / formHeight : 1;
			PdfOperatorWriter.DrawImage(Output, name, x, y, width, height, 0, scaleX, scaleY, 1, 1, false);
		}

		#endregion

		#region Text

		/// <summary>
		/// Draws the text with its top-left corner at (x, y); line breaks in the text start new lines.
		/// </summary>
		public void DrawString(string text, PdfFont font, PdfBrush brush, double x, double y)
		{
			PdfStringLayoutOptions layout = new PdfStringLayoutOptions();
			layout.X = x;
			layout.Y = y;
			DrawString(text, new PdfStringAppearanceOptions(font, null, brush), layout);
		}

		public void DrawString(string text, PdfStringAppearanceOptions appearance, PdfStringLayoutOptions layout)
		{
			DrawString(text, appearance, layout, null);
		}

		/// <summary>
		/// Lays the text out by the layout options and draws it. With a width the text wraps and
		/// is aligned inside it, otherwise X is the left edge, centre or right edge of each line;
		/// with a height lines that do not fit are dropped, otherwise Y is the top, middle or
		/// bottom of the text. With a structure element, the text is its marked content.
		/// </summary>
		public void DrawString(string text, PdfStringAppearanceOptions appearance, PdfStringLayoutOptions layout, PdfStructureElement structureElement)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}
			if (appearance == null || appearance.Font == null)
			{
				throw new ArgumentNullException("appearance", "A font is required for drawing text.");
			}
			if (layout == null)
			{
				throw new ArgumentNullException("layout");
			}

			PdfFont font = appearance.Font;
			List<string> lines = new List<string>();
			if (layout.Width > 0)
			{
				PdfTextLineCollection wrapped = PdfTextEngine.WrapString(text, font, layout.Width, layout.ForceLongWordsWrap);
				for (int i = 0; i < wrapped.Count; i++)
				{
					lines.Add(wrapped[i].Text);
				}
			}
			else
			{
				lines.AddRange(text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'));
			}

			double lineHeight = font.DeployMenuItem;
			double step = lineHeight + layout.LineSpacingAdjustment;
			if (layout.Height > 0)
			{
				int fitting = 0;
				while (fitting < lines.Count && fitting * step + lineHeight <= layout.Height)
				{
					fitting++;
				}
				lines.RemoveRange(fitting, lines.Count - fitting);
			}
			if (lines.Count == 0)
			{
				return;
			}

			double blockHeight = lines.Count * lineHeight + (lines.Count - 1) * layout.LineSpacingAdjustment;
			double top = layout.Y;
			if (layout.VerticalAlign == PdfStringVerticalAlign.Middle)
			{
				top = layout.Height > 0 ? layout.Y + (layout.Height - blockHeight) / 2 : layout.Y - blockHeight / 2;
			}
			else if (layout.VerticalAlign == PdfStringVerticalAlign.Bottom)
			{
				top = layout.Height > 0 ? layout.Y + layout.Height - blockHeight : layout.Y - blockHeight;
			}

			if (structureElement != null)
			{
				BeginStructureElement(structureElement);
			}

			WritePaint(appearance.Pen, appearance.Brush);
			string fontName = graphicsContainer.HideActivator(font);
			// A rendering mode set on the font wins; otherwise the pen strokes and the brush fills.
			int renderMode = (int)font.TextRenderingMode;
			if (font.TextRenderingMode == PdfTextRenderingMode.Default)
			{
				renderMode = (appearance.Pen != null) ? ((appearance.Brush != null) ? 2 : 1) : 0;
			}
			double ascent = font.TestStream;

			for (int i = 0; i < lines.Count; i++)
			{
				string line = lines[i];
				double lineWidth = font.DeployClient(line);
				double left = layout.X;
				bool justify = false;
				switch (layout.HorizontalAlign)
				{
					case PdfStringHorizontalAlign.Center:
						left = layout.Width > 0 ? layout.X + (layout.Width - lineWidth) / 2 : layout.X - lineWidth / 2;
						break;
					case PdfStringHorizontalAlign.Right:
						left = layout.Width > 0 ? layout.X + layout.Width - lineWidth : layout.X - lineWidth;
						break;
					case PdfStringHorizontalAlign.Justified:
						// The last line of a paragraph keeps its natural spacing.
						justify = layout.Width > lineWidth && i < lines.Count - 1 && line.IndexOf(' ') >= 0;
						break;
				}

				double baseline = top + i * step + ascent;
				double originX = left;
				double originY = baseline;
				if (layout.Rotation != 0)
				{
					PdfOperatorWriter.RotatePoint(layout.X, layout.Y, left, baseline, layout.Rotation, out originX, out originY);
				}

				// Marks the glyphs as used, for the embedded subset and its ToUnicode map.
				font.CloseActivator(line);
				byte[] buffer = justify ? font.UnregisterPartition(line, layout.Width, true) : font.SelectAssembly(line, false);
				PdfOperatorWriter.WriteTextObject(Output, buffer, fontName, font.Size, renderMode, font.CharacterSpacing, originX, originY, layout.Rotation);
			}

			if (structureElement != null)
			{
				EndStructureElement();
			}
		}

		#endregion

		#region Marked content

		/// <summary>
		/// Opens a marked-content sequence for the structure element: the element gets the next
		/// marked-content identifier as a child, and the container maps the identifier to it.
		/// </summary>
		public void BeginStructureElement(PdfStructureElement structureElement)
		{
			if (structureElement == null)
			{
				throw new ArgumentNullException("structureElement");
			}
			int mcid = mcidCount++;
			PdfPage page = graphicsContainer as PdfPage;
			if (page != null)
			{
				structureElement.Page = page;
			}
			structureElement.AppendChild(new PdfMarkedContentSequenceIdentifier(mcid));
			graphicsContainer.MapMarkedContentIdentifierToStructureElement(mcid, structureElement);

			PdfCosDictionary properties = new PdfCosDictionary();
			properties[PdfNames.MCID] = new PdfCosNumber(mcid);
			PdfOperatorWriter.BeginMarkedContent(Output, "/" + structureElement.Type, properties);
		}

		public void EndStructureElement()
		{
			PdfOperatorWriter.EndMarkedContent(Output);
		}

		/// <summary>
		/// Opens a sequence marked as an artifact, content that is not part of the document's
		/// logical structure.
		/// </summary>
		public void BeginArtifactMarkedContent()
		{
			PdfOperatorWriter.BeginMarkedContent(Output, "/Artifact");
		}

		public void BeginMarkedContent(string tag, PdfCosDictionary properties)
		{
			if (tag == null)
			{
				throw new ArgumentNullException("tag");
			}
			if (properties == null)
			{
				PdfOperatorWriter.BeginMarkedContent(Output, tag);
			}
			else
			{
				PdfOperatorWriter.BeginMarkedContent(Output, tag, properties);
			}
		}

		public void EndMarkedContent()
		{
			PdfOperatorWriter.EndMarkedContent(Output);
		}

		#endregion
	}
}
