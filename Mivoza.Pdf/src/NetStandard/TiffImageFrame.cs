using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging.Tiff;

namespace Mivoza.Pdf.NetStandard
{
    internal class TiffImageFrame
    {
        private bool _rgDesigner;
        private TiffCompression _compress;
        private TiffPhotometric _sampleValue;
        private int _colormapBitDepth;
        private FontDataReader _pesDesigner;
        private Dictionary<TiffTagCode, TiffDirectoryEntry> _ifdEntries;
        private uint[] _rstripOffset;
        private uint[] _rstripByteCount;
        private List<byte[]> _rgPackage;
        private List<byte[]> _rgData;
        private byte[] _iccProfile;
        private uint[] _sampleMaxs;
        private uint[] _sampleMins;

        internal TiffImageFrame(FontDataReader pesDesigner, bool rgDataDesigner)
        {
            _pesDesigner = pesDesigner;
            _rgDesigner = rgDataDesigner;
            _ifdEntries = new Dictionary<TiffTagCode, TiffDirectoryEntry>();
            _rgPackage = new List<byte[]>();
            _rgData = new List<byte[]>();
        }

        internal Dictionary<TiffTagCode, TiffDirectoryEntry> RemoveTextFile
        {
            get { return _ifdEntries; }
        }

        internal List<byte[]> CleanEmulator
        {
            get { return _rgPackage; }
        }

        internal List<byte[]> PrintProject
        {
            get { return _rgData; }
        }

        internal byte[] NavigateAspect
        {
            get { return _iccProfile; }
            set { _iccProfile = value; }
        }

        internal uint[] QuoteDialog
        {
            get { return _sampleMaxs; }
            set { _sampleMaxs = value; }
        }

        internal uint[] RebuildDrive
        {
            get { return _sampleMins; }
            set { _sampleMins = value; }
        }

