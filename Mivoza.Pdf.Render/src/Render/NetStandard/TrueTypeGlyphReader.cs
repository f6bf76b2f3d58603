/*
 * Turns TrueType outline data into GlyphDefinition paths. ReadGlyph finds a glyph's byte range
 * through two font tables and reads its first short to choose between the simple and composite
 * readers. It then scales every resulting path by one over units-per-em. ReadCompositeGlyph parses
 * all component records first, then hands each component index with its own matrix to
 * ReadSimpleGlyph, which seeks on the same stream. ReadSimpleGlyph decodes end points, flags and
 * delta-coded coordinates and passes them to BuildContours, which turns the sequence of on- and
 * off-curve points into path calls.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    using System.IO;

    internal class TrueTypeGlyphReader
    {
        /// <summary>
        /// Scratch space handed to every PdfNumberReader call that takes a buffer. It is allocated
        /// once per reader in the constructor.
        /// </summary>
        private byte[] buffer;

        private TrueTypeFontProgram font;

        internal TrueTypeGlyphReader(TrueTypeFontProgram lastVariable)
        {
            this.font = lastVariable;
            this.buffer = new byte[32];
        }

        /// <summary>
        /// Outline of a glyph by index, from the glyf and loca tables of the font, scaled to the
        /// unit em. Composite glyphs are assembled from their components.
        /// </summary>
        internal Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition ReadGlyph(int glyphIndex)
        {
            Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition glyph = new Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition();
            Mivoza.Pdf.Graphics.Fonts.Otf.OtfLocaTable loca = this.font.OtfFont.GetFontTable(0x6C6F6361) as Mivoza.Pdf.Graphics.Fonts.Otf.OtfLocaTable;
            Mivoza.Pdf.Graphics.Fonts.Otf.OtfTable glyf = this.font.OtfFont.GetFontTable(0x676C7966);
            // An empty definition comes back when either table is missing, when the index has no
            // following offset to bound it, or when two consecutive offsets are equal, meaning the
            // glyph has no outline bytes. For example, with offsets [0, 40, 40], glyph 1 spans 40
            // to 40 and returns empty, while glyph 2 fails the glyphIndex + 1 bound.
            if (loca == null || glyf == null || glyphIndex < 0 || glyphIndex + 1 >= loca.Offsets.Length || loca.Offsets[glyphIndex] == loca.Offsets[glyphIndex + 1])
            {
                return glyph;
            }
            System.IO.MemoryStream stream = new System.IO.MemoryStream(glyf.TableData);
            stream.Seek(loca.Offsets[glyphIndex], System.IO.SeekOrigin.Begin);
            // The first short of a glyph record is its contour count, and a negative count selects
            // the composite reader. The stream is left just after it, where ReadCompositeGlyph
            // expects the bounding-box shorts. ReadSimpleGlyph seeks back to the record start
            // itself.
            if (Mivoza.Pdf.Services.PdfNumberReader.ReadShort(stream, this.buffer) < 0)
            {
                this.ReadCompositeGlyph(stream, loca.Offsets, glyph);
            }
            else
            {
                this.ReadSimpleGlyph(stream, loca.Offsets, glyphIndex, glyph, null);
            }
            // With UnitsPerEm 2048, a point at x = 1024 ends up at 0.5. The matrix is applied
            // after all components are merged, so component offsets are scaled the same way.
            double scale = 1.0 / this.font.UnitsPerEm;
            foreach (Mivoza.Pdf.Rendering.Core.GraphicPath path in glyph.UpdateRegistry)
            {
                // ReadSimpleGlyph can add a null path when BuildContours rejects a contour, so
                // nulls are skipped here rather than removed.
                if (path != null)
                {
                    path.SelectAssembly(new Mivoza.Pdf.Graphics.PdfMatrix(scale, 0, 0, scale, 0, 0));
                }
            }
            return glyph;
        }

        private void ReadSimpleGlyph(System.IO.Stream lastVariable, uint[] valuesPosition, int variableCache, Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition variableLength, Mivoza.Pdf.Graphics.PdfMatrix userDataID)
        {
            // The index is checked against the offsets here because composite components pass
            // indices taken straight from the font data.
            if (variableCache < 0 || variableCache >= valuesPosition.Length)
            {
                return;
            }

            lastVariable.Seek((long)valuesPosition[variableCache], System.IO.SeekOrigin.Begin);

            // Zero, negative (a nested composite) or more than 128 contours add nothing, so such a
            // glyph or component is dropped without notice.
            short num = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
            if (num <= 0 || num > 128)
            {
                return;
            }

            // Four bounding-box shorts are read only to advance the stream; their values are not
            // used.
            short num2 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
            short num3 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
            short num4 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
            short num5 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);

            // Four extra points are appended after the outline points. They take part in the shift
            // and transform below but belong to no contour.
            Mivoza.Pdf.Graphics.PdfPoint[] array = new Mivoza.Pdf.Graphics.PdfPoint[] { new Mivoza.Pdf.Graphics.PdfPoint(), new Mivoza.Pdf.Graphics.PdfPoint(), new Mivoza.Pdf.Graphics.PdfPoint(), new Mivoza.Pdf.Graphics.PdfPoint() };

            int i = 0;
            ushort[] array2 = new ushort[(int)num];
            for (i = 0; i < num; i++)
            {
                array2[i] = Mivoza.Pdf.Services.PdfNumberReader.ReadUShort(lastVariable, this.buffer);
            }

            // This is the instruction byte length; the instructions are skipped with a relative
            // seek.
            int num6 = Mivoza.Pdf.Services.PdfNumberReader.ReadUShort(lastVariable, this.buffer);

            long seek_result = lastVariable.Seek((long)num6, System.IO.SeekOrigin.Current);

            // The point count is the last contour's end index plus one, so ends [3, 9] give 10
            // points. This relies on end indices being ascending.
            int num7 = array2[array2.Length - 1] + 1;
            Mivoza.Pdf.Graphics.PdfPoint[] array3 = new Mivoza.Pdf.Graphics.PdfPoint[num7 + 4];
            byte[] array4 = new byte[num7 + 4];

            for (i = 0; i < num7; i++)
            {
                byte b = (byte)Mivoza.Pdf.Services.PdfNumberReader.ReadByte(lastVariable);
                array4[i] = b;

                array3[i] = new Mivoza.Pdf.Graphics.PdfPoint();
                // Flag bit 8 means a repeat-count byte follows, and the same flag is copied to
                // that many following points. Flag 0x09 with count 2 at index 0 fills indexes 0 to
                // 2, and the for loop resumes at 3. Repeats past the point count are consumed but
                // not stored.
                if ((array4[i] & 8) == 8)
                {
                    byte b2 = (byte)Mivoza.Pdf.Services.PdfNumberReader.ReadByte(lastVariable);
                    while (b2 > 0)
                    {
                        i++;

                        if (i < num7)
                        {
                            array4[i] = b;
                            array3[i] = new Mivoza.Pdf.Graphics.PdfPoint();
                        }

                        b2 -= 1;
                    }
                }
            }

            int num8 = 0;
            int num9 = 0;

            for (i = 0; i < num7; i++)
            {
                num8 = 0;

                // Bit 2 means one unsigned byte whose sign comes from bit 16 (set is positive,
                // clear is negative). Without bit 2, a set bit 16 means a delta of zero and a
                // clear one means a signed short. Flags 0x02 with byte 5 give -5, while flags 0x12
                // give +5.
                if ((array4[i] & 2) != 0)
                {
                    num8 = Mivoza.Pdf.Services.PdfNumberReader.ReadByte(lastVariable);

                    if ((array4[i] & 16) == 0)
                    {
                        num8 = -num8;
                    }
                }
                else if ((array4[i] & 16) == 0)
                {
                    num8 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
                }

                // Coordinates are running sums of deltas, so the sum must restart at zero for the
                // Y pass.
                num9 += num8;

                array3[i].X = (double)num9;
                // Mask 0xed clears bits 2 and 16 once X is decoded. Clearing 2 leaves (flag & 0x3)
                // carrying only the on-curve bit 1, and the Y pass reads bits 4 and 0x20, which
                // survive.
                array4[i] = (byte)(array4[i] & 0xed);
            }

            num8 = 0;
            num9 = 0;

            for (i = 0; i < num7; i++)
            {
                num8 = 0;

                // Y deltas use the same scheme, with bit 4 as the byte-size flag and 0x20 as the
                // sign-or-same flag.
                if ((array4[i] & 4) != 0)
                {
                    num8 = Mivoza.Pdf.Services.PdfNumberReader.ReadByte(lastVariable);

                    if ((array4[i] & 0x20) == 0)
                    {
                        num8 = -num8;
                    }
                }
                else if ((array4[i] & 0x20) == 0)
                {
                    num8 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
                }

                num9 += num8;

                array3[i].Y = (double)num9;
                // The same mask is used again here. Bits 4 and 32 stay set, so BuildContours reads
                // on-curve state only through the mask 0x3.
                array4[i] = (byte)(array4[i] & 0xed);
            }

            System.Array.Copy(array, 0, array3, num7, 4);
            num7 += 4;

            // When the first appended point has a nonzero X, every X, including the appended
            // points, is shifted by it so that this point sits at zero.
            if (array[0].X != 0d)
            {
                double num10 = array[0].X;

                for (i = 0; i < num7; i++)
                {
                    array3[i].X -= num10;
                }
            }

            // Only component reads pass a matrix. It is applied to every point before contours are
            // built, so the component's scale and offset are baked into its path.
            if (!object.ReferenceEquals(userDataID, null))
            {
                userDataID.TransformPoints(array3);
            }

            // A malformed outline is dropped silently, so the rest of the text still renders.
            // BuildContours returns null for inconsistent flag runs, and a null path is still added
            // here.
            try
            {
                Mivoza.Pdf.Rendering.Core.GraphicPath item = this.BuildContours(array2, array3, array4);
                variableLength.UpdateRegistry.Add(item);
            }
            catch
            {
            }
        }

        private void ReadCompositeGlyph(System.IO.Stream lastVariable, uint[] valuesPosition, Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition variableCache)
        {
            Mivoza.Pdf.Graphics.Fonts.Otf.OtfCompositeGlyph otfCompositeGlyph = null;

            System.Collections.Generic.List<Mivoza.Pdf.Graphics.Fonts.Otf.OtfCompositeGlyph> list = new System.Collections.Generic.List<Mivoza.Pdf.Graphics.Fonts.Otf.OtfCompositeGlyph>();
            ushort num = 0;
            // These four bounding-box shorts follow the contour count that ReadGlyph already
            // consumed; they are read only to advance the stream.
            short num2 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
            short num3 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
            short num4 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
            short num5 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);

            // Component records are read until one lacks flag bit 32. All are collected before any
            // outline is read, because ReadSimpleGlyph moves the shared stream elsewhere.
            do
            {
                otfCompositeGlyph = new Mivoza.Pdf.Graphics.Fonts.Otf.OtfCompositeGlyph();
                list.Add(otfCompositeGlyph);

                num = Mivoza.Pdf.Services.PdfNumberReader.ReadUShort(lastVariable, this.buffer);
                otfCompositeGlyph.Flags = num;
                otfCompositeGlyph.GlyphIndex = Mivoza.Pdf.Services.PdfNumberReader.ReadUShort(lastVariable, this.buffer);
                otfCompositeGlyph.XScale = 1d;
                otfCompositeGlyph.YScale = 1d;

                // Bit 1 selects two signed shorts for the arguments; otherwise two bytes are
                // sign-extended through sbyte, so byte 0xFF becomes -1.
                if ((num & 1) == 1)
                {
                    otfCompositeGlyph.Argument1 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
                    otfCompositeGlyph.Argument2 = Mivoza.Pdf.Services.PdfNumberReader.ReadShort(lastVariable, this.buffer);
                }
                else
                {
                    otfCompositeGlyph.Argument1 = (sbyte)Mivoza.Pdf.Services.PdfNumberReader.ReadByte(lastVariable);
                    otfCompositeGlyph.Argument2 = (sbyte)Mivoza.Pdf.Services.PdfNumberReader.ReadByte(lastVariable);
                }

                // The scale forms are tried in this order: bit 8 gives one value for both axes,
                // bit 64 gives separate X and Y, and bit 128 (or flags equal to 4367) gives four
                // values in XScale, Scale01, Scale10, YScale order.
                if ((num & 8) == 8)
                {
                    otfCompositeGlyph.XScale = Mivoza.Pdf.Services.PdfNumberReader.ReadF2Dot14(lastVariable, this.buffer);
                    otfCompositeGlyph.YScale = otfCompositeGlyph.XScale;
                }
                else if ((num & 64) == 64)
                {
                    otfCompositeGlyph.XScale = Mivoza.Pdf.Services.PdfNumberReader.ReadF2Dot14(lastVariable, this.buffer);
                    otfCompositeGlyph.YScale = Mivoza.Pdf.Services.PdfNumberReader.ReadF2Dot14(lastVariable, this.buffer);
                }
                else if ((num & 128) == 128 || num == 4367)
                {
                    otfCompositeGlyph.XScale = Mivoza.Pdf.Services.PdfNumberReader.ReadF2Dot14(lastVariable, this.buffer);
                    otfCompositeGlyph.Scale01 = Mivoza.Pdf.Services.PdfNumberReader.ReadF2Dot14(lastVariable, this.buffer);
                    otfCompositeGlyph.Scale10 = Mivoza.Pdf.Services.PdfNumberReader.ReadF2Dot14(lastVariable, this.buffer);
                    otfCompositeGlyph.YScale = Mivoza.Pdf.Services.PdfNumberReader.ReadF2Dot14(lastVariable, this.buffer);
                }
            }
            while ((num & 32) != 0);

            for (int i = 0; i < list.Count; i++)
            {
                otfCompositeGlyph = list[i];
                // These values are declared for each component. A component with no offset or scale
                // of its own therefore uses the identity, not the previous component's values.
                double num6 = 1d;
                double scale = 0d;
                double scale2 = 0d;
                double yScale = 1d;
                double argument1 = 0d;
                double argument2 = 0d;

                // Arguments become offsets only when bit 2 is set; otherwise they stay zero,
                // except in the four-value case below, which takes them regardless.
                if ((otfCompositeGlyph.Flags & 2) == 2)
                {
                    argument1 = otfCompositeGlyph.Argument1;
                    argument2 = otfCompositeGlyph.Argument2;
                }

                if ((otfCompositeGlyph.Flags & 8) == 8 || (otfCompositeGlyph.Flags & 64) == 64)
                {
                    num6 = otfCompositeGlyph.XScale;
                    yScale = otfCompositeGlyph.YScale;
                }

                if ((otfCompositeGlyph.Flags & 128) == 128 || otfCompositeGlyph.Flags == 4367)
                {
                    argument1 = otfCompositeGlyph.Argument1;
                    argument2 = otfCompositeGlyph.Argument2;
                    num6 = otfCompositeGlyph.XScale;
                    scale = otfCompositeGlyph.Scale01;
                    scale2 = otfCompositeGlyph.Scale10;
                    yScale = otfCompositeGlyph.YScale;
                }

                // Flags 0x000B with scale 0.5 and arguments 10 and 20 give the matrix (0.5, 0, 0,
                // 0.5, 10, 20).
                Mivoza.Pdf.Graphics.PdfMatrix userDataID = new Mivoza.Pdf.Graphics.PdfMatrix(num6, scale, scale2, yScale, argument1, argument2);

                // Each component is read like a simple glyph into the same definition, so each one
                // adds its own path.
                this.ReadSimpleGlyph(lastVariable, valuesPosition, otfCompositeGlyph.GlyphIndex, variableCache, userDataID);
            }
        }

        private Mivoza.Pdf.Rendering.Core.GraphicPath BuildContours(ushort[] lastVariable, Mivoza.Pdf.Graphics.PdfPoint[] valuesPosition, byte[] variableCache)
        {
            // The path starts with a Close item holding no points, and contours are added after
            // it.
            Mivoza.Pdf.Rendering.Core.GraphicPath result = new Mivoza.Pdf.Rendering.Core.GraphicPath(new Mivoza.Pdf.Rendering.Core.GraphicPathItem()
            {
                ItemCommand = Mivoza.Pdf.Rendering.Core.GraphicPathItemCommand.Close,
                Points = new double[0]
            });

            // num is the current point index, and at the top of each contour loop it is that
            // contour's first index.
            int num = 0;
            for (int i = 0; i < lastVariable.Length; i++)
            {
                bool flag = true;

                int num2 = lastVariable[i];
                double num3 = valuesPosition[num].X;
                double num4 = valuesPosition[num].Y;
                double num5 = valuesPosition[num2].X;
                double num6 = valuesPosition[num2].Y;
                double x = num3;
                double num7 = num4;

                // Only the two low flag bits are looked at: 1 means on-curve and 0 off-curve. A
                // start flag whose low bits equal 2 makes the whole method return null.
                byte b = (byte)(variableCache[num] & 0x3);
                if (b == 2)
                {
                    return null;
                }

                // For an off-curve start, if the last point is on-curve the contour starts there,
                // and num2 drops by one so that point is not visited again. Otherwise it starts at
                // the midpoint of the first and last points. num is stepped back so the loop's
                // increment revisits the first point.
                if (b == 0)
                {
                    if ((variableCache[num2] & 0x3) == 1)
                    {
                        num3 = num5;
                        num4 = num6;
                        num2--;
                    }
                    else
                    {
                        num3 = (num3 + num5) / 2d;
                        num4 = (num4 + num6) / 2d;
                        num5 = num3;
                        num6 = num4;
                    }

                    num--;
                }

                result.SearchOutline(num3, num4);

                // For on, off, off, on points P0 to P3: the contour starts at P0, then
                // SplitSelection(P1, midpoint of P1 and P2) and SplitSelection(P2, P3) follow, and
                // the closing ShowServer goes back to P0.
                while (num < num2)
                {
                    num++;

                    b = (byte)(variableCache[num] & 0x3);
                    if (b == 1)
                    {
                        result.ShowServer(valuesPosition[num].X, valuesPosition[num].Y);
                        continue;
                    }

                    // In a run of off-curve points, each pair of neighbours yields a midpoint as
                    // segment end, and the run stops at the next on-curve point.
                    if (b == 0)
                    {
                        bool flag2 = false;

                        x = valuesPosition[num].X;
                        num7 = valuesPosition[num].Y;
                        while (num < num2)
                        {
                            num++;

                            b = (byte)(variableCache[num] & 0x3);

                            double x2 = valuesPosition[num].X;
                            double y = valuesPosition[num].Y;

                            if (b == 1)
                            {
                                result.SplitSelection(x, num7, x2, y);
                                flag2 = true;

                                break;
                            }

                            if (b != 0)
                            {
                                return null;
                            }

                            double num8 = (x + x2) / 2d;
                            double num9 = (num7 + y) / 2d;
                            result.SplitSelection(x, num7, num8, num9);
                            x = x2;
                            num7 = y;
                        }

                        if (flag2)
                        {
                            continue;
                        }

                        // The run reached the contour end without an on-curve point, so it closes
                        // on the start point and the final ShowServer is skipped.
                        result.SplitSelection(x, num7, num3, num4);
                        flag = false;

                        break;
                    }

                    // This branch needs the next point's low bits to equal 2, then takes three
                    // points. If the third lies past the contour end, the start point is used as
                    // the last one.
                    if (num + 1 > num2 || (variableCache[num + 1] & 0x3) != 2)
                    {
                        return null;
                    }

                    num += 2;

                    double num10 = valuesPosition[num - 2].X;
                    double num11 = valuesPosition[num - 2].Y;
                    double num12 = valuesPosition[num - 1].X;
                    double num13 = valuesPosition[num - 1].Y;

                    if (num <= num2)
                    {
                        double num14 = valuesPosition[num].X;
                        double num15 = valuesPosition[num].Y;

                        result.TestStream(num10, num11, num12, num13, num14, num15);
                    }
                    else
                    {
                        result.TestStream(num10, num11, num12, num13, num3, num4);
                        flag = false;

                        break;
                    }
                }

                if (flag)
                {
                    result.ShowServer(num3, num4);
                }

                // The next contour starts after the stored end index, not after num2, so the step
                // back made for an off-curve start does not shift it.
                num = lastVariable[i] + 1;
            }

            result.JoinSymbol();
            result.PublishServer();

            return result;
        }
    }
}
