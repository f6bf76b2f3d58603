using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging.Tiff;
namespace Mivoza.Pdf.NetStandard {
    internal class TiffDirectory {
        private bool lastVariable;
        private TiffCompression valuesPosition;
        private TiffPhotometricMode variableCache;
        private int variableLength;
        private BinaryStreamReader userDataID;
        private Dictionary<TiffTagNumber, TiffIfdEntry> categoryDisposed;
        private uint[] parentColor;
        private uint[] nodePosition;
        private List<byte[]> sessionCollection;
        private List<byte[]> activeOptions;
        private byte[] timerAvailable;
        private uint[] activeTimer;
        private uint[] uriMap;
        private bool maskHasAlpha;
        internal TiffDirectory(BinaryStreamReader userDataID, bool lastVariable) {
            this.lastVariable = lastVariable;
            this.userDataID = userDataID;
            this.categoryDisposed = new Dictionary<TiffTagNumber, TiffIfdEntry>();
            this.sessionCollection = new List<byte[]>();
            this.activeOptions = new List<byte[]>();
        }
        internal Dictionary<TiffTagNumber, TiffIfdEntry> JoinSymbol {
            get { return categoryDisposed; }
        }
        internal List<byte[]> SortConnection {
            get { return sessionCollection; }
        }
        internal List<byte[]> DisconnectServer {
            get { return activeOptions; }
        }
        internal byte[] SearchOutline {
            get { return timerAvailable; }
            set { timerAvailable = value; }
        }
        internal uint[] AllocateAspect {
            get { return activeTimer; }
            set { activeTimer = value; }
        }
        internal uint[] ShowServer {
            get { return uriMap; }
            set { uriMap = value; }
        }
        internal int CopyCondition {
            get {
                int result = -1;
                if (categoryDisposed.ContainsKey(TiffTagNumber.variableCache)) {
                    result = (int)categoryDisposed[TiffTagNumber.variableCache].CopyAction;
                }
                return result;
            }
        }
        internal int TestStream {
            get {
                int result = -1;
                if (categoryDisposed.ContainsKey(TiffTagNumber.variableLength)) {
                    result = (int)categoryDisposed[TiffTagNumber.variableLength].CopyAction;
                }
                return result;
            }
        }
        internal double DeployMenuItem {
            get {
                double result = 0.0;
                if (categoryDisposed.ContainsKey(TiffTagNumber.nextFilter)) {
                    result = (int)categoryDisposed[TiffTagNumber.nextFilter].SplitControl;
                }
                return result;
            }
        }
        internal double SplitSelection {
            get {
                double result = 0.0;
                if (categoryDisposed.ContainsKey(TiffTagNumber.logHeader)) {
                    result = (int)categoryDisposed[TiffTagNumber.logHeader].SplitControl;
                }
                return result;
            }
        }
        internal int SelectAssembly {
            get {
                int result = -1;
                if (categoryDisposed.ContainsKey(TiffTagNumber.previousWindow)) {
                    result = (int)categoryDisposed[TiffTagNumber.previousWindow].CopyAction;
                }
                return result;
            }
        }
        internal int UnregisterPartition {
            get {
                int result = -1;
                if (categoryDisposed.ContainsKey(TiffTagNumber.nameLength)) {
                    result = (int)categoryDisposed[TiffTagNumber.nameLength].CopyAction;
                }
                return result;
            }
        }
        internal void ReadDataLayout() {
            if (categoryDisposed.ContainsKey(TiffTagNumber.dataInstance) && categoryDisposed.ContainsKey(TiffTagNumber.colorDisposed)) {
                SortPciture();
            } else if (categoryDisposed.ContainsKey(TiffTagNumber.filterInitialized) && categoryDisposed.ContainsKey(TiffTagNumber.previousMessage)) {
                DeployClient();
            }
        }
        internal void SortPciture() {
            if (categoryDisposed.ContainsKey(TiffTagNumber.dataInstance) && categoryDisposed.ContainsKey(TiffTagNumber.colorDisposed)) {
                TiffIfdEntry offsetsEntry = categoryDisposed[TiffTagNumber.dataInstance];
                if (!IsWithinStream(0L, offsetsEntry.QuoteResource)) {
                    return;
                }
                uint[] stripOffsets = new uint[offsetsEntry.QuoteResource];
                int i;
                if (stripOffsets.Length == 1) {
                    stripOffsets[0] = offsetsEntry.CopyAction;
                } else {
                    long pos = userDataID.CopyAction.Seek(offsetsEntry.CopyAction, SeekOrigin.Begin);
                    for (i = 0; i < stripOffsets.Length; i++) {
                        if (offsetsEntry.CopyStream == TiffFieldType.variableCache) {
                            stripOffsets[i] = userDataID.UpdateAspect();
                        } else {
                            stripOffsets[i] = userDataID.SearchPlugin();
                        }
                    }
                }
                TiffIfdEntry bytecountsEntry = categoryDisposed[TiffTagNumber.colorDisposed];
                if (!IsWithinStream(0L, bytecountsEntry.QuoteResource)) {
                    return;
                }
                uint[] stripByteCounts = new uint[bytecountsEntry.QuoteResource];
                if (stripByteCounts.Length == 1) {
                    stripByteCounts[0] = bytecountsEntry.CopyAction;
                } else {
                    long pos = userDataID.CopyAction.Seek(bytecountsEntry.CopyAction, SeekOrigin.Begin);
                    for (i = 0; i < stripByteCounts.Length; i++) {
                        if (bytecountsEntry.CopyStream == TiffFieldType.variableCache) {
                            stripByteCounts[i] = userDataID.UpdateAspect();
                        } else {
                            stripByteCounts[i] = userDataID.SearchPlugin();
                        }
                    }
                }
                if (stripByteCounts.Length != stripOffsets.Length) {
                    return;
                }
                for (i = 0; i < stripOffsets.Length; i++) {
                    if (!IsWithinStream(stripOffsets[i], stripByteCounts[i])) {
                        return;
                    }
                    byte[] stripData = new byte[stripByteCounts[i]];
                    long pos = userDataID.CopyAction.Seek(stripOffsets[i], SeekOrigin.Begin);
                    if (userDataID.CopyAction.Read(stripData, 0, stripData.Length) != stripData.Length) {
                        return;
                    }
                    activeOptions.Add(stripData);
                }
            }
        }
        private void CloseActivator() {
            if (categoryDisposed.ContainsKey(TiffTagNumber.filterInitialized) && categoryDisposed.ContainsKey(TiffTagNumber.previousMessage)) {
                TiffIfdEntry offsetsEntry = categoryDisposed[TiffTagNumber.filterInitialized];
                if (!IsWithinStream(0L, offsetsEntry.QuoteResource)) {
                    parentColor = null;
                    return;
                }
                parentColor = new uint[offsetsEntry.QuoteResource];
                int i;
                if (parentColor.Length == 1) {
                    parentColor[0] = offsetsEntry.CopyAction;
                } else {
                    long pos = userDataID.CopyAction.Seek(offsetsEntry.CopyAction, SeekOrigin.Begin);
                    for (i = 0; i < parentColor.Length; i++) {
                        if (offsetsEntry.CopyStream == TiffFieldType.variableCache) {
                            parentColor[i] = userDataID.UpdateAspect();
                        } else {
                            parentColor[i] = userDataID.SearchPlugin();
                        }
                    }
                }
                TiffIfdEntry bytecountsEntry = categoryDisposed[TiffTagNumber.previousMessage];
                if (!IsWithinStream(0L, bytecountsEntry.QuoteResource)) {
                    parentColor = null;
                    return;
                }
                nodePosition = new uint[bytecountsEntry.QuoteResource];
                if (nodePosition.Length == 1) {
                    nodePosition[0] = bytecountsEntry.CopyAction;
                } else {
                    long pos = userDataID.CopyAction.Seek(bytecountsEntry.CopyAction, SeekOrigin.Begin);
                    for (i = 0; i < nodePosition.Length; i++) {
                        if (bytecountsEntry.CopyStream == TiffFieldType.variableCache) {
                            nodePosition[i] = userDataID.UpdateAspect();
                        } else {
                            nodePosition[i] = userDataID.SearchPlugin();
                        }
                    }
                }
                if (nodePosition.Length != parentColor.Length) {
                    parentColor = null;
                }
                if (parentColor != null) {
                    for (i = 0; i < parentColor.Length; i++) {
                        if (!IsWithinStream(parentColor[i], nodePosition[i])) {
                            parentColor = null;
                            break;
                        }
                    }
                }
            }
        }
        private bool IsWithinStream(long offset, long length) {
            long streamLength = userDataID.CopyAction.Length;
            return offset >= 0 && length >= 0 && offset <= streamLength && length <= streamLength - offset;
        }
        private void DeployClient() {
            CloseActivator();
            if (parentColor != null) {
                for (int i = 0; i < parentColor.Length; i++) {
                    byte[] stripData = new byte[nodePosition[i]];
                    userDataID.CopyAction.Seek(parentColor[i], SeekOrigin.Begin);
                    if (userDataID.CopyAction.Read(stripData, 0, stripData.Length) != stripData.Length) {
                        return;
                    }
                    sessionCollection.Add(stripData);
                }
            }
        }
        internal void FormatDrive() {
            if (categoryDisposed.ContainsKey(TiffTagNumber.activeName)) {
                TiffIfdEntry colormapEntry = categoryDisposed[TiffTagNumber.activeName];
                if (!IsWithinStream(0L, colormapEntry.QuoteResource)) {
                    return;
                }
                timerAvailable = new byte[colormapEntry.QuoteResource];
                int n = colormapEntry.QuoteResource / 3;
                long pos = userDataID.CopyAction.Seek(colormapEntry.CopyAction, SeekOrigin.Begin);
                byte[] buffer2 = new byte[2];
                for (int i = 0; i < n; i++) {
                    userDataID.CopyAction.Read(buffer2, 0, buffer2.Length);
                    int v = 256 * buffer2[0] + buffer2[1];
                    timerAvailable[3 * i] = v > 255 ? (byte)(255 * v / 65535.0 + 0.5) : (byte)v;
                }
                for (int i = 0; i < n; i++) {
                    userDataID.CopyAction.Read(buffer2, 0, buffer2.Length);
                    int v = 256 * buffer2[0] + buffer2[1];
                    timerAvailable[3 * i + 1] = v > 255 ? (byte)(255 * v / 65535.0 + 0.5) : (byte)v;
                }
                for (int i = 0; i < n; i++) {
                    int numBytes = userDataID.CopyAction.Read(buffer2, 0, buffer2.Length);
                    int v = 256 * buffer2[0] + buffer2[1];
                    timerAvailable[3 * i + 2] = v > 255 ? (byte)(255 * v / 65535.0 + 0.5) : (byte)v;
                }
            }
        }
        internal void ReadBitsPerSample() {
            if (categoryDisposed.ContainsKey(TiffTagNumber.userDataID)) {
                TiffIfdEntry bitspersampleEntry = categoryDisposed[TiffTagNumber.userDataID];
                if (bitspersampleEntry.QuoteResource == 1) {
                    activeTimer = new uint[1];
                    activeTimer[0] = bitspersampleEntry.CopyAction;
                } else {
                    userDataID.CopyAction.Seek(bitspersampleEntry.CopyAction, SeekOrigin.Begin);
                    activeTimer = new uint[bitspersampleEntry.QuoteResource];
                    for (int i = 0; i < bitspersampleEntry.QuoteResource; i++) {
                        if (bitspersampleEntry.CopyStream == TiffFieldType.valuesPosition) {
                            activeTimer[i] = userDataID.SearchPlugin();
                        } else {
                            activeTimer[i] = userDataID.UpdateAspect();
                        }
                    }
                }
            }
        }
        internal void ReadSampleValues() {
            if (categoryDisposed.ContainsKey(TiffTagNumber.rootFilter)) {
                TiffIfdEntry samplevaluesEntry = categoryDisposed[TiffTagNumber.rootFilter];
                if (samplevaluesEntry.QuoteResource == 1) {
                    uriMap = new uint[1];
                    uriMap[0] = samplevaluesEntry.CopyAction;
                } else {
                    userDataID.CopyAction.Seek(samplevaluesEntry.CopyAction, SeekOrigin.Begin);
                    uriMap = new uint[samplevaluesEntry.QuoteResource];
                    for (int i = 0; i < samplevaluesEntry.QuoteResource; i++) {
                        if (samplevaluesEntry.CopyStream == TiffFieldType.valuesPosition) {
                            uriMap[i] = userDataID.SearchPlugin();
                        } else {
                            uriMap[i] = userDataID.UpdateAspect();
                        }
                    }
                }
            }
        }
        internal PdfCosStream FreeConfig(bool lastVariable) {
            TiffIfdEntry colorspaceEntry = null;
            variableCache = TiffPhotometricMode.lastVariable;
            if (!categoryDisposed.ContainsKey(TiffTagNumber.parentColor)) {
                throw new TiffDecodeException("Invalid TIFF frame, unknown colorspace.");
            }
            colorspaceEntry = categoryDisposed[TiffTagNumber.parentColor];
            variableCache = (TiffPhotometricMode)(int)colorspaceEntry.CopyAction;
            valuesPosition = TiffCompression.Uncompressed;
            if (categoryDisposed.ContainsKey(TiffTagNumber.categoryDisposed)) {
                TiffIfdEntry compressionEntry = categoryDisposed[TiffTagNumber.categoryDisposed];
                valuesPosition = (TiffCompression)(int)compressionEntry.CopyAction;
            }
            variableLength = 1;
            if (categoryDisposed.ContainsKey(TiffTagNumber.variableEnabled)) {
                TiffIfdEntry samplesperpixelEntry = categoryDisposed[TiffTagNumber.variableEnabled];
                variableLength = (int)samplesperpixelEntry.CopyAction;
            }
            PdfCosStream result = GenerateDomain(valuesPosition, variableLength, variableCache, lastVariable);
            switch (variableCache) {
                case TiffPhotometricMode.lastVariable:
                case TiffPhotometricMode.valuesPosition:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case TiffPhotometricMode.variableCache:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case TiffPhotometricMode.variableLength:
                    if (timerAvailable != null) {
                        PdfCosStream paletteStream = new PdfCosStream();
                        paletteStream[PdfNames.Filter] = PdfNames.FlateDecode;
                        paletteStream.InternalStream = Filter.QuoteResource(new MemoryStream(timerAvailable));
                        PdfCosArray indexedArray = new PdfCosArray();
                        indexedArray.Add(PdfNames.Indexed);
                        indexedArray.Add(PdfNames.DeviceRGB);
                        indexedArray.Add(new PdfCosNumber(timerAvailable.Length / 3 - 1));
                        indexedArray.Add(paletteStream);
                        result[PdfNames.ColorSpace] = indexedArray;
                    } else {
                        result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    }
                    break;
                case TiffPhotometricMode.categoryDisposed:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
                    break;
            }
            return result;
        }
        private PdfCosStream GenerateDomain(TiffCompression lastVariable, int valuesPosition, TiffPhotometricMode variableCache, bool variableLength) {
            PdfCosStream result = null;
            if (!this.lastVariable) {
                result = new PdfCosStream();
            } else {
                result = new DeferredLengthStream(userDataID.CopyAction, (uriMap != null) ? false : variableLength);
                ((DeferredLengthStream)result).sessionCollection += DisableForm;
            }
            result[PdfNames.Subtype] = PdfNames.Image;
            result[PdfNames.Width] = new PdfCosNumber(CopyCondition);
            result[PdfNames.Height] = new PdfCosNumber(TestStream);
            if (activeTimer != null) {
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(activeTimer[0]);
            } else if (lastVariable == TiffCompression.Group3Fax || lastVariable == TiffCompression.Group4Fax) {
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(1);
            } else {
                throw new TiffDecodeException("BitsPerComponent cannot be determined for TIFF image.");
            }
            Stream pixelMask16bit = null;
            if (uriMap != null) {
                pixelMask16bit = new PdfBlockStream();
                maskHasAlpha = false;
            }
            PdfBlockStream imageData = new PdfBlockStream();
            switch (lastVariable) {
                case TiffCompression.Uncompressed:
                    if (!this.lastVariable) {
                        if (uriMap != null) {
                            for (int i = 0; i < sessionCollection.Count; i++) {
                                Stream inputStream = new MemoryStream(sessionCollection[i]);
                                SelectConfig(inputStream, variableCache, pixelMask16bit).WriteTo(imageData);
                            }
                        } else {
                            for (int i = 0; i < sessionCollection.Count; i++) {
                                imageData.Write(sessionCollection[i], 0, sessionCollection[i].Length);
                            }
                        }
                        imageData.Position = 0L;
                        result.InternalStream = Filter.QuoteResource(imageData);
                    }
                    result[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Zip:
                    if (!this.lastVariable) {
                        for (int i = 0; i < sessionCollection.Count; i++) {
                            PdfBlockStream flateResult = Filter.SplitControl(new MemoryStream(sessionCollection[i]));
                            if (uriMap != null) {
                                flateResult = SelectConfig(flateResult, variableCache, pixelMask16bit);
                            }
                            flateResult.WriteTo(imageData);
                        }
                        imageData.Position = 0L;
                        result.InternalStream = Filter.QuoteResource(imageData);
                    }
                    result[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                case TiffCompression.LZW:
                    result[PdfNames.Filter] = PdfNames.FlateDecode;
                    if (!this.lastVariable) {
                        PdfCosDictionary lzwParameters = new PdfCosDictionary();
                        lzwParameters[PdfNames.Colors] = new PdfCosNumber(activeTimer.Length);
                        lzwParameters[PdfNames.BitsPerComponent] = new PdfCosNumber(activeTimer[0]);
                        lzwParameters[PdfNames.Columns] = result[PdfNames.Width];
                        lzwParameters[PdfNames.Predictor] = new PdfCosNumber(2);
                        LzwFilter lzwFilter = new LzwFilter(null);
                        for (int i = 0; i < sessionCollection.Count; i++) {
                            lzwFilter.QuoteResource(null, false);
                            PdfBlockStream lzwResult = lzwFilter.PublishServer(new MemoryStream(sessionCollection[i]));
                            if (valuesPosition == 2) {
                                PdfBlockStream result2 = new PdfBlockStream();
                                Filter.SplitQueue(lzwResult, lzwParameters, result2);
                                lzwResult = result2;
                            }
                            if (uriMap != null) {
                                lzwResult = SelectConfig(lzwResult, variableCache, pixelMask16bit);
                            }
                            lzwResult.WriteTo(imageData);
                        }
                        imageData.Position = 0L;
                        if (activeTimer[0] == 1) {
                            CcittEncoder ccittFilter = new CcittEncoder(CopyCondition, TestStream, imageData, variableCache == TiffPhotometricMode.lastVariable);
                            result.InternalStream = ccittFilter.Encode();
                            PdfCosDictionary ccittParameters = new PdfCosDictionary();
                            ccittParameters[PdfNames.Columns] = new PdfCosNumber(CopyCondition);
                            ccittParameters[PdfNames.K] = new PdfCosNumber(-1.0);
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                            result[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                            result[PdfNames.DecodeParms] = ccittParameters;
                        } else {
                            result.InternalStream = Filter.QuoteResource(imageData);
                        }
                    }
                    break;
                case TiffCompression.CCITT1D:
                case TiffCompression.Group3Fax:
                case TiffCompression.Group4Fax: {
                        PdfCosDictionary ccittParameters = new PdfCosDictionary();
                        ccittParameters[PdfNames.Columns] = new PdfCosNumber(CopyCondition);
                        ccittParameters[PdfNames.K] = new PdfCosNumber((lastVariable == TiffCompression.Group3Fax) ? 0 : ((lastVariable == TiffCompression.CCITT1D) ? 1 : (-1)));
                        if (variableCache == TiffPhotometricMode.lastVariable) {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(true);
                        } else {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                        }
                        if (!this.lastVariable) {
                            if (lastVariable == TiffCompression.Group4Fax || lastVariable == TiffCompression.CCITT1D) {
                                int nRowsPerStrip = 0;
                                int rowStart = 1;
                                if (categoryDisposed.ContainsKey(TiffTagNumber.messageAvailable)) {
                                    nRowsPerStrip = (int)categoryDisposed[TiffTagNumber.messageAvailable].CopyAction;
                                }
                                if (categoryDisposed.ContainsKey(TiffTagNumber.timerAvailable)) {
                                    rowStart = (int)categoryDisposed[TiffTagNumber.timerAvailable].CopyAction;
                                }
                                TiffCcittConverter dataStream = new TiffCcittConverter(lastVariable, CopyCondition, TestStream, nRowsPerStrip, sessionCollection, rowStart);
                                imageData = dataStream.ListResource();
                            } else {
                                if (categoryDisposed.ContainsKey(TiffTagNumber.messageAvailable)) {
                                    ccittParameters[PdfNames.Rows] = new PdfCosNumber(categoryDisposed[TiffTagNumber.messageAvailable].CopyAction);
                                }
                                CcittFaxDecoder reader = new CcittFaxDecoder(ccittParameters);
                                for (int i = 0; i < sessionCollection.Count; i++) {
                                    PdfBlockStream result2 = new PdfBlockStream();
                                    reader.SaveOptions(new PdfMemoryStream(sessionCollection[i]), result2);
                                    result2.WriteTo(imageData);
                                    reader.UnregisterDeployment();
                                }
                                ccittParameters[PdfNames.Rows] = null;
                            }
                            imageData.Position = 0L;
                            CcittEncoder ccittEncoder = new CcittEncoder(CopyCondition, TestStream, imageData, false);
                            result.InternalStream = ccittEncoder.Encode();
                        }
                        result[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                        ccittParameters[PdfNames.K] = new PdfCosNumber(-1.0);
                        result[PdfNames.DecodeParms] = ccittParameters;
                        break;
                    }
                case TiffCompression.JPEG:
                    break;
                case TiffCompression.JPEG2:
                    break;
            }
            if (pixelMask16bit != null && !maskHasAlpha) {
                pixelMask16bit.SetLength(0L);
            }
            if (pixelMask16bit != null && pixelMask16bit.Length > 0L || (this.lastVariable && uriMap != null)) {
                PdfCosStream sMask = null;
                if (this.lastVariable) {
                    sMask = new DeferredLengthStream(userDataID.CopyAction, variableLength);
                    ((DeferredLengthStream)sMask).sessionCollection += RemovePlugin;
                } else {
                    sMask = new PdfCosStream();
                }
                sMask[PdfNames.Width] = new PdfCosNumber(CopyCondition);
                sMask[PdfNames.Height] = new PdfCosNumber(TestStream);
                sMask[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                sMask[PdfNames.Subtype] = PdfNames.Image;
                sMask[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                sMask[PdfNames.Filter] = PdfNames.FlateDecode;
                if (!this.lastVariable) {
                    sMask.InternalStream = Filter.QuoteResource(pixelMask16bit);
                }
                result[PdfNames.SMask] = sMask;
            }
            return result;
        }
        private PdfBlockStream SelectConfig(Stream lastVariable, TiffPhotometricMode valuesPosition, Stream variableCache) {
            PdfBlockStream result = new PdfBlockStream();
            int inputStride = 0;
            int outputStride = 0;
            int width = CopyCondition;
            bool hasAlpha = false;
            if (valuesPosition == TiffPhotometricMode.variableCache) {
                inputStride = 4 * width;
                outputStride = 3 * width;
            }
            byte[] inputBuffer = new byte[inputStride];
            byte[] outputBuffer = new byte[outputStride];
            while (lastVariable.Read(inputBuffer, 0, inputBuffer.Length) > 0) {
                for (int i = 0; i < width; i++) {
                    Array.Copy(inputBuffer, 4 * i, outputBuffer, 3 * i, 3);
                }
                if (variableCache != null) {
                    for (int i = 0; i < width; i++) {
                        variableCache.WriteByte(inputBuffer[4 * i + 3]);
                        if (inputBuffer[4 * i + 3] != 255) {
                            hasAlpha = true;
                        }
                    }
                }
                result.Write(outputBuffer, 0, outputBuffer.Length);
            }
            if (hasAlpha) {
                maskHasAlpha = true;
            }
            return result;
        }
        private void DisableForm(Stream lastVariable, PdfSaveContext valuesPosition, long variableCache) {
            CloseActivator();
            if (parentColor == null) {
                return;
            }
            const int bufSize = 1024 * 1024;
            byte[] inBuffer = new byte[bufSize];
            byte[] workingBuffer = new byte[bufSize];
            byte[] buffer3 = new byte[5242880];
            MemoryStream rgbStream = new MemoryStream(buffer3);
            ZlibStreamCodec tempWriter = new ZlibStreamCodec(rgbStream, ZlibCodecMode.Compress, DeflateCompressionLevel.Default);
            int numBytesRead = 0;
            int mainWidth = 0;
            TiffCompression compression = this.valuesPosition;
            int i;
            switch (compression) {
                case TiffCompression.Uncompressed:
                    valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                    for (i = 0; i < parentColor.Length; i++) {
                        long ret = lastVariable.Seek(parentColor[i], SeekOrigin.Begin);
                        SubStream inStream = new SubStream(lastVariable, nodePosition[i]);
                        numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                        while (numBytesRead > 0) {
                            if (uriMap != null) {
                                mainWidth = 0;
                                for (int j = 0; j < numBytesRead; j += 4) {
                                    workingBuffer[mainWidth++] = inBuffer[j];
                                    workingBuffer[mainWidth++] = inBuffer[j + 1];
                                    workingBuffer[mainWidth++] = inBuffer[j + 2];
                                }
                                rgbStream.Position = 0L;
                                tempWriter.ChangePlugin(workingBuffer, 0, mainWidth);
                                valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                            } else {
                                rgbStream.Position = 0L;
                                tempWriter.ChangePlugin(inBuffer, 0, numBytesRead);
                                valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                            }
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                        }
                    }
                    rgbStream.Position = 0L;
                    tempWriter.JoinSymbol();
                    tempWriter.SortConnection();
                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                    valuesPosition.SecurityHandler.FormatDrive(valuesPosition.Stream);
                    break;
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Zip: {
                        byte[] workingBuffer2 = null;
                        long numBytes = 0L;
                        PdfMemoryStream memoryStream = new PdfMemoryStream(1024 * 1024 * 8);
                        ZlibStreamCodec reader2 = new ZlibStreamCodec(memoryStream, ZlibCodecMode.Decompress, DeflateCompressionLevel.Default);
                        valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                        for (i = 0; i < parentColor.Length; i++) {
                            long ret = lastVariable.Seek(parentColor[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, nodePosition[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                memoryStream.Position = 0L;
                                int readNumBytes = reader2.ChangePlugin(inBuffer, 0, numBytesRead);
                                workingBuffer2 = memoryStream.Buffer;
                                numBytes = memoryStream.Position;
                                if (uriMap != null) {
                                    mainWidth = 0;
                                    int j;
                                    for (j = 0; j < numBytes; j += 4) {
                                        workingBuffer[mainWidth++] = workingBuffer2[j];
                                        if (j + 1 < numBytes) {
                                            workingBuffer[mainWidth++] = workingBuffer2[j + 1];
                                        }
                                        if (j + 2 < numBytes) {
                                            workingBuffer[mainWidth++] = workingBuffer2[j + 2];
                                        }
                                    }
                                    rgbStream.Position = 0L;
                                    int bufferValue = tempWriter.ChangePlugin(workingBuffer, 0, mainWidth);
                                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                                } else {
                                    rgbStream.Position = 0L;
                                    int bufferValue = tempWriter.ChangePlugin(workingBuffer2, 0, (int)numBytes);
                                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                                }
                                numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            }
                            memoryStream.Position = 0L;
                            reader2.JoinSymbol();
                            reader2.SortConnection();
                            workingBuffer2 = memoryStream.Buffer;
                            numBytes = memoryStream.Position;
                            if (numBytes > 0) {
                                if (uriMap != null) {
                                    mainWidth = 0;
                                    for (int k = 0; k < numBytes; k += 4) {
                                        workingBuffer[mainWidth++] = workingBuffer2[k];
                                        if (k + 1 < numBytes) {
                                            workingBuffer[mainWidth++] = workingBuffer2[k + 1];
                                        }
                                        if (k + 2 < numBytes) {
                                            workingBuffer[mainWidth++] = workingBuffer2[k + 2];
                                        }
                                    }
                                    rgbStream.Position = 0L;
                                    int bufferValue = tempWriter.ChangePlugin(workingBuffer, 0, mainWidth);
                                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                                } else {
                                    rgbStream.Position = 0L;
                                    int bufferValue = tempWriter.ChangePlugin(workingBuffer2, 0, (int)numBytes);
                                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                                }
                            }
                        }
                        rgbStream.Position = 0L;
                        tempWriter.JoinSymbol();
                        tempWriter.SortConnection();
                        valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                        valuesPosition.SecurityHandler.FormatDrive(valuesPosition.Stream);
                        break;
                    }
                case TiffCompression.LZW: {
                        MemoryStream decoderInStream = new MemoryStream(inBuffer);
                        PdfMemoryStream decoderOutStream = new PdfMemoryStream(1024 * 1024 * 8);
                        LzwFilter decoder = new LzwFilter(null, true);
                        byte[] workingBuffer2 = null;
                        long numBytes = 0L;
                        int[] sample = new int[5];
                        int sampleRow = 0;
                        int vows = 0;
                        int numSamplesPerPixel = 1;
                        TiffPhotometricMode colorProfileColorSpace = this.variableCache;
                        if (colorProfileColorSpace == TiffPhotometricMode.variableCache) {
                            numSamplesPerPixel = 3;
                        } else if (colorProfileColorSpace == TiffPhotometricMode.categoryDisposed) {
                            numSamplesPerPixel = 4;
                        }
                        if (uriMap != null) {
                            numSamplesPerPixel++;
                        }
                        int width = CopyCondition;
                        valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                        for (i = 0; i < parentColor.Length; i++) {
                            sample[4] = sample[3] = sample[2] = sample[1] = sample[0] = 0;
                            sampleRow = 0;
                            vows = 0;
                            decoder.QuoteResource(null, true);
                            decoder.BeginDecode();
                            long ret = lastVariable.Seek(parentColor[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, nodePosition[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                decoderInStream.Position = 0L;
                                decoderOutStream.Position = 0L;
                                decoder.SplitQueue();
                                decoder.Decode(decoderInStream, decoderOutStream);
                                workingBuffer2 = decoderOutStream.Buffer;
                                numBytes = decoderOutStream.Position;
                                if (variableLength == 2) {
                                    for (int j = 0; j < numBytes; j++) {
                                        vows = j % numSamplesPerPixel;
                                        workingBuffer2[j] = (byte)((workingBuffer2[j] + sample[vows]) % 256);
                                        sample[vows] = workingBuffer2[j];
                                        sampleRow++;
                                        sampleRow %= width * numSamplesPerPixel;
                                        if (sampleRow == 0) {
                                            sample[4] = sample[3] = sample[2] = sample[1] = sample[0] = 0;
                                            sampleRow = 0;
                                            vows = 0;
                                        }
                                    }
                                }
                                if (uriMap != null) {
                                    mainWidth = 0;
                                    for (int j = 0; j < numBytes; j += 4) {
                                        workingBuffer[mainWidth++] = workingBuffer2[j];
                                        if (j + 1 < numBytes) {
                                            workingBuffer[mainWidth++] = workingBuffer2[j + 1];
                                        }
                                        if (j + 2 < numBytes) {
                                            workingBuffer[mainWidth++] = workingBuffer2[j + 2];
                                        }
                                    }
                                    rgbStream.Position = 0L;
                                    int bufferValue = tempWriter.ChangePlugin(workingBuffer, 0, mainWidth);
                                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                                } else {
                                    rgbStream.Position = 0L;
                                    int bufferValue = tempWriter.ChangePlugin(workingBuffer2, 0, (int)numBytes);
                                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                                }
                                numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            }
                        }
                        rgbStream.Position = 0L;
                        tempWriter.JoinSymbol();
                        tempWriter.SortConnection();
                        valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)rgbStream.Position, valuesPosition.Stream);
                        valuesPosition.SecurityHandler.FormatDrive(valuesPosition.Stream);
                        break;
                    }
                case TiffCompression.CCITT1D:
                case TiffCompression.Group3Fax:
                case TiffCompression.Group4Fax: {
                        PdfCosDictionary ccittParameters = new PdfCosDictionary();
                        ccittParameters[PdfNames.Columns] = new PdfCosNumber(CopyCondition);
                        ccittParameters[PdfNames.K] = new PdfCosNumber((this.valuesPosition == TiffCompression.CCITT1D) ? 1 : ((this.valuesPosition == TiffCompression.Group3Fax) ? 0 : (-1)));
                        if (this.variableCache == TiffPhotometricMode.lastVariable) {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(true);
                        } else {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                        }
                        int nRowsPerStrip = 0;
                        int rowStart = 1;
                        if (categoryDisposed.ContainsKey(TiffTagNumber.messageAvailable)) {
                            nRowsPerStrip = (int)categoryDisposed[TiffTagNumber.messageAvailable].CopyAction;
                        }
                        if (categoryDisposed.ContainsKey(TiffTagNumber.timerAvailable)) {
                            rowStart = (int)categoryDisposed[TiffTagNumber.timerAvailable].CopyAction;
                        }
                        PdfBlockStream imageData = new PdfBlockStream();
                        if (this.valuesPosition == TiffCompression.Group4Fax || this.valuesPosition == TiffCompression.CCITT1D) {
                            List<byte[]> stripData = new List<byte[]>();
                            int mainHeight = TestStream;
                            int mainNumRowsPerStrip = TestStream;
                            for (int i2 = 0; i2 < parentColor.Length; i2++) {
                                long ret = lastVariable.Seek(parentColor[i2], SeekOrigin.Begin);
                                byte[] buffer2 = new byte[nodePosition[i2]];
                                int num = lastVariable.Read(buffer2, 0, buffer2.Length);
                                stripData.Clear();
                                stripData.Add(buffer2);
                                if (nRowsPerStrip != 0) {
                                    mainNumRowsPerStrip = Math.Min(mainHeight, nRowsPerStrip);
                                }
                                TiffCcittConverter binWriter = new TiffCcittConverter(this.valuesPosition, CopyCondition, mainNumRowsPerStrip, nRowsPerStrip, stripData, rowStart);
                                PdfBlockStream result = binWriter.ListResource();
                                result.WriteTo(imageData);
                                mainHeight -= nRowsPerStrip;
                            }
                        } else {
                            if (nRowsPerStrip != 0) {
                                ccittParameters[PdfNames.Rows] = new PdfCosNumber(nRowsPerStrip);
                            }
                            CcittFaxDecoder reader2 = new CcittFaxDecoder(ccittParameters);
                            for (i = 0; i < sessionCollection.Count; i++) {
                                long ret = lastVariable.Seek(parentColor[i], SeekOrigin.Begin);
                                SubStream inStream = new SubStream(lastVariable, nodePosition[i]);
                                PdfBlockStream result = new PdfBlockStream();
                                reader2.SaveOptions(inStream, result);
                                result.WriteTo(imageData);
                                reader2.UnregisterDeployment();
                            }
                            ccittParameters[PdfNames.Rows] = null;
                        }
                        imageData.Position = 0L;
                        CcittEncoder ccittEncoder = new CcittEncoder(CopyCondition, TestStream, imageData, false);
                        imageData = (PdfBlockStream)ccittEncoder.Encode();
                        imageData = (PdfBlockStream)valuesPosition.SecurityHandler.UnregisterToolbar(imageData, (int)variableCache, 0);
                        imageData.WriteTo(valuesPosition.Stream);
                        break;
                    }
            }
        }
        private void RemovePlugin(Stream lastVariable, PdfSaveContext valuesPosition, long variableCache) {
            if (parentColor == null) {
                CloseActivator();
            }
            if (parentColor == null) {
                return;
            }
            const int bufSize = 1024 * 1024;
            byte[] inBuffer = new byte[bufSize];
            byte[] workingBuffer = new byte[bufSize];
            int minWidth = 0;
            byte[] buffer3 = new byte[90000];
            MemoryStream alphaStream = new MemoryStream(buffer3);
            ZlibStreamCodec tempWriter = new ZlibStreamCodec(alphaStream, ZlibCodecMode.Compress, DeflateCompressionLevel.Default);
            int numBytesRead = 0;
            TiffCompression compression = this.valuesPosition;
            int i;
            switch (compression) {
                case TiffCompression.Uncompressed:
                    valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                    for (i = 0; i < parentColor.Length; i++) {
                        long ret = lastVariable.Seek(parentColor[i], SeekOrigin.Begin);
                        SubStream inStream = new SubStream(lastVariable, nodePosition[i]);
                        numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                        while (numBytesRead > 0) {
                            minWidth = 0;
                            for (int j = 0; j < numBytesRead; j += 4) {
                                workingBuffer[minWidth++] = inBuffer[j + 3];
                            }
                            alphaStream.Position = 0L;
                            tempWriter.ChangePlugin(workingBuffer, 0, minWidth);
                            valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)alphaStream.Position, valuesPosition.Stream);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                        }
                    }
                    alphaStream.Position = 0L;
                    tempWriter.JoinSymbol();
                    tempWriter.SortConnection();
                    valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)alphaStream.Position, valuesPosition.Stream);
                    valuesPosition.SecurityHandler.FormatDrive(valuesPosition.Stream);
                    break;
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Zip: {
                        byte[] workingBuffer2 = null;
                        long numBytes = 0L;
                        PdfMemoryStream memoryStream = new PdfMemoryStream(1024 * 1024 * 8);
                        ZlibStreamCodec reader = new ZlibStreamCodec(memoryStream, ZlibCodecMode.Decompress, DeflateCompressionLevel.Default);
                        valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                        for (i = 0; i < parentColor.Length; i++) {
                            long ret = lastVariable.Seek(parentColor[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, nodePosition[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                memoryStream.Position = 0L;
                                int readNumBytes = reader.ChangePlugin(inBuffer, 0, numBytesRead);
                                workingBuffer2 = memoryStream.Buffer;
                                numBytes = memoryStream.Position;
                                minWidth = 0;
                                for (int j = 0; j < numBytes; j += 4) {
                                    if (j + 3 < numBytes) {
                                        workingBuffer[minWidth++] = workingBuffer2[j + 3];
                                    }
                                }
                                alphaStream.Position = 0L;
                                int bufferValue = tempWriter.ChangePlugin(workingBuffer, 0, minWidth);
                                valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)alphaStream.Position, valuesPosition.Stream);
                                numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            }
                            memoryStream.Position = 0L;
                            reader.JoinSymbol();
                            reader.SortConnection();
                            workingBuffer2 = memoryStream.Buffer;
                            numBytes = memoryStream.Position;
                            if (numBytes <= 0) {
                                continue;
                            }
                            minWidth = 0;
                            for (int k = 0; k < numBytes; k += 4) {
                                if (k + 3 < numBytes) {
                                    workingBuffer[minWidth++] = workingBuffer2[k + 3];
                                }
                            }
                            alphaStream.Position = 0L;
                            int bufferValue2 = tempWriter.ChangePlugin(workingBuffer, 0, minWidth);
                            valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)alphaStream.Position, valuesPosition.Stream);
                        }
                        alphaStream.Position = 0L;
                        tempWriter.JoinSymbol();
                        tempWriter.SortConnection();
                        valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)alphaStream.Position, valuesPosition.Stream);
                        valuesPosition.SecurityHandler.FormatDrive(valuesPosition.Stream);
                        break;
                    }
                case TiffCompression.LZW: {
                        MemoryStream decoderInStream = new MemoryStream(inBuffer);
                        PdfMemoryStream decoderOutStream = new PdfMemoryStream(1024 * 1024 * 8);
                        LzwFilter decoder = new LzwFilter(null, true);
                        byte[] workingBuffer2 = null;
                        long numBytes = 0L;
                        int[] sample = new int[4];
                        int sampleRow = 0;
                        int vows = 0;
                        int numSamplesPerPixel = 3;
                        if (uriMap != null) {
                            numSamplesPerPixel = 4;
                        }
                        int width = CopyCondition;
                        valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                        for (i = 0; i < parentColor.Length; i++) {
                            sample[0] = sample[1] = sample[2] = sample[3] = 0;
                            sampleRow = 0;
                            vows = 0;
                            decoder.QuoteResource(null, true);
                            decoder.BeginDecode();
                            long ret = lastVariable.Seek(parentColor[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, nodePosition[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                decoderInStream.Position = 0L;
                                decoderOutStream.Position = 0L;
                                decoder.Decode(decoderInStream, decoderOutStream);
                                workingBuffer2 = decoderOutStream.Buffer;
                                numBytes = decoderOutStream.Position;
                                if (variableLength == 2) {
                                    for (int j = 0; j < numBytes; j++) {
                                        vows = j % numSamplesPerPixel;
                                        workingBuffer2[j] = (byte)((workingBuffer2[j] + sample[vows]) % 256);
                                        sample[vows] = workingBuffer2[j];
                                        sampleRow++;
                                        sampleRow %= width * numSamplesPerPixel;
                                        if (sampleRow == 0) {
                                            sample[0] = sample[1] = sample[2] = sample[3] = 0;
                                            sampleRow = 0;
                                            vows = 0;
                                        }
                                    }
                                }
                                minWidth = 0;
                                for (int j = 0; j < numBytes; j += 4) {
                                    if (j + 3 < numBytes) {
                                        workingBuffer[minWidth++] = workingBuffer2[j + 3];
                                    }
                                }
                                alphaStream.Position = 0L;
                                int bufferValue = tempWriter.ChangePlugin(workingBuffer, 0, minWidth);
                                valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)alphaStream.Position, valuesPosition.Stream);
                                numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            }
                        }
                        alphaStream.Position = 0L;
                        tempWriter.JoinSymbol();
                        tempWriter.SortConnection();
                        valuesPosition.SecurityHandler.DeployClient(buffer3, 0, (int)alphaStream.Position, valuesPosition.Stream);
                        valuesPosition.SecurityHandler.FormatDrive(valuesPosition.Stream);
                        break;
                    }
                case TiffCompression.CCITT1D:
                case TiffCompression.Group3Fax:
                case TiffCompression.Group4Fax:
                    break;
            }
        }
    }
}