        internal int HideDialog
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.ImageWidth))
                    v = (int)_ifdEntries[TiffTagCode.ImageWidth].CloneServer;

                return v;
            }
        }

        internal int SortFunction
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.rootId))
                    v = (int)_ifdEntries[TiffTagCode.rootId].CloneServer;

                return v;
            }
        }

        internal double ShowBuilder
        {
            get
            {
                double v = 0;

                if (_ifdEntries.ContainsKey(TiffTagCode.XResolution))
                    v = (int)_ifdEntries[TiffTagCode.XResolution].NavigateStub;

                return v;
            }
        }

        internal double CloseRegistry
        {
            get
            {
                double v = 0;

                if (_ifdEntries.ContainsKey(TiffTagCode.YResolution))
                    v = (int)_ifdEntries[TiffTagCode.YResolution].NavigateStub;

                return v;
            }
        }

        internal int InsertProject
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.TileWidth))
                    v = (int)_ifdEntries[TiffTagCode.TileWidth].CloneServer;

                return v;
            }
        }

        internal int ChangeProject
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.TileLength))
                    v = (int)_ifdEntries[TiffTagCode.TileLength].CloneServer;

                return v;
            }
        }

        internal void ReadImageData()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.logHeader))
            {
                if (_ifdEntries.ContainsKey(TiffTagCode.TileByteCounts))
                {
                    ReadTiles();
                    return;
                }
            }

            if (_ifdEntries.ContainsKey(TiffTagCode.nodeToken) && _ifdEntries.ContainsKey(TiffTagCode.StripByteCounts))
                ReadStrips();
        }

        internal void ReadTiles()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.logHeader))
            {
                if (_ifdEntries.ContainsKey(TiffTagCode.TileByteCounts))
                {
                    TiffDirectoryEntry rstripOffsetId = _ifdEntries[TiffTagCode.nodeToken];

                    if (!CountFitsInStream(rstripOffsetId))
                        return;

                    uint[] offsetCounts = new uint[rstripOffsetId.Count];
                    TiffDirectoryEntry rstripByteCountId;
                    uint[] byteCounts;

                    if (offsetCounts.Length == 1)
                    {
                        offsetCounts[0] = rstripOffsetId.CloneServer;
                    }
                    else
                    {
                        _pesDesigner.BaseStream.Seek((long)rstripOffsetId.CloneServer, SeekOrigin.Begin);

                        for (int a = 0; a < offsetCounts.Length; ++a)
                        {
                            if (rstripOffsetId.CopyBuilder == TiffDataType.userDataCollection)
                            {
                                offsetCounts[a] = _pesDesigner.ReadUInt32();
                            }
                            else
                            {
                                offsetCounts[a] = _pesDesigner.ReadUInt16();
                            }
                        }
                    }

                    rstripByteCountId = _ifdEntries[TiffTagCode.StripByteCounts];

                    if (!CountFitsInStream(rstripByteCountId))
                        return;

                    byteCounts = new uint[rstripByteCountId.Count];

                    if (byteCounts.Length == 1)
                    {
                        byteCounts[0] = rstripByteCountId.CloneServer;
                    }
                    else
                    {
                        _pesDesigner.BaseStream.Seek((long)rstripByteCountId.CloneServer, SeekOrigin.Begin);

                        for (int a = 0; a < byteCounts.Length; ++a)
                        {
                            if (rstripByteCountId.CopyBuilder == TiffDataType.userDataCollection)
                            {
                                byteCounts[a] = _pesDesigner.ReadUInt32();
                            }
                            else
                            {
                                byteCounts[a] = _pesDesigner.ReadUInt16();
                            }
                        }
                    }

                    if (byteCounts.Length != offsetCounts.Length)
                        return;

                    for (int a = 0; a < offsetCounts.Length; ++a)
                    {
                        if (!FitsInStream(offsetCounts[a], byteCounts[a]))
                            return;

                        byte[] strip = new byte[(int)byteCounts[a]];

                        _pesDesigner.BaseStream.Seek((long)offsetCounts[a], SeekOrigin.Begin);

                        if (_pesDesigner.BaseStream.Read(strip, 0, strip.Length) != strip.Length)
                            return;

                        _rgData.Add(strip);
                    }
                }
            }
        }

        private void ReadStripOffsets()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.nodeToken) && _ifdEntries.ContainsKey(TiffTagCode.StripByteCounts))
            {
                TiffDirectoryEntry rstripOffsetId = _ifdEntries[TiffTagCode.nodeToken];

                if (!CountFitsInStream(rstripOffsetId))
                {
                    _rstripOffset = null;
                    return;
                }

                _rstripOffset = new uint[rstripOffsetId.Count];

                if (_rstripOffset.Length == 1)
                {
                    _rstripOffset[0] = rstripOffsetId.CloneServer;
                }
                else
                {
                    _pesDesigner.BaseStream.Seek((long)rstripOffsetId.CloneServer, SeekOrigin.Begin);

                    for (int a = 0; a < _rstripOffset.Length; ++a)
                    {
                        if (rstripOffsetId.CopyBuilder == TiffDataType.userDataCollection)
                        {
                            _rstripOffset[a] = _pesDesigner.ReadUInt32();
                        }
                        else
                        {
                            _rstripOffset[a] = _pesDesigner.ReadUInt16();
                        }
                    }
                }

                TiffDirectoryEntry rstripByteCountId = _ifdEntries[TiffTagCode.StripByteCounts];

                if (!CountFitsInStream(rstripByteCountId))
                {
                    _rstripOffset = null;
                    return;
                }

                _rstripByteCount = new uint[rstripByteCountId.Count];

                if (_rstripByteCount.Length == 1)
                {
                    _rstripByteCount[0] = rstripByteCountId.CloneServer;
                }
                else
                {
                    _pesDesigner.BaseStream.Seek((long)rstripByteCountId.CloneServer, SeekOrigin.Begin);

                    for (int a = 0; a < _rstripByteCount.Length; ++a)
                    {
                        if (rstripByteCountId.CopyBuilder == TiffDataType.userDataCollection)
                        {
                            _rstripByteCount[a] = _pesDesigner.ReadUInt32();
                        }
                        else
                        {
                            _rstripByteCount[a] = _pesDesigner.ReadUInt16();
                        }
                    }
                }

                if (_rstripByteCount.Length != _rstripOffset.Length)
                    _rstripOffset = null;
            }
        }

        private bool CountFitsInStream(TiffDirectoryEntry tag)
        {
            return (long)tag.Count <= _pesDesigner.BaseStream.Length;
        }

        private bool FitsInStream(long offset, long length)
        {
            long streamLength = _pesDesigner.BaseStream.Length;
            return offset >= 0 && length >= 0 && length <= int.MaxValue
                && offset <= streamLength && length <= streamLength - offset;
        }

        private void ReadStrips()
        {
            ReadStripOffsets();

            if (_rstripOffset != null)
            {
                for (int a = 0; a < _rstripOffset.Length; ++a)
                {
                    if (!FitsInStream(_rstripOffset[a], _rstripByteCount[a]))
                        return;

                    byte[] strip = new byte[(int)_rstripByteCount[a]];
                    _pesDesigner.BaseStream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);

                    if (_pesDesigner.BaseStream.Read(strip, 0, strip.Length) != strip.Length)
                        return;

                    _rgPackage.Add(strip);
                }
            }
        }

        internal void ReadColorMap()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.ColorMap))
            {
                TiffDirectoryEntry colormapTag = _ifdEntries[TiffTagCode.ColorMap];

                if (!CountFitsInStream(colormapTag))
                    return;

                const byte colormapComponents = 255;

                _iccProfile = new byte[colormapTag.Count];
                int colormapTableEntries = colormapTag.Count / 3;

                _pesDesigner.BaseStream.Seek((long)colormapTag.CloneServer, SeekOrigin.Begin);
                byte[] tableBuf = new byte[2];

                for (int i = 0; i < colormapTableEntries; ++i)
                {
                    int r = _pesDesigner.BaseStream.Read(tableBuf, 0, tableBuf.Length);
                    int colr = 256 * tableBuf[0] + tableBuf[1];
                    _iccProfile[3 * i] = (byte)(colormapComponents * colr / 65535.0 + 0.5);
                }

                for (int i = 0; i < colormapTableEntries; ++i)
                {
                    int r = _pesDesigner.BaseStream.Read(tableBuf, 0, tableBuf.Length);
                    int colg = 256 * tableBuf[0] + tableBuf[1];
                    _iccProfile[3 * i + 1] = (byte)(colormapComponents * colg / 65535.0 + 0.5);
                }

                for (int i = 0; i < colormapTableEntries; ++i)
                {
                    int r = _pesDesigner.BaseStream.Read(tableBuf, 0, tableBuf.Length);
                    int colb = 256 * tableBuf[0] + tableBuf[1];
                    _iccProfile[3 * i + 2] = (byte)(colormapComponents * colb / 65535.0 + 0.5);
                }
            }
        }

        internal void ReadBitsPerSample()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.parentUrl))
            {
                TiffDirectoryEntry nbitstag = _ifdEntries[TiffTagCode.parentUrl];

                if (!CountFitsInStream(nbitstag))
                    return;

                if (nbitstag.Count == 1)
                {
                    _sampleMaxs = new uint[1];
                    _sampleMaxs[0] = nbitstag.CloneServer;
                }
                else
                {
                    _pesDesigner.BaseStream.Seek((long)nbitstag.CloneServer, SeekOrigin.Begin);
                    _sampleMaxs = new uint[nbitstag.Count];

                    for (int a = 0; a < nbitstag.Count; ++a)
                    {
                        if (nbitstag.CopyBuilder == TiffDataType.fontEnabled)
                        {
                            _sampleMaxs[a] = _pesDesigner.ReadUInt16();
                        }
                        else
                        {
                            _sampleMaxs[a] = _pesDesigner.ReadUInt32();
                        }
                    }
                }
            }
        }

        internal void ReadExtraSamples()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.ExtraSamples))
            {
                TiffDirectoryEntry sampleValuestag = _ifdEntries[TiffTagCode.ExtraSamples];

                if (!CountFitsInStream(sampleValuestag))
                    return;

                if (sampleValuestag.Count == 1)
                {
                    _sampleMins = new uint[1];
                    _sampleMins[0] = sampleValuestag.CloneServer;
                }
                else
                {
                    _pesDesigner.BaseStream.Seek((long)sampleValuestag.CloneServer, SeekOrigin.Begin);
                    _sampleMins = new uint[sampleValuestag.Count];

                    for (int a = 0; a < sampleValuestag.Count; ++a)
                    {
                        if (sampleValuestag.CopyBuilder == TiffDataType.fontEnabled)
                        {
                            _sampleMins[a] = _pesDesigner.ReadUInt16();
                        }
                        else
                        {
                            _sampleMins[a] = _pesDesigner.ReadUInt32();
                        }
                    }
                }
            }
        }

        internal PdfCosStream CreateImageStream(bool index)
        {
            TiffDirectoryEntry photometricTag = null;

            _sampleValue = TiffPhotometric.categoryInstance;
            if (_ifdEntries.ContainsKey(TiffTagCode.previousUri))  //Photometric interpretation tag
            {
                photometricTag = _ifdEntries[TiffTagCode.previousUri];
                _sampleValue = (TiffPhotometric)(int)photometricTag.CloneServer;
            }
            else
            {
                throw new TiffDecodeException("Invalid TIFF frame, unknown colorspace.");
            }

            _compress = TiffCompression.Uncompressed;
            if (_ifdEntries.ContainsKey(TiffTagCode.pathPosition))
            {
                TiffDirectoryEntry compressTag = _ifdEntries[TiffTagCode.pathPosition];
                _compress = (TiffCompression)(int)compressTag.CloneServer;
            }

            _colormapBitDepth = 1;
            if (_ifdEntries.ContainsKey(TiffTagCode.timerInstance))
            {
                TiffDirectoryEntry colormapBitDepthTag = _ifdEntries[TiffTagCode.timerInstance];
                _colormapBitDepth = (int)colormapBitDepthTag.CloneServer;
            }

            PdfCosStream result = ChangeBookmark(_compress, _colormapBitDepth, _sampleValue, index);

            switch (_sampleValue)
            {
                case TiffPhotometric.categoryInstance:
                case TiffPhotometric.fontEnabled:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case TiffPhotometric.userDataCollection:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case TiffPhotometric.rootId:
                    if (_iccProfile != null)
                    {
                        PdfCosStream iccProfileStream = new PdfCosStream();
                        iccProfileStream[PdfNames.Filter] = PdfNames.FlateDecode;
                        iccProfileStream.InternalStream = PdfStreamFilters.CloneServer(new MemoryStream(_iccProfile));

                        PdfCosArray colorspace = new PdfCosArray();
                        colorspace.Add(PdfNames.Indexed);
                        colorspace.Add(PdfNames.DeviceRGB);
                        colorspace.Add(new PdfCosNumber(_iccProfile.Length / 3 - 1));
                        colorspace.Add(iccProfileStream);

                        result[PdfNames.ColorSpace] = colorspace;
                    }
                    else
                    {
                        result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    }
                    break;
                case TiffPhotometric.pathPosition:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
                    break;
            }

            return result;
        }

        private PdfCosStream ChangeBookmark(TiffCompression compress, int colormapBitDepth, TiffPhotometric photometricInterpretation, bool index)
        {
            PdfCosStream result = null;

            if (!_rgDesigner)
            {
                result = new PdfCosStream();
            }
            else
            {
                IndirectLengthStream memoryStreamConvertResult = new IndirectLengthStream(_pesDesigner.BaseStream, (_sampleMins != null) ? false : index);
                memoryStreamConvertResult.childId += AllocateTemplate;
                result = memoryStreamConvertResult;
            }

            result[PdfNames.Subtype] = PdfNames.Image;
            result[PdfNames.Width] = new PdfCosNumber(HideDialog);
            result[PdfNames.Height] = new PdfCosNumber(SortFunction);

            if (_sampleMaxs != null)
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(_sampleMaxs[0]);
            else if (compress == TiffCompression.CCITT1D || compress == TiffCompression.Group3Fax)
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(1);
            else
                throw new TiffDecodeException("BitsPerComponent cannot be determined for TIFF image.");

            PdfBlockStream outputStream = null;

            if (_sampleMins != null)
                outputStream = new PdfBlockStream();

            PdfBlockStream inputStream = new PdfBlockStream();

            switch (compress)
            {
                case TiffCompression.Uncompressed:
                    {
                        if (!_rgDesigner)
                        {

                            if (_sampleMins != null)
                            {
                                for (int a = 0; a < _rgPackage.Count; ++a)
                                {
                                    NavigateContext(new MemoryStream(_rgPackage[a]), photometricInterpretation, outputStream).WriteTo(inputStream);
                                }
                            }
                            else
                            {
                                for (int a = 0; a < _rgPackage.Count; ++a)
                                {
                                    inputStream.Write(_rgPackage[a], 0, _rgPackage[a].Length);
                                }
                            }

                            inputStream.Position = 0;
                            result.InternalStream = PdfStreamFilters.CloneServer(inputStream);
                        }

                        result[PdfNames.Filter] = PdfNames.FlateDecode;
                        break;
                    }
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Deflate:
                    {

                        if (!_rgDesigner)
                        {
                            for (int a = 0; a < _rgPackage.Count; ++a)
                            {
                                PdfBlockStream decodedStripStream = PdfStreamFilters.Inflate(new MemoryStream(_rgPackage[a]));

                                if (_sampleMins != null)
                                    decodedStripStream = NavigateContext(decodedStripStream, photometricInterpretation, outputStream);

                                decodedStripStream.WriteTo(inputStream);
                            }

                            inputStream.Position = 0;
                            result.InternalStream = PdfStreamFilters.CloneServer(inputStream);
                        }

                        result[PdfNames.Filter] = PdfNames.FlateDecode;
                        break;
                    }
                case TiffCompression.LZW:
                    {
                        result[PdfNames.Filter] = PdfNames.FlateDecode;

                        if (!_rgDesigner)
                        {
                            PdfCosDictionary predictorParms = new PdfCosDictionary();
                            predictorParms[PdfNames.Colors] = new PdfCosNumber(_sampleMaxs.Length);
                            predictorParms[PdfNames.BitsPerComponent] = new PdfCosNumber(_sampleMaxs[0]);
                            predictorParms[PdfNames.Columns] = result[PdfNames.Width];
                            predictorParms[PdfNames.Predictor] = new PdfCosNumber(2);

                            LzwFilter memoryStreamToMemoryStreamFate = new LzwFilter(null);

                            for (int a = 0; a < _rgPackage.Count; ++a)
                            {
                                memoryStreamToMemoryStreamFate.QuoteResource(null, false);

                                PdfBlockStream predictorStream = memoryStreamToMemoryStreamFate.PublishServer(new MemoryStream(_rgPackage[a]));

                                if (colormapBitDepth == 2)
                                {
                                    PdfBlockStream reversePredictorStream = new PdfBlockStream();
                                    PdfStreamFilters.ApplyPredictor(predictorStream, predictorParms, reversePredictorStream);
                                    predictorStream = reversePredictorStream;
                                }

                                if (_sampleMins != null)
                                    predictorStream = NavigateContext(predictorStream, photometricInterpretation, outputStream);

                                predictorStream.WriteTo(inputStream);
                            }

                            inputStream.Position = 0;

                            if (_sampleMaxs[0] == 1)
                            {
                                CcittEncoder ccittEncoder = new CcittEncoder(HideDialog, SortFunction, inputStream);

                                result.InternalStream = ccittEncoder.Encode();
                                PdfCosDictionary kaladas = new PdfCosDictionary();

                                kaladas[PdfNames.Columns] = new PdfCosNumber(HideDialog);
                                kaladas[PdfNames.K] = new PdfCosNumber(-1);
                                kaladas[PdfNames.BlackIs1] = new PdfCosBoolean(photometricInterpretation != TiffPhotometric.categoryInstance);

                                result[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                                result[PdfNames.DecodeParms] = kaladas;
                            }
                            else
                            {
                                result.InternalStream = PdfStreamFilters.CloneServer(inputStream);
                            }
                        }
                        break;
                    }
                case TiffCompression.CCITT1D:
                case TiffCompression.Group3Fax:
                case TiffCompression.Group4Fax:
                    {
                        PdfCosDictionary noCompressionParms = new PdfCosDictionary();
                        noCompressionParms[PdfNames.Columns] = new PdfCosNumber(HideDialog);
                        int k;

                        switch (compress)
                        {
                            case TiffCompression.Group3Fax:
                                k = 0;
                                break;
                            case TiffCompression.CCITT1D:
                                k = 1;
                                break;
                            default:
                                k = -1;
                                break;
                        }

                        noCompressionParms[PdfNames.K] = new PdfCosNumber(k);
                        if (photometricInterpretation == TiffPhotometric.categoryInstance)
                            noCompressionParms[PdfNames.BlackIs1] = new PdfCosBoolean(true);

                        if (!_rgDesigner)
                        {
                            if (compress == TiffCompression.Group4Fax)
                            {
                                int rowsPerStrip = 0;

                                int blackIsZero = 1;
                                if (_ifdEntries.ContainsKey(TiffTagCode.RowsPerStrip))
                                    rowsPerStrip = (int)_ifdEntries[TiffTagCode.RowsPerStrip].CloneServer;
                                if (_ifdEntries.ContainsKey(TiffTagCode.childId))
                                    blackIsZero = (int)_ifdEntries[TiffTagCode.childId].CloneServer;

                                TiffFaxDecoder lzwEncoder = new TiffFaxDecoder(compress, HideDialog, SortFunction, rowsPerStrip, _rgPackage, blackIsZero);
                                inputStream = lzwEncoder.DeleteReference();
                            }
                            else
                            {
                                if (_ifdEntries.ContainsKey(TiffTagCode.RowsPerStrip))
                                    noCompressionParms[PdfNames.Rows] = new PdfCosNumber(_ifdEntries[TiffTagCode.RowsPerStrip].CloneServer);
                                CcittFaxFilter embeddedImageDecoder = new CcittFaxFilter(noCompressionParms);

                                for (int a = 0; a < _rgPackage.Count; ++a)
                                {
                                    PdfBlockStream decodedStripStrem = new PdfBlockStream();
                                    embeddedImageDecoder.HidePackage(new MemoryStream(_rgPackage[a]), decodedStripStrem);
                                    decodedStripStrem.WriteTo(inputStream);
                                    embeddedImageDecoder.ReduceDrive();
                                }
                                noCompressionParms[PdfNames.Rows] = null;
                            }

                            inputStream.Position = 0;
                            CcittEncoder ccittEncoder = new CcittEncoder(HideDialog, SortFunction, inputStream);

                            result.InternalStream = ccittEncoder.Encode();
                        }

                        result[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                        noCompressionParms[PdfNames.K] = new PdfCosNumber(-1);
                        noCompressionParms[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                        result[PdfNames.DecodeParms] = noCompressionParms;
                        break;
                    }
                case TiffCompression.JPEG:
                    {
                        break;
                    }
                case TiffCompression.JPEG2:
                    {
                        break;
                    }
            }

            if ((outputStream != null && outputStream.Length > 0) || (_rgDesigner && _sampleMins != null))
            {
                PdfCosStream alphaStream = null;

                if (_rgDesigner)
                {
                    IndirectLengthStream memoryStreamConvertResult = new IndirectLengthStream(_pesDesigner.BaseStream, index);
                    memoryStreamConvertResult.childId += BatchBuildFile;
                    alphaStream = memoryStreamConvertResult;
                }
                else
                {
                    alphaStream = new PdfCosStream();
                }

                alphaStream[PdfNames.Width] = new PdfCosNumber(HideDialog);
                alphaStream[PdfNames.Height] = new PdfCosNumber(SortFunction);
                alphaStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                alphaStream[PdfNames.Subtype] = PdfNames.Image;
                alphaStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;

                alphaStream[PdfNames.Filter] = PdfNames.FlateDecode;

                if (!_rgDesigner)
                    alphaStream.InternalStream = PdfStreamFilters.CloneServer(outputStream);

                result[PdfNames.SMask] = alphaStream;
            }

            return result;
        }

        private PdfBlockStream NavigateContext(System.IO.Stream inputStream, TiffPhotometric photometricInterpretation, System.IO.Stream opacityStream)
        {
            PdfBlockStream result = new PdfBlockStream();
            int maxCells = 0, maxCellsAlpha = 0;
            int cellWidth = HideDialog;
            bool mustCopyAlpha = false;

            if (photometricInterpretation == TiffPhotometric.userDataCollection)
            {
                maxCells = _sampleMaxs.Length * cellWidth;
                maxCellsAlpha = 3 * cellWidth;
            }

            byte[] inputRow = new byte[maxCells];
            byte[] outputRow = new byte[maxCellsAlpha];

            while (inputStream.Read(inputRow, 0, inputRow.Length) > 0)
            {
                for (var x = 0; x < cellWidth; x++)
                {
                    Buffer.BlockCopy(inputRow, x * _sampleMaxs.Length, outputRow, 3 * x, 3);
                }

                if (opacityStream != null)
                {
                    for (var x = 0; x < cellWidth; x++)
                    {
                        opacityStream.WriteByte(inputRow[4 * x + 3]);
                        if (inputRow[4 * x + 3] != 255)
                            mustCopyAlpha = true;
                    }
                }

                result.Write(outputRow, 0, outputRow.Length);
            }

            if (!mustCopyAlpha)
                opacityStream.SetLength(0);

            return result;
        }

        private void AllocateTemplate(System.IO.Stream stream, PdfSaveContext builder,
            long groupBreakIndex)
        {
            ReadStripOffsets();

            if (_rstripOffset == null)
                return;

            byte[] rawRowData = new byte[1048576]; //Take 1 MB, should be enough
            byte[] stripBuffer = new byte[1048576];
            byte[] convertBuffer = new byte[5242880]; //Take 5 MB for convert buffer
            MemoryStream b2mConvertBuffer = new MemoryStream(convertBuffer);
            FlateWriter btomConvertBuffer = new FlateWriter(b2mConvertBuffer, FlateMode.Compress, FlateCompressionLevel.Default);

            int count = 0;
            int rawRowLength = 0;
            switch (_compress)
            {
                case TiffCompression.Uncompressed:
                    builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                    for (int a = 0; a < _rstripOffset.Length; ++a)
                    {
                        stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                        StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);
                        rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);

                        while (rawRowLength > 0)
                        {
                            if (_sampleMins != null)
                            {
                                // Convert CMYK to CMY
                                count = 0;
                                for (int j = 0; j < rawRowLength; j += 4)
                                {
                                    stripBuffer[count++] = rawRowData[j];
                                    stripBuffer[count++] = rawRowData[j + 1];
                                    stripBuffer[count++] = rawRowData[j + 2];
                                }
                                b2mConvertBuffer.Position = 0;
                                btomConvertBuffer.Write(stripBuffer, 0, count);
                                builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                            }
                            else
                            {
                                b2mConvertBuffer.Position = 0;
                                btomConvertBuffer.Write(rawRowData, 0, rawRowLength);
                                builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                            }

                            rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);
                        }
                    }

                    b2mConvertBuffer.Position = 0;
                    btomConvertBuffer.Flush();
                    btomConvertBuffer.End();

                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                    builder.SecurityHandler.FormatDrive(builder.Stream);
                    break;
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Deflate:
                    {
                        byte[] compressedRowData = null;
                        long compressedRowLength = 0;
                        PdfMemoryStream decompressWriteStream = new PdfMemoryStream(8388608); //Reserve 8 MB for decompression buffer
                        FlateWriter decompressStream = new FlateWriter(decompressWriteStream, FlateMode.Decompress, FlateCompressionLevel.Default);

                        builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                        for (int a = 0; a < _rstripOffset.Length; ++a)
                        {
                            stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                            StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);
                            rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);

                            while (rawRowLength > 0)
                            {
                                decompressWriteStream.Position = 0;
                                decompressStream.Write(rawRowData, 0, rawRowLength);
                                compressedRowData = decompressWriteStream.Buffer;
                                compressedRowLength = decompressWriteStream.Position;

                                if (_sampleMins != null)
                                {
                                    // Convert CMYK to CMY
                                    count = 0;
                                    for (long j = 0; j < compressedRowLength; j += 4)
                                    {
                                        stripBuffer[count++] = compressedRowData[j];
                                        if (j + 1 < compressedRowLength)
                                            stripBuffer[count++] = compressedRowData[j + 1];
                                        if (j + 2 < compressedRowLength)
                                            stripBuffer[count++] = compressedRowData[j + 2];
                                    }

                                    b2mConvertBuffer.Position = 0;

                                    btomConvertBuffer.Write(stripBuffer, 0, count);
                                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                                }
                                else
                                {
                                    b2mConvertBuffer.Position = 0;

                                    btomConvertBuffer.Write(compressedRowData, 0, (int)compressedRowLength);
                                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                                }

                                rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);
                            }

                            decompressWriteStream.Position = 0;

                            decompressStream.Flush();
                            decompressStream.End();

                            compressedRowData = decompressWriteStream.Buffer;
                            compressedRowLength = decompressWriteStream.Position;

                            if (compressedRowLength > 0)
                            {
                                if (_sampleMins != null)
                                {
                                    // Convert CMYK to CMY
                                    count = 0;
                                    for (long j = 0; j < compressedRowLength; j += 4)
                                    {
                                        stripBuffer[count++] = compressedRowData[j];
                                        if (j + 1 < compressedRowLength)
                                            stripBuffer[count++] = compressedRowData[j + 1];
                                        if (j + 2 < compressedRowLength)
                                            stripBuffer[count++] = compressedRowData[j + 2];
                                    }

                                    b2mConvertBuffer.Position = 0;

                                    btomConvertBuffer.Write(stripBuffer, 0, count);
                                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                                }
                                else
                                {
                                    b2mConvertBuffer.Position = 0;

                                    int writeStreamResult = btomConvertBuffer.Write(compressedRowData, 0, (int)compressedRowLength);
                                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                                }
                            }
                        }

                        b2mConvertBuffer.Position = 0;

                        btomConvertBuffer.Flush();
                        btomConvertBuffer.End();

                        builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                        builder.SecurityHandler.FormatDrive(builder.Stream);
                        break;
                    }
                case TiffCompression.LZW:
                    {
                        MemoryStream decompressStream = new MemoryStream(rawRowData);
                        PdfMemoryStream unpredictStream = new PdfMemoryStream(8388608);
                        LzwFilter memoryStreamToMemoryStreamFate = new LzwFilter(null, true);
                        int[] unpredictorHelper = { 0, 0, 0, 0 };
                        byte[] unpredictedRowData = null;
                        long unpredictedRowLength = 0;

                        int unpredictorPos = 0;
                        int unpredictorComponent = 0;
                        int unpredictorComponents = 0;
                        var sMaxValue = HideDialog;

                        switch (_sampleValue)
                        {
                            case TiffPhotometric.userDataCollection:
                                unpredictorComponents = 3;
                                break;
                            case TiffPhotometric.pathPosition:
                                unpredictorComponents = 4;
                                break;
                        }

                        if (_sampleMins != null)
                            unpredictorComponents += 1;

                        builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                        for (int a = 0; a < _rstripOffset.Length; ++a)
                        {
                            unpredictorHelper[0] = unpredictorHelper[1] = unpredictorHelper[2] = unpredictorHelper[3] = 0;
                            unpredictorPos = 0;
                            unpredictorComponent = 0;

                            memoryStreamToMemoryStreamFate.QuoteResource(null, true);
                            memoryStreamToMemoryStreamFate.BeginDecode();

                            stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                            StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);
                            rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);

                            while (rawRowLength > 0)
                            {
                                decompressStream.Position = 0;
                                unpredictStream.Position = 0;

                                memoryStreamToMemoryStreamFate.SplitQueue();
                                memoryStreamToMemoryStreamFate.Decode(decompressStream, unpredictStream);

                                unpredictedRowData = unpredictStream.Buffer;
                                unpredictedRowLength = unpredictStream.Position;

                                if (_colormapBitDepth == 2)
                                {
                                    for (int k = 0; k < unpredictedRowLength; k++)
                                    {
                                        unpredictorComponent = k % unpredictorComponents;

                                        unpredictedRowData[k] = (byte)((unpredictedRowData[k] + unpredictorHelper[unpredictorComponent]) % 256);
                                        unpredictorHelper[unpredictorComponent] = unpredictedRowData[k];

                                        unpredictorPos += 1;
                                        unpredictorPos %= (sMaxValue * unpredictorComponents);

                                        if (unpredictorPos == 0)
                                        {
                                            unpredictorHelper[0] = unpredictorHelper[1] = unpredictorHelper[2] = unpredictorHelper[3] = 0;
                                            unpredictorPos = 0;
                                            unpredictorComponent = 0;
                                        }
                                    }
                                }

                                if (_sampleMins != null)
                                {
                                    // Convert CMYK to CMY
                                    count = 0;
                                    for (long j = 0; j < unpredictedRowLength; j += 4)
                                    {
                                        stripBuffer[count++] = unpredictedRowData[j];
                                        if (j + 1 < unpredictedRowLength)
                                            stripBuffer[count++] = unpredictedRowData[j + 1];
                                        if (j + 2 < unpredictedRowLength)
                                            stripBuffer[count++] = unpredictedRowData[j + 2];
                                    }

                                    b2mConvertBuffer.Position = 0;

                                    int writeSteamResult = btomConvertBuffer.Write(stripBuffer, 0, count);
                                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                                }
                                else
                                {
                                    b2mConvertBuffer.Position = 0;
                                    int writeSteamResult = btomConvertBuffer.Write(unpredictedRowData, 0, (int)unpredictedRowLength);
                                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                                }

                                rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);
                            }
                        }

                        b2mConvertBuffer.Position = 0;

                        btomConvertBuffer.Flush();
                        btomConvertBuffer.End();

                        builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                        builder.SecurityHandler.FormatDrive(builder.Stream);
                        break;
                    }
                case TiffCompression.CCITT1D:
                case TiffCompression.Group3Fax:
                case TiffCompression.Group4Fax:
                    {
                        PdfCosDictionary noCompressionParms = new PdfCosDictionary();
                        noCompressionParms[PdfNames.Columns] = new PdfCosNumber(HideDialog);

                        int k;

                        switch (_compress)
                        {
                            case TiffCompression.Group3Fax:
                                k = 0;
                                break;
                            case TiffCompression.CCITT1D:
                                k = 1;
                                break;
                            default:
                                k = -1;
                                break;
                        }

                        noCompressionParms[PdfNames.K] = new PdfCosNumber(k);

                        if (_sampleValue == TiffPhotometric.categoryInstance)
                            noCompressionParms[PdfNames.BlackIs1] = new PdfCosBoolean(true);

                        PdfBlockStream outputStream = new PdfBlockStream();
                        PdfBlockStream inputStream = new PdfBlockStream();

                        CcittFaxFilter embeddedImageDecoder = new CcittFaxFilter(noCompressionParms);

                        for (int a = 0; a < _rstripOffset.Length; ++a)
                        {
                            stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                            StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);

                            outputStream.SetLength(0, false);
                            embeddedImageDecoder.HidePackage(dds, inputStream);
                            inputStream.WriteTo(outputStream);
                        }

                        outputStream.Position = 0;
                        CcittEncoder ccittEncoder = new CcittEncoder(HideDialog, SortFunction, outputStream);

                        outputStream = (PdfBlockStream)ccittEncoder.Encode();
                        outputStream = (PdfBlockStream)builder.SecurityHandler.UnregisterToolbar(outputStream, (int)groupBreakIndex, 0);
                        outputStream.WriteTo(builder.Stream);
                        break;
                    }
                case TiffCompression.JPEG:
                    {
                        break;
                    }
                case TiffCompression.JPEG2:
                    {
                        break;
                    }
            }
        }

        private void BatchBuildFile(System.IO.Stream stream, PdfSaveContext builder,
            long groupBreakIndex)
        {
            if (_rstripOffset == null)
                ReadStripOffsets();

            if (_rstripOffset == null)
                return;

            byte[] rawRowData = new byte[1048576]; //Take 1 MB, should be enough
            byte[] stripBuffer = new byte[1048576];
            int count = 0;
            byte[] convertBuffer = new byte[90000];
            MemoryStream b2mConvertBuffer = new MemoryStream(convertBuffer);
            FlateWriter btomConvertBuffer = new FlateWriter(b2mConvertBuffer, FlateMode.Compress, FlateCompressionLevel.Default);

            int rawRowLength = 0;
            switch (_compress)
            {
                case TiffCompression.Uncompressed:
                    builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                    for (int a = 0; a < _rstripOffset.Length; ++a)
                    {
                        stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                        StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);
                        rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);

                        while (rawRowLength > 0)
                        {
                            count = 0;
                            for (int j = 0; j < rawRowLength; j += 4)
                            {
                                stripBuffer[count++] = rawRowData[j + 3];
                            }
                            b2mConvertBuffer.Position = 0;
                            btomConvertBuffer.Write(stripBuffer, 0, count);
                            builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);

                            rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);
                        }
                    }

                    b2mConvertBuffer.Position = 0;
                    btomConvertBuffer.Flush();
                    btomConvertBuffer.End();

                    builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                    builder.SecurityHandler.FormatDrive(builder.Stream);
                    break;
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Deflate:
                    {
                        byte[] compressedRowData = null;
                        long compressedRowLength = 0;
                        PdfMemoryStream decompressWriteStream = new PdfMemoryStream(8388608); //Reserve 8 MB for decompression buffer
                        FlateWriter decompressStream = new FlateWriter(decompressWriteStream, FlateMode.Decompress, FlateCompressionLevel.Default);

                        builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                        for (int a = 0; a < _rstripOffset.Length; ++a)
                        {
                            stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                            StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);
                            rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);

                            while (rawRowLength > 0)
                            {
                                decompressWriteStream.Position = 0;
                                decompressStream.Write(rawRowData, 0, rawRowLength);
                                compressedRowData = decompressWriteStream.Buffer;
                                compressedRowLength = decompressWriteStream.Position;

                                count = 0;
                                for (long j = 0; j < compressedRowLength; j += 4)
                                {
                                    if (j + 3 < compressedRowLength)
                                    {
                                        stripBuffer[count++] = compressedRowData[j + 3];
                                    }
                                }

                                b2mConvertBuffer.Position = 0;

                                btomConvertBuffer.Write(stripBuffer, 0, count);
                                builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);

                                rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);
                            }

                            decompressWriteStream.Position = 0;

                            decompressStream.Flush();
                            decompressStream.End();

                            compressedRowData = decompressWriteStream.Buffer;
                            compressedRowLength = decompressWriteStream.Position;

                            if (compressedRowLength > 0)
                            {
                                count = 0;
                                for (long j = 0; j < compressedRowLength; j += 4)
                                {
                                    if (j + 3 < compressedRowLength)
                                    {
                                        stripBuffer[count++] = compressedRowData[j + 3];
                                    }
                                }

                                b2mConvertBuffer.Position = 0;

                                btomConvertBuffer.Write(stripBuffer, 0, count);
                                builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                            }
                        }

                        b2mConvertBuffer.Position = 0;

                        btomConvertBuffer.Flush();
                        btomConvertBuffer.End();

                        builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                        builder.SecurityHandler.FormatDrive(builder.Stream);
                        break;
                    }
                case TiffCompression.LZW:
                    {
                        MemoryStream decompressStream = new MemoryStream(rawRowData);
                        PdfMemoryStream unpredictStream = new PdfMemoryStream(8388608);
                        LzwFilter memoryStreamToMemoryStreamFate = new LzwFilter(null, true);
                        int[] unpredictorHelper = { 0, 0, 0, 0 };
                        byte[] unpredictedRowData = null;
                        long unpredictedRowLength = 0;

                        int unpredictorPos = 0;
                        int unpredictorComponent = 0;
                        int unpredictorComponents = 3;

                        if (_sampleMins != null)
                            unpredictorComponents += 1;

                        var sMaxValue = HideDialog;

                        builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                        for (int a = 0; a < _rstripOffset.Length; ++a)
                        {
                            unpredictorHelper[0] = unpredictorHelper[1] = unpredictorHelper[2] = unpredictorHelper[3] = 0;
                            unpredictorPos = 0;
                            unpredictorComponent = 0;

                            memoryStreamToMemoryStreamFate.QuoteResource(null, true);
                            memoryStreamToMemoryStreamFate.BeginDecode();

                            stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                            StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);
                            rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);

                            while (rawRowLength > 0)
                            {
                                decompressStream.Position = 0;
                                unpredictStream.Position = 0;

                                memoryStreamToMemoryStreamFate.Decode(decompressStream, unpredictStream);

                                unpredictedRowData = unpredictStream.Buffer;
                                unpredictedRowLength = unpredictStream.Position;

                                if (_colormapBitDepth == 2)
                                {
                                    for (int k = 0; k < unpredictedRowLength; k++)
                                    {
                                        unpredictorComponent = k % unpredictorComponents;

                                        unpredictedRowData[k] = (byte)((unpredictedRowData[k] + unpredictorHelper[unpredictorComponent]) % 256);
                                        unpredictorHelper[unpredictorComponent] = unpredictedRowData[k];

                                        unpredictorPos += 1;
                                        unpredictorPos %= (sMaxValue * unpredictorComponents);

                                        if (unpredictorPos == 0)
                                        {
                                            unpredictorHelper[0] = unpredictorHelper[1] = unpredictorHelper[2] = unpredictorHelper[3] = 0;
                                            unpredictorPos = 0;
                                            unpredictorComponent = 0;
                                        }
                                    }
                                }

                                count = 0;
                                for (long j = 0; j < unpredictedRowLength; j += 4)
                                {
                                    if (j + 3 < unpredictedRowLength)
                                    {
                                        stripBuffer[count++] = unpredictedRowData[j + 3];
                                    }
                                }

                                b2mConvertBuffer.Position = 0;

                                btomConvertBuffer.Write(stripBuffer, 0, count);
                                builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);

                                rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);
                            }
                        }

                        b2mConvertBuffer.Position = 0;

                        btomConvertBuffer.Flush();
                        btomConvertBuffer.End();

                        builder.SecurityHandler.DeployClient(convertBuffer, 0, (int)b2mConvertBuffer.Position, builder.Stream);
                        builder.SecurityHandler.FormatDrive(builder.Stream);
                        break;
                    }
                case TiffCompression.JPEG:
                    {
                        break;
                    }
                case TiffCompression.JPEG2:
                    {
                        break;
                    }
            }
        }
    }
}
