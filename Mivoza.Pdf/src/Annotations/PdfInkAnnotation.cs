/*
 * Keeps a PDF ink annotation's data in its DisposeToolbar dictionary: strokes go under /InkList as
 * flat x,y number arrays, the bounding /Rect is grown 25 units past the outermost points, /C holds
 * the color and /BS /W holds the line width. The Points, InkColor and InkWidth setters each end by
 * calling DeployNode, which rebuilds the /AP /N Form XObject from the stored entries. Setting
 * Points requires Page, because each point goes through PageHelper.UpdateRegistry with that page
 * before it is stored. PublishPath widens /Rect from stored points but does not redraw the
 * appearance.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    ///     Represents the ink annotation type.
    /// </summary>
    public class PdfInkAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        ///     Creates new ink annotation.
        /// </summary>
        public PdfInkAnnotation()
        {
            // A new annotation starts with no strokes, a placeholder 1×1 /Rect at the origin and a
            // /C of [1 0 0], which the InkColor getter reads back as RGB red.
            DisposeToolbar[PdfNames.Subtype] = PdfNames.Ink;

            DisposeToolbar[PdfNames.InkList] = new PdfCosArray();
            DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });

            DisposeToolbar[PdfNames.C] = new PdfCosArray(new double[] { 1, 0, 0 });

            annotationType = PdfAnnotationType.Ink;
        }

        /// <summary>
        ///     Creates ink annotation from a PDF dictionary.
        /// </summary>
        /// <param name="dictionary">
        ///     The PDF dictionary to create new ink annotation from.
        /// </param>
        internal PdfInkAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            // Unlike the parameterless constructor, this one writes no defaults and does not call
            // DeployNode, so entries and any appearance already in the dictionary are kept.
            annotationType = PdfAnnotationType.Ink;
        }

        /// <summary>
        ///     Gets or sets array of points in PDF unit coordinates that represents the ink path(s).
        /// </summary>
        /// <exception cref="ArgumentException">
        ///     <para>- Annotation page is not set.</para>
        /// </exception>
        public PdfPoint[][] Points
        {
            get
            {
                PdfPoint[][] path = null;
                // Returns null when /InkList is missing, is not an array, or is empty; an entry
                // that is not an array leaves a null stroke at that index.
                PdfCosArray pathList = DisposeToolbar[PdfNames.InkList] as PdfCosArray;
                if (pathList != null)
                {
                    if (pathList.Length > 0)
                    {
                        path = new PdfPoint[pathList.Length][];
                        for (int i = 0; i < path.Length; i++)
                        {
                            var pathSegment = pathList[i] as PdfCosArray;
                            if (pathSegment != null)
                            {
                                // Each stroke array holds x,y pairs, so integer division drops an
                                // odd trailing number: [10 20 30 40 50] gives two points.
                                path[i] = new PdfPoint[pathSegment.Length / 2];
                                for (int j = 0; j < path[i].Length; j++)
                                {
                                    double x = pathSegment.GetElementAsNumber(2 * j);
                                    double y = pathSegment.GetElementAsNumber(2 * j + 1);
                                    // With no page, the stored numbers are returned as they are;
                                    // with a page they go through PageHelper.RebuildControl first.
                                    if (Page != null)
                                    {
                                        path[i][j] = PageHelper.RebuildControl(new PdfPoint(x, y), Page);
                                    }
                                    else
                                    {
                                        path[i][j] = new PdfPoint(x, y);
                                    }
                                }
                            }
                        }
                    }
                }
                return path;
            }
            set
            {
                if (Page == null)
                {
                    throw new ArgumentException("You must add the annotation to a page before setting the Points property.");
                }

                if (value == null)
                {
                    // A null value clears /InkList and returns early, leaving /Rect unchanged and
                    // the appearance not redrawn.
                    DisposeToolbar[PdfNames.InkList] = null;
                    return;
                }

                // These starting values are replaced by the first point whose coordinates lie
                // inside ±999999.
                double xmin = 999999;
                double ymin = 999999;
                double xmax = -999999;
                double ymax = -999999;
                bool pointsFound = false;

                PdfCosArray pathList = new PdfCosArray();

                // The new array is stored before it is filled; strokes are added to it by
                // reference in the loop below.
                DisposeToolbar[PdfNames.InkList] = pathList;

                for (int i = 0; i < value.Length; i++)
                {
                    // Null or empty strokes are skipped, so /InkList can hold fewer strokes than
                    // value; a stroke whose points are all null is still added as an empty array.
                    if (value[i] != null && value[i].Length > 0)
                    {
                        PdfCosArray pathSegment = new PdfCosArray();
                        for (int j = 0; j < value[i].Length; j++)
                        {
                            if (value[i][j] != null)
                            {
                                // The point stored and used for the bounds is the one returned by
                                // UpdateRegistry, not the caller's point.
                                PdfPoint point = PageHelper.UpdateRegistry(value[i][j], Page);
                                pathSegment.Add(new PdfCosNumber(point.X));
                                pathSegment.Add(new PdfCosNumber(point.Y));
                                if (point.X < xmin)
                                {
                                    xmin = point.X;
                                }

                                if (point.X > xmax)
                                {
                                    xmax = point.X;
                                }

                                if (point.Y < ymin)
                                {
                                    ymin = point.Y;
                                }

                                if (point.Y > ymax)
                                {
                                    ymax = point.Y;
                                }
                                pointsFound = true;
                            }
                        }
                        pathList.Add(pathSegment);
                    }
                }

                if (pointsFound)
                {
                    // Padding by 25 on every side keeps the drawn line inside the rectangle:
                    // points (100,200) and (150,260) give /Rect [75 175 175 285]. With no non-null
                    // point the previous /Rect stays.
                    DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { xmin - 25, ymin - 25, xmax + 25, ymax + 25 });
                }

                // DeployNode reads /Rect through HideServer, so it must run after /Rect is updated
                // above.
                DeployNode();
            }
        }

        /// <summary>
        ///     Gets or sets the ink color.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="value" /> is not a gray, RGB or CMYK color.
        /// </exception>
        public PdfColor InkColor
        {
            get
            {
                PdfColor color = null;

                PdfCosArray colors = DisposeToolbar[PdfNames.C] as PdfCosArray;
                if (colors != null)
                {
                    // The component count decides the color type: 1 is gray, 3 is RGB, 4 is CMYK,
                    // and any other count returns null.
                    double[] components = colors.ReplaceContext();

                    switch (components.Length)
                    {
                        case 1:
                            color = new PdfGrayColor(components[0]);
                            break;

                        case 3:
                            // RGB components in the 0–1 range are scaled to bytes and rounded: 0.5
                            // becomes (byte)128.
                            color = new PdfRgbColor((byte)(255 * components[0] + 0.5), (byte)(255 * components[1] + 0.5), (byte)(255 * components[2] + 0.5));
                            break;

                        case 4:
                            color = new PdfCmykColor(components[0], components[1], components[2], components[3]);
                            break;
                    }
                }
                return color;
            }
            set
            {
                if (value != null)
                {
                    // Only gray, RGB and CMYK are accepted, matching the three component counts
                    // the getter can read back.
                    if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                        value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                    {
                        throw new ArgumentOutOfRangeException("InkColor", "InkColor must be Gray, RGB or CMYK.");
                    }

                    // The color's ShowServer components are stored in /C as they are, so the
                    // getter sees the same count.
                    double[] components = value.ShowServer;

                    DisposeToolbar[PdfNames.C] = new PdfCosArray(components);
                }
                else
                {
                    // Clearing /C makes InkColor null, so the next DeployNode writes no stroke
                    // operators and the appearance is empty apart from any opacity setting.
                    DisposeToolbar[PdfNames.C] = null;
                }
                DeployNode();
            }
        }

        /// <summary>
        ///     Gets or sets the connecting line width.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="value" /> is negative.
        /// </exception>
        public double InkWidth
        {
            get
            {
                // With no /BS dictionary the width is 1.
                double width = 1;

                PdfCosDictionary borderDictionary = DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
                if (borderDictionary != null)
                {
                    // The /BS dictionary's own DeployNode is called with the key /W and 1.
                    width = borderDictionary.DeployNode("/W", 1);
                }
                return width;
            }
            set
            {
                // Zero is allowed; DeployNode then skips drawing.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("BorderWidth");
                }

                // Setting the current width changes nothing and skips the appearance rebuild.
                if (value != InkWidth)
                {
                    PdfCosDictionary borderStyleDictionary = DisposeToolbar[PdfNames.BS] as PdfCosDictionary;
                    if (borderStyleDictionary == null)
                    {
                        borderStyleDictionary = new PdfCosDictionary();
                        DisposeToolbar[PdfNames.BS] = borderStyleDictionary;

                        // A /BS dictionary created here gets an /S entry before /W is written.
                        borderStyleDictionary[PdfNames.S] = PdfNames.S;
                    }

                    borderStyleDictionary[PdfNames.W] = new PdfCosNumber(value);

                    DeployNode();
                }
            }
        }

        /// <summary>
        ///     Gets or sets visual rectangle for annotation, in PDF unit coordinates.
        /// </summary>
        /// <exception cref="InvalidOperationException">Set operation is not supported.</exception>
        public override PdfVisualRectangle VisualRectangle
        {
            get => base.VisualRectangle;
            // The rectangle is derived from the points by the Points setter and PublishPath, so
            // setting it directly is refused.
            set => throw new InvalidOperationException("VisualRectangle property cannot be set for ink annotations, use the Points property instead.");
        }

        /// <summary>
        /// Recomputes the bounds of the raw /InkList numbers, with no page mapping, and moves /Rect
        /// only when the lower-left or upper-right corner of those bounds falls outside the current
        /// rectangle, so a /Rect that already holds every point is kept. It does not call
        /// DeployNode.
        /// </summary>
        internal void PublishPath()
        {
            double xmin = 999999;
            double ymin = 999999;
            double xmax = -999999;
            double ymax = -999999;
            bool pointsFound = false;

            PdfCosArray paths = DisposeToolbar[PdfNames.InkList] as PdfCosArray;
            if (paths != null)
            {
                if (paths.Length > 0)
                {
                    for (int i = 0; i < paths.Length; i++)
                    {
                        var path = paths[i] as PdfCosArray;
                        if (path != null)
                        {
                            // Unlike the getter, this loop reads pairs directly by index, stepping
                            // two numbers at a time.
                            for (int j = 0; j < path.Length; j += 2)
                            {
                                double x = path.GetElementAsNumber(j);
                                double y = path.GetElementAsNumber(j + 1);
                                if (x < xmin)
                                {
                                    xmin = x;
                                }

                                if (x > xmax)
                                {
                                    xmax = x;
                                }

                                if (y < ymin)
                                {
                                    ymin = y;
                                }

                                if (y > ymax)
                                {
                                    ymax = y;
                                }
                                pointsFound = true;
                            }
                        }
                    }
                }
            }

            PdfStandardRectangle visuaRectangle = HideServer;
            if (pointsFound && (!visuaRectangle.IsPointInRectangle(xmin, ymin) || !visuaRectangle.IsPointInRectangle(xmax, ymax)))
            {
                // The same 25-unit padding as the Points setter is used.
                DisposeToolbar[PdfNames.Rect] = new PdfCosArray(new double[] { xmin - 25, ymin - 25, xmax + 25, ymax + 25 });
            }
        }

        /// <summary>
        /// Rebuilds the appearance stream from the current /Rect, Rotation, Opacity, InkWidth,
        /// InkColor and /InkList, and replaces /AP so that it holds only /N.
        /// </summary>
        internal override void DeployNode()
        {
            PdfCosStream xFormDictionary = new PdfCosStream();
            xFormDictionary[PdfNames.Type] = PdfNames.XObject;
            xFormDictionary[PdfNames.Subtype] = PdfNames.Form;
            xFormDictionary[PdfNames.FormType] = new PdfCosNumber(1);

            PdfCosArray procSet = new PdfCosArray();
            procSet.Add(PdfNames.PDF);

            PdfCosDictionary resoureces = new PdfCosDictionary();
            resoureces[PdfNames.ProcSet] = procSet;

            string opacityString = "";

            // An opacity in the range 0 to less than 1 adds an ExtGState named /Opacity that sets
            // both the stroking (CA) and non-stroking (ca) alpha; 1 or more, or a negative value,
            // writes no state.
            if (Opacity < 1)
            {
                if (Opacity >= 0)
                {
                    var gs = new PdfCosDictionaryContainer();
                    gs[PdfNames.Type] = PdfNames.ExtGState;
                    gs[PdfNames.CA] = new PdfCosNumber(Opacity);
                    gs[PdfNames.ca] = new PdfCosNumber(Opacity);
                    var stateDictionary = new PdfCosDictionary();
                    stateDictionary["/Opacity"] = gs;

                    resoureces[PdfNames.ExtGState] = stateDictionary;
                    // The gs operator goes first in the stream so it applies to every stroke drawn
                    // after it.
                    opacityString = "/Opacity gs\n";
                }
            }

            xFormDictionary[PdfNames.Resources] = resoureces;

            // Any earlier stream content is dropped; the operators are always written into a new
            // PdfBlockStream.
            xFormDictionary.InternalStream = new PdfBlockStream();
            xFormDictionary.InternalStream.UpdateRegistry(opacityString);
            PdfStandardRectangle visuaRectangle = HideServer;

            double width = visuaRectangle.Width;
            double height = visuaRectangle.Height;
            int rotate = Rotation;
            // Only quarter-turn rotations swap the form's width and height; 0 and 180 keep the
            // rectangle's own size.
            if (rotate == 90 || rotate == -90 || rotate == 270 || rotate == -270)
            {
                width = visuaRectangle.Height; //swap with and height on rotation to prevent clipping.
                height = visuaRectangle.Width;

                // Example: a 200×100 rectangle turned 90 degrees gives width 100 and height 200,
                // so sx = 2 and sy = 0.5.
                double sx = visuaRectangle.Width / width;
                double sy = visuaRectangle.Height / height;

                // These four numbers are written as operands ahead of "0 0 cm", which together
                // form a cm operator with no translation.
                xFormDictionary.InternalStream.BuildBuilder(new double[] { sy, 0, 0, sx });
                xFormDictionary.InternalStream.UpdateRegistry("0 0 cm\n");
            }

            // The BBox starts at the origin because the points below are moved by the rectangle's
            // lower-left corner into form space.
            double[] boundingRectangle = new double[] { 0, 0, width, height };

            xFormDictionary[PdfNames.BBox] = new PdfCosArray(boundingRectangle);

            // The /Matrix comes from the rotation and this box, so the form is drawn turned by the
            // annotation's rotation.
            double[] matrix = PdfOperatorWriter.BuildPageRotationMatrix(boundingRectangle, rotate);

            xFormDictionary[PdfNames.Matrix] = new PdfCosArray(matrix);

            double borderWidth = InkWidth;

            // Nothing is stroked with no color or a zero width; the form then holds only the
            // opacity setting, if any.
            if (InkColor != null && borderWidth > 0)
            {
                // The color's components are written into doubleBuffer, and the count returned
                // decides how many of them are passed to the stream.
                int aspects = InkColor.AllocateAspect(doubleBuffer, 0);
                xFormDictionary.InternalStream.RebuildControl(doubleBuffer, 0, aspects, true);

                xFormDictionary.InternalStream.BuildBuilder(new double[] { borderWidth });
                xFormDictionary.InternalStream.UpdateRegistry("w\n");

                // Round line joins and round line caps give a drawn-pen look at stroke corners and
                // ends.
                xFormDictionary.InternalStream.UpdateRegistry("1 j 1 J\n");

                PdfCosArray paths = DisposeToolbar[PdfNames.InkList] as PdfCosArray;
                if (paths != null)
                {
                    for (int i = 0; i < paths.Length; i++)
                    {
                        var path = paths[i] as PdfCosArray;
                        if (path != null && path.Length > 0)
                        {
                            double[] pathm = path.ReplaceContext();
                            // A stroke needs at least one full pair to start with a move; the l
                            // loop skips an odd trailing number.
                            if (pathm.Length > 1)
                            {
                                // Points are moved into form space: (120,300) on a rectangle with
                                // lower-left (100,280) is drawn at (20,20).
                                double x = pathm[0] - visuaRectangle.LLX;
                                double y = pathm[1] - visuaRectangle.LLY;
                                xFormDictionary.InternalStream.BuildBuilder(new double[] { x, y });
                                xFormDictionary.InternalStream.UpdateRegistry("m\n");
                            }
                            for (int j = 2; j + 1 < pathm.Length; j += 2)
                            {
                                double x = pathm[j] - visuaRectangle.LLX;
                                double y = pathm[j + 1] - visuaRectangle.LLY;
                                xFormDictionary.InternalStream.BuildBuilder(new double[] { x, y });
                                xFormDictionary.InternalStream.UpdateRegistry("l\n");
                            }

                            // S is written only when a stroke has at least two points; a
                            // single-point stroke gets a move and is not stroked.
                            if (pathm.Length > 3)
                            {
                                xFormDictionary.InternalStream.UpdateRegistry("S\n");
                            }
                        }
                    }
                }
            }

            // The stream passes through Filter.QuoteResource, and /Filter is then set to
            // FlateDecode.
            xFormDictionary.InternalStream = Filter.QuoteResource(xFormDictionary.InternalStream);
            xFormDictionary[PdfNames.Filter] = PdfNames.FlateDecode;

            PdfCosDictionary appearanceDictionary = new PdfCosDictionary();
            appearanceDictionary[PdfNames.N] = xFormDictionary;
            DisposeToolbar[PdfNames.AP] = appearanceDictionary;
            // The appearance field wraps the same form stream that was stored in /AP.
            appearance = new PdfAnnotationAppearance(xFormDictionary);
        }
    }
}
