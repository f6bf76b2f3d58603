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
        private byte[] lastVariable;
        private List<byte[]> valuesPosition;
        private List<byte[]> variableCache;
        private List<byte[]> variableLength;
        private List<byte[]> userDataID;
        private List<byte[]> categoryDisposed;
        private List<byte[]> parentColor;
        private List<List<byte[]>> nodePosition;
        private List<byte[]> sessionCollection;
        private int[] activeOptions;
        private CffTopDict timerAvailable;
        private List<CffTopDict> activeTimer;
        private CffPrivateDict uriMap;
        private List<CffPrivateDict> firstCategory;
        private CffCharset fontHeader;
        private CffEncoding filterInitialized;
        private OtfEncodingRecordTable[] currentId;

        internal CffFontProgram()
        {
            this.lastVariable = new byte[1024];
            this.kind = FontProgramKind.Cff;
            this.timerAvailable = new CffTopDict();
            this.uriMap = new CffPrivateDict();
            this.activeTimer = new List<CffTopDict>();
            this.firstCategory = new List<CffPrivateDict>();
            this.nodePosition = new List<List<byte[]>>();
        }

        internal CffTopDict EnableActivator { get { return this.timerAvailable; } set { this.timerAvailable = value; } }

        internal List<CffTopDict> DisconnectReference { get { return this.activeTimer; } }

        internal CffCharset SplitAspect { get { return this.fontHeader; } set { this.fontHeader = value; } }

        internal CffEncoding SortDrive { get { return this.filterInitialized; } set { this.filterInitialized = value; } }

        internal Int32 FreeSelection { get { return this.variableLength.Count; } }

        internal override OtfEncodingRecordTable[] AttachDrive { get { return this.currentId; } }

        internal void Load(Stream lastVariable, Boolean valuesPosition)
        {
            Int32 timerCount = lastVariable.ReadByte();
            lastVariable.ReadByte();
            Int32 privilegePrice = lastVariable.ReadByte();
            Int32 activePage = lastVariable.ReadByte();

            if ((privilegePrice - 4) > 0)
            {
                lastVariable.Seek(privilegePrice - 4, SeekOrigin.Current);
            }

            this.valuesPosition = this.HideComponent(lastVariable);
            variableCache = this.HideComponent(lastVariable);
            variableLength = this.HideComponent(lastVariable);
            userDataID = this.HideComponent(lastVariable);

            this.IncreaseServer(timerAvailable, variableCache[0], false);

            if (timerAvailable.registry == UInt16.MaxValue && timerAvailable.privateOffset != 0 && timerAvailable.privateSize != 0)
            {
                Int64 currentNode = lastVariable.Seek(timerAvailable.privateOffset, SeekOrigin.Begin);

                Byte[] blockCollection = new Byte[LimitToStream(lastVariable, timerAvailable.privateSize)];
                Int32 blobDescriptor = lastVariable.Read(blockCollection, 0, blockCollection.Length);

                this.IncreaseServer(uriMap, blockCollection, true);
            }

            Int64 activeCommand = lastVariable.Seek(timerAvailable.charStringsOffset, SeekOrigin.Begin);

            categoryDisposed = this.HideComponent(lastVariable);

            if (timerAvailable.registry != UInt16.MaxValue)
            {
                Int64 parentConnection = lastVariable.Seek(timerAvailable.fdArrayOffset, SeekOrigin.Begin);

                parentColor = this.HideComponent(lastVariable);

                for (int i = 0; i < parentColor.Count; i++)
                {
                    CffTopDict cbData = new CffTopDict();

                    this.IncreaseServer(cbData, parentColor[i], false);
                    activeTimer.Add(cbData);
                    List<Byte[]> childReference = null;

                    if (cbData.privateOffset != 0 && cbData.privateSize != 0)
                    {
                        Int64 currentProxy = lastVariable.Seek(cbData.privateOffset, SeekOrigin.Begin);

                        Byte[] cbResponseText = new Byte[LimitToStream(lastVariable, cbData.privateSize)];
                        lastVariable.Read(cbResponseText, 0, cbResponseText.Length);

                        CffPrivateDict sdcSet = new CffPrivateDict();
                        this.IncreaseServer(sdcSet, cbResponseText, true);

                        if (sdcSet.subrsOffset > 0)
                        {
                            Int64 countReference = lastVariable.Seek(cbData.privateOffset + sdcSet.subrsOffset, SeekOrigin.Begin);
                            childReference = this.HideComponent(lastVariable);
                        }
                    }

                    nodePosition.Add(childReference);
                }

                Int64 currentColor = lastVariable.Seek(timerAvailable.fdSelectOffset, SeekOrigin.Begin);
                this.LoadView(lastVariable);

            }

            if (timerAvailable.privateOffset != 0 && timerAvailable.privateSize != 0)
            {
                Int64 activeTags = lastVariable.Seek(timerAvailable.privateOffset, SeekOrigin.Begin);

                Byte[] sequenceAvailable = new Byte[LimitToStream(lastVariable, timerAvailable.privateSize)];
                Int32 variableCollection = lastVariable.Read(sequenceAvailable, 0, sequenceAvailable.Length);

                CffPrivateDict cdcLevel = new CffPrivateDict();
                this.IncreaseServer(cdcLevel, sequenceAvailable, true);

                if (cdcLevel.subrsOffset > 0)
                {
                    Int64 activeHandle = lastVariable.Seek(timerAvailable.privateOffset + cdcLevel.subrsOffset, SeekOrigin.Begin);
                    sessionCollection = this.HideComponent(lastVariable);
                }
            }

            glyphCount = this.categoryDisposed.Count;

            if (glyphCount > 0)
            {
                if (timerAvailable.charsetOffset > 2)
                {
                    Int64 lastFont = lastVariable.Seek(timerAvailable.charsetOffset, SeekOrigin.Begin);
                }

                Boolean vectorCommand = !(timerAvailable.registry == UInt16.MaxValue) & valuesPosition;
                this.ReduceDrive(lastVariable, (Int32)timerAvailable.charsetOffset, vectorCommand);

                if (timerAvailable.registry == UInt16.MaxValue)
                {
                    if (timerAvailable.encodingOffset > 1)
                    {
                        Int64 capturedThumbnail = lastVariable.Seek(timerAvailable.encodingOffset, SeekOrigin.Begin);
                    }

                    this.ClosePlugin(lastVariable, (Int32)timerAvailable.encodingOffset);
                }
            }

            if (timerAvailable.fontMatrix == null)
            {
                timerAvailable.unitsPerEm = (UInt32)(valuesPosition ? 1000 : unitsPerEm);

                timerAvailable.fontMatrix = new PdfMatrix(1.0 / timerAvailable.unitsPerEm, 0.0, 0.0, 1.0 / timerAvailable.unitsPerEm, 0.0, 0.0);
            }
            else
            {
                timerAvailable.unitsPerEm = (UInt32)((1.0 / timerAvailable.fontMatrix.M11) + 0.5);
            }

            if (timerAvailable.registry != UInt16.MaxValue)
            {
                glyphCount = (Int32)(this.fontHeader.maxCode + 1);
            }
            else
            {
                glyphCount = categoryDisposed.Count;
            }

            fontBBox = new BoundingBox();
            unitsPerEm = (UInt16)timerAvailable.unitsPerEm;
            ascender = (Int16)fontBBox.Y2;
            descender = (Int16)fontBBox.Y1;
            lineHeight = (Int16)(unitsPerEm * 12 / 10);

            if (lineHeight < (ascender - descender))
            {
                lineHeight = (Int16)(ascender - descender);
            }

            underlinePosition = (Int16)timerAvailable.underlinePosition;
            underlineThickness = (Int16)timerAvailable.underlineThickness;
            if (valuesPosition && timerAvailable.registry != UInt16.MaxValue)
            {
                return;
            }

            currentId = new OtfEncodingRecordTable[2];

            OtfEncodingRecordTable encRecord = new OtfEncodingRecordTable();
            encRecord.PlatformID = 3;
            encRecord.EncodingID = 1;
            encRecord.Encoding = PdfFontEncoding.Windows;

            currentId[0] = encRecord;

            if (activeEncodingRecord == null)
            {
                activeEncodingRecord = encRecord;
            }

            if (filterInitialized.codeCount > 0)
            {
                encRecord = new OtfEncodingRecordTable();
                encRecord.PlatformID = 7;

                if (filterInitialized.offset == 0)
                {
                    encRecord.EncodingID = 0;
                    encRecord.Encoding = PdfFontEncoding.AdobeStandard;
                }
                else if (filterInitialized.offset == 1)
                {
                    encRecord.EncodingID = 1;
                    encRecord.Encoding = PdfFontEncoding.AdobeExpert;
                }
                else
                {
                    encRecord.EncodingID = 2;
                    encRecord.Encoding = PdfFontEncoding.AdobeCustom;
                }

                currentId[1] = encRecord;
            }

            this.SelectEncodingRecord();
        }

        private List<Byte[]> HideComponent(Stream lastVariable)
        {
            List<Byte[]> collection = new List<Byte[]>();
            Int32 componentHandle = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);

            if (componentHandle > 0)
            {
                Int32 propertiesProxy = PdfNumberReader.ReadByte(lastVariable);

                UInt32[] offsetPosition = new UInt32[componentHandle + 1];

                for (int i = 0; i < componentHandle + 1; i++)
                {
                    switch (propertiesProxy)
                    {
                        case 1:
                            offsetPosition[i] = (UInt32)PdfNumberReader.ReadByte(lastVariable);
                            break;

                        case 2:
                            offsetPosition[i] = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);
                            break;

                        case 3:
                            offsetPosition[i] = PdfNumberReader.ReadUInt24(lastVariable, this.lastVariable);
                            break;

                        case 4:
                            offsetPosition[i] = PdfNumberReader.ReadUInt(lastVariable, this.lastVariable);
                            break;
                    }
                }

                for (int i = 0; i < componentHandle; i++)
                {
                    UInt32 entryLength = offsetPosition[i + 1] >= offsetPosition[i] ? offsetPosition[i + 1] - offsetPosition[i] : 0;
                    Byte[] maskType = new Byte[LimitToStream(lastVariable, entryLength)];
                    Int32 maskDescriptor = lastVariable.Read(maskType, 0, maskType.Length);
                    collection.Add(maskType);
                }
            }

            return collection;
        }

        private static Int32 LimitToStream(Stream stream, UInt32 length)
        {
            Int64 remaining = stream.Length - stream.Position;

            if (remaining < 0)
            {
                remaining = 0;
            }

            return (Int32)Math.Min((Int64)length, Math.Min(remaining, (Int64)Int32.MaxValue));
        }

        private void IncreaseServer(Object lastVariable, Byte[] valuesPosition, Boolean variableCache)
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
                        this.PublishActivity(lastVariable as CffPrivateDict, thumbnailAspect, tableEmulator, generatorReference);
                    }
                    else
                    {
                        this.IncreasePane(lastVariable as CffTopDict, thumbnailAspect, tableEmulator, generatorReference);
                    }

                    if (tableEmulator == 12)
                    {
                        i++;
                    }
                }
                else if (tableEmulator >= 32 && tableEmulator <= 246)
                {
                    sessionHandle = tableEmulator - 139;
                    thumbnailAspect.Push(sessionHandle);
                }
                else if (tableEmulator >= 247 && tableEmulator <= 250)
                {
                    sessionHandle = (tableEmulator - 247) * 256 + generatorReference + 108;
                    thumbnailAspect.Push(sessionHandle);
                    i++;
                }
                else if (tableEmulator >= 251 && tableEmulator <= 254)
                {
                    sessionHandle = -(tableEmulator - 251) * 256 - generatorReference - 108;
                    thumbnailAspect.Push(sessionHandle);
                    i++;
                }
                else if (tableEmulator == 28)
                {
                    sessionHandle = (generatorReference << 8) + activePane;
                    thumbnailAspect.Push(sessionHandle);
                    i += 2;
                }
                else if (tableEmulator == 29)
                {
                    sessionHandle = (generatorReference << 24) + (activePane << 16) + (activeBookmark << 8) + deleteAnnotation;
                    thumbnailAspect.Push(sessionHandle);
                    i += 4;
                }
                else if (tableEmulator == 30)
                {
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

                    Boolean thisDrive = Double.TryParse(categoryCollection, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out sessionHandle);
                    thumbnailAspect.Push(sessionHandle);
                    i = j;
                }
            }
        }

        private void IncreasePane(CffTopDict lastVariable, Stack<Double> valuesPosition, Int32 variableCache, Int32 variableLength)
        {
            switch (variableCache)
            {
                case 0:
                    lastVariable.version = (UInt32)this.AttachPartition(valuesPosition);
                    break;

                case 1:
                    lastVariable.notice = (UInt32)this.AttachPartition(valuesPosition);
                    break;

                case 2:
                    lastVariable.fullName = (UInt32)AttachPartition(valuesPosition);
                    break;

                case 3:
                    lastVariable.familyName = (UInt32)AttachPartition(valuesPosition);
                    break;

                case 4:
                    lastVariable.weight = (UInt32)AttachPartition(valuesPosition);
                    break;

                case 5:
                    lastVariable.fontBBox = this.CloneBitmap(valuesPosition);
                    break;

                case 12:
                    switch (variableLength)
                    {
                        case 0:
                            lastVariable.copyright = (UInt32)this.AttachPartition(valuesPosition);
                            break;

                        case 1:
                            lastVariable.isFixedPitch = (this.AttachPartition(valuesPosition) == 0) ? false : true;
                            break;

                        case 2:
                            lastVariable.italicAngle = this.AttachPartition(valuesPosition);
                            break;

                        case 3:
                            lastVariable.underlinePosition = this.AttachPartition(valuesPosition);
                            break;

                        case 4:
                            lastVariable.underlineThickness = this.AttachPartition(valuesPosition);
                            break;

                        case 5:
                            lastVariable.paintType = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 6:
                            lastVariable.charstringType = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 7:
                            Double[] uriMapData = this.CloneBitmap(valuesPosition);
                            lastVariable.fontMatrix = new PdfMatrix(uriMapData[0], uriMapData[1], uriMapData[2], uriMapData[3], uriMapData[4], uriMapData[5]);
                            lastVariable.hasFontMatrix = true;
                            break;

                        case 8:
                            lastVariable.strokeWidth = this.AttachPartition(valuesPosition);
                            break;

                        case 20:
                            lastVariable.syntheticBase = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 21:
                            lastVariable.postScript = (UInt32)this.AttachPartition(valuesPosition);
                            break;

                        case 22:
                            valuesPosition.Clear();
                            break;

                        case 23:
                            valuesPosition.Clear();
                            break;


                        case 30:
                            lastVariable.supplement = (Int32)this.AttachPartition(valuesPosition);
                            lastVariable.ordering = (UInt32)this.AttachPartition(valuesPosition);
                            lastVariable.registry = (UInt32)this.AttachPartition(valuesPosition);
                            break;

                        case 31:
                            lastVariable.cidFontVersion = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 32:
                            lastVariable.cidFontRevision = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 33:
                            lastVariable.cidFontType = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 34:
                            lastVariable.cidCount = (UInt32)this.AttachPartition(valuesPosition);
                            break;

                        case 35:
                            valuesPosition.Clear();
                            break;

                        case 36:
                            lastVariable.fdArrayOffset = (UInt32)this.AttachPartition(valuesPosition);
                            break;

                        case 37:
                            lastVariable.fdSelectOffset = (UInt32)this.AttachPartition(valuesPosition);
                            break;

                        case 38:
                            lastVariable.fontName = (UInt32)this.AttachPartition(valuesPosition);
                            break;
                    }

                    break;

                case 13:
                    lastVariable.uniqueId = (UInt32)this.AttachPartition(valuesPosition);
                    break;

                case 14:
                    valuesPosition.Clear();
                    break;

                case 15:
                    lastVariable.charsetOffset = (UInt32)this.AttachPartition(valuesPosition);
                    break;

                case 16:
                    lastVariable.encodingOffset = (UInt32)this.AttachPartition(valuesPosition);
                    break;

                case 17:
                    lastVariable.charStringsOffset = (UInt32)this.AttachPartition(valuesPosition);
                    break;

                case 18:
                    lastVariable.privateOffset = (UInt32)AttachPartition(valuesPosition);
                    lastVariable.privateSize = (UInt32)AttachPartition(valuesPosition);
                    break;
            }
        }

        private void PublishActivity(CffPrivateDict lastVariable, Stack<Double> valuesPosition, Int32 variableCache, Int32 variableLength)
        {
            switch (variableCache)
            {
                case 6:
                    lastVariable.blueValues = this.CloneBitmap(valuesPosition);
                    break;

                case 7:
                    lastVariable.otherBlues = this.CloneBitmap(valuesPosition);
                    break;

                case 8:
                    lastVariable.familyBlues = this.CloneBitmap(valuesPosition);
                    break;

                case 9:
                    lastVariable.familyOtherBlues = this.CloneBitmap(valuesPosition);
                    break;

                case 10:
                    lastVariable.stdHW = (Int32)this.AttachPartition(valuesPosition);
                    break;

                case 11:
                    lastVariable.stdVW = (Int32)this.AttachPartition(valuesPosition);
                    break;

                case 12:
                    switch (variableLength)
                    {
                        case 9:
                            lastVariable.blueScale = this.AttachPartition(valuesPosition);
                            break;

                        case 10:
                            lastVariable.blueShift = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 11:
                            lastVariable.blueFuzz = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 12:
                            lastVariable.stemSnapH = this.CloneBitmap(valuesPosition);
                            break;

                        case 13:
                            lastVariable.stemSnapV = this.CloneBitmap(valuesPosition);
                            break;

                        case 14:
                            lastVariable.forceBold = this.AttachPartition(valuesPosition);
                            break;

                        case 17:
                            lastVariable.languageGroup = (Int32)this.AttachPartition(valuesPosition);
                            break;

                        case 18:
                            lastVariable.expansionFactor = this.AttachPartition(valuesPosition);
                            break;

                        case 19:
                            lastVariable.initialRandomSeed = (Int32)this.AttachPartition(valuesPosition);
                            break;
                    }

                    break;

                case 19:
                    lastVariable.subrsOffset = (UInt32)this.AttachPartition(valuesPosition);
                    break;

                case 20:
                    lastVariable.defaultWidthX = (Int32)this.AttachPartition(valuesPosition);
                    break;

                case 21:
                    lastVariable.nominalWidthX = (Int32)this.AttachPartition(valuesPosition);
                    break;
            }
        }

        private Double AttachPartition(Stack<Double> lastVariable)
        {
            return lastVariable.Pop();
        }

        private Double[] CloneBitmap(Stack<Double> lastVariable)
        {
            Double[] bitmap = new Double[lastVariable.Count];

            for (int i = lastVariable.Count - 1; i >= 0; i--)
            {
                bitmap[i] = lastVariable.Pop();
            }

            return bitmap;
        }

        private void LoadView(Stream lastVariable)
        {
            this.activeOptions = new Int32[this.categoryDisposed.Count];
            Int32 bitmapPosition = PdfNumberReader.ReadByte(lastVariable);

            if (bitmapPosition == 0)
            {
                for (int i = 0; i < this.activeOptions.Length; i++)
                {
                    this.activeOptions[i] = PdfNumberReader.ReadByte(lastVariable);
                }
            }
            else if (bitmapPosition == 3)
            {
                Int32 snapshotCommand = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);
                Int32 generatorPosition = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);

                for (int i = 0; i < snapshotCommand; i++)
                {
                    Int32 activeTags = PdfNumberReader.ReadByte(lastVariable);
                    Int32 imagePosition = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);

                    for (int j = generatorPosition; j < imagePosition && j < this.activeOptions.Length; j++)
                    {
                        this.activeOptions[j] = activeTags;
                    }

                    generatorPosition = imagePosition;
                }
            }
        }

        private void ReduceDrive(Stream lastVariable, Int32 valuesPosition, Boolean variableCache)
        {
            Int32 textConfig = 0;
            this.fontHeader = new CffCharset();

            if (valuesPosition > 2)
            {
                this.fontHeader.startIndex = (UInt32)PdfNumberReader.ReadByte(lastVariable);
                this.fontHeader.lengths = new UInt16[glyphCount];
                this.fontHeader.lengths[0] = 0;

                if (this.fontHeader.startIndex == 0)
                {
                    textConfig = 1;

                    while (textConfig < glyphCount)
                    {
                        this.fontHeader.lengths[textConfig] = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);
                        textConfig++;
                    }
                }
                else if (this.fontHeader.startIndex == 1 || this.fontHeader.startIndex == 2)
                {
                    textConfig = 1;

                    while (textConfig < glyphCount)
                    {
                        UInt16 activeNode = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);
                        Int32 textMode;

                        if (this.fontHeader.startIndex == 2)
                        {
                            textMode = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);
                        }
                        else
                        {
                            textMode = PdfNumberReader.ReadByte(lastVariable);
                        }

                        if (activeNode > (0xFFFF - textMode))
                        {
                            textMode = 0xFFFF - activeNode;
                        }

                        Int32 lastGlyph = 0;

                        while (textConfig < glyphCount && lastGlyph <= textMode)
                        {
                            this.fontHeader.lengths[textConfig] = activeNode;

                            lastGlyph++;
                            textConfig++;
                            activeNode++;
                        }
                    }
                }
            }
            else
            {
                this.fontHeader = new CffCharset();
                this.fontHeader.startIndex = (UInt32)valuesPosition;
                this.fontHeader.lengths = new UInt16[glyphCount];

                if (valuesPosition == 0)
                {
                    Array.Copy(CffStandardData.IsoAdobeCharset, 0, this.fontHeader.lengths, 0, Math.Min(glyphCount, CffStandardData.IsoAdobeCharset.Length));
                }
                else if (valuesPosition == 1)
                {
                    Array.Copy(CffStandardData.ExpertCharset, 0, this.fontHeader.lengths, 0, Math.Min(glyphCount, CffStandardData.ExpertCharset.Length));
                }
                else if (valuesPosition == 2)
                {
                    Array.Copy(CffStandardData.ExpertSubsetCharset, 0, this.fontHeader.lengths, 0, Math.Min(glyphCount, CffStandardData.ExpertSubsetCharset.Length));
                }
            }

            if (variableCache)
            {
                this.HideDevice(this.fontHeader);
            }
        }

        private void HideDevice(CffCharset lastVariable)
        {
            UInt16 messageComponent = 0;

            for (int i = 0; i < glyphCount; i++)
            {
                if (lastVariable.lengths[i] > messageComponent)
                {
                    messageComponent = lastVariable.lengths[i];
                }
            }

            lastVariable.lookup = new UInt16[messageComponent + 1];

            for (int i = glyphCount - 1; i >= 0; i--)
            {
                lastVariable.lookup[lastVariable.lengths[i]] = (UInt16)i;
            }

            lastVariable.maxCode = messageComponent;
        }

        private void ClosePlugin(Stream lastVariable, Int32 valuesPosition)
        {
            Int32 status = 0;
            this.filterInitialized = new CffEncoding();
            this.filterInitialized.offset = valuesPosition;

            if (valuesPosition > 1)
            {
                Int32 textConfig = 0;
                this.filterInitialized.format = (Int16)PdfNumberReader.ReadByte(lastVariable);

                Int32 activeNode = PdfNumberReader.ReadByte(lastVariable);
                this.filterInitialized.codeCount = activeNode + 1;

                this.filterInitialized.glyphIndexes = new UInt16[256];
                this.filterInitialized.glyphSids = new UInt16[256];

                Int32 charGroup = this.filterInitialized.format & 0x7F;

                if (charGroup == 0)
                {
                    status = 1;

                    for (; status <= activeNode; status++)
                    {
                        textConfig = PdfNumberReader.ReadByte(lastVariable);

                        if (status < glyphCount)
                        {
                            this.filterInitialized.glyphIndexes[textConfig] = (UInt16)status;
                            this.filterInitialized.glyphSids[textConfig] = this.fontHeader.lengths[status];
                        }
                    }
                }
                else if (charGroup == 1)
                {
                    Int32 lastGlyph = 1;
                    Int32 textMode = 1;
                    Int32 maskCollection = 0;

                    this.filterInitialized.codeCount = 0;

                    status = 0;

                    while (status < activeNode)
                    {
                        textConfig = PdfNumberReader.ReadByte(lastVariable);
                        lastGlyph = PdfNumberReader.ReadByte(lastVariable);

                        lastGlyph++;

                        if (lastGlyph > this.filterInitialized.codeCount)
                        {
                            this.filterInitialized.codeCount = lastGlyph;
                        }

                        maskCollection = textMode;

                        while (maskCollection < lastGlyph + textMode)
                        {
                            if (maskCollection < glyphCount && textConfig < 256)
                            {
                                this.filterInitialized.glyphIndexes[textConfig] = (UInt16)maskCollection;
                                this.filterInitialized.glyphSids[textConfig] = this.fontHeader.lengths[maskCollection];
                            }

                            maskCollection++;
                            textConfig++;
                        }

                        status++;
                        textMode += lastGlyph;
                    }

                    if (this.filterInitialized.codeCount > 256)
                    {
                        this.filterInitialized.codeCount = 256;
                    }
                }

                if ((this.filterInitialized.format & 0x80) != 0)
                {
                    activeNode = PdfNumberReader.ReadByte(lastVariable);

                    for (status = 0; status < activeNode; status++)
                    {
                        textConfig = PdfNumberReader.ReadByte(lastVariable);
                        UInt16 activeBitmap = PdfNumberReader.ReadUShort(lastVariable, this.lastVariable);

                        this.filterInitialized.glyphSids[textConfig] = activeBitmap;

                        for (int i = 0; i < glyphCount; i++)
                        {
                            if (this.fontHeader.lengths[i] == activeBitmap)
                            {
                                this.filterInitialized.glyphIndexes[textConfig] = (UInt16)i;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                this.filterInitialized.glyphSids = new UInt16[256];
                this.filterInitialized.glyphIndexes = new UInt16[256];

                if (valuesPosition == 0)
                {
                    Array.Copy(CffStandardData.StandardEncodingSids, 0, this.filterInitialized.glyphSids, 0, 256);
                }
                else if (valuesPosition == 1)
                {
                    Array.Copy(CffStandardData.ExpertEncodingSids, 0, this.filterInitialized.glyphSids, 0, 256);
                }

                this.filterInitialized.codeCount = 0;

                this.HideDevice(this.fontHeader);


                for (status = 0; status < 256; status++)
                {
                    UInt16 activeBitmap = this.filterInitialized.glyphSids[status];
                    UInt16 lastGlyph = 0;

                    if (activeBitmap != 0)
                    {
                        lastGlyph = this.fontHeader.SearchPartition(activeBitmap);
                    }

                    if (lastGlyph != 0)
                    {
                        this.filterInitialized.glyphIndexes[status] = lastGlyph;
                        this.filterInitialized.codeCount = status + 1;
                    }
                    else
                    {
                        this.filterInitialized.glyphIndexes[status] = 0;
                        this.filterInitialized.glyphSids[status] = 0;
                    }
                }
            }
        }

        protected override GlyphDefinition CleanDrive(Int32 lastVariable)
        {
            CffCharstringInterpreter bitmap = new CffCharstringInterpreter(this);
            return bitmap.BuildGlyph(lastVariable);
        }

        internal Int32 PrintTemplate(Int32 lastVariable)
        {
            Int32 activeOption = -1;

            if (this.activeOptions != null)
            {
                if (lastVariable < this.activeOptions.Length)
                {
                    activeOption = this.activeOptions[lastVariable];
                }
            }

            return activeOption;
        }

        internal Byte[] InsertDatabase(Int32 lastVariable)
        {
            Byte[] maskCollection = null;

            if (lastVariable >= 0)
            {
                if (lastVariable < this.categoryDisposed.Count)
                {
                    maskCollection = this.categoryDisposed[lastVariable];
                }
            }

            return maskCollection;
        }

        internal Byte[] OpenTreeNode(Int32 lastVariable, Boolean valuesPosition)
        {
            Byte[] maskCollection = null;

            if (this.userDataID != null)
            {
                if (valuesPosition)
                {
                    if (this.userDataID.Count < 1240)
                    {
                        lastVariable = lastVariable + 107;
                    }
                    else if (this.userDataID.Count < 33900)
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
                    if (lastVariable < this.userDataID.Count)
                    {
                        maskCollection = this.userDataID[lastVariable];
                    }
                }
            }

            return maskCollection;
        }

        public Byte[] UnregisterCommand(Int32 lastVariable, Int32 valuesPosition, Boolean variableCache)
        {
            Byte[] maskCollection = null;

            if (lastVariable >= 0)
            {
                if (lastVariable >= this.nodePosition.Count)
                {
                    lastVariable = 0;
                }

                List<Byte[]> maskProxy = this.nodePosition[lastVariable];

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
            else if (this.sessionCollection != null)
            {
                if (variableCache)
                {
                    if (this.sessionCollection.Count < 1240)
                    {
                        valuesPosition = valuesPosition + 107;
                    }
                    else if (this.sessionCollection.Count < 33900)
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
                    if (valuesPosition < this.sessionCollection.Count)
                    {
                        maskCollection = this.sessionCollection[valuesPosition];
                    }
                }
            }

            return maskCollection;
        }

        internal String ChangeBookmark(UInt16 lastVariable)
        {
            String xonBuffer = null;

            UInt16 outputAspect = this.fontHeader.lengths[lastVariable];

            if (outputAspect > 390)
            {
                outputAspect -= 391;

                if (outputAspect < this.variableLength.Count)
                {
                    xonBuffer = Encoding.UTF8.GetString(this.variableLength[outputAspect], 0, this.variableLength[outputAspect].Length);
                }
            }
            else
            {
                xonBuffer = CffStandardData.StandardStrings[outputAspect];
            }

            return xonBuffer;
        }

        internal override Int32 DeleteAssembly(Int32 lastVariable)
        {
            Int32 status = 0;

            if (lastVariable < 256)
            {
                status = this.filterInitialized.glyphIndexes[lastVariable];
            }

            return status;
        }

        internal override Int32 ProcessDrive(String lastVariable)
        {
            for (int i = 0; i < glyphCount; i++)
            {
                if (this.ChangeBookmark((UInt16)i) == lastVariable)
                {
                    return i;
                }
            }

            return 0;
        }

        internal Int32 DisconnectStream(Int32 lastVariable)
        {
            if (this.fontHeader.lengths != null && lastVariable >= 0)
            {
                if (lastVariable <= 255)
                {
                    Int32 unicode = CffStandardData.StandardEncodingSids[lastVariable];

                    for (int i = 0; i < glyphCount; i++)
                    {
                        if (this.fontHeader.lengths[i] == unicode)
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
