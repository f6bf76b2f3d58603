/*
 * Models a text markup annotation whose kind (highlight, underline, strike-out or squiggly) is
 * held in the Subtype name, and regenerates its normal appearance stream after each change. Every
 * setter writes its entries into DisposeToolbar first and then calls DeployNode. DeployNode reads
 * back Subtype, QuadPoints, C, the HideServer rectangle, Rotation and Opacity to build the stream.
 * Quad points are stored in groups of eight numbers, four corners per quad, in the order
 * upper-left, upper-right, lower-left, lower-right set by the HideServer setter.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
  public class PdfTextMarkupAnnotation : PdfMarkupAnnotation
  {
    public PdfTextMarkupAnnotation()
    {
      // A new annotation starts as a yellow highlight (C of 1, 1, 0) on a 1 by 1 rectangle at the
      // origin, and DeployNode gives it an appearance at once.
      DisposeToolbar[PdfNames.Subtype] = PdfNames.Highlight;
      DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { 0.0d, 0.0d, 1.0d, 1.0d });
      DisposeToolbar[PdfNames.C] = new PdfCosArray(new double[] { 1.0d, 1.0d, 0.0d });

      annotationType = PdfAnnotationType.TextMarkup;

      DeployNode();
    }

    internal PdfTextMarkupAnnotation(PdfCosDictionary cosDictionary)
      : base(cosDictionary)
    {
      // An existing dictionary keeps its stored appearance; no DeployNode call is made here.
      annotationType = PdfAnnotationType.TextMarkup;
    }

    public PdfTextMarkupAnnotationType TextMarkupType
    {
      get
      {
        var annotationType = PdfTextMarkupAnnotationType.Highlight;
        // The Subtype name is compared against a slash plus each enum name; an unknown name such
        // as "/Link" falls back to Highlight.
        var value = DisposeToolbar.SelectSolution("/Subtype", "");

        if (value == "/" + PdfTextMarkupAnnotationType.Highlight)
          annotationType = PdfTextMarkupAnnotationType.Highlight;
        else if (value == "/" + PdfTextMarkupAnnotationType.Squiggly)
          annotationType = PdfTextMarkupAnnotationType.Squiggly;
        else if (value == "/" + PdfTextMarkupAnnotationType.StrikeOut)
          annotationType = PdfTextMarkupAnnotationType.StrikeOut;
        else if (value == "/" + PdfTextMarkupAnnotationType.Underline)
          annotationType = PdfTextMarkupAnnotationType.Underline;

        return annotationType;
      }
      set
      {
        // Assigning the current type does nothing, so the appearance is rebuilt only when the
        // Subtype changes.
        if (value != this.TextMarkupType)
        {

          DisposeToolbar[PdfNames.Subtype] = new PdfCosName("/" + value.ToString());

          DeployNode();
        }
      }
    }

    internal override PdfStandardRectangle HideServer
    {
      get
      {
        return base.HideServer;
      }
      set
      {
        base.HideServer = value;
        // Setting the rectangle replaces any existing quads with a single quad covering it; a
        // rectangle of 10, 20, 110, 40 gives 10, 40, 110, 40, 10, 20, 110, 20.
        DisposeToolbar[PdfNames.QuadPoints] = new PdfCosArray(new double[] { value.LLX, value.URY, value.URX, value.URY, value.LLX, value.LLY, value.URX, value.LLY });
        DeployNode();
      }
    }

    /// <summary>
    /// Gets or sets the visual points of the quadrilaterals; Use along with the Rect property.
    /// </summary>
    public PdfPoint[] VisualQuadPoints
    {
      get
      {
        PdfPoint[] quadPoints = null;

        var qp = DisposeToolbar[PdfNames.QuadPoints] as PdfCosArray;

        if (qp != null)
        {
          // Numbers are paired into points, so an odd trailing number is dropped by the integer
          // division.
          quadPoints = new PdfPoint[qp.Length / 2];

          for (int i = 0; i < quadPoints.Length; i++)
            quadPoints[i] = new PdfPoint(qp.GetElementAsNumber(2 * i), qp.GetElementAsNumber((2 * i) + 1));
        }

        // Points stay in standard coordinates when the annotation is not on a page.
        if (this.Page != null && quadPoints != null)
          for (int i = 0; i < quadPoints.Length; i++)
            quadPoints[i] = this.Page.ConvertStandardPointToVisualPoint(quadPoints[i]);

        return quadPoints;
      }
      set
      {
        if (value == null)
          throw new ArgumentNullException(nameof(value));

        if (this.Page == null)
          throw new ArgumentException("The annotation must be added to a page before setting the DisplayQuadPoints property.");

        // Each quad needs four points. An empty array passes this check, writes an empty
        // QuadPoints array and leaves the bounds at their starting values for Rect.
        if (value.Length % 4 != 0)
          throw new ArgumentException("The length of DisplayQuadPoints must be a multiple of 4.");

        var minX = 999999d;
        var maxX = -999999d;

        var minY = 999999d;
        var maxY = -999999d;

        var qp = new PdfCosArray();

        for (var i = 0; i < value.Length; i++)
        {
          var p = this.Page.ConvertVisualPointToStandardPoint(value[i]);

          if (p.X < minX) minX = p.X;

          if (p.X > maxX) maxX = p.X;

          if (p.Y < minY) minY = p.Y;

          if (p.Y > maxY) maxY = p.Y;

          qp.Add(new PdfCosNumber(p.X));
          qp.Add(new PdfCosNumber(p.Y));
        }

        DisposeToolbar[PdfNames.QuadPoints] = qp;
        // Rect becomes the bounding box of all converted points; points at x 10 and 50 and y 5 and
        // 20 give 10, 5, 50, 20.
        DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { minX, minY, maxX, maxY });

        this.DeployNode();
      }
    }

    public PdfColor TextMarkupColor
    {
      get
      {
        PdfColor textMarkupColor = null;
        var colorArray = DisposeToolbar[PdfNames.C] as PdfCosArray;

        if (colorArray != null)
        {
          // The component count picks the color space: one is gray, three is RGB and four is CMYK,
          // and any other count returns null. RGB components are scaled to bytes with rounding, so
          // 0.5 becomes 128.
          var c = colorArray.ReplaceContext();

          switch (c.Length)
          {
            case 1:
              textMarkupColor = new PdfGrayColor(c[0]);
              break;

            case 3:
              textMarkupColor = new PdfRgbColor((byte)(255d * c[0] + 0.5), (byte)(255d * c[1] + 0.5), (byte)(255d * c[2] + 0.5));
              break;

            case 4:
              textMarkupColor = new PdfCmykColor(c[0], c[1], c[2], c[3]);
              break;
          }
        }

        return textMarkupColor;
      }
      set
      {
        if (value != null)
        {
          // Only gray, RGB and CMYK colors are accepted, the same three spaces the getter decodes.
          // A null color writes null under C, and DeployNode then emits only the graphics state
          // operator.
          if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
            throw new ArgumentOutOfRangeException("TextMarkupColor", "TextMarkupColor must be Gray, RGB or CMYK.");

          var color = value.ShowServer;
          DisposeToolbar[PdfNames.C] = new PdfCosArray(color);
        }
        else
          DisposeToolbar[PdfNames.C] = null;

        this.DeployNode();
      }
    }

    internal override void DeployNode()
    {
      var appearanceStream = new PdfCosStream();
      appearanceStream[PdfNames.Type] = PdfNames.XObject;
      appearanceStream[PdfNames.Subtype] = PdfNames.Form;
      appearanceStream[PdfNames.FormType] = new PdfCosNumber(1d);

      var px = new PdfCosArray();
      px.Add(PdfNames.PDF);

      var res = new PdfCosDictionary();
      res[PdfNames.ProcSet] = px;

      var gState = new PdfCosDictionaryContainer();
      gState[PdfNames.Type] = PdfNames.ExtGState;
      // Opacity is written to both CA and ca only below 1, so a fully opaque annotation's graphics
      // state carries just the Multiply blend mode.
      if (this.Opacity < 1d)
      {
        gState[PdfNames.CA] = new PdfCosNumber(this.Opacity);
        gState[PdfNames.ca] = new PdfCosNumber(this.Opacity);
      }
      gState[PdfNames.BM] = PdfNames.Multiply;

      var innerGStateDict = new PdfCosDictionary();
      innerGStateDict["/GS1"] = gState;

      res[PdfNames.ExtGState] = innerGStateDict;

      var onValue = "/GS1 gs\r\n";

      appearanceStream[PdfNames.Resources] = res;

      var prev = this.HideServer;

      var width = prev.Width;
      var height = prev.Height;

      var rotation = this.Rotation;
      // For quarter turns the box's width and height swap: a 100 by 20 rectangle at rotation 90
      // gives a BBox of 0, 0, 20, 100.
      if (rotation == 90 || rotation == 270 || rotation == -90 || rotation == -270)
      {
        width = prev.Height;
        height = prev.Width;
      }

      var bBox = new double[] { 0d, 0d, width, height };

      appearanceStream[PdfNames.BBox] = new PdfCosArray(bBox);

      var mx = PdfOperatorWriter.BuildPageRotationMatrix(bBox, rotation);
      appearanceStream[PdfNames.Matrix] = new PdfCosArray(mx);

      appearanceStream.InternalStream = new PdfBlockStream();

      appearanceStream.InternalStream.UpdateRegistry(onValue);

      var color = this.TextMarkupColor;
      var qp = DisposeToolbar[PdfNames.QuadPoints] as PdfCosArray;

      double[] coordinates = null;
      var quadCount = 0;
      double xPos = 0, yPos = 0;

      if (qp != null)
      {
        coordinates = qp.ReplaceContext();
        quadCount = coordinates.Length / 8;

        var rc = this.HideServer;
        // Quad coordinates are page coordinates, so each is shifted by the rectangle's lower-left
        // corner; with LLX 100, a point at x 130 is drawn at 30.
        xPos = rc.LLX;
        yPos = rc.LLY;
      }

      // With no color, no path is written, leaving the stream with only the graphics state
      // operator.
      if (color != null)
      {
        var ax = color.AllocateAspect(doubleBuffer, 0);

        switch (this.TextMarkupType)
        {
          case PdfTextMarkupAnnotationType.Highlight:

            // Highlight passes false as the last argument, while the three line types pass true.
            appearanceStream.InternalStream.RebuildControl(doubleBuffer, 0, ax, false);

            if (quadCount != 0)
            {
              for (int i = 0; i < quadCount; i++)
              {
                int off = i * 8;
                // The corners are visited as upper-left, upper-right, lower-right, lower-left
                // (points 0, 1, 3, 2), which walks the quad's outline before closing and filling
                // it.
                appearanceStream.InternalStream.BuildBuilder(coordinates[off + 0] - xPos, coordinates[off + 1] - yPos);
                appearanceStream.InternalStream.UpdateRegistry("m ");

                appearanceStream.InternalStream.BuildBuilder(coordinates[off + 2] - xPos, coordinates[off + 3] - yPos);
                appearanceStream.InternalStream.UpdateRegistry("l ");

                appearanceStream.InternalStream.BuildBuilder(coordinates[off + 6] - xPos, coordinates[off + 7] - yPos);
                appearanceStream.InternalStream.UpdateRegistry("l ");

                appearanceStream.InternalStream.BuildBuilder(coordinates[off + 4] - xPos, coordinates[off + 5] - yPos);
                appearanceStream.InternalStream.UpdateRegistry("l h f\r\n");
              }
            }
            else
            {
              // Without quads the whole box from 0, 0 is filled.
              appearanceStream.InternalStream.UpdateRegistry("0 0 ");
              appearanceStream.InternalStream.BuildBuilder(width, height);
              appearanceStream.InternalStream.UpdateRegistry("re f");
            }
            break;

          case PdfTextMarkupAnnotationType.Underline:

            appearanceStream.InternalStream.UpdateRegistry("1 w ");
            appearanceStream.InternalStream.RebuildControl(doubleBuffer, 0, ax, true);

            if (quadCount > 0)
            {
              for (int i = 0; i < quadCount; i++)
              {
                int off = i * 8;

                // The line follows the quad's bottom edge, from the lower-left to the lower-right
                // point, raised by 0.5 so the 1-unit stroke sits above the edge.
                appearanceStream.InternalStream.BuildBuilder(coordinates[off + 4] - xPos, coordinates[off + 5] + 0.5d - yPos);
                appearanceStream.InternalStream.UpdateRegistry("m ");

                appearanceStream.InternalStream.BuildBuilder(coordinates[off + 6] - xPos, coordinates[off + 7] + 0.5d - yPos);
                appearanceStream.InternalStream.UpdateRegistry("l S\r\n");
              }
            }
            else
            {
              appearanceStream.InternalStream.UpdateRegistry("0 0.5 m ");
              appearanceStream.InternalStream.BuildBuilder(width);
              appearanceStream.InternalStream.UpdateRegistry("0.5 l S");
            }
            break;

          case PdfTextMarkupAnnotationType.StrikeOut:

            appearanceStream.InternalStream.RebuildControl(doubleBuffer, 0, ax, true);

            if (quadCount > 0)
            {
              for (int i = 0; i < quadCount; i++)
              {
                int off = i * 8;

                // The start is the midpoint of the left edge and the end is the midpoint of the
                // right edge; an upper-left of 10, 20 and a lower-left of 10, 10 start the line at
                // 10, 15 before the shift.
                var xs = (coordinates[off + 0] + coordinates[off + 4]) / 2 - xPos;
                var ys = (coordinates[off + 1] + coordinates[off + 5]) / 2 - yPos;

                var xe = (coordinates[off + 2] + coordinates[off + 6]) / 2 - xPos;
                var ye = (coordinates[off + 3] + coordinates[off + 7]) / 2 - yPos;

                appearanceStream.InternalStream.BuildBuilder(xs, ys);
                appearanceStream.InternalStream.UpdateRegistry("m ");

                appearanceStream.InternalStream.BuildBuilder(xe, ye);
                appearanceStream.InternalStream.UpdateRegistry("l S\r\n");
              }
            }
            else
            {
              appearanceStream.InternalStream.UpdateRegistry("0 ");
              appearanceStream.InternalStream.BuildBuilder(height / 2);
              appearanceStream.InternalStream.UpdateRegistry("m ");

              appearanceStream.InternalStream.BuildBuilder(width, height / 2);

              appearanceStream.InternalStream.UpdateRegistry(" l S");
            }

            break;
          case PdfTextMarkupAnnotationType.Squiggly:

            appearanceStream.InternalStream.RebuildControl(doubleBuffer, 0, ax, true);

            if (quadCount > 0)
            {
              for (int i = 0; i < quadCount; i++)
              {
                int off = i * 8;

                var xs = coordinates[off + 4] - xPos;
                var ys = coordinates[off + 5] - yPos;
                var xe = coordinates[off + 6] - xPos;
                var ye = coordinates[off + 7] - yPos;

                // The zigzag is drawn only on a horizontal bottom edge; a sloped edge gets a
                // straight line between its two bottom points.
                if (ys == ye)
                {
                  appearanceStream.InternalStream.BuildBuilder(xs, ys);
                  appearanceStream.InternalStream.UpdateRegistry(" m ");

                  bool isUp = true;

                  double cSegWidth = 2;

                  // The zigzag spans the quad's width, in 2-unit
                  // steps alternating between 2 units up and 0. A width of 7 gives points at 2, 4
                  // and 6.
                  for (double xj = cSegWidth; xj < xe - xs; xj += cSegWidth)
                  {
                    appearanceStream.InternalStream.BuildBuilder(xs + xj, ys + (isUp ? cSegWidth : 0));
                    appearanceStream.InternalStream.UpdateRegistry("l ");
                    isUp = !isUp;
                  }

                  appearanceStream.InternalStream.UpdateRegistry("S\r\n");
                }
                else
                {
                  appearanceStream.InternalStream.BuildBuilder(xs, ys);
                  appearanceStream.InternalStream.UpdateRegistry("m ");
                  appearanceStream.InternalStream.BuildBuilder(xe, ye);
                  appearanceStream.InternalStream.UpdateRegistry("l S\r\n");
                }
              }
            }
            else
            {
              // Without quads the zigzag runs from 0, 0 across the box width.
              appearanceStream.InternalStream.UpdateRegistry("0 0 m ");

              bool isUp = true;

              double cSegWidth = 2d;

              for (double xj = cSegWidth; xj < width; xj += cSegWidth)
              {
                appearanceStream.InternalStream.BuildBuilder(xj, isUp ? cSegWidth : 0.0d);
                appearanceStream.InternalStream.UpdateRegistry("l ");
                isUp = !isUp;
              }

              appearanceStream.InternalStream.UpdateRegistry("S");
            }

            break;
        }
      }

      // The finished stream goes through Filter.QuoteResource and is marked FlateDecode, then set
      // as the normal (N) appearance, replacing any earlier AP entry.
      appearanceStream.InternalStream = Filter.QuoteResource(appearanceStream.InternalStream);
      appearanceStream[PdfNames.Filter] = PdfNames.FlateDecode;

      var apx = new PdfCosDictionary();
      apx[PdfNames.N] = appearanceStream;

      DisposeToolbar[PdfNames.AP] = apx;

      // The appearance field is refreshed from the same stream so it matches the AP entry.
      appearance = new PdfAnnotationAppearance(appearanceStream);
    }
  }
}
