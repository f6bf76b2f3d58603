/*
 * Builds one glyph from the outline bytes a StandardFont stores per character code. GetGlyph
 * returns an empty GlyphDefinition for codes of 256 or more and for null or empty outline data.
 * Otherwise it opens a path with a start item, lets DecodeOutline append drawing calls from the
 * bytes, calls PublishServer, scales the path by 1/UnitsPerEm and adds it as the glyph's only
 * path. The two methods share the path object, and the scale is applied only after decoding, so
 * the decoder works in raw outline units.
 */
namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Turns the outline bytes that a StandardFont holds for one character code into a single scaled
    /// glyph path.
    /// </summary>
    class BuiltInGlyphDecoder
    {
        /// <summary>
        /// Source of both the outline bytes and UnitsPerEm; set once by the constructor.
        /// </summary>
        private StandardFont font;

        internal BuiltInGlyphDecoder(StandardFont lastVariable)
        {
            this.font = lastVariable;
        }

        internal Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition GetGlyph(int lastVariable)
        {
            Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition glyph = new Mivoza.Pdf.Rendering.Core.Fonts.GlyphDefinition();
            if (lastVariable >= 256) return glyph;
            byte[] outlineData = this.font.GetOutline(lastVariable);
            if (outlineData == null || outlineData.Length == 0) return glyph;
            // The start item carries command 1 and a two-element point array left at 0, 0.
            Mivoza.Pdf.Rendering.Core.GraphicPathItem startItem = new Mivoza.Pdf.Rendering.Core.GraphicPathItem();
            startItem.ItemCommand = 1;
            startItem.Points = new double[2];
            Mivoza.Pdf.Rendering.Core.GraphicPath path = new Mivoza.Pdf.Rendering.Core.GraphicPath(startItem);
            DecodeOutline(outlineData, path);
            path.PublishServer();
            // Outline coordinates are divided by UnitsPerEm, so with 1000 a coordinate of 500
            // becomes 0.5.
            Mivoza.Pdf.Graphics.PdfMatrix scaleMatrix = new Mivoza.Pdf.Graphics.PdfMatrix(
                1d / this.font.UnitsPerEm, 0d,
                0d, 1d / this.font.UnitsPerEm,
                0d, 0d);
            path.SelectAssembly(scaleMatrix);
            glyph.UpdateRegistry.Add(path);
            return glyph;
        }

        /// <summary>
        /// Walks the bytes as a command stream. Each command is one opcode byte followed by
        /// big-endian signed 16-bit coordinates: two for 109 and 108, six for 99, none for 104.
        /// Bytes that match no opcode are skipped one at a time.
        /// </summary>
        private void DecodeOutline(byte[] lastVariable, Mivoza.Pdf.Rendering.Core.GraphicPath valuesPosition)
        {
            int variableHandler = 0;
            while (variableHandler < lastVariable.Length)
            {
                switch (lastVariable[variableHandler])
                {
                    case 109:
                        // A command whose operands run past the end stops decoding, and whatever
                        // was already appended stays in the path.
                        if (variableHandler + 5 > lastVariable.Length) return;
                        // High byte times 256 plus low byte, cast to short for the sign: 0x01 0xF4
                        // gives 500, while 0xFF 0x38 gives 65336, which becomes -200.
                        double winItem = (short)(lastVariable[variableHandler + 1] * 256 + lastVariable[variableHandler + 2]);
                        double chartContainer = (short)(lastVariable[variableHandler + 3] * 256 + lastVariable[variableHandler + 4]);
                        valuesPosition.SearchOutline(winItem, chartContainer);
                        variableHandler += 5;
                        break;
                    case 108:
                        if (variableHandler + 5 > lastVariable.Length) return;
                        double assemblyProvider = (short)(lastVariable[variableHandler + 1] * 256 + lastVariable[variableHandler + 2]);
                        double innerItem = (short)(lastVariable[variableHandler + 3] * 256 + lastVariable[variableHandler + 4]);
                        valuesPosition.ShowServer(assemblyProvider, innerItem);
                        variableHandler += 5;
                        break;
                    case 99:
                        if (variableHandler + 13 > lastVariable.Length) return;
                        double x1 = (short)(lastVariable[variableHandler + 1] * 256 + lastVariable[variableHandler + 2]);
                        double y1 = (short)(lastVariable[variableHandler + 3] * 256 + lastVariable[variableHandler + 4]);
                        double x2 = (short)(lastVariable[variableHandler + 5] * 256 + lastVariable[variableHandler + 6]);
                        double y2 = (short)(lastVariable[variableHandler + 7] * 256 + lastVariable[variableHandler + 8]);
                        double x3 = (short)(lastVariable[variableHandler + 9] * 256 + lastVariable[variableHandler + 10]);
                        double y3 = (short)(lastVariable[variableHandler + 11] * 256 + lastVariable[variableHandler + 12]);
                        valuesPosition.TestStream(x1, y1, x2, y2, x3, y3);
                        variableHandler += 13;
                        break;
                    case 104:
                        valuesPosition.JoinSymbol();
                        variableHandler++;
                        break;
                    default:
                        variableHandler++;
                        break;
                }
            }
        }



    }
}
