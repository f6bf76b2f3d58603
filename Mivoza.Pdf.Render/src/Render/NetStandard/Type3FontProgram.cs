/*
 * Holds a Type 3 font's glyph procedures as decoded streams keyed by character code, together with
 * its font matrix and bounds. LoadCharProcs fills the map from a dictionary through the inherited
 * glyph name table, and GetCharProc reads it back. No outlines are produced here: BuildGlyph
 * returns null and a name lookup returns -1.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

using Mivoza.Pdf.Graphics;

using Mivoza.Pdf.Graphics.Fonts.Otf;

using Mivoza.Pdf.Rendering.Core.Fonts;

namespace Mivoza.Pdf.Render.NetStandard
{
    class Type3FontProgram:FontProgram
    {
        Dictionary<int, PdfStream> charProcs;
        PdfMatrix fontMatrix;
        double[] bounds;
        OtfEncodingRecordTable[] encodingRecords;
        #region Constructors
        internal Type3FontProgram()
        {
            kind = FontProgramKind.Type3;

            fontMatrix = new PdfMatrix();
            // The bounds stay the unit square 0, 0, 1, 1 until set.
            bounds = new double[] { 0, 0, 1, 1 };

            charProcs = new Dictionary<int, PdfStream>();
            // A one-element array whose only entry stays null.
            encodingRecords = new OtfEncodingRecordTable[1];
        }
        #endregion
        #region Friend Properties
        internal PdfMatrix FontMatrix
        {
            get
            {
                return fontMatrix;
            }
            set
            {
                fontMatrix = value;
            }
        }

        internal double[] Bounds
        {
            get
            {
                return bounds;
            }
            set
            {
                bounds = value;
            }
        }
        #endregion

        internal override OtfEncodingRecordTable[] EncodingRecords
        {
            get
            {
                return encodingRecords;
            }

        }

        internal PdfStream GetCharProc(int lastVariable)
        {
            // Codes with no procedure return null.
            PdfStream datStream = null;

            if (charProcs.ContainsKey(lastVariable))
            {
                datStream = charProcs[lastVariable];
            }

            return datStream;
        }

        #region Service Methods
        internal override int MapCharacterCode(int lastVariable)
        {
            // Code 0xF000 maps to 0; every other code passes through unchanged.
            if (lastVariable == 0xF000)
            {
                lastVariable = 0;
            }

            return lastVariable;
        }

        protected override GlyphDefinition BuildGlyph(int lastVariable)
        {
            return null;
        }

        internal override int GetGlyphIndexByName(string lastVariable)
        {
            return -1;
        }

        internal void LoadCharProcs(PdfCosDictionary lastVariable)
        {
            // The codes are positions in glyphNames. For each named code the key is "/" plus the
            // name, entries that are not streams are skipped, and a later load overwrites the same
            // code.
            for (int variableLength = 0; variableLength < glyphNames.Length; variableLength++)
            {
                if (glyphNames[variableLength] != null)
                {
                    PdfCosStream variableCache = lastVariable["/" + glyphNames[variableLength]] as PdfCosStream;

                    if (variableCache != null)
                    {
                        charProcs[variableLength] = variableCache.DecodedStream;
                    }
                }
            }
        }
        #endregion
    }
}
