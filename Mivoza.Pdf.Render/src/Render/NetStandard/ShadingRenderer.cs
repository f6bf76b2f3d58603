/*
 * Draws PDF shadings directly into pixel surfaces. Function-based shadings evaluate the shading
 * function at each pixel. Axial and radial shadings sample the function into a 256-entry color
 * table and pick an entry per pixel. Free-form and lattice meshes read vertices through
 * MeshShadingReader and fill each triangle with colors blended between its vertices. Each shading
 * type has three overloads: one for a strip surface of int rows, one for byte rows, and one for a
 * flat PdfRenderingSurface that picks its int or byte bitmap at run time. Device pixels are mapped
 * back into shading space through a newly built inverse matrix.
 */
using System;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.RenderingSurfaces;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Stateless set of static renderers; every method works only on its arguments and local
    /// buffers, so calls do not depend on each other's order.
    /// </summary>
    internal class ShadingRenderer
    {
        /// <summary>
        /// Number of entries in the axial and radial color tables. Each entry holds four bytes,
        /// which is why those tables are allocated as 1024 bytes and addressed at entry * 4.
        /// </summary>
        internal const int ColorTableSize = 256;

        /// <summary>
        /// Builds the matrix that takes a device pixel into function-shading space. It inverts a
        /// new copy of the device matrix, inverts the shading's optional Matrix entry, and combines
        /// the two with Multiply. When the dictionary has no Matrix array, the default-constructed
        /// PdfMatrix is used in its place. The six array elements are passed to the PdfMatrix
        /// constructor in array order.
        /// </summary>
        private static Mivoza.Pdf.Graphics.PdfMatrix GetDeviceToShadingMatrix(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Graphics.PdfMatrix matrix)
        {
            Mivoza.Pdf.Graphics.PdfMatrix shadingMatrix = new Mivoza.Pdf.Graphics.PdfMatrix();

            // The as cast makes any Matrix value that is not an array behave as if the entry were
            // absent.
            Mivoza.Pdf.Core.Cos.PdfCosArray matrixArray = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Matrix] as Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (matrixArray != null)
            {
                shadingMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(
                    matrixArray.GetElementAsNumber(0),
                    matrixArray.GetElementAsNumber(1),
                    matrixArray.GetElementAsNumber(2),
                    matrixArray.GetElementAsNumber(3),
                    matrixArray.GetElementAsNumber(4),
                    matrixArray.GetElementAsNumber(5));
            }

            // The inversion is applied to a new matrix built from the argument, not to the
            // argument object itself.
            Mivoza.Pdf.Graphics.PdfMatrix result = new Mivoza.Pdf.Graphics.PdfMatrix(matrix);

            result.Invert();

            Mivoza.Pdf.Graphics.PdfMatrix inverseShadingMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(shadingMatrix);

            inverseShadingMatrix.Invert();

            result.Multiply(inverseShadingMatrix, true);

            return result;
        }

        /// <summary>
        /// Finds where the edge from (startX, startY) to (endX, endY) crosses the horizontal line y
        /// = row. It writes that x into intersectionX and returns true only when row lies inside
        /// the edge's y span, both ends included. Example: the edge (0,0) to (10,20) at row 5 gives
        /// 0 + 10 * 5 / 20 = 2.5. When it returns false, intersectionX keeps its previous value.
        /// </summary>
        private static bool GetEdgeIntersection(int row, double startX, double startY, double endX, double endY, ref double intersectionX)
        {
            // A horizontal edge has no single crossing point, and the division below would be by
            // zero, so it is rejected.
            if (startY == endY)
            {
                return false;
            }

            // The span test depends on the edge's direction, so an edge gives the same answer
            // whichever endpoint comes first.
            if (startY < endY)
            {
                if (row < startY || row > endY)
                {
                    return false;
                }
            }
            else if (row < endY || row > startY)
            {
                return false;
            }

            // Linear interpolation along the edge, using the fraction of the y span that has been
            // covered at this row.
            intersectionX = startX + ((endX - startX) * (row - startY) / (endY - startY));

            return true;
        }

        /// <summary>
        /// Fills an int-row strip surface with a function-based shading by evaluating the shading
        /// function at every device pixel. Each pixel (col, row) is mapped with
        /// GetDeviceToShadingMatrix and tested against the Domain rectangle. If it lies inside, the
        /// color is converted to RGB and packed as alpha &lt;&lt; 24 | red &lt;&lt; 16 | green
        /// &lt;&lt; 8 | blue. Pixels outside the Domain keep whatever value the surface already
        /// held.
        /// </summary>
        internal static void RenderFunctionShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<int> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = GetDeviceToShadingMatrix(shading, matrix);

            if (inverseMatrix == null)
            {
                return;
            }

            // Domain must supply four numbers in the order xMin, xMax, yMin, yMax. A missing,
            // non-array or shorter entry draws nothing.
            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (domain == null || domain.Length < 4)
            {
                return;
            }

            double xMin = domain.GetElementAsNumber(0);
            double xMax = domain.GetElementAsNumber(1);
            double yMin = domain.GetElementAsNumber(2);
            double yMax = domain.GetElementAsNumber(3);

            int width = surface.Width;
            int height = surface.Height;
            // input and rgb are allocated once and reused for every pixel; CalculateColor receives
            // the two-element shading-space point.
            double[] input = new double[2];
            double[] color;
            byte[] rgb = new byte[4];
            // The fourth rgb byte carries the alpha value; ConvertToRgb writes from index 0 of
            // rgb.
            rgb[3] = (byte)alpha;
            int[][] bitmap = surface.Bitmap;

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    // TransformPoint works on float references and replaces x and y in place with
                    // the shading-space point.
                    float x = col;
                    float y = row;
                    inverseMatrix.TransformPoint(ref x, ref y);
                    // The Domain test includes all four edges; for example, the domain [0 1 0 1]
                    // accepts x = 1 but rejects x = 1.0001.
                    if (x < xMin || x > xMax || y < yMin || y > yMax)
                    {
                        continue;
                    }

                    input[0] = x;
                    input[1] = y;

                    color = shading.CalculateColor(input);
                    shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                    // Packs ARGB into one int. For example, alpha 255 with rgb (16, 32, 64) gives
                    // 0xFF102040. When alpha is 128 or more, the shifted value is negative as an
                    // int, but the bit pattern is still the intended one.
                    bitmap[row][col] = (alpha << 24) + (rgb[0] << 16) + (rgb[1] << 8) + rgb[2];
                }
            }
        }

        /// <summary>
        /// Same per-pixel evaluation as the int-strip overload, but each pixel is four consecutive
        /// bytes in its row. The rgb buffer is copied as it stands: red, green and blue from
        /// ConvertToRgb, followed by the byte held in rgb[3].
        /// </summary>
        internal static void RenderFunctionShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<byte> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = GetDeviceToShadingMatrix(shading, matrix);

            if (inverseMatrix == null)
            {
                return;
            }

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (domain == null || domain.Length < 4)
            {
                return;
            }

            double xMin = domain.GetElementAsNumber(0);
            double xMax = domain.GetElementAsNumber(1);
            double yMin = domain.GetElementAsNumber(2);
            double yMax = domain.GetElementAsNumber(3);

            int width = surface.Width;
            int height = surface.Height;
            double[] input = new double[2];
            double[] color;
            byte[] rgb = new byte[4];
            rgb[3] = (byte)alpha;
            byte[][] bitmap = surface.Bitmap;

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    float x = col;
                    float y = row;
                    inverseMatrix.TransformPoint(ref x, ref y);
                    if (x < xMin || x > xMax || y < yMin || y > yMax)
                    {
                        continue;
                    }

                    input[0] = x;
                    input[1] = y;

                    color = shading.CalculateColor(input);
                    shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                    // BlockCopy offsets count bytes, so column col starts at byte col * 4 of its
                    // row.
                    Buffer.BlockCopy(rgb, 0, bitmap[row], col * 4, 4);
                }
            }
        }

        /// <summary>
        /// Draws an axial shading onto an int-row strip. Coords gives the axis from (x0, y0) to
        /// (x1, y1), and Domain gives t0 and t1, which default to 0 and 1. The shading function is
        /// sampled 256 times into a color table. Each device pixel is then mapped back with the
        /// inverted device matrix, projected onto the axis, and given the table entry for that
        /// projection. Extend decides whether pixels before the start or past the end are clamped
        /// to the end colors or left untouched.
        /// </summary>
        internal static void RenderAxialShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<int> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Core.Cos.PdfCosArray coords = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Coords] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            // A non-array Coords, or one with fewer than four numbers, draws nothing.
            if (coords == null || coords.Length < 4)
            {
                return;
            }

            double x0 = coords.GetElementAsNumber(0);
            double y0 = coords.GetElementAsNumber(1);
            double x1 = coords.GetElementAsNumber(2);
            double y1 = coords.GetElementAsNumber(3);
            double t0 = 0;
            double t1 = 1;

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            // Domain is optional; an array with fewer than two elements leaves the default range 0
            // to 1.
            if (domain != null)
            {
                if (domain.Length > 1)
                {
                    t0 = domain.GetElementAsNumber(0);
                    t1 = domain.GetElementAsNumber(1);
                }
            }

            int width = surface.Width;
            int height = surface.Height;
            double dx = x1 - x0;
            double dy = y1 - y0;
            // The squared axis length is the denominator of the projection below. It makes the
            // projection 0 at (x0, y0) and 1 at (x1, y1).
            double lengthSquared = (dx * dx) + (dy * dy);
            // The device matrix is inverted so each device pixel can be taken back into the space
            // that Coords is written in.
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(matrix);

            inverseMatrix.Invert();

            int[][] bitmap = surface.Bitmap;
            // Int pixels are written byte by byte through BlockCopy. On a little-endian machine,
            // the byte order blue, green, red, alpha produces the same packed alpha << 24 | red <<
            // 16 | green << 8 | blue value that the function overload writes.
            int alphaIndex = 3;
            int redIndex = 2;
            int greenIndex = 1;
            int blueIndex = 0;
            double[] input = new double[1];
            double[] color;
            var colorTable = new byte[1024];
            var rgb = new byte[3];

            // Fills the color table before any pixel is visited, so the shading function runs 256
            // times no matter how large the surface is.
            for (int entry = 0; entry < ColorTableSize; entry++)
            {
                // Entry k samples t = t0 + (t1 - t0) * k / 256. With the default domain, entry 0
                // is t = 0, entry 128 is t = 0.5, and entry 255 is t = 255/256.
                input[0] = ((t1 - t0) * entry / (double)ColorTableSize) + t0;
                color = shading.CalculateColor(input);
                shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                colorTable[(4 * entry) + alphaIndex] = (byte)alpha;
                colorTable[(4 * entry) + redIndex] = rgb[0];
                colorTable[(4 * entry) + greenIndex] = rgb[1];
                colorTable[(4 * entry) + blueIndex] = rgb[2];
            }

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    float x = col;
                    float y = row;
                    inverseMatrix.TransformPoint(ref x, ref y);

                    // Projects the point onto the axis and scales the result to 0..255. For the
                    // axis (0,0)-(100,0), the point x = 50 gives 50 * 100 / 10000 * 255 = 127.5,
                    // which the cast truncates to 127. Because the cast truncates toward zero,
                    // projections between -1/255 and 0 become index 0 rather than a negative
                    // index.
                    int index = (int)((((x - x0) * dx) + ((y - y0) * dy)) / lengthSquared * (ColorTableSize - 1));

                    // Before the start of the axis, Extend[0] clamps the pixel to the first entry;
                    // otherwise the pixel keeps its current value.
                    if (index < 0)
                    {
                        if (!shading.Extend[0])
                        {
                            continue;
                        }

                        index = 0;
                    }
                    else if (index >= ColorTableSize)
                    {
                        // An index of 256 or more lies beyond the end of the axis. Extend[1]
                        // clamps it to the last entry; otherwise the pixel is skipped.
                        if (!shading.Extend[1])
                        {
                            continue;
                        }

                        index = ColorTableSize - 1;
                    }

                    // Copies one 4-byte table entry into the int at column col; byte offset col *
                    // 4 addresses exactly that int.
                    Buffer.BlockCopy(colorTable, index * 4, bitmap[row], col * 4, 4);
                }
            }
        }

        /// <summary>
        /// Axial shading for a byte-row strip. The geometry matches the int-strip overload, but the
        /// color table is laid out red, green, blue, alpha so each entry can be copied byte for
        /// byte into the row.
        /// </summary>
        internal static void RenderAxialShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<byte> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Core.Cos.PdfCosArray coords = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Coords] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            // Without at least four coordinates there is no axis, so nothing is drawn.
            if (coords == null || coords.Length < 4)
            {
                return;
            }

            double x0 = coords.GetElementAsNumber(0);
            double y0 = coords.GetElementAsNumber(1);
            double x1 = coords.GetElementAsNumber(2);
            double y1 = coords.GetElementAsNumber(3);
            double t0 = 0;
            double t1 = 1;

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            // Only the first two Domain numbers are read; a shorter array keeps t0 = 0 and t1 = 1.
            if (domain != null)
            {
                if (domain.Length > 1)
                {
                    t0 = domain.GetElementAsNumber(0);
                    t1 = domain.GetElementAsNumber(1);
                }
            }

            int width = surface.Width;
            int height = surface.Height;
            double dx = x1 - x0;
            double dy = y1 - y0;
            // The projection divides by this squared length on every pixel, so it is computed
            // once, outside the loops.
            double lengthSquared = (dx * dx) + (dy * dy);
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(matrix);

            inverseMatrix.Invert();

            // Byte rows store channels in red, green, blue, alpha order, which is the order the
            // table entries are built in below.
            int redIndex = 0;
            int greenIndex = 1;
            int blueIndex = 2;
            int alphaIndex = 3;
            byte[][] bitmap = surface.Bitmap;
            double[] input = new double[1];
            double[] color;
            var colorTable = new byte[1024];
            var rgb = new byte[3];

            for (int entry = 0; entry < ColorTableSize; entry++)
            {
                // Sampling is identical to the int overload; only where each channel lands inside
                // the entry differs.
                input[0] = ((t1 - t0) * entry / (double)ColorTableSize) + t0;
                color = shading.CalculateColor(input);
                shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                colorTable[(4 * entry) + alphaIndex] = (byte)alpha;
                colorTable[(4 * entry) + redIndex] = rgb[0];
                colorTable[(4 * entry) + greenIndex] = rgb[1];
                colorTable[(4 * entry) + blueIndex] = rgb[2];
            }

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    float x = col;
                    float y = row;
                    inverseMatrix.TransformPoint(ref x, ref y);

                    // Same projection as the int overload: the dot product of (point - start) with
                    // the axis, divided by the squared length, then scaled by 255.
                    int index = (int)((((x - x0) * dx) + ((y - y0) * dy)) / lengthSquared * (ColorTableSize - 1));

                    // Negative indexes come from points behind the start of the axis and are drawn
                    // only when Extend[0] is set.
                    if (index < 0)
                    {
                        if (!shading.Extend[0])
                        {
                            continue;
                        }

                        index = 0;
                    }
                    else if (index >= ColorTableSize)
                    {
                        // Points far enough past the end to reach index 256 are drawn with the
                        // last color only when Extend[1] is set.
                        if (!shading.Extend[1])
                        {
                            continue;
                        }

                        index = ColorTableSize - 1;
                    }

                    // Writes the four bytes of the chosen entry at byte col * 4 of the current
                    // row.
                    Buffer.BlockCopy(colorTable, index * 4, bitmap[row], col * 4, 4);
                }
            }
        }

        /// <summary>
        /// Draws a radial shading between a start circle (x0, y0, r0) and an end circle (x1, y1,
        /// r1) on an int-row strip. For each pixel it solves for the t of the circle with center c0
        /// + t(c1 - c0) and radius r0 + t(r1 - r0) that passes through the point. It picks one of
        /// the up to two roots based on how the circles lie and on Extend, then looks up the color
        /// table as the axial overload does. Pixels with no real solution, or whose chosen circle
        /// has a negative radius, keep their existing value.
        /// </summary>
        internal static void RenderRadialShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<int> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Core.Cos.PdfCosArray coords = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Coords] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            // Coords must hold six numbers (two centers and two radii); otherwise nothing is
            // drawn.
            if (coords == null || coords.Length < 6)
            {
                return;
            }

            double x0 = coords.GetElementAsNumber(0);
            double y0 = coords.GetElementAsNumber(1);
            double r0 = coords.GetElementAsNumber(2);
            double x1 = coords.GetElementAsNumber(3);

            double y1 = coords.GetElementAsNumber(4);
            double r1 = coords.GetElementAsNumber(5);

            double t0 = 0;
            double t1 = 1;

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (domain != null)
            {
                if (domain.Length > 1)
                {
                    t0 = domain.GetElementAsNumber(0);
                    t1 = domain.GetElementAsNumber(1);
                }
            }

            // quadraticA is the t² coefficient of |p - c(t)|² = r(t)², namely |c1 - c0|² - (r1 -
            // r0)². It depends only on the circles, so it is computed once. Example: centers (0,0)
            // and (10,0) with radii 0 and 5 give 100 - 25 = 75.
            double quadraticA = ((x0 - x1) * (x0 - x1)) + ((y0 - y1) * (y0 - y1)) - ((r0 - r1) * (r0 - r1));
            int width = surface.Width;
            int height = surface.Height;
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(matrix);

            inverseMatrix.Invert();

            // endCircleInside is set when the start radius is larger and the distance between
            // centers, truncated to an integer, is less than r0 - r1. Example: c0 = (0,0) with r0
            // = 10 and c1 = (3,0) with r1 = 2 give distance 3 < 8, so the flag is set. The flag
            // decides which root is preferred below.
            bool endCircleInside = false;

            if (r0 > r1)
            {
                if ((int)System.Math.Sqrt(((x0 - x1) * (x0 - x1)) + ((y0 - y1) * (y0 - y1))) < r0 - r1)
                {
                    endCircleInside = true;
                }
            }

            // Same blue, green, red, alpha byte order as the axial int overload, so the packed int
            // comes out as ARGB on little-endian hardware.
            int redIndex = 2;
            int greenIndex = 1;
            int blueIndex = 0;
            int alphaIndex = 3;
            int[][] bitmap = surface.Bitmap;
            double[] input = new double[1];
            double[] color;
            var colorTable = new byte[1024];
            var rgb = new byte[3];

            for (int entry = 0; entry < ColorTableSize; entry++)
            {
                // The table covers t0 to t1 in 256 steps; the per-pixel t below indexes it as a
                // fraction from 0 to 1.
                input[0] = (((t1 - t0) * entry) / (double)ColorTableSize) + t0;
                color = shading.CalculateColor(input);
                shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                colorTable[(4 * entry) + alphaIndex] = (byte)alpha;
                colorTable[(4 * entry) + redIndex] = rgb[0];
                colorTable[(4 * entry) + greenIndex] = rgb[1];
                colorTable[(4 * entry) + blueIndex] = rgb[2];
            }

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    float x = col;
                    float y = row;
                    inverseMatrix.TransformPoint(ref x, ref y);
                    // quadraticB and quadraticC complete the quadratic for this point: B = -2((p -
                    // c0)·(c1 - c0) + r0(r1 - r0)) and C = |p - c0|² - r0².
                    double quadraticB = -2.0 * (((x - x0) * (x1 - x0)) + ((y - y0) * (y1 - y0)) + (r0 * (r1 - r0)));
                    double quadraticC = ((x - x0) * (x - x0)) + ((y - y0) * (y - y0)) - (r0 * r0);
                    double t;
                    // When A is zero the t² terms cancel and the equation becomes linear, B t + C
                    // = 0. Example: c0 = (0,0) with r0 = 0 and c1 = (10,0) with r1 = 10 give A =
                    // 0. The point (5,0) then gives B = -100 and C = 25, so t = 0.25, which is the
                    // circle centered at (2.5,0) with radius 2.5.
                    if (quadraticA == 0)
                    {
                        t = -quadraticC / quadraticB;
                    }
                    else
                    {
                        double discriminant = (quadraticB * quadraticB) - (4.0 * quadraticA * quadraticC);
                        // A negative discriminant means no circle in the family passes through
                        // this point, so the pixel is left alone.
                        if (discriminant < 0)
                        {
                            continue;
                        }

                        double root = System.Math.Sqrt(discriminant);
                        double tMin, tMax;
                        // Dividing by a negative 2A reverses the order of the two roots, so the
                        // sign of A decides which expression is tMin and which is tMax.
                        if (quadraticA > 0)
                        {
                            // Example with c0 = (0,0), r0 = 0, c1 = (10,0), r1 = 5 (so A = 75) at
                            // the point (10,0): B = -200 and C = 100, so the discriminant is 10000
                            // and its root is 100. That gives tMin = 100/150 ≈ 0.667 and tMax =
                            // 300/150 = 2.
                            tMin = (-quadraticB - root) / (2 * quadraticA);
                            tMax = (-quadraticB + root) / (2 * quadraticA);
                        }
                        else
                        {
                            tMax = (-quadraticB - root) / (2 * quadraticA);
                            tMin = (-quadraticB + root) / (2 * quadraticA);
                        }

                        // When the end circle lies inside the start circle, the smaller root is
                        // preferred. The code falls back to tMax only when tMin is negative and
                        // Extend[0] is off.
                        if (endCircleInside)
                        {
                            if (tMin >= 0 || shading.Extend[0])
                            {
                                t = tMin;
                            }
                            else
                            {
                                t = tMax;
                            }
                        }
                        else
                        {
                            // Otherwise the larger root is used, unless it lies past 1 while
                            // Extend[1] is off. In the example above, tMax = 2 with Extend[1] off
                            // falls back to tMin ≈ 0.667, an index near 170.
                            if (tMax <= 1 || shading.Extend[1])
                            {
                                t = tMax;
                            }
                            else
                            {
                                t = tMin;
                            }
                        }

                        // A negative interpolated radius means the chosen circle does not exist,
                        // so the pixel is skipped.
                        if (r0 + (t * (r1 - r0)) < 0)
                        {
                            continue;
                        }
                    }

                    // t is scaled straight to 0..255; t0 and t1 only affect which colors the table
                    // holds, not this index.
                    int index = (int)(t * (ColorTableSize - 1));
                    // These two tests are separate ifs, but after index is clamped to 0 the second
                    // test cannot also fire.
                    if (index < 0)
                    {
                        if (!shading.Extend[0])
                        {
                            continue;
                        }

                        index = 0;
                    }

                    // t above 256/255 gives index 256 or more; it is clamped to the last entry
                    // when Extend[1] is set, and skipped otherwise.
                    if (index >= ColorTableSize)
                    {
                        if (!shading.Extend[1])
                        {
                            continue;
                        }

                        index = ColorTableSize - 1;
                    }

                    // Writes the 4-byte entry at byte offset col * 4, which is the int at column
                    // col.
                    Buffer.BlockCopy(colorTable, index * 4, bitmap[row], col * 4, 4);
                }
            }
        }

        /// <summary>
        /// Radial shading for a byte-row strip. The root solving and selection match the int-strip
        /// overload; only the red, green, blue, alpha byte layout of the table differs.
        /// </summary>
        internal static void RenderRadialShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<byte> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Core.Cos.PdfCosArray coords = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Coords] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            // Both circles need all three values, so fewer than six coordinates draws nothing.
            if (coords == null || coords.Length < 6)
            {
                return;
            }

            double x0 = coords.GetElementAsNumber(0);
            double y0 = coords.GetElementAsNumber(1);
            double r0 = coords.GetElementAsNumber(2);
            double x1 = coords.GetElementAsNumber(3);
            double y1 = coords.GetElementAsNumber(4);
            double r1 = coords.GetElementAsNumber(5);
            double t0 = 0;
            double t1 = 1;

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (domain != null)
            {
                if (domain.Length > 1)
                {
                    t0 = domain.GetElementAsNumber(0);
                    t1 = domain.GetElementAsNumber(1);
                }
            }

            // The same t² coefficient as in the int overload: squared center distance minus
            // squared radius difference.
            double quadraticA = ((x0 - x1) * (x0 - x1)) + ((y0 - y1) * (y0 - y1)) - ((r0 - r1) * (r0 - r1));
            int width = surface.Width;
            int height = surface.Height;
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(matrix);

            inverseMatrix.Invert();

            bool endCircleInside = false;

            // Both conditions are combined in one test here. The distance between centers is
            // truncated to an integer before it is compared with r0 - r1.
            if (r0 > r1 && (int)System.Math.Sqrt(((x0 - x1) * (x0 - x1)) + ((y0 - y1) * (y0 - y1))) < r0 - r1)
            {
                endCircleInside = true;
            }

            // Byte rows take channels in red, green, blue, alpha order.
            int redIndex = 0;
            int greenIndex = 1;
            int blueIndex = 2;
            int alphaIndex = 3;
            byte[][] bitmap = surface.Bitmap;
            double[] input = new double[1];
            double[] color;
            var colorTable = new byte[1024];
            var rgb = new byte[3];

            for (int entry = 0; entry < ColorTableSize; entry++)
            {
                input[0] = (((t1 - t0) * entry) / (double)ColorTableSize) + t0;
                color = shading.CalculateColor(input);
                shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                colorTable[(4 * entry) + alphaIndex] = (byte)alpha;
                colorTable[(4 * entry) + redIndex] = rgb[0];
                colorTable[(4 * entry) + greenIndex] = rgb[1];
                colorTable[(4 * entry) + blueIndex] = rgb[2];
            }

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    float x = col;
                    float y = row;
                    inverseMatrix.TransformPoint(ref x, ref y);
                    // B and C depend on the pixel's shading-space position, so they are recomputed
                    // for every pixel, while A stays fixed.
                    double quadraticB = -2.0 * (((x - x0) * (x1 - x0)) + ((y - y0) * (y1 - y0)) + (r0 * (r1 - r0)));
                    double quadraticC = ((x - x0) * (x - x0)) + ((y - y0) * (y - y0)) - (r0 * r0);
                    double t;
                    // Linear case: with A = 0 there is only one root, and the Extend-based root
                    // choice and the radius check are not applied.
                    if (quadraticA == 0)
                    {
                        t = -quadraticC / quadraticB;
                    }
                    else
                    {
                        // The discriminant decides whether any circle covers this point; when it
                        // is negative the pixel is skipped.
                        double discriminant = (quadraticB * quadraticB) - (4.0 * quadraticA * quadraticC);
                        if (discriminant < 0)
                        {
                            continue;
                        }

                        double root = System.Math.Sqrt(discriminant);
                        double tMin, tMax;
                        if (quadraticA > 0)
                        {
                            tMin = (-quadraticB - root) / (2 * quadraticA);
                            tMax = (-quadraticB + root) / (2 * quadraticA);
                        }
                        else
                        {
                            tMax = (-quadraticB - root) / (2 * quadraticA);
                            tMin = (-quadraticB + root) / (2 * quadraticA);
                        }

                        // Root choice depends on the circle layout computed once before the loops,
                        // and on the Extend flags.
                        if (endCircleInside)
                        {
                            if (tMin >= 0 || shading.Extend[0])
                            {
                                t = tMin;
                            }
                            else
                            {
                                t = tMax;
                            }
                        }
                        else
                        {
                            if (tMax <= 1 || shading.Extend[1])
                            {
                                t = tMax;
                            }
                            else
                            {
                                t = tMin;
                            }
                        }

                        // Rejects roots whose circle radius r0 + t(r1 - r0) would be negative.
                        if (r0 + (t * (r1 - r0)) < 0)
                        {
                            continue;
                        }
                    }

                    // Maps t onto the table, e.g. t = 0.5 gives (int)127.5 = 127.
                    int index = (int)(t * (ColorTableSize - 1));
                    if (index < 0)
                    {
                        if (!shading.Extend[0])
                        {
                            continue;
                        }

                        index = 0;
                    }

                    if (index >= ColorTableSize)
                    {
                        if (!shading.Extend[1])
                        {
                            continue;
                        }

                        index = ColorTableSize - 1;
                    }

                    // Copies the entry's red, green, blue and alpha bytes into the row at byte col
                    // * 4.
                    Buffer.BlockCopy(colorTable, index * 4, bitmap[row], col * 4, 4);
                }
            }
        }

        /// <summary>
        /// Draws a free-form triangle mesh onto an int-row strip. MeshShadingReader supplies
        /// vertices (ReadVertex receives matrix), and FillTriangle treats each vertex's x and y as
        /// device pixel coordinates. Each vertex carries a flag. Flag 0 starts a new triangle from
        /// this vertex and the next two read. Flag 1 forms a triangle from the previous triangle's
        /// second and third vertices plus the new one. Any other flag keeps the first and third
        /// vertices plus the new one. Nothing is drawn if Initialize fails, and reading stops once
        /// NoMoreData is set.
        /// </summary>
        internal static void RenderFreeFormMeshShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<int> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            MeshShadingReader reader = new MeshShadingReader();
            if (!reader.Initialize(shading))
            {
                return;
            }

            // Starts with three placeholder vertices, so the slots already hold objects if the
            // first flag read is not 0.
            MeshVertex[] triangle = new MeshVertex[] { new MeshVertex(), new MeshVertex(), new MeshVertex() };

            while (!reader.NoMoreData)
            {
                // A new object is created for each read because the triangle array keeps
                // references to earlier vertices, which later strip steps reuse.
                MeshVertex vertex = new MeshVertex();
                int flag = reader.ReadVertex(vertex, matrix);
                if (flag == 0)
                {
                    triangle[0] = vertex;
                    // Flag 0 reads two more vertices into the objects already in slots 1 and 2;
                    // their flags are not checked.
                    for (int i = 1; i < 3; i++)
                    {
                        reader.ReadVertex(triangle[i], matrix);
                    }
                }
                else
                {
                    if (flag == 1)
                    {
                        // Flag 1 shifts the shared edge forward: the old second and third vertices
                        // become the new first and second.
                        triangle[0] = triangle[1];
                    }

                    triangle[1] = triangle[2];
                    triangle[2] = vertex;
                }

                // A triangle is filled after every vertex read, so each strip vertex after the
                // first triangle adds one triangle.
                FillTriangle(surface, alpha, triangle);
            }
        }

        /// <summary>
        /// Free-form mesh for a byte-row strip. It reads and assembles triangles the same way as
        /// the int-strip overload and hands each one to the byte FillTriangle.
        /// </summary>
        internal static void RenderFreeFormMeshShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<byte> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            MeshShadingReader reader = new MeshShadingReader();
            if (!reader.Initialize(shading))
            {
                return;
            }

            MeshVertex[] triangle = new MeshVertex[] { new MeshVertex(), new MeshVertex(), new MeshVertex() };

            while (!reader.NoMoreData)
            {
                MeshVertex vertex = new MeshVertex();
                // The returned flag decides whether this vertex starts a new triangle or continues
                // the previous one.
                int flag = reader.ReadVertex(vertex, matrix);
                if (flag == 0)
                {
                    triangle[0] = vertex;
                    for (int i = 1; i < 3; i++)
                    {
                        reader.ReadVertex(triangle[i], matrix);
                    }
                }
                else
                {
                    if (flag == 1)
                    {
                        triangle[0] = triangle[1];
                    }

                    triangle[1] = triangle[2];
                    // For flags other than 0, the new vertex always becomes the third corner.
                    triangle[2] = vertex;
                }

                FillTriangle(surface, alpha, triangle);
            }
        }

        /// <summary>
        /// Draws a lattice-form mesh. Each row holds VerticesPerRow vertices, and each pair of
        /// consecutive rows is split into quads of two triangles. The two rows live in one array of
        /// 2 * VerticesPerRow vertices, and after each row is drawn against the previous one the
        /// halves swap roles. Drawing stops the first time ReadVertices fails, which is also how
        /// the endless loop ends at the end of the data.
        /// </summary>
        internal static void RenderLatticeMeshShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<int> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            // VerticesPerRow defaults to 0. Values below 2, NaN (the negated >= test rejects it)
            // or above int.MaxValue / 2 draw nothing, and the upper limit keeps verticesPerRow * 2
            // within int range.
            double verticesPerRowValue = (double)shading.CosShading.GetKeyValueAsNumber(Mivoza.Pdf.Core.PdfNames.VerticesPerRow, 0);
            if (!(verticesPerRowValue >= 2) || verticesPerRowValue > int.MaxValue / 2)
            {
                return;
            }

            // Any fraction is truncated, e.g. 3.7 becomes 3.
            int verticesPerRow = (int)verticesPerRowValue;

            MeshShadingReader reader = new MeshShadingReader();
            if (!reader.Initialize(shading))
            {
                return;
            }

            // The array holds two rows; every element is given a vertex object before reading, so
            // ReadVertices fills existing objects.
            MeshVertex[] vertices = new MeshVertex[verticesPerRow * 2];

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new MeshVertex();
            }

            // The first row goes into the lower half; if it cannot be read there is nothing to
            // pair with, so nothing is drawn.
            if (!reader.ReadVertices(vertices, 0, verticesPerRow, matrix))
            {
                return;
            }

            int currentRow = 0;

            while (true)
            {
                // currentRow alternates between 0 and 1. With VerticesPerRow 4, the previous row
                // sits at offset 0 and the next at offset 4 on one pass, then at 4 and 0 on the
                // following pass.
                int previousOffset = currentRow * verticesPerRow;
                int nextOffset = (1 - currentRow) * verticesPerRow;

                // Reading the next row overwrites the half that held the row drawn two passes
                // earlier, which is no longer needed.
                if (!reader.ReadVertices(vertices, nextOffset, verticesPerRow, matrix))
                {
                    return;
                }

                MeshVertex[] triangle = new MeshVertex[3];

                for (int i = 1; i < verticesPerRow; i++)
                {
                    // The cell between columns i - 1 and i is split along the diagonal from
                    // previous-row vertex i to next-row vertex i - 1. The first triangle adds
                    // previous-row vertex i - 1; the second reuses the diagonal with next-row
                    // vertex i.
                    triangle[0] = vertices[previousOffset + i];
                    triangle[1] = vertices[nextOffset + i - 1];
                    triangle[2] = vertices[previousOffset + i - 1];
                    FillTriangle(surface, alpha, triangle);
                    triangle[2] = vertices[nextOffset + i];
                    FillTriangle(surface, alpha, triangle);
                }

                // Swaps halves so the row just read becomes the previous row for the next pass.
                currentRow = 1 - currentRow;
            }
        }

        /// <summary>
        /// Lattice mesh for a byte-row strip. It uses the same two-row buffering and the same cell
        /// splitting as the int-strip overload, drawn with the byte FillTriangle.
        /// </summary>
        internal static void RenderLatticeMeshShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<byte> surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            double verticesPerRowValue = (double)shading.CosShading.GetKeyValueAsNumber(Mivoza.Pdf.Core.PdfNames.VerticesPerRow, 0);
            // Rejects fewer than two vertices per row, NaN, and sizes whose doubled value would
            // overflow an int.
            if (!(verticesPerRowValue >= 2) || verticesPerRowValue > int.MaxValue / 2)
            {
                return;
            }

            int verticesPerRow = (int)verticesPerRowValue;

            MeshShadingReader reader = new MeshShadingReader();
            if (!reader.Initialize(shading))
            {
                return;
            }

            MeshVertex[] vertices = new MeshVertex[verticesPerRow * 2];

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new MeshVertex();
            }

            // Reads the first row before the loop so every pass has a previous row to pair with.
            if (!reader.ReadVertices(vertices, 0, verticesPerRow, matrix))
            {
                return;
            }

            int currentRow = 0;

            while (true)
            {
                int previousOffset = currentRow * verticesPerRow;
                int nextOffset = (1 - currentRow) * verticesPerRow;

                // Any failed read, including the end of the data, ends the drawing.
                if (!reader.ReadVertices(vertices, nextOffset, verticesPerRow, matrix))
                {
                    return;
                }

                MeshVertex[] triangle = new MeshVertex[3];

                // A row of n vertices gives n - 1 cells and 2(n - 1) triangles.
                for (int i = 1; i < verticesPerRow; i++)
                {
                    triangle[0] = vertices[previousOffset + i];
                    triangle[1] = vertices[nextOffset + i - 1];
                    triangle[2] = vertices[previousOffset + i - 1];
                    FillTriangle(surface, alpha, triangle);
                    triangle[2] = vertices[nextOffset + i];
                    FillTriangle(surface, alpha, triangle);
                }

                currentRow = 1 - currentRow;
            }
        }

        /// <summary>
        /// Scan-converts one triangle whose vertices carry red, green and blue as fractions scaled
        /// by 255 when written, into an int-row strip. For each device row between the lowest and
        /// highest vertex, it intersects the three edges with GetEdgeIntersection and interpolates
        /// the color along each crossed edge. When exactly two edges are crossed, it walks the span
        /// from the left crossing to the right one, stepping the color linearly.
        /// </summary>
        private static void FillTriangle(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<int> surface, int alpha, MeshVertex[] triangle)
        {
            // Finds the triangle's vertical extent to limit the rows that are scanned.
            double minY = triangle[0].y;
            double maxY = triangle[0].y;
            for (int i = 1; i < 3; i++)
            {
                if (minY > triangle[i].y)
                {
                    minY = triangle[i].y;
                }

                if (maxY < triangle[i].y)
                {
                    maxY = triangle[i].y;
                }
            }

            // When all vertices share one y there is no area, and every edge would be horizontal.
            if (minY == maxY)
            {
                return;
            }

            // Floor and Ceiling widen the row range outward before it is clamped to the surface;
            // for example, y from 2.3 to 7.6 scans rows 2 through 7.
            int startRow = (int)System.Math.Floor(minY);
            int endRow = (int)System.Math.Ceiling(maxY);

            if (startRow < 0)
            {
                startRow = 0;
            }

            int width = surface.Width;
            int height = surface.Height;
            byte[] pixel = new byte[4];
            // Three slots, because a row can meet up to three edges; count tracks how many have
            // been filled.
            double[] edgeX = new double[3];
            double[] edgeRed = new double[3];
            double[] edgeGreen = new double[3];
            double[] edgeBlue = new double[3];

            // Blue, green, red, alpha byte order, matching the int layout used by the other
            // int-strip renderers.
            int redIndex = 2;
            int greenIndex = 1;
            int blueIndex = 0;
            int alphaIndex = 3;

            int[][] bitmap = surface.Bitmap;

            // Alpha is constant for the whole triangle, so it is set once and only the color bytes
            // change per pixel.
            pixel[alphaIndex] = (byte)(alpha);

            // endRow is inclusive, so it is clamped to the last row index, height - 1.
            if (endRow >= height)
            {
                endRow = height - 1;
            }

            for (int row = startRow; row <= endRow; row++)
            {
                int count = 0;

                for (int edge = 0; edge < 3; edge++)
                {
                    MeshVertex start = triangle[edge];
                    MeshVertex end = triangle[(edge + 1) % 3];

                    // Colors along the edge use the same fraction (row - start.y) / (end.y -
                    // start.y) as the x crossing. Because GetEdgeIntersection returned true, end.y
                    // - start.y is non-zero.
                    if (GetEdgeIntersection(row, start.x, start.y, end.x, end.y, ref edgeX[count]))
                    {
                        edgeRed[count] = start.red + ((end.red - start.red) * (row - start.y) / (end.y - start.y));
                        edgeGreen[count] = start.green + ((end.green - start.green) * (row - start.y) / (end.y - start.y));
                        edgeBlue[count] = start.blue + ((end.blue - start.blue) * (row - start.y) / (end.y - start.y));
                        count++;
                    }
                }

                // Only rows crossed by exactly two edges are filled.
                if (count == 2)
                {
                    int left, right, leftEdge, rightEdge;
                    // Orders the two crossings so the span runs left to right. Floor on the left
                    // and Ceiling on the right widen it to whole pixels.
                    if (edgeX[0] < edgeX[1])
                    {
                        left = (int)Math.Floor(edgeX[0]);
                        right = (int)Math.Ceiling(edgeX[1]);
                        leftEdge = 0;
                        rightEdge = 1;
                    }
                    else
                    {
                        left = (int)Math.Floor(edgeX[1]);
                        right = (int)Math.Ceiling(edgeX[0]);
                        leftEdge = 1;
                        rightEdge = 0;
                    }

                    // startCol is clamped at 0, and endCol is exclusive and clamped at width.
                    int startCol = left;
                    int endCol = right;

                    if (startCol < 0)
                    {
                        startCol = 0;
                    }

                    if (endCol > width)
                    {
                        endCol = width;
                    }

                    // The per-column color step is measured over the unclamped width right - left,
                    // so clamping startCol does not change the gradient.
                    double redStep = (edgeRed[rightEdge] - edgeRed[leftEdge]) / (right - left);
                    double greenStep = (edgeGreen[rightEdge] - edgeGreen[leftEdge]) / (right - left);
                    double blueStep = (edgeBlue[rightEdge] - edgeBlue[leftEdge]) / (right - left);

                    // When the span starts left of column 0, the start color is advanced past the
                    // skipped columns; for example, left = -3 with redStep 0.1 adds 0.3.
                    double red = edgeRed[leftEdge] + ((startCol - left) * redStep);
                    double green = edgeGreen[leftEdge] + ((startCol - left) * greenStep);
                    double blue = edgeBlue[leftEdge] + ((startCol - left) * blueStep);

                    // Each column adds the step and then rounds to the nearest byte by adding 0.5
                    // before the cast; for example, red 0.5 gives 127.5 + 0.5 = 128.
                    for (int col = startCol; col < endCol; col++)
                    {
                        red += redStep;
                        green += greenStep;
                        blue += blueStep;
                        pixel[redIndex] = (byte)((red * 255) + 0.5);
                        pixel[greenIndex] = (byte)((green * 255) + 0.5);
                        pixel[blueIndex] = (byte)((blue * 255) + 0.5);

                        // Writes the four pixel bytes into the int at column col, using byte
                        // offset col * 4.
                        Buffer.BlockCopy(pixel, 0, bitmap[row], col * 4, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Triangle fill for a byte-row strip. The scan conversion matches the int-strip overload,
        /// with pixels written as red, green, blue, alpha bytes.
        /// </summary>
        private static void FillTriangle(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfStripRenderingSurface<byte> surface, int alpha, MeshVertex[] triangle)
        {
            double minY = triangle[0].y;
            double maxY = triangle[0].y;
            for (int i = 1; i < 3; i++)
            {
                if (minY > triangle[i].y)
                {
                    minY = triangle[i].y;
                }

                if (maxY < triangle[i].y)
                {
                    maxY = triangle[i].y;
                }
            }

            // A flat triangle is skipped before any buffers are allocated.
            if (minY == maxY)
            {
                return;
            }

            int startRow = (int)System.Math.Floor(minY);
            int endRow = (int)System.Math.Ceiling(maxY);

            if (startRow < 0)
            {
                startRow = 0;
            }

            int width = surface.Width;
            int height = surface.Height;
            byte[] pixel = new byte[4];
            double[] edgeX = new double[3];
            double[] edgeRed = new double[3];
            double[] edgeGreen = new double[3];
            double[] edgeBlue = new double[3];

            // Byte rows use red, green, blue, alpha order.
            int redIndex = 0;
            int greenIndex = 1;
            int blueIndex = 2;
            int alphaIndex = 3;

            byte[][] bitmap = surface.Bitmap;

            pixel[alphaIndex] = (byte)(alpha);

            // Rows past the bottom of the strip are dropped by clamping endRow to height - 1.
            if (endRow >= height)
            {
                endRow = height - 1;
            }

            for (int row = startRow; row <= endRow; row++)
            {
                int count = 0;

                for (int edge = 0; edge < 3; edge++)
                {
                    MeshVertex start = triangle[edge];
                    MeshVertex end = triangle[(edge + 1) % 3];

                    // edgeX[count] is written only when the edge crosses this row, so the first
                    // count slots always hold this row's crossings.
                    if (GetEdgeIntersection(row, start.x, start.y, end.x, end.y, ref edgeX[count]))
                    {
                        edgeRed[count] = start.red + ((end.red - start.red) * (row - start.y) / (end.y - start.y));
                        edgeGreen[count] = start.green + ((end.green - start.green) * (row - start.y) / (end.y - start.y));
                        edgeBlue[count] = start.blue + ((end.blue - start.blue) * (row - start.y) / (end.y - start.y));
                        count++;
                    }
                }

                // Rows whose crossings do not number exactly two are left unfilled.
                if (count == 2)
                {
                    int left, right, leftEdge, rightEdge;
                    if (edgeX[0] < edgeX[1])
                    {
                        left = (int)Math.Floor(edgeX[0]);
                        right = (int)Math.Ceiling(edgeX[1]);
                        leftEdge = 0;
                        rightEdge = 1;
                    }
                    else
                    {
                        left = (int)Math.Floor(edgeX[1]);
                        right = (int)Math.Ceiling(edgeX[0]);
                        leftEdge = 1;
                        rightEdge = 0;
                    }

                    int startCol = left;
                    int endCol = right;

                    if (startCol < 0)
                    {
                        startCol = 0;
                    }

                    if (endCol > width)
                    {
                        endCol = width;
                    }

                    // These steps spread the color difference between the two crossings evenly
                    // over the pixel span.
                    double redStep = (edgeRed[rightEdge] - edgeRed[leftEdge]) / (right - left);
                    double greenStep = (edgeGreen[rightEdge] - edgeGreen[leftEdge]) / (right - left);
                    double blueStep = (edgeBlue[rightEdge] - edgeBlue[leftEdge]) / (right - left);

                    double red = edgeRed[leftEdge] + ((startCol - left) * redStep);
                    double green = edgeGreen[leftEdge] + ((startCol - left) * greenStep);
                    double blue = edgeBlue[leftEdge] + ((startCol - left) * blueStep);

                    for (int col = startCol; col < endCol; col++)
                    {
                        red += redStep;
                        green += greenStep;
                        blue += blueStep;
                        // Each channel fraction is scaled to 0..255 and rounded by adding 0.5
                        // before truncation.
                        pixel[redIndex] = (byte)((red * 255) + 0.5);
                        pixel[greenIndex] = (byte)((green * 255) + 0.5);
                        pixel[blueIndex] = (byte)((blue * 255) + 0.5);

                        // Copies the RGBA bytes to byte col * 4 of the current row.
                        Buffer.BlockCopy(pixel, 0, bitmap[row], col * 4, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Function shading for a flat PdfRenderingSurface. It uses the same per-pixel evaluation
        /// as the strip overloads, but the bitmap is one array of width * height pixels indexed by
        /// row * width + col. The element type is found by testing for PdfIntRenderingSurface
        /// first, then PdfByteRenderingSurface. A surface of neither kind gets no pixels written.
        /// </summary>
        internal static void RenderFunctionShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = GetDeviceToShadingMatrix(shading, matrix);

            if (inverseMatrix == null)
            {
                return;
            }

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            // As in the strip overloads, Domain must be an array of at least four numbers.
            if (domain == null || domain.Length < 4)
            {
                return;
            }

            double xMin = domain.GetElementAsNumber(0);
            double xMax = domain.GetElementAsNumber(1);
            double yMin = domain.GetElementAsNumber(2);
            double yMax = domain.GetElementAsNumber(3);

            int width = surface.Width;
            int height = surface.Height;
            double[] input = new double[2];
            double[] color;
            byte[] rgb = new byte[4];
            rgb[3] = (byte)alpha;
            // The int surface is checked first; the byte branch runs only if this cast fails.
            var intSurface = surface as PdfIntRenderingSurface;
            if (intSurface != null)
            {
                var pixels = intSurface.Bitmap;
                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        float x = col;
                        float y = row;
                        inverseMatrix.TransformPoint(ref x, ref y);
                        // Points outside the Domain rectangle, edges included as inside, leave
                        // their pixels untouched.
                        if (x < xMin || x > xMax || y < yMin || y > yMax)
                        {
                            continue;
                        }

                        input[0] = x;
                        input[1] = y;

                        color = shading.CalculateColor(input);
                        shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                        // Row-major index into the flat array; for example, width 100, row 2 and
                        // col 5 give element 205.
                        pixels[row * width + col] = (alpha << 24) + (rgb[0] << 16) + (rgb[1] << 8) + rgb[2];
                    }
                }
            }
            else
            {
                var byteSurface = surface as PdfByteRenderingSurface;
                if (byteSurface != null)
                {
                    var pixels = byteSurface.Bitmap;
                    for (int row = 0; row < height; row++)
                    {
                        for (int col = 0; col < width; col++)
                        {
                            float x = col;
                            float y = row;
                            inverseMatrix.TransformPoint(ref x, ref y);
                            if (x < xMin || x > xMax || y < yMin || y > yMax)
                            {
                                continue;
                            }

                            input[0] = x;
                            input[1] = y;

                            color = shading.CalculateColor(input);
                            shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                            // The byte offset is four times the pixel index, so pixel 205 starts
                            // at byte 820.
                            Buffer.BlockCopy(rgb, 0, pixels, (row * width + col) * 4, 4);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Axial shading for a flat PdfRenderingSurface. It selects the pixel array and the channel
        /// order by surface type before building the color table, so each entry can be copied
        /// straight into either layout. The projection, Extend handling and table sampling match
        /// the strip overloads.
        /// </summary>
        internal static void RenderAxialShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Core.Cos.PdfCosArray coords = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Coords] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (coords == null || coords.Length < 4)
            {
                return;
            }

            double x0 = coords.GetElementAsNumber(0);
            double y0 = coords.GetElementAsNumber(1);
            double x1 = coords.GetElementAsNumber(2);
            double y1 = coords.GetElementAsNumber(3);
            double t0 = 0;
            double t1 = 1;

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (domain != null)
            {
                if (domain.Length > 1)
                {
                    t0 = domain.GetElementAsNumber(0);
                    t1 = domain.GetElementAsNumber(1);
                }
            }

            int width = surface.Width;
            int height = surface.Height;
            double dx = x1 - x0;
            double dy = y1 - y0;
            double lengthSquared = (dx * dx) + (dy * dy);
            // The inverse device matrix takes pixel coordinates back into the coordinate space of
            // Coords.
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(matrix);

            inverseMatrix.Invert();

            // pixels is typed as Array so that one BlockCopy call can serve both the int[] and
            // byte[] bitmaps. It stays null for other surface kinds, which skips drawing entirely.
            Array pixels = null;
            int redIndex = 0;
            int greenIndex = 0;
            int blueIndex = 0;
            int alphaIndex = 0;

            PdfIntRenderingSurface intSurface = surface as PdfIntRenderingSurface;

            if (intSurface != null)
            {
                pixels = intSurface.Bitmap;
                // On int surfaces the bytes go blue, green, red, alpha, giving ARGB ints on
                // little-endian hardware.
                alphaIndex = 3;
                redIndex = 2;
                greenIndex = 1;
                blueIndex = 0;
            }
            else
            {
                PdfByteRenderingSurface byteSurface = surface as PdfByteRenderingSurface;
                if (byteSurface != null)
                {
                    // On byte surfaces the bytes go red, green, blue, alpha.
                    redIndex = 0;
                    greenIndex = 1;
                    blueIndex = 2;
                    alphaIndex = 3;

                    pixels = byteSurface.Bitmap;
                }
            }

            // The table is built only when a supported surface was found, so the shading function
            // is not called otherwise.
            if (pixels != null)
            {
                double[] input = new double[1];
                double[] color;
                var colorTable = new byte[1024];
                var rgb = new byte[3];

                for (int entry = 0; entry < ColorTableSize; entry++)
                {
                    input[0] = (((t1 - t0) * entry) / (double)ColorTableSize) + t0;
                    color = shading.CalculateColor(input);
                    shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                    colorTable[(4 * entry) + alphaIndex] = (byte)alpha;
                    colorTable[(4 * entry) + redIndex] = rgb[0];
                    colorTable[(4 * entry) + greenIndex] = rgb[1];
                    colorTable[(4 * entry) + blueIndex] = rgb[2];
                }

                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        float x = col;
                        float y = row;
                        inverseMatrix.TransformPoint(ref x, ref y);

                        // Axis projection scaled to 0..255, e.g. halfway along the axis gives 127.
                        int index = (int)((((x - x0) * dx) + ((y - y0) * dy)) / lengthSquared * (ColorTableSize - 1));

                        // Behind the axis start, the pixel is clamped to entry 0 only when
                        // Extend[0] is set.
                        if (index < 0)
                        {
                            if (!shading.Extend[0])
                            {
                                continue;
                            }

                            index = 0;
                        }
                        else if (index >= ColorTableSize)
                        {
                            // Beyond the table, the pixel is clamped to entry 255 only when
                            // Extend[1] is set.
                            if (!shading.Extend[1])
                            {
                                continue;
                            }

                            index = ColorTableSize - 1;
                        }

                        // (row * width + col) * 4 is the byte offset of the pixel in the flat
                        // bitmap for both element types.
                        Buffer.BlockCopy(colorTable, index * 4, pixels, (row * width + col) * 4, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Radial shading for a flat PdfRenderingSurface. The quadratic solve and root choice match
        /// the strip overloads. The pixel array and byte order are chosen by surface type, and
        /// pixels are addressed at row * width + col.
        /// </summary>
        internal static void RenderRadialShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            Mivoza.Pdf.Core.Cos.PdfCosArray coords = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Coords] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (coords == null || coords.Length < 6)
            {
                return;
            }

            double x0 = coords.GetElementAsNumber(0);
            double y0 = coords.GetElementAsNumber(1);
            double r0 = coords.GetElementAsNumber(2);
            double x1 = coords.GetElementAsNumber(3);

            double y1 = coords.GetElementAsNumber(4);
            double r1 = coords.GetElementAsNumber(5);

            double t0 = 0;
            double t1 = 1;

            Mivoza.Pdf.Core.Cos.PdfCosArray domain = shading.CosShading[Mivoza.Pdf.Core.PdfNames.Domain] as
                Mivoza.Pdf.Core.Cos.PdfCosArray;

            if (domain != null)
            {
                if (domain.Length > 1)
                {
                    t0 = domain.GetElementAsNumber(0);
                    t1 = domain.GetElementAsNumber(1);
                }
            }

            // Circle-only coefficient of the quadratic; zero means the linear branch is taken for
            // every pixel.
            double quadraticA = ((x0 - x1) * (x0 - x1)) + ((y0 - y1) * (y0 - y1)) - ((r0 - r1) * (r0 - r1));
            int width = surface.Width;
            int height = surface.Height;
            Mivoza.Pdf.Graphics.PdfMatrix inverseMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(matrix);

            inverseMatrix.Invert();

            // Same end-circle-inside test as the strip overloads, using the center distance
            // truncated to an integer.
            bool endCircleInside = false;

            if (r0 > r1)
            {
                if ((int)System.Math.Sqrt(((x0 - x1) * (x0 - x1)) + ((y0 - y1) * (y0 - y1))) < r0 - r1)
                {
                    endCircleInside = true;
                }
            }

            // Stays null when the surface is neither an int nor a byte surface, which skips all
            // drawing below.
            Array pixels = null;
            int redIndex = 0;
            int greenIndex = 0;
            int blueIndex = 0;
            int alphaIndex = 0;

            PdfIntRenderingSurface intSurface = surface as PdfIntRenderingSurface;

            if (intSurface != null)
            {
                pixels = intSurface.Bitmap;
                alphaIndex = 3;
                redIndex = 2;
                greenIndex = 1;
                blueIndex = 0;
            }
            else
            {
                PdfByteRenderingSurface byteSurface = surface as PdfByteRenderingSurface;

                if (byteSurface != null)
                {
                    redIndex = 0;
                    greenIndex = 1;
                    blueIndex = 2;
                    alphaIndex = 3;

                    pixels = byteSurface.Bitmap;
                }
            }

            if (pixels != null)
            {
                double[] input = new double[1];
                double[] color;
                var colorTable = new byte[1024];
                var rgb = new byte[3];

                for (int entry = 0; entry < ColorTableSize; entry++)
                {
                    input[0] = (((t1 - t0) * entry) / (double)ColorTableSize) + t0;
                    color = shading.CalculateColor(input);
                    shading.ColorSpace.ConvertToRgb(color, 0, rgb, 0);
                    colorTable[(4 * entry) + alphaIndex] = (byte)alpha;
                    colorTable[(4 * entry) + redIndex] = rgb[0];
                    colorTable[(4 * entry) + greenIndex] = rgb[1];
                    colorTable[(4 * entry) + blueIndex] = rgb[2];
                }

                for (int row = 0; row < height; row++)
                {
                    for (int col = 0; col < width; col++)
                    {
                        float x = col;
                        float y = row;
                        inverseMatrix.TransformPoint(ref x, ref y);
                        // Per-pixel coefficients B and C of the quadratic in t.
                        double quadraticB = -2.0 * (((x - x0) * (x1 - x0)) + ((y - y0) * (y1 - y0)) + (r0 * (r1 - r0)));
                        double quadraticC = ((x - x0) * (x - x0)) + ((y - y0) * (y - y0)) - (r0 * r0);
                        double t;
                        if (quadraticA == 0)
                        {
                            t = -quadraticC / quadraticB;
                        }
                        else
                        {
                            // A negative discriminant means no circle covers the point, and the
                            // pixel is skipped.
                            double discriminant = (quadraticB * quadraticB) - (4.0 * quadraticA * quadraticC);
                            if (discriminant < 0)
                            {
                                continue;
                            }

                            double root = System.Math.Sqrt(discriminant);
                            double tMin, tMax;
                            if (quadraticA > 0)
                            {
                                tMin = (-quadraticB - root) / (2 * quadraticA);
                                tMax = (-quadraticB + root) / (2 * quadraticA);
                            }
                            else
                            {
                                tMax = (-quadraticB - root) / (2 * quadraticA);
                                tMin = (-quadraticB + root) / (2 * quadraticA);
                            }

                            // Root selection: prefer tMin when the end circle is inside the start
                            // circle, otherwise prefer tMax, and fall back to the other root based
                            // on range and Extend.
                            if (endCircleInside)
                            {
                                if (tMin >= 0 || shading.Extend[0])
                                {
                                    t = tMin;
                                }
                                else
                                {
                                    t = tMax;
                                }
                            }
                            else
                            {
                                if (tMax <= 1 || shading.Extend[1])
                                {
                                    t = tMax;
                                }
                                else
                                {
                                    t = tMin;
                                }
                            }

                            // Skips points whose chosen circle has a negative radius.
                            if (r0 + (t * (r1 - r0)) < 0)
                            {
                                continue;
                            }
                        }

                        // Scales t to a table index; t = 1 gives 255.
                        int index = (int)(t * (ColorTableSize - 1));
                        if (index < 0)
                        {
                            if (!shading.Extend[0])
                            {
                                continue;
                            }

                            index = 0;
                        }

                        if (index >= ColorTableSize)
                        {
                            if (!shading.Extend[1])
                            {
                                continue;
                            }

                            index = ColorTableSize - 1;
                        }

                        // Copies the 4-byte entry to the pixel's byte offset in the flat bitmap.
                        Buffer.BlockCopy(colorTable, index * 4, pixels, (row * width + col) * 4, 4);
                    }
                }
            }
        }

        /// <summary>
        /// Free-form mesh for a flat PdfRenderingSurface. Triangles are assembled from vertex flags
        /// as in the strip overloads (0 starts a new triangle, 1 keeps the last two vertices, any
        /// other flag keeps the first and last) and filled by the flat FillTriangle.
        /// </summary>
        internal static void RenderFreeFormMeshShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            MeshShadingReader reader = new MeshShadingReader();
            if (!reader.Initialize(shading))
            {
                return;
            }

            MeshVertex[] triangle = new MeshVertex[] { new MeshVertex(), new MeshVertex(), new MeshVertex() };

            while (!reader.NoMoreData)
            {
                MeshVertex vertex = new MeshVertex();
                // flag 0 begins a fresh triangle; the two vertices that follow are read without
                // looking at their flags.
                int flag = reader.ReadVertex(vertex, matrix);
                if (flag == 0)
                {
                    triangle[0] = vertex;
                    for (int i = 1; i < 3; i++)
                    {
                        reader.ReadVertex(triangle[i], matrix);
                    }
                }
                else
                {
                    if (flag == 1)
                    {
                        triangle[0] = triangle[1];
                    }

                    triangle[1] = triangle[2];
                    triangle[2] = vertex;
                }

                // Each completed triangle is drawn immediately, so nothing accumulates between
                // reads.
                FillTriangle(surface, alpha, triangle);
            }
        }

        /// <summary>
        /// Lattice mesh for a flat PdfRenderingSurface. It keeps the previous and next rows in the
        /// two halves of one array, splits each cell into two triangles, and stops at the first
        /// failed read.
        /// </summary>
        internal static void RenderLatticeMeshShading(Mivoza.Pdf.Rendering.Core.GraphicShading shading, Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface surface, Mivoza.Pdf.Graphics.PdfMatrix matrix, int alpha)
        {
            double verticesPerRowValue = (double)shading.CosShading.GetKeyValueAsNumber(Mivoza.Pdf.Core.PdfNames.VerticesPerRow, 0);
            // Size limits match the strip overloads: at least 2 vertices per row, and at most
            // int.MaxValue / 2 so that doubling stays in range.
            if (!(verticesPerRowValue >= 2) || verticesPerRowValue > int.MaxValue / 2)
            {
                return;
            }

            int verticesPerRow = (int)verticesPerRowValue;

            MeshShadingReader reader = new MeshShadingReader();
            if (!reader.Initialize(shading))
            {
                return;
            }

            // Holds two rows of vertices, which is all the memory the mesh needs regardless of how
            // many rows it has.
            MeshVertex[] vertices = new MeshVertex[verticesPerRow * 2];

            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new MeshVertex();
            }

            if (!reader.ReadVertices(vertices, 0, verticesPerRow, matrix))
            {
                return;
            }

            int currentRow = 0;

            while (true)
            {
                // Offsets swap between 0 and verticesPerRow on alternate passes.
                int previousOffset = currentRow * verticesPerRow;
                int nextOffset = (1 - currentRow) * verticesPerRow;

                if (!reader.ReadVertices(vertices, nextOffset, verticesPerRow, matrix))
                {
                    return;
                }

                MeshVertex[] triangle = new MeshVertex[3];

                for (int i = 1; i < verticesPerRow; i++)
                {
                    // Both triangles of a cell share vertex i of the previous row and vertex i - 1
                    // of the next row.
                    triangle[0] = vertices[previousOffset + i];
                    triangle[1] = vertices[nextOffset + i - 1];
                    triangle[2] = vertices[previousOffset + i - 1];
                    FillTriangle(surface, alpha, triangle);
                    triangle[2] = vertices[nextOffset + i];
                    FillTriangle(surface, alpha, triangle);
                }

                // The row just read becomes the previous row for the next pass.
                currentRow = 1 - currentRow;
            }
        }

        /// <summary>
        /// Triangle fill for a flat PdfRenderingSurface. It chooses the pixel array and channel
        /// order by surface type, then scan-converts the triangle as the strip overloads do,
        /// writing each pixel at byte offset (row * width + col) * 4.
        /// </summary>
        private static void FillTriangle(Mivoza.Pdf.Rendering.RenderingSurfaces.PdfRenderingSurface surface, int alpha, MeshVertex[] triangle)
        {
            double minY = triangle[0].y;
            double maxY = triangle[0].y;
            for (int i = 1; i < 3; i++)
            {
                if (minY > triangle[i].y)
                {
                    minY = triangle[i].y;
                }

                if (maxY < triangle[i].y)
                {
                    maxY = triangle[i].y;
                }
            }

            // A triangle with no vertical extent has no rows to fill.
            if (minY == maxY)
            {
                return;
            }

            // Rows are rounded outward, so a triangle spanning y 2.3 to 7.6 scans rows 2 through
            // 7, clamped to the surface.
            int startRow = (int)System.Math.Floor(minY);
            int endRow = (int)System.Math.Ceiling(maxY);

            if (startRow < 0)
            {
                startRow = 0;
            }

            int width = surface.Width;
            int height = surface.Height;
            byte[] pixel = new byte[4];
            double[] edgeX = new double[3];
            double[] edgeRed = new double[3];
            double[] edgeGreen = new double[3];
            double[] edgeBlue = new double[3];

            Array pixels = null;
            int redIndex = 0;
            int greenIndex = 0;
            int blueIndex = 0;
            int alphaIndex = 0;

            PdfIntRenderingSurface intSurface = surface as PdfIntRenderingSurface;

            // Int surfaces use the blue, green, red, alpha byte order; byte surfaces use red,
            // green, blue, alpha.
            if (intSurface != null)
            {
                pixels = intSurface.Bitmap;
                alphaIndex = 3;
                redIndex = 2;
                greenIndex = 1;
                blueIndex = 0;
            }
            else
            {
                PdfByteRenderingSurface byteSurface = surface as PdfByteRenderingSurface;

                if (byteSurface != null)
                {
                    redIndex = 0;
                    greenIndex = 1;
                    blueIndex = 2;
                    alphaIndex = 3;

                    pixels = byteSurface.Bitmap;
                }
            }

            // alphaIndex is 3 in both layouts, so alpha sits in the last byte of every written
            // pixel.
            pixel[alphaIndex] = (byte)(alpha);

            if (endRow >= height)
            {
                endRow = height - 1;
            }

            // Both ends of the row range have already been clamped, so every scanned row is inside
            // the surface.
            for (int row = startRow; row <= endRow; row++)
            {
                int count = 0;

                for (int edge = 0; edge < 3; edge++)
                {
                    MeshVertex start = triangle[edge];
                    MeshVertex end = triangle[(edge + 1) % 3];

                    // Fills the next crossing slot only when this edge spans the row; count then
                    // says how many slots are valid.
                    if (GetEdgeIntersection(row, start.x, start.y, end.x, end.y, ref edgeX[count]))
                    {
                        edgeRed[count] = start.red + ((end.red - start.red) * (row - start.y) / (end.y - start.y));
                        edgeGreen[count] = start.green + ((end.green - start.green) * (row - start.y) / (end.y - start.y));
                        edgeBlue[count] = start.blue + ((end.blue - start.blue) * (row - start.y) / (end.y - start.y));
                        count++;
                    }
                }

                // A span is drawn only between exactly two edge crossings.
                if (count == 2)
                {
                    int left, right, leftEdge, rightEdge;
                    if (edgeX[0] < edgeX[1])
                    {
                        left = (int)Math.Floor(edgeX[0]);
                        right = (int)Math.Ceiling(edgeX[1]);
                        leftEdge = 0;
                        rightEdge = 1;
                    }
                    else
                    {
                        left = (int)Math.Floor(edgeX[1]);
                        right = (int)Math.Ceiling(edgeX[0]);
                        leftEdge = 1;
                        rightEdge = 0;
                    }

                    int startCol = left;
                    int endCol = right;

                    if (startCol < 0)
                    {
                        startCol = 0;
                    }

                    // endCol is an exclusive bound, so clamping it to width stops at the last
                    // column.
                    if (endCol > width)
                    {
                        endCol = width;
                    }

                    // Color steps use the unclamped span width, so a span clipped at the left
                    // keeps the same gradient.
                    double redStep = (edgeRed[rightEdge] - edgeRed[leftEdge]) / (right - left);
                    double greenStep = (edgeGreen[rightEdge] - edgeGreen[leftEdge]) / (right - left);
                    double blueStep = (edgeBlue[rightEdge] - edgeBlue[leftEdge]) / (right - left);

                    double red = edgeRed[leftEdge] + ((startCol - left) * redStep);
                    double green = edgeGreen[leftEdge] + ((startCol - left) * greenStep);
                    double blue = edgeBlue[leftEdge] + ((startCol - left) * blueStep);

                    for (int col = startCol; col < endCol; col++)
                    {
                        red += redStep;
                        green += greenStep;
                        blue += blueStep;
                        // Converts the interpolated fractions to bytes with rounding; for example,
                        // 1.0 gives 255.
                        pixel[redIndex] = (byte)((red * 255) + 0.5);
                        pixel[greenIndex] = (byte)((green * 255) + 0.5);
                        pixel[blueIndex] = (byte)((blue * 255) + 0.5);

                        // Writes the pixel's four bytes into the flat int or byte bitmap at its
                        // byte offset.
                        Buffer.BlockCopy(pixel, 0, pixels, (row * width + col) * 4, 4);
                    }
                }
            }
        }
    }
}
