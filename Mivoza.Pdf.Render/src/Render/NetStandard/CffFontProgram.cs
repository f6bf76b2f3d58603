/*
 * Parses a CFF font program from a seekable stream and then answers glyph, charstring and
 * subroutine queries from the parsed tables. Load is the single entry point and its order matters:
 * it reads the header and the four leading INDEXes, decodes the top DICT, and then follows the
 * offsets in that DICT to the Private DICT, CharStrings, FDArray/FDSelect, charset and encoding.
 * ParseDict turns DICT bytes into an operand stack and hands each operator to the top or private
 * applier, which pop operands into the dictionary objects. The charset must be read before the
 * encoding, because encoding entries copy SIDs out of charset.sids. After loading, a charstring
 * interpreter created per glyph pulls charstrings and global or local subroutines back through the
 * accessor methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts;
using Mivoza.Pdf.Graphics.Fonts.Otf;
using Mivoza.Pdf.Rendering.Core;
using Mivoza.Pdf.Rendering.Core.Fonts;
using Mivoza.Pdf.Services;

namespace Mivoza.Pdf.Render.NetStandard
{
    internal class CffFontProgram : FontProgram
    {
        /// <summary>
        /// Scratch buffer handed to every multi-byte PdfNumberReader call, so reads through it
        /// share this one array.
        /// </summary>
        private byte[] readBuffer;
        private List<byte[]> nameIndex;
        private List<byte[]> topDictIndex;
        private List<byte[]> stringIndex;
        private List<byte[]> globalSubrs;
        private List<byte[]> charStrings;
        private List<byte[]> fdArrayIndex;
        /// <summary>
        /// Runs parallel to fdTopDicts, one entry per FDArray font dict; an entry is null when that
        /// dict has no Private DICT or no Subrs offset.
        /// </summary>
        private List<List<byte[]>> fdLocalSubrs;
        /// <summary>
        /// Local subroutines of the top-level Private DICT, used when GetLocalSubr is called with a
        /// negative font dict index.
        /// </summary>
        private List<byte[]> localSubrs;
        /// <summary>
        /// Font dict index for each glyph, sized to the CharStrings count; stays null for fonts
        /// that take the non-CID path, which makes GetFontDictIndex return -1.
        /// </summary>
        private int[] fdSelect;
        private CffTopDict topDict;
        private List<CffTopDict> fdTopDicts;
        private CffPrivateDict privateDict;
        private List<CffPrivateDict> fdPrivateDicts;
        private CffCharset charset;
        private CffEncoding encoding;
        private OtfEncodingRecordTable[] encodingRecords;

        /// <summary>
        /// The FD lists start empty rather than null, so fonts without an FDArray leave them empty
        /// and code that walks them needs no null check.
        /// </summary>
        internal CffFontProgram()
        {
            this.readBuffer = new byte[1024];
            this.kind = FontProgramKind.Cff;
            this.topDict = new CffTopDict();
            this.privateDict = new CffPrivateDict();
            this.fdTopDicts = new List<CffTopDict>();
            this.fdPrivateDicts = new List<CffPrivateDict>();
            this.fdLocalSubrs = new List<List<byte[]>>();
        }

        internal CffTopDict TopDict { get { return this.topDict; } set { this.topDict = value; } }

        internal List<CffTopDict> FdTopDicts { get { return this.fdTopDicts; } }

        internal CffCharset Charset { get { return this.charset; } set { this.charset = value; } }

        internal CffEncoding BuiltInEncoding { get { return this.encoding; } set { this.encoding = value; } }

        internal Int32 StringCount { get { return this.stringIndex.Count; } }

        internal override OtfEncodingRecordTable[] EncodingRecords { get { return this.encodingRecords; } }

        /// <summary>
        /// The Boolean flag changes three outcomes: whether a CID-keyed charset gets its reverse
        /// lookup built, whether a missing FontMatrix defaults to 1000 units per em instead of the
        /// inherited unitsPerEm, and whether a CID-keyed font returns before any encoding records
        /// are created.
        /// </summary>
        internal void Load(Stream lastVariable, Boolean valuesPosition)
        {
            // The four header bytes are read in order; the third is the header length, so any
            // bytes past the four already consumed are skipped below before the Name INDEX begins.
            Int32 timerCount = lastVariable.ReadByte();
            lastVariable.ReadByte();
            Int32 privilegePrice = lastVariable.ReadByte();
            Int32 activePage = lastVariable.ReadByte();

            if ((privilegePrice - 4) > 0)
            {
                lastVariable.Seek(privilegePrice - 4, SeekOrigin.Current);
            }

            // These four INDEXes sit back to back after the header, so they must be read in
            // exactly this order from the current stream position.
            this.nameIndex = this.ReadIndex(lastVariable);
            topDictIndex = this.ReadIndex(lastVariable);
            stringIndex = this.ReadIndex(lastVariable);
            globalSubrs = this.ReadIndex(lastVariable);

            // Only the first top DICT is used, so the program always describes the first font in
            // the set.
            this.ParseDict(topDict, topDictIndex[0], false);

            // A registry of UInt16.MaxValue is treated as a font without CID keys: only that case
            // parses the top Private DICT here, reads the built-in encoding and builds encoding
            // records.
            if (topDict.registry == UInt16.MaxValue && topDict.privateOffset != 0 && topDict.privateSize != 0)
            {
                Int64 currentNode = lastVariable.Seek(topDict.privateOffset, SeekOrigin.Begin);

                // The buffer length is clamped to the bytes left in the stream, so a privateSize
                // past the end yields a shorter DICT instead of reading past it.
                Byte[] blockCollection = new Byte[LimitToStream(lastVariable, topDict.privateSize)];
                Int32 blobDescriptor = lastVariable.Read(blockCollection, 0, blockCollection.Length);

                this.ParseDict(privateDict, blockCollection, true);
            }

            // CharStrings must be read before ReadFdSelect and ReadCharset, since both size their
            // arrays from the charstring count.
            Int64 activeCommand = lastVariable.Seek(topDict.charStringsOffset, SeekOrigin.Begin);

            charStrings = this.ReadIndex(lastVariable);

            // CID-keyed path: each FDArray entry is a top DICT with its own Private DICT and
            // optional local subroutines.
            if (topDict.registry != UInt16.MaxValue)
            {
                Int64 parentConnection = lastVariable.Seek(topDict.fdArrayOffset, SeekOrigin.Begin);

                fdArrayIndex = this.ReadIndex(lastVariable);

                for (int i = 0; i < fdArrayIndex.Count; i++)
                {
                    CffTopDict cbData = new CffTopDict();

                    this.ParseDict(cbData, fdArrayIndex[i], false);
                    fdTopDicts.Add(cbData);
                    List<Byte[]> childReference = null;

                    if (cbData.privateOffset != 0 && cbData.privateSize != 0)
                    {
                        Int64 currentProxy = lastVariable.Seek(cbData.privateOffset, SeekOrigin.Begin);

                        Byte[] cbResponseText = new Byte[LimitToStream(lastVariable, cbData.privateSize)];
                        lastVariable.Read(cbResponseText, 0, cbResponseText.Length);

                        CffPrivateDict sdcSet = new CffPrivateDict();
                        this.ParseDict(sdcSet, cbResponseText, true);

                        if (sdcSet.subrsOffset > 0)
                        {
                            // The Subrs offset is relative to the start of its Private DICT, so
                            // the dict's own offset is added to reach the INDEX.
                            Int64 countReference = lastVariable.Seek(cbData.privateOffset + sdcSet.subrsOffset, SeekOrigin.Begin);
                            childReference = this.ReadIndex(lastVariable);
                        }
                    }

                    // A null is added even when no subroutines exist, so the list index keeps
                    // matching the font dict index from FDSelect.
                    fdLocalSubrs.Add(childReference);
                }

                Int64 currentColor = lastVariable.Seek(topDict.fdSelectOffset, SeekOrigin.Begin);
                this.ReadFdSelect(lastVariable);

            }

            // The top-level Private DICT is parsed again here into a separate object just to
            // locate its Subrs INDEX; the privateDict field filled earlier is left untouched.
            if (topDict.privateOffset != 0 && topDict.privateSize != 0)
            {
                Int64 activeTags = lastVariable.Seek(topDict.privateOffset, SeekOrigin.Begin);

                Byte[] sequenceAvailable = new Byte[LimitToStream(lastVariable, topDict.privateSize)];
                Int32 variableCollection = lastVariable.Read(sequenceAvailable, 0, sequenceAvailable.Length);

                CffPrivateDict cdcLevel = new CffPrivateDict();
                this.ParseDict(cdcLevel, sequenceAvailable, true);

                if (cdcLevel.subrsOffset > 0)
                {
                    Int64 activeHandle = lastVariable.Seek(topDict.privateOffset + cdcLevel.subrsOffset, SeekOrigin.Begin);
                    localSubrs = this.ReadIndex(lastVariable);
                }
            }

            glyphCount = this.charStrings.Count;

            if (glyphCount > 0)
            {
                // Charset offsets 0 to 2 name predefined charsets rather than file positions, so
                // the stream is only moved for larger values.
                if (topDict.charsetOffset > 2)
                {
                    Int64 lastFont = lastVariable.Seek(topDict.charsetOffset, SeekOrigin.Begin);
                }

                Boolean vectorCommand = !(topDict.registry == UInt16.MaxValue) & valuesPosition;
                this.ReadCharset(lastVariable, (Int32)topDict.charsetOffset, vectorCommand);

                if (topDict.registry == UInt16.MaxValue)
                {
                    // Encoding offsets 0 and 1 select the standard and expert encodings and carry
                    // no data in the file, so only larger values cause a seek.
                    if (topDict.encodingOffset > 1)
                    {
                        Int64 capturedThumbnail = lastVariable.Seek(topDict.encodingOffset, SeekOrigin.Begin);
                    }

                    // ReadEncoding fills glyphSids from charset.sids, so it depends on ReadCharset
                    // having run first.
                    this.ReadEncoding(lastVariable, (Int32)topDict.encodingOffset);
                }
            }

            if (topDict.fontMatrix == null)
            {
                topDict.unitsPerEm = (UInt32)(valuesPosition ? 1000 : unitsPerEm);

                // With no FontMatrix the scale is 1/unitsPerEm on both axes, for example 0.001
                // when the value is 1000.
                topDict.fontMatrix = new PdfMatrix(1.0 / topDict.unitsPerEm, 0.0, 0.0, 1.0 / topDict.unitsPerEm, 0.0, 0.0);
            }
            else
            {
                // Units per em is recovered from the horizontal scale and rounded: an M11 of
                // 0.0005 gives 1/0.0005 + 0.5 = 2000.5, truncated to 2000.
                topDict.unitsPerEm = (UInt32)((1.0 / topDict.fontMatrix.M11) + 0.5);
            }

            if (topDict.registry != UInt16.MaxValue)
            {
                // For CID-keyed fonts the glyph count becomes the highest charset value plus one,
                // which can differ from the number of charstrings.
                glyphCount = (Int32)(this.charset.maxCode + 1);
            }
            else
            {
                glyphCount = charStrings.Count;
            }

            // Ascender and descender are taken from this newly created box, not from the FontBBox
            // parsed into topDict.
            fontBBox = new BoundingBox();
            unitsPerEm = (UInt16)topDict.unitsPerEm;
            ascender = (Int16)fontBBox.Y2;
            descender = (Int16)fontBBox.Y1;
            // Line height starts at 1.2 em, for example 1200 for 1000 units per em, and is raised
            // to ascender minus descender when that is larger.
            lineHeight = (Int16)(unitsPerEm * 12 / 10);

            if (lineHeight < (ascender - descender))
            {
                lineHeight = (Int16)(ascender - descender);
            }

            underlinePosition = (Int16)topDict.underlinePosition;
            underlineThickness = (Int16)topDict.underlineThickness;
            // With the flag set, CID-keyed fonts stop here and get no encoding records.
            if (valuesPosition && topDict.registry != UInt16.MaxValue)
            {
                return;
            }

            // Slot 0 always holds a Windows Unicode record (platform 3, encoding 1); slot 1 is
            // filled only when the built-in encoding maps at least one code.
            encodingRecords = new OtfEncodingRecordTable[2];

            OtfEncodingRecordTable encRecord = new OtfEncodingRecordTable();
            encRecord.PlatformID = 3;
            encRecord.EncodingID = 1;
            encRecord.Encoding = PdfFontEncoding.Windows;

            encodingRecords[0] = encRecord;

            // An already active record is kept, so only a program with no active record takes this
            // default.
            if (activeEncodingRecord == null)
            {
                activeEncodingRecord = encRecord;
            }

            if (encoding.codeCount > 0)
            {
                encRecord = new OtfEncodingRecordTable();
                encRecord.PlatformID = 7;

                // The stored encoding offset picks the record: 0 standard, 1 expert, anything
                // larger a custom table read from the font.
                if (encoding.offset == 0)
                {
                    encRecord.EncodingID = 0;
                    encRecord.Encoding = PdfFontEncoding.AdobeStandard;
                }
                else if (encoding.offset == 1)
                {
                    encRecord.EncodingID = 1;
                    encRecord.Encoding = PdfFontEncoding.AdobeExpert;
                }
                else
                {
                    encRecord.EncodingID = 2;
                    encRecord.Encoding = PdfFontEncoding.AdobeCustom;
                }

                encodingRecords[1] = encRecord;
            }

            this.SelectEncodingRecord();
        }

        /// <summary>
        /// Reads a count, an offset size from 1 to 4 bytes, count + 1 offsets, and then each entry
        /// in turn from the current position. A count of zero returns an empty list and reads
        /// nothing more. Entry lengths are differences of neighbouring offsets: count 2, offset
        /// size 1 and offsets 1, 4, 6 give entries of 3 and 2 bytes.
        /// </summary>
        private List<Byte[]> ReadIndex(Stream lastVariable)
        {
            List<Byte[]> collection = new List<Byte[]>();
            Int32 componentHandle = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);

            if (componentHandle > 0)
            {
                Int32 propertiesProxy = PdfNumberReader.ReadByte(lastVariable);

                UInt32[] offsetPosition = new UInt32[componentHandle + 1];

                for (int i = 0; i < componentHandle + 1; i++)
                {
                    // An offset size outside 1 to 4 reads nothing for the offsets, leaving them
                    // all zero, so every entry comes out empty.
                    switch (propertiesProxy)
                    {
                        case 1:
                            offsetPosition[i] = (UInt32)PdfNumberReader.ReadByte(lastVariable);
                            break;

                        case 2:
                            offsetPosition[i] = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);
                            break;

                        case 3:
                            offsetPosition[i] = PdfNumberReader.ReadUInt24(lastVariable, this.readBuffer);
                            break;

                        case 4:
                            offsetPosition[i] = PdfNumberReader.ReadUInt(lastVariable, this.readBuffer);
                            break;
                    }
                }

                for (int i = 0; i < componentHandle; i++)
                {
                    // Entries are read one after another rather than seeked by offset; a
                    // decreasing offset pair gives an empty entry instead of a negative length.
                    UInt32 entryLength = offsetPosition[i + 1] >= offsetPosition[i] ? offsetPosition[i + 1] - offsetPosition[i] : 0;
                    Byte[] maskType = new Byte[LimitToStream(lastVariable, entryLength)];
                    Int32 maskDescriptor = lastVariable.Read(maskType, 0, maskType.Length);
                    collection.Add(maskType);
                }
            }

            return collection;
        }

        /// <summary>
        /// Caps a requested length to the bytes left between position and end and to
        /// Int32.MaxValue: asking for 500 with 200 left gives 200, and a position past the end
        /// gives 0.
        /// </summary>
        private static Int32 LimitToStream(Stream stream, UInt32 length)
        {
            Int64 remaining = stream.Length - stream.Position;

            if (remaining < 0)
            {
                remaining = 0;
            }

            return (Int32)Math.Min((Int64)length, Math.Min(remaining, (Int64)Int32.MaxValue));
        }

        /// <summary>
        /// Walks DICT bytes once, pushing decoded operands onto a stack and dispatching each
        /// operator byte from 0 to 21 to the private or top applier according to the flag. The
        /// object argument is cast to match, so it must be a CffPrivateDict when the flag is true
        /// and a CffTopDict otherwise. Operators take their operands from the stack, and the stack
        /// is not cleared between operators.
        /// </summary>
        private void ParseDict(Object lastVariable, Byte[] valuesPosition, Boolean variableCache)
        {
            Stack<Double> thumbnailAspect = new Stack<Double>();
            Int32 tableEmulator = 0;
            Int32 generatorReference = 0;
            Int32 activePane = 0;
            Int32 activeBookmark = 0;
            Int32 deleteAnnotation = 0;
            Double sessionHandle = 0;

            for (int i = 0; i < valuesPosition.Length; i++)
            {
                // Up to four following bytes are preloaded for the multi-byte forms; near the end
                // of the buffer, bytes past the end keep values from an earlier step.
                tableEmulator = valuesPosition[i];

                if ((i + 1) < valuesPosition.Length)
                {
                    generatorReference = valuesPosition[i + 1];
                }

                if ((i + 2) < valuesPosition.Length)
                {
                    activePane = valuesPosition[i + 2];
                }

                if ((i + 3) < valuesPosition.Length)
                {
                    activeBookmark = valuesPosition[i + 3];
                }

                if ((i + 4) < valuesPosition.Length)
                {
                    deleteAnnotation = valuesPosition[i + 4];
                }


                if (tableEmulator >= 0 && tableEmulator <= 21)
                {
                    if (variableCache)
                    {
                        this.ApplyPrivateDictOperator(lastVariable as CffPrivateDict, thumbnailAspect, tableEmulator, generatorReference);
                    }
                    else
                    {
                        this.ApplyTopDictOperator(lastVariable as CffTopDict, thumbnailAspect, tableEmulator, generatorReference);
                    }

                    // Byte 12 is an escape whose next byte is the real operator, already passed on
                    // as the second code, so it is skipped here.
                    if (tableEmulator == 12)
                    {
                        i++;
                    }
                }
                else if (tableEmulator >= 32 && tableEmulator <= 246)
                {
                    // Single-byte operand: 139 gives 0, 32 gives -107 and 246 gives 107.
                    sessionHandle = tableEmulator - 139;
                    thumbnailAspect.Push(sessionHandle);
                }
                else if (tableEmulator >= 247 && tableEmulator <= 250)
                {
                    // Two-byte positive operand: 247 followed by 0 gives 108, and 250 followed by
                    // 255 gives 3 * 256 + 255 + 108 = 1131.
                    sessionHandle = (tableEmulator - 247) * 256 + generatorReference + 108;
                    thumbnailAspect.Push(sessionHandle);
                    i++;
                }
                else if (tableEmulator >= 251 && tableEmulator <= 254)
                {
                    // Two-byte negative operand mirroring the positive form: 251 followed by 0
                    // gives -108, and 254 followed by 255 gives -1131.
                    sessionHandle = -(tableEmulator - 251) * 256 - generatorReference - 108;
                    thumbnailAspect.Push(sessionHandle);
                    i++;
                }
                else if (tableEmulator == 28)
                {
                    // Two-byte integer built high byte first: 28, 0x01, 0x00 gives 256.
                    sessionHandle = (generatorReference << 8) + activePane;
                    thumbnailAspect.Push(sessionHandle);
                    i += 2;
                }
                else if (tableEmulator == 29)
                {
                    // Four-byte integer, big-endian, taken from the four bytes after the 29.
                    sessionHandle = (generatorReference << 24) + (activePane << 16) + (activeBookmark << 8) + deleteAnnotation;
                    thumbnailAspect.Push(sessionHandle);
                    i += 4;
                }
                else if (tableEmulator == 30)
                {
                    // Real number: each byte holds two nibbles read high then low; 0 to 9 are
                    // digits, 10 a point, 11 and 12 exponent signs, 14 a minus, and 15 ends the
                    // number. Bytes 30, 0x1A, 0x25, 0xFF build "1.25" and push 1.25.
                    Boolean bitmapAssociation = false;
                    String categoryCollection = "";
                    Int32 j;

                    for (j = i + 1; j < valuesPosition.Length; j++)
                    {
                        for (int k = 0; k < 2; k++)
                        {
                            Int32 textStatus = (k == 0) ? (valuesPosition[j] >> 4) & 0xF : valuesPosition[j] & 0xF;

                            if (textStatus >= 0 && textStatus <= 9)
                            {
                                categoryCollection += textStatus.ToString();
                            }
                            else if (textStatus == 10)
                            {
                                categoryCollection += ".";
                            }
                            else if (textStatus == 11)
                            {
                                categoryCollection += "E+";
                            }
                            else if (textStatus == 12)
                            {
                                categoryCollection += "E-";
                            }
                            else if (textStatus == 14)
                            {
                                categoryCollection += "-";
                            }
                            else if (textStatus == 15)
                            {
                                bitmapAssociation = true;
                                break;
                            }
                        }

                        if (bitmapAssociation)
                        {
                            break;
                        }
                    }

                    sessionHandle = 0;

                    // TryParse is culture-invariant so the point always parses as a decimal
                    // separator; when it fails the pushed value is 0.
                    Boolean thisDrive = Double.TryParse(categoryCollection, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out sessionHandle);
                    thumbnailAspect.Push(sessionHandle);
                    // The index is set to the byte holding the end nibble, so the loop increment
                    // steps past it.
                    i = j;
                }
            }
        }

        /// <summary>
        /// Assigns operands to top DICT fields by operator code; the second code matters only after
        /// the escape byte 12. Operators with no case here leave their operands on the stack.
        /// </summary>
        private void ApplyTopDictOperator(CffTopDict lastVariable, Stack<Double> valuesPosition, Int32 variableCache, Int32 variableLength)
        {
            switch (variableCache)
            {
                case 0:
                    lastVariable.version = (UInt32)this.PopOperand(valuesPosition);
                    break;

                case 1:
                    lastVariable.notice = (UInt32)this.PopOperand(valuesPosition);
                    break;

                case 2:
                    lastVariable.fullName = (UInt32)PopOperand(valuesPosition);
                    break;

                case 3:
                    lastVariable.familyName = (UInt32)PopOperand(valuesPosition);
                    break;

                case 4:
                    lastVariable.weight = (UInt32)PopOperand(valuesPosition);
                    break;

                case 5:
                    // Takes the whole stack as the box in push order, so the operands left by
                    // earlier operators end up in it too.
                    lastVariable.fontBBox = this.PopOperands(valuesPosition);
                    break;

                case 12:
                    switch (variableLength)
                    {
                        case 0:
                            lastVariable.copyright = (UInt32)this.PopOperand(valuesPosition);
                            break;

                        case 1:
                            lastVariable.isFixedPitch = (this.PopOperand(valuesPosition) == 0) ? false : true;
                            break;

                        case 2:
                            lastVariable.italicAngle = this.PopOperand(valuesPosition);
                            break;

                        case 3:
                            lastVariable.underlinePosition = this.PopOperand(valuesPosition);
                            break;

                        case 4:
                            lastVariable.underlineThickness = this.PopOperand(valuesPosition);
                            break;

                        case 5:
                            lastVariable.paintType = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 6:
                            lastVariable.charstringType = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 7:
                            Double[] uriMapData = this.PopOperands(valuesPosition);
                            // Builds the matrix from six entries of the operand array, so at least
                            // six operands must be on the stack when this operator appears.
                            lastVariable.fontMatrix = new PdfMatrix(uriMapData[0], uriMapData[1], uriMapData[2], uriMapData[3], uriMapData[4], uriMapData[5]);
                            lastVariable.hasFontMatrix = true;
                            break;

                        case 8:
                            lastVariable.strokeWidth = this.PopOperand(valuesPosition);
                            break;

                        case 20:
                            lastVariable.syntheticBase = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 21:
                            lastVariable.postScript = (UInt32)this.PopOperand(valuesPosition);
                            break;

                        case 22:
                            // These operators are not stored; clearing the stack drops their
                            // operands so they do not leak into the next operator.
                            valuesPosition.Clear();
                            break;

                        case 23:
                            valuesPosition.Clear();
                            break;


                        case 30:
                            // The three operands are popped in reverse, so the last pushed becomes
                            // supplement and the first pushed becomes registry.
                            lastVariable.supplement = (Int32)this.PopOperand(valuesPosition);
                            lastVariable.ordering = (UInt32)this.PopOperand(valuesPosition);
                            lastVariable.registry = (UInt32)this.PopOperand(valuesPosition);
                            break;

                        case 31:
                            lastVariable.cidFontVersion = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 32:
                            lastVariable.cidFontRevision = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 33:
                            lastVariable.cidFontType = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 34:
                            lastVariable.cidCount = (UInt32)this.PopOperand(valuesPosition);
                            break;

                        case 35:
                            valuesPosition.Clear();
                            break;

                        case 36:
                            // The FDArray and FDSelect offsets read here are what Load follows on
                            // the CID-keyed path.
                            lastVariable.fdArrayOffset = (UInt32)this.PopOperand(valuesPosition);
                            break;

                        case 37:
                            lastVariable.fdSelectOffset = (UInt32)this.PopOperand(valuesPosition);
                            break;

                        case 38:
                            lastVariable.fontName = (UInt32)this.PopOperand(valuesPosition);
                            break;
                    }

                    break;

                case 13:
                    lastVariable.uniqueId = (UInt32)this.PopOperand(valuesPosition);
                    break;

                case 14:
                    valuesPosition.Clear();
                    break;

                case 15:
                    // Values 0 to 2 stand for predefined charsets rather than offsets, which
                    // ReadCharset checks.
                    lastVariable.charsetOffset = (UInt32)this.PopOperand(valuesPosition);
                    break;

                case 16:
                    lastVariable.encodingOffset = (UInt32)this.PopOperand(valuesPosition);
                    break;

                case 17:
                    lastVariable.charStringsOffset = (UInt32)this.PopOperand(valuesPosition);
                    break;

                case 18:
                    // The offset is pushed last and so popped first; the size comes from the
                    // operand before it.
                    lastVariable.privateOffset = (UInt32)PopOperand(valuesPosition);
                    lastVariable.privateSize = (UInt32)PopOperand(valuesPosition);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch for Private DICT operators; codes outside these cases leave their operands
        /// on the stack.
        /// </summary>
        private void ApplyPrivateDictOperator(CffPrivateDict lastVariable, Stack<Double> valuesPosition, Int32 variableCache, Int32 variableLength)
        {
            switch (variableCache)
            {
                case 6:
                    lastVariable.blueValues = this.PopOperands(valuesPosition);
                    break;

                case 7:
                    lastVariable.otherBlues = this.PopOperands(valuesPosition);
                    break;

                case 8:
                    lastVariable.familyBlues = this.PopOperands(valuesPosition);
                    break;

                case 9:
                    lastVariable.familyOtherBlues = this.PopOperands(valuesPosition);
                    break;

                case 10:
                    lastVariable.stdHW = (Int32)this.PopOperand(valuesPosition);
                    break;

                case 11:
                    lastVariable.stdVW = (Int32)this.PopOperand(valuesPosition);
                    break;

                case 12:
                    switch (variableLength)
                    {
                        case 9:
                            lastVariable.blueScale = this.PopOperand(valuesPosition);
                            break;

                        case 10:
                            lastVariable.blueShift = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 11:
                            lastVariable.blueFuzz = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 12:
                            lastVariable.stemSnapH = this.PopOperands(valuesPosition);
                            break;

                        case 13:
                            lastVariable.stemSnapV = this.PopOperands(valuesPosition);
                            break;

                        case 14:
                            lastVariable.forceBold = this.PopOperand(valuesPosition);
                            break;

                        case 17:
                            lastVariable.languageGroup = (Int32)this.PopOperand(valuesPosition);
                            break;

                        case 18:
                            lastVariable.expansionFactor = this.PopOperand(valuesPosition);
                            break;

                        case 19:
                            lastVariable.initialRandomSeed = (Int32)this.PopOperand(valuesPosition);
                            break;
                    }

                    break;

                case 19:
                    // Stored relative to the Private DICT start; Load adds the dict's own offset
                    // before seeking.
                    lastVariable.subrsOffset = (UInt32)this.PopOperand(valuesPosition);
                    break;

                case 20:
                    lastVariable.defaultWidthX = (Int32)this.PopOperand(valuesPosition);
                    break;

                case 21:
                    lastVariable.nominalWidthX = (Int32)this.PopOperand(valuesPosition);
                    break;
            }
        }

        private Double PopOperand(Stack<Double> lastVariable)
        {
            return lastVariable.Pop();
        }

        /// <summary>
        /// Empties the whole stack into an array in push order by filling from the last slot down:
        /// pushes 0, 0, 1000, 1000 give [0, 0, 1000, 1000]. An empty stack yields an empty array.
        /// </summary>
        private Double[] PopOperands(Stack<Double> lastVariable)
        {
            Double[] bitmap = new Double[lastVariable.Count];

            for (int i = lastVariable.Count - 1; i >= 0; i--)
            {
                bitmap[i] = lastVariable.Pop();
            }

            return bitmap;
        }

        /// <summary>
        /// Must run after CharStrings are read, since the table is sized to the charstring count.
        /// Format 0 stores one byte per glyph; format 3 stores ranges. Any other format leaves
        /// every glyph at font dict 0.
        /// </summary>
        private void ReadFdSelect(Stream lastVariable)
        {
            this.fdSelect = new Int32[this.charStrings.Count];
            Int32 bitmapPosition = PdfNumberReader.ReadByte(lastVariable);

            if (bitmapPosition == 0)
            {
                for (int i = 0; i < this.fdSelect.Length; i++)
                {
                    this.fdSelect[i] = PdfNumberReader.ReadByte(lastVariable);
                }
            }
            else if (bitmapPosition == 3)
            {
                // First the range count, then the first glyph of the first range.
                Int32 snapshotCommand = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);
                Int32 generatorPosition = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);

                for (int i = 0; i < snapshotCommand; i++)
                {
                    Int32 activeTags = PdfNumberReader.ReadByte(lastVariable);
                    // Each range gives its font dict and the first glyph of the next range; the
                    // last such value marks the end of the final range. With 2 ranges starting at
                    // 0, (fd 0, next 10) then (fd 1, end 20), glyphs 0 to 9 use dict 0 and 10 to
                    // 19 use dict 1.
                    Int32 imagePosition = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);

                    // Glyphs past the charstring count are skipped, so a range larger than the
                    // font cannot write out of bounds.
                    for (int j = generatorPosition; j < imagePosition && j < this.fdSelect.Length; j++)
                    {
                        this.fdSelect[j] = activeTags;
                    }

                    generatorPosition = imagePosition;
                }
            }
        }

        /// <summary>
        /// Fills charset.sids with one value per glyph. Offsets 0 to 2 copy a predefined table;
        /// larger offsets read format 0 (one SID per glyph) or format 1 and 2 (ranges). The flag
        /// asks for the reverse lookup to be built afterwards.
        /// </summary>
        private void ReadCharset(Stream lastVariable, Int32 valuesPosition, Boolean variableCache)
        {
            Int32 textConfig = 0;
            this.charset = new CffCharset();

            if (valuesPosition > 2)
            {
                this.charset.format = (UInt32)PdfNumberReader.ReadByte(lastVariable);
                this.charset.sids = new UInt16[glyphCount];
                // Glyph 0 is not stored in the table and is always given SID 0.
                this.charset.sids[0] = 0;

                if (this.charset.format == 0)
                {
                    textConfig = 1;

                    while (textConfig < glyphCount)
                    {
                        this.charset.sids[textConfig] = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);
                        textConfig++;
                    }
                }
                else if (this.charset.format == 1 || this.charset.format == 2)
                {
                    // Each range gives a first SID and a count of extra glyphs, one byte in format
                    // 1 and two in format 2, and covers count + 1 glyphs: first 100 with count 2
                    // assigns 100, 101 and 102.
                    textConfig = 1;

                    while (textConfig < glyphCount)
                    {
                        UInt16 activeNode = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);
                        Int32 textMode;

                        if (this.charset.format == 2)
                        {
                            textMode = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);
                        }
                        else
                        {
                            textMode = PdfNumberReader.ReadByte(lastVariable);
                        }

                        // Caps the run so the SIDs assigned stop at 0xFFFF instead of wrapping the
                        // 16-bit value back to 0.
                        if (activeNode > (0xFFFF - textMode))
                        {
                            textMode = 0xFFFF - activeNode;
                        }

                        Int32 lastGlyph = 0;

                        // Stops at the glyph count even mid-range, so extra ranges in the data are
                        // ignored.
                        while (textConfig < glyphCount && lastGlyph <= textMode)
                        {
                            this.charset.sids[textConfig] = activeNode;

                            lastGlyph++;
                            textConfig++;
                            activeNode++;
                        }
                    }
                }
            }
            else
            {
                this.charset = new CffCharset();
                this.charset.format = (UInt32)valuesPosition;
                this.charset.sids = new UInt16[glyphCount];

                if (valuesPosition == 0)
                {
                    // The predefined table is copied only up to the shorter length; extra glyphs
                    // keep SID 0.
                    Array.Copy(CffStandardData.IsoAdobeCharset, 0, this.charset.sids, 0, Math.Min(glyphCount, CffStandardData.IsoAdobeCharset.Length));
                }
                else if (valuesPosition == 1)
                {
                    Array.Copy(CffStandardData.ExpertCharset, 0, this.charset.sids, 0, Math.Min(glyphCount, CffStandardData.ExpertCharset.Length));
                }
                else if (valuesPosition == 2)
                {
                    Array.Copy(CffStandardData.ExpertSubsetCharset, 0, this.charset.sids, 0, Math.Min(glyphCount, CffStandardData.ExpertSubsetCharset.Length));
                }
            }

            if (variableCache)
            {
                this.BuildCharsetLookup(this.charset);
            }
        }

        /// <summary>
        /// Builds the reverse map from SID to glyph index, with one slot per value up to the
        /// largest SID, and records that largest SID as maxCode. SIDs not in the font map to glyph
        /// 0.
        /// </summary>
        private void BuildCharsetLookup(CffCharset lastVariable)
        {
            UInt16 messageComponent = 0;

            for (int i = 0; i < glyphCount; i++)
            {
                if (lastVariable.sids[i] > messageComponent)
                {
                    messageComponent = lastVariable.sids[i];
                }
            }

            lastVariable.glyphIndexes = new UInt16[messageComponent + 1];

            // Walks glyphs from last to first so that when two glyphs share a SID the lowest index
            // wins: sids [0, 5, 5] give glyphIndexes[5] = 1.
            for (int i = glyphCount - 1; i >= 0; i--)
            {
                lastVariable.glyphIndexes[lastVariable.sids[i]] = (UInt16)i;
            }

            lastVariable.maxCode = messageComponent;
        }

        /// <summary>
        /// Builds two 256-entry tables keyed by character code: the glyph index and the SID for
        /// that code. Offsets 0 and 1 use the predefined standard or expert SID tables; larger
        /// offsets read a custom encoding whose low seven format bits choose format 0 or 1 and
        /// whose high bit adds supplements.
        /// </summary>
        private void ReadEncoding(Stream lastVariable, Int32 valuesPosition)
        {
            Int32 status = 0;
            this.encoding = new CffEncoding();
            this.encoding.offset = valuesPosition;

            if (valuesPosition > 1)
            {
                Int32 textConfig = 0;
                this.encoding.format = (Int16)PdfNumberReader.ReadByte(lastVariable);

                Int32 activeNode = PdfNumberReader.ReadByte(lastVariable);
                // In format 0 codeCount is the number of codes plus one; format 1 overwrites it
                // below.
                this.encoding.codeCount = activeNode + 1;

                this.encoding.glyphIndexes = new UInt16[256];
                this.encoding.glyphSids = new UInt16[256];

                Int32 charGroup = this.encoding.format & 0x7F;

                // Format 0 lists one code per glyph starting at glyph 1; codes for glyphs past the
                // glyph count are read but not stored.
                if (charGroup == 0)
                {
                    status = 1;

                    for (; status <= activeNode; status++)
                    {
                        textConfig = PdfNumberReader.ReadByte(lastVariable);

                        if (status < glyphCount)
                        {
                            this.encoding.glyphIndexes[textConfig] = (UInt16)status;
                            this.encoding.glyphSids[textConfig] = this.charset.sids[status];
                        }
                    }
                }
                else if (charGroup == 1)
                {
                    // Format 1 ranges give a first code and an extra count; each covers count + 1
                    // codes mapped to consecutive glyphs starting at glyph 1. Ranges (65, 2) and
                    // (97, 0) map codes 65 to 67 to glyphs 1 to 3 and code 97 to glyph 4.
                    Int32 lastGlyph = 1;
                    Int32 textMode = 1;
                    Int32 maskCollection = 0;

                    this.encoding.codeCount = 0;

                    status = 0;

                    while (status < activeNode)
                    {
                        textConfig = PdfNumberReader.ReadByte(lastVariable);
                        lastGlyph = PdfNumberReader.ReadByte(lastVariable);

                        lastGlyph++;

                        // Here codeCount ends as the largest single range size, not the total: the
                        // example ranges give 3.
                        if (lastGlyph > this.encoding.codeCount)
                        {
                            this.encoding.codeCount = lastGlyph;
                        }

                        maskCollection = textMode;

                        while (maskCollection < lastGlyph + textMode)
                        {
                            if (maskCollection < glyphCount && textConfig < 256)
                            {
                                this.encoding.glyphIndexes[textConfig] = (UInt16)maskCollection;
                                this.encoding.glyphSids[textConfig] = this.charset.sids[maskCollection];
                            }

                            maskCollection++;
                            textConfig++;
                        }

                        status++;
                        textMode += lastGlyph;
                    }

                    if (this.encoding.codeCount > 256)
                    {
                        this.encoding.codeCount = 256;
                    }
                }

                // Supplements map an extra code straight to a SID; the glyph is found by scanning
                // the charset, and when no glyph has that SID the code's glyph index is left as it
                // was.
                if ((this.encoding.format & 0x80) != 0)
                {
                    activeNode = PdfNumberReader.ReadByte(lastVariable);

                    for (status = 0; status < activeNode; status++)
                    {
                        textConfig = PdfNumberReader.ReadByte(lastVariable);
                        UInt16 activeBitmap = PdfNumberReader.ReadUShort(lastVariable, this.readBuffer);

                        this.encoding.glyphSids[textConfig] = activeBitmap;

                        for (int i = 0; i < glyphCount; i++)
                        {
                            if (this.charset.sids[i] == activeBitmap)
                            {
                                this.encoding.glyphIndexes[textConfig] = (UInt16)i;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                this.encoding.glyphSids = new UInt16[256];
                this.encoding.glyphIndexes = new UInt16[256];

                if (valuesPosition == 0)
                {
                    Array.Copy(CffStandardData.StandardEncodingSids, 0, this.encoding.glyphSids, 0, 256);
                }
                else if (valuesPosition == 1)
                {
                    Array.Copy(CffStandardData.ExpertEncodingSids, 0, this.encoding.glyphSids, 0, 256);
                }

                this.encoding.codeCount = 0;

                // The reverse lookup is built here regardless of the Load flag, because the
                // predefined SIDs have to be turned into glyph indexes.
                this.BuildCharsetLookup(this.charset);


                for (status = 0; status < 256; status++)
                {
                    UInt16 activeBitmap = this.encoding.glyphSids[status];
                    UInt16 lastGlyph = 0;

                    if (activeBitmap != 0)
                    {
                        lastGlyph = this.charset.GetGlyphIndex(activeBitmap);
                    }

                    // Codes whose SID is 0 or is missing from the font are cleared in both tables;
                    // codeCount ends one past the highest code that maps to a glyph.
                    if (lastGlyph != 0)
                    {
                        this.encoding.glyphIndexes[status] = lastGlyph;
                        this.encoding.codeCount = status + 1;
                    }
                    else
                    {
                        this.encoding.glyphIndexes[status] = 0;
                        this.encoding.glyphSids[status] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// A new interpreter is made for each glyph and given this program, so no interpreter state
        /// carries over between glyphs.
        /// </summary>
        protected override GlyphDefinition BuildGlyph(Int32 lastVariable)
        {
            CffCharstringInterpreter bitmap = new CffCharstringInterpreter(this);
            return bitmap.BuildGlyph(lastVariable);
        }

        /// <summary>
        /// Returns -1 when there is no FDSelect table or the glyph is past its end; otherwise the
        /// font dict index from FDSelect.
        /// </summary>
        internal Int32 GetFontDictIndex(Int32 lastVariable)
        {
            Int32 activeOption = -1;

            if (this.fdSelect != null)
            {
                if (lastVariable < this.fdSelect.Length)
                {
                    activeOption = this.fdSelect[lastVariable];
                }
            }

            return activeOption;
        }

        /// <summary>
        /// Returns null for negative or out-of-range glyph indexes instead of throwing.
        /// </summary>
        internal Byte[] GetCharString(Int32 lastVariable)
        {
            Byte[] maskCollection = null;

            if (lastVariable >= 0)
            {
                if (lastVariable < this.charStrings.Count)
                {
                    maskCollection = this.charStrings[lastVariable];
                }
            }

            return maskCollection;
        }

        /// <summary>
        /// With the flag set, the operand is biased by the subroutine count: under 1240 adds 107,
        /// under 33900 adds 1131, otherwise 32768. With 500 subroutines an operand of -107 selects
        /// index 0. Returns null when no subroutine is found.
        /// </summary>
        internal Byte[] GetGlobalSubr(Int32 lastVariable, Boolean valuesPosition)
        {
            Byte[] maskCollection = null;

            if (this.globalSubrs != null)
            {
                if (valuesPosition)
                {
                    if (this.globalSubrs.Count < 1240)
                    {
                        lastVariable = lastVariable + 107;
                    }
                    else if (this.globalSubrs.Count < 33900)
                    {
                        lastVariable = lastVariable + 1131;
                    }
                    else
                    {
                        lastVariable = lastVariable + 32768;
                    }
                }

                if (lastVariable >= 0)
                {
                    if (lastVariable < this.globalSubrs.Count)
                    {
                        maskCollection = this.globalSubrs[lastVariable];
                    }
                }
            }

            return maskCollection;
        }

        /// <summary>
        /// A font dict index of zero or more uses that dict's local subroutines, and an index past
        /// the FD list falls back to dict 0; a negative index uses the top-level Private DICT's
        /// subroutines. The flag applies the same count-based bias as GetGlobalSubr, and null comes
        /// back when nothing matches.
        /// </summary>
        public Byte[] GetLocalSubr(Int32 lastVariable, Int32 valuesPosition, Boolean variableCache)
        {
            Byte[] maskCollection = null;

            if (lastVariable >= 0)
            {
                if (lastVariable >= this.fdLocalSubrs.Count)
                {
                    lastVariable = 0;
                }

                List<Byte[]> maskProxy = this.fdLocalSubrs[lastVariable];

                if (maskProxy != null)
                {
                    if (variableCache)
                    {
                        if (maskProxy.Count < 1240)
                        {
                            valuesPosition = valuesPosition + 107;
                        }
                        else if (maskProxy.Count < 33900)
                        {
                            valuesPosition = valuesPosition + 1131;
                        }
                        else
                        {
                            valuesPosition = valuesPosition + 32768;
                        }
                    }

                    if (valuesPosition >= 0)
                    {
                        if (valuesPosition < maskProxy.Count)
                        {
                            maskCollection = maskProxy[valuesPosition];
                        }
                    }
                }
            }
            else if (this.localSubrs != null)
            {
                if (variableCache)
                {
                    if (this.localSubrs.Count < 1240)
                    {
                        valuesPosition = valuesPosition + 107;
                    }
                    else if (this.localSubrs.Count < 33900)
                    {
                        valuesPosition = valuesPosition + 1131;
                    }
                    else
                    {
                        valuesPosition = valuesPosition + 32768;
                    }
                }

                if (valuesPosition >= 0)
                {
                    if (valuesPosition < this.localSubrs.Count)
                    {
                        maskCollection = this.localSubrs[valuesPosition];
                    }
                }
            }

            return maskCollection;
        }

        /// <summary>
        /// SIDs 0 to 390 name built-in standard strings; larger SIDs index the font's String INDEX
        /// after subtracting 391, so SID 391 is its first entry. Returns null when that index is
        /// past the end.
        /// </summary>
        internal String GetGlyphName(UInt16 lastVariable)
        {
            String xonBuffer = null;

            UInt16 outputAspect = this.charset.sids[lastVariable];

            if (outputAspect > 390)
            {
                outputAspect -= 391;

                if (outputAspect < this.stringIndex.Count)
                {
                    xonBuffer = Encoding.UTF8.GetString(this.stringIndex[outputAspect], 0, this.stringIndex[outputAspect].Length);
                }
            }
            else
            {
                xonBuffer = CffStandardData.StandardStrings[outputAspect];
            }

            return xonBuffer;
        }

        /// <summary>
        /// Only codes below 256 are looked up in the encoding table; any larger code maps to glyph
        /// 0.
        /// </summary>
        internal override Int32 MapCharacterCode(Int32 lastVariable)
        {
            Int32 status = 0;

            if (lastVariable < 256)
            {
                status = this.encoding.glyphIndexes[lastVariable];
            }

            return status;
        }

        /// <summary>
        /// Linear scan that decodes every glyph name in turn; returns the first match, or 0 when no
        /// name matches.
        /// </summary>
        internal override Int32 GetGlyphIndexByName(String lastVariable)
        {
            for (int i = 0; i < glyphCount; i++)
            {
                if (this.GetGlyphName((UInt16)i) == lastVariable)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Turns a code from 0 to 255 into its standard-encoding SID and returns the first glyph
        /// carrying that SID, or -1 when the code is out of range, the charset has no SIDs, or no
        /// glyph matches.
        /// </summary>
        internal Int32 GetGlyphIndexByStandardCode(Int32 lastVariable)
        {
            if (this.charset.sids != null && lastVariable >= 0)
            {
                if (lastVariable <= 255)
                {
                    Int32 unicode = CffStandardData.StandardEncodingSids[lastVariable];

                    for (int i = 0; i < glyphCount; i++)
                    {
                        if (this.charset.sids[i] == unicode)
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }
    }
}
