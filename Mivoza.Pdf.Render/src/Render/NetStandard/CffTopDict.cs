using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Render.NetStandard
{
    /// <summary>
    /// Top DICT of a CFF font, by operator: 0 version, 1 Notice, 2 FullName, 3 FamilyName, 4 Weight
    /// (string ids), 5 FontBBox (rootQuery), 12 0..8 Copyright, isFixedPitch (parentColor),
    /// ItalicAngle, UnderlinePosition (sessionCollection), UnderlineThickness (activeOptions),
    /// PaintType, CharstringType, FontMatrix (uriMap, firstCategory once read), StrokeWidth; 12 20,
    /// 21 SyntheticBase, PostScript; 12 30 ROS (activeVariable is the registry, UInt16.MaxValue
    /// when the font is no CID font), 12 31..38 CID values, FDArray (generatorCount), FDSelect
    /// (timerCount), FontName; 13 UniqueID, 15 charset (previousMessage), 16 Encoding (rootData),
    /// 17 CharStrings (activeColor), 18 Private offset (nextFilter) and size (logHeader). Defaults
    /// are those of the CFF specification; fontHeader is the units per em worked out from FontMatrix.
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
    /// 19 Subrs offset (rootQuery, from the start of the Private DICT); 20 defaultWidthX
    /// (messageAvailable); 21 nominalWidthX (previousMessage).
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
    /// Encoding of a CFF font: lastVariable the format byte (bit 7 set when supplements follow),
    /// valuesPosition the encoding offset (0 standard, 1 expert), variableCache the number of codes,
    /// userDataID the glyph index and variableLength the glyph name id of each code.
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
