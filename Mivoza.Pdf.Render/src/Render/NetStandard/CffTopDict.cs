using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Top DICT of a CFF font, by operator: 0 version, 1 Notice, 2 FullName, 3 FamilyName, 4 Weight
    /// (string ids), 5 FontBBox (fontBBox), 12 0..8 Copyright, isFixedPitch (isFixedPitch),
    /// ItalicAngle, UnderlinePosition (underlinePosition), UnderlineThickness (underlineThickness),
    /// PaintType, CharstringType, FontMatrix (fontMatrix, hasFontMatrix once read), StrokeWidth; 12 20,
    /// 21 SyntheticBase, PostScript; 12 30 ROS (registry is the registry, UInt16.MaxValue
    /// when the font is no CID font), 12 31..38 CID values, FDArray (fdArrayOffset), FDSelect
    /// (fdSelectOffset), FontName; 13 UniqueID, 15 charset (charsetOffset), 16 Encoding (encodingOffset),
    /// 17 CharStrings (charStringsOffset), 18 Private offset (privateOffset) and size (privateSize). Defaults
    /// are those of the CFF specification; unitsPerEm is the units per em worked out from FontMatrix.
    /// </summary>
    internal class CffTopDict
    {
        internal UInt32 version;
        internal UInt32 notice;
        internal UInt32 fullName;
        internal UInt32 familyName;
        internal UInt32 weight;
        internal Double[] fontBBox = new Double[4];
        internal UInt32 copyright;
        internal Boolean isFixedPitch;
        internal Double italicAngle;
        internal Double underlinePosition = -100;
        internal Double underlineThickness = 50;
        internal Int32 paintType;
        internal Int32 charstringType = 2;
        internal PdfMatrix fontMatrix;
        internal Boolean hasFontMatrix;
        internal Double strokeWidth;
        internal Int32 syntheticBase;
        internal UInt32 postScript;
        internal Int32 supplement;
        internal UInt32 ordering;
        internal UInt32 registry = UInt16.MaxValue;
        internal Int32 cidFontVersion;
        internal Int32 cidFontRevision;
        internal Int32 cidFontType;
        internal UInt32 cidCount = 8720;
        internal UInt32 fdArrayOffset;
        internal UInt32 fdSelectOffset;
        internal UInt32 fontName;
        internal UInt32 uniqueId;
        internal UInt32 charsetOffset;
        internal UInt32 encodingOffset;
        internal UInt32 charStringsOffset;
        internal UInt32 privateOffset;
        internal UInt32 privateSize;
        internal UInt32 unitsPerEm;
    }

    /// <summary>
    /// Private DICT of a CFF font (or of one FDArray entry), by operator: 6..9 BlueValues,
    /// OtherBlues, FamilyBlues, FamilyOtherBlues; 10, 11 StdHW, StdVW; 12 9..19 BlueScale, BlueShift,
    /// BlueFuzz, StemSnapH, StemSnapV, ForceBold, LanguageGroup, ExpansionFactor, initialRandomSeed;
    /// 19 Subrs offset (subrsOffset, from the start of the Private DICT); 20 defaultWidthX
    /// (defaultWidthX); 21 nominalWidthX (nominalWidthX).
    /// </summary>
    internal class CffPrivateDict
    {
        internal Double[] blueValues;
        internal Double[] otherBlues;
        internal Double[] familyBlues;
        internal Double[] familyOtherBlues;
        internal Int32 stdHW;
        internal Int32 stdVW;
        internal Double blueScale = 0.039625;
        internal Int32 blueShift = 7;
        internal Int32 blueFuzz = 1;
        internal Double[] stemSnapH;
        internal Double[] stemSnapV;
        internal Double forceBold;
        internal Int32 languageGroup;
        internal Double expansionFactor = 0.06;
        internal Int32 initialRandomSeed;
        internal UInt32 subrsOffset;
        internal Int32 defaultWidthX;
        internal Int32 nominalWidthX;
    }

    /// <summary>
    /// Encoding of a CFF font: format the format byte (bit 7 set when supplements follow),
    /// offset the encoding offset (0 standard, 1 expert), codeCount the number of codes,
    /// glyphIndexes the glyph index and glyphSids the glyph name id of each code.
    /// </summary>
    internal class CffEncoding
    {
        internal Int16 format;
        internal Int32 offset;
        internal Int32 codeCount;
        internal UInt16[] glyphIndexes;
        internal UInt16[] glyphSids;
    }
}
