namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// A page font as the renderer uses it: the font program (LoadedProgram), the descriptor values,
    /// the encoding CMap (EncodingCMap) and ToUnicode CMap (ToUnicodeCMap), the code to glyph map
    /// (CodeToGlyph) and the widths. Widths are triples [first code, last code, width] in Widths,
    /// with DefaultWidth the default triple; vertical metrics are quintuples [first, last, w1y, vx,
    /// vy] in VerticalMetrics. All metrics are in thousandths of text space.
    /// </summary>
    internal class PageFont
    {
        internal FontProgramLoader LoadedProgram;
        internal bool IsEmbedded;
        internal CMap EncodingCMap;
        internal CMap ToUnicodeCMap;
        internal ushort[] CodeToGlyph;
        internal int[] Widths;
        internal int[] DefaultWidth = new int[] { 0, 0xffff, 0 };
        internal int[] VerticalMetrics;
        internal bool IsHorizontal = true;

        internal int Flags;
        internal double ItalicAngle;
        internal double Ascent;
        internal double Descent;
        internal double CapHeight;
        internal double XHeight;
        internal double MissingWidth;

        internal PageFont()
        {
        }

        /// <summary>
        /// Glyph index of a code: through the code to glyph map when the font has one, else the
        /// code itself.
        /// </summary>
        internal int GetGlyphIndex(int code)
        {
            if (CodeToGlyph != null)
            {
                return code >= 0 && code < CodeToGlyph.Length ? CodeToGlyph[code] : 0;
            }
            return code;
        }

        /// <summary>
        /// Horizontal advance of a code into metrics[2].
        /// </summary>
        internal void GetWidth(int code, double[] metrics)
        {
            metrics[2] = DefaultWidth[2];
            if (Widths != null)
            {
                for (int i = 0; i + 2 < Widths.Length; i += 3)
                {
                    if (code >= Widths[i] && code <= Widths[i + 1])
                    {
                        metrics[2] = Widths[i + 2];
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Vertical metrics of a code: advance w1y into metrics[2] and the position vector into
        /// metrics[3] and metrics[4]. Codes W2 does not list get the defaults w1y -1000, vx half
        /// the width and vy 880.
        /// </summary>
        internal void GetVerticalMetrics(int code, double[] metrics)
        {
            if (VerticalMetrics != null)
            {
                for (int i = 0; i + 4 < VerticalMetrics.Length; i += 5)
                {
                    if (code >= VerticalMetrics[i] && code <= VerticalMetrics[i + 1] && VerticalMetrics[i + 1] != 0)
                    {
                        metrics[2] = VerticalMetrics[i + 2];
                        metrics[3] = VerticalMetrics[i + 3];
                        metrics[4] = VerticalMetrics[i + 4];
                        return;
                    }
                }
            }
            GetWidth(code, metrics);
            metrics[3] = metrics[2] / 2;
            metrics[4] = 880;
            metrics[2] = -1000;
        }
    }
}
