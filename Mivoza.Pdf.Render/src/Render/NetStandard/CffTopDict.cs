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
        internal UInt32 lastVariable;
        internal UInt32 valuesPosition;
        internal UInt32 variableLength;
        internal UInt32 userDataID;
        internal UInt32 categoryDisposed;
        internal Double[] rootQuery = new Double[4];
        internal UInt32 variableCache;
        internal Boolean parentColor;
        internal Double nodePosition;
        internal Double sessionCollection = -100;
        internal Double activeOptions = 50;
        internal Int32 timerAvailable;
        internal Int32 activeTimer = 2;
        internal PdfMatrix uriMap;
        internal Boolean firstCategory;
        internal Double messageAvailable;
        internal Int32 containerHeader;
        internal UInt32 optionsHeader;
        internal Int32 nameAvailable;
        internal UInt32 wrapperInitialized;
        internal UInt32 activeVariable = UInt16.MaxValue;
        internal Int32 managerSet;
        internal Int32 childColor;
        internal Int32 currentSyncObject;
        internal UInt32 wrapperInstance = 8720;
        internal UInt32 generatorCount;
        internal UInt32 timerCount;
        internal UInt32 currentName;
        internal UInt32 currentId;
        internal UInt32 previousMessage;
        internal UInt32 rootData;
        internal UInt32 activeColor;
        internal UInt32 nextFilter;
        internal UInt32 logHeader;
        internal UInt32 fontHeader;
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
        internal Double[] lastVariable;
        internal Double[] valuesPosition;
        internal Double[] variableCache;
        internal Double[] variableLength;
        internal Int32 nodePosition;
        internal Int32 sessionCollection;
        internal Double userDataID = 0.039625;
        internal Int32 categoryDisposed = 7;
        internal Int32 parentColor = 1;
        internal Double[] activeOptions;
        internal Double[] timerAvailable;
        internal Double activeTimer;
        internal Int32 fontHeader;
        internal Double filterInitialized = 0.06;
        internal Int32 currentId;
        internal UInt32 rootQuery;
        internal Int32 messageAvailable;
        internal Int32 previousMessage;
    }

    /// <summary>
    /// Encoding of a CFF font: lastVariable the format byte (bit 7 set when supplements follow),
    /// valuesPosition the encoding offset (0 standard, 1 expert), variableCache the number of codes,
    /// userDataID the glyph index and variableLength the glyph name id of each code.
    /// </summary>
    internal class CffEncoding
    {
        internal Int16 lastVariable;
        internal Int32 valuesPosition;
        internal Int32 variableCache;
        internal UInt16[] userDataID;
        internal UInt16[] variableLength;
    }
}
