/*
 * Turns one TIFF image file directory into a PDF image stream. The tag entries, keyed by tag
 * number, drive everything. ReadDataLayout, ReadBitsPerSample, ReadColorMap and ReadSampleValues
 * read offsets, arrays and raw strip or tile bytes from the shared BinaryStreamReader.
 * CreateImageStream then builds the image dictionary, its ColorSpace and, when extra samples
 * exist, an 8-bit SMask. With deferred loading off, pixel data is decoded and set on the streams
 * at once. With it on, the streams are DeferredLengthStream objects whose handlers WriteImageData
 * and WriteAlphaData later reread the strips from the base stream and re-encode them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging.Tiff;
namespace Mivoza.Pdf.NetStandard {
    /// <summary>
    /// Holds the tag entries of one directory and the data read for them. Callers fill Entries
    /// before any Read method. CreateImageStream reads strips, bitsPerSample, extraSamples and
    /// colorMap as those methods left them, so it comes last; for example, a non-fax frame whose
    /// BitsPerSample was never read makes BuildImageStream throw.
    /// </summary>
    internal class TiffDirectory {
        /// <summary>
        /// When true, CreateImageStream sets no pixel data itself; the image and mask streams get
        /// handlers that read the strips from the base stream later. Only the constructor sets it.
        /// </summary>
        private bool deferredLoading;
        /// <summary>
        /// These three are set by CreateImageStream from the Compression, PhotometricInterpretation
        /// and Predictor tags, with Uncompressed and 1 as defaults when a tag is absent. The
        /// deferred handlers read them again later, so those handlers see the values of the latest
        /// CreateImageStream call.
        /// </summary>
        private TiffCompression compression;
        private TiffPhotometricMode photometric;
        private int predictor;
        /// <summary>
        /// Shared by every read. Each method that reads data seeks the base stream first, so the
        /// position left by one call does not matter to the next.
        /// </summary>
        private BinaryStreamReader streamReader;
        private Dictionary<TiffTagNumber, TiffIfdEntry> entries;
        /// <summary>
        /// Parallel arrays from ReadStripOffsets: entry i of each describes strip i. stripOffsets
        /// is null after any failed check, and its users test for that before reading;
        /// stripByteCounts may still hold an array then.
        /// </summary>
        private uint[] stripOffsets;
        private uint[] stripByteCounts;
        /// <summary>
        /// Raw, still encoded strip and tile bytes in file order, filled by ReadStrips and
        /// ReadTiles. They stay empty when the tags are missing, and hold the pieces read so far
        /// when a later check or read fails.
        /// </summary>
        private List<byte[]> strips;
        private List<byte[]> tiles;
        /// <summary>
        /// Palette as interleaved 8-bit R, G, B triples, filled by ReadColorMap.
        /// </summary>
        private byte[] colorMap;
        private uint[] bitsPerSample;
        private uint[] extraSamples;
        /// <summary>
        /// Set when ExtractRgbAndAlpha sees an alpha byte other than 255. BuildImageStream clears
        /// it before decoding and drops the mask data when it stays false.
        /// </summary>
        private bool maskHasAlpha;
        /// <summary>
        /// userDataID is the reader for the whole file and lastVariable the deferred-loading flag.
        /// The lists start empty and have no setters, so Strips and Tiles never return null.
        /// </summary>
        internal TiffDirectory(BinaryStreamReader userDataID, bool lastVariable) {
            this.deferredLoading = lastVariable;
            this.streamReader = userDataID;
            this.entries = new Dictionary<TiffTagNumber, TiffIfdEntry>();
            this.strips = new List<byte[]>();
            this.tiles = new List<byte[]>();
        }
        /// <summary>
        /// Returns the live dictionary, not a copy; callers add the parsed tag entries here, and
        /// every other member looks tags up in it.
        /// </summary>
        internal Dictionary<TiffTagNumber, TiffIfdEntry> Entries {
            get { return entries; }
        }
        internal List<byte[]> Strips {
            get { return strips; }
        }
        internal List<byte[]> Tiles {
            get { return tiles; }
        }
        internal byte[] ColorMap {
            get { return colorMap; }
            set { colorMap = value; }
        }
        internal uint[] BitsPerSample {
            get { return bitsPerSample; }
            set { bitsPerSample = value; }
        }
        internal uint[] ExtraSamples {
            get { return extraSamples; }
            set { extraSamples = value; }
        }
        /// <summary>
        /// -1 when the ImageWidth tag is absent; Height below follows the same rule for
        /// ImageLength.
        /// </summary>
        internal int Width {
            get {
                int result = -1;
                if (entries.ContainsKey(TiffTagNumber.ImageWidth)) {
                    result = (int)entries[TiffTagNumber.ImageWidth].UnsignedValue;
                }
                return result;
            }
        }
        internal int Height {
            get {
                int result = -1;
                if (entries.ContainsKey(TiffTagNumber.ImageLength)) {
                    result = (int)entries[TiffTagNumber.ImageLength].UnsignedValue;
                }
                return result;
            }
        }
        /// <summary>
        /// 0.0 when the tag is absent. The (int) cast drops the fraction before the value widens
        /// back to double, so 72.5 reads as 72.0; YResolution works the same way.
        /// </summary>
        internal double XResolution {
            get {
                double result = 0.0;
                if (entries.ContainsKey(TiffTagNumber.XResolution)) {
                    result = (int)entries[TiffTagNumber.XResolution].DoubleValue;
                }
                return result;
            }
        }
        internal double YResolution {
            get {
                double result = 0.0;
                if (entries.ContainsKey(TiffTagNumber.YResolution)) {
                    result = (int)entries[TiffTagNumber.YResolution].DoubleValue;
                }
                return result;
            }
        }
        /// <summary>
        /// -1 when the tag is absent, as for Width; TileLength below does the same for its own tag.
        /// </summary>
        internal int TileWidth {
            get {
                int result = -1;
                if (entries.ContainsKey(TiffTagNumber.TileWidth)) {
                    result = (int)entries[TiffTagNumber.TileWidth].UnsignedValue;
                }
                return result;
            }
        }
        internal int TileLength {
            get {
                int result = -1;
                if (entries.ContainsKey(TiffTagNumber.TileLength)) {
                    result = (int)entries[TiffTagNumber.TileLength].UnsignedValue;
                }
                return result;
            }
        }
        /// <summary>
        /// Tiles win when both tile and strip tags are present. When neither complete pair exists,
        /// nothing is read and both lists stay empty.
        /// </summary>
        internal void ReadDataLayout() {
            if (entries.ContainsKey(TiffTagNumber.TileOffsets) && entries.ContainsKey(TiffTagNumber.TileByteCounts)) {
                ReadTiles();
            } else if (entries.ContainsKey(TiffTagNumber.StripOffsets) && entries.ContainsKey(TiffTagNumber.StripByteCounts)) {
                ReadStrips();
            }
        }
        /// <summary>
        /// Reads every tile into tiles in tag order. A count of 1 means the entry's value field is
        /// itself the single offset or byte count. A larger count means that field is the file
        /// offset of an array of 4-byte (Long) or 2-byte (any other type) values. Any failed check
        /// returns at once and keeps the tiles already added.
        /// </summary>
        internal void ReadTiles() {
            if (entries.ContainsKey(TiffTagNumber.TileOffsets) && entries.ContainsKey(TiffTagNumber.TileByteCounts)) {
                TiffIfdEntry offsetsEntry = entries[TiffTagNumber.TileOffsets];
                // Bounds the count by the stream length before allocating, so the array can be no
                // longer than the file; a 10,000-byte file allows at most 10,000 entries.
                if (!IsWithinStream(0L, offsetsEntry.IntegerValue)) {
                    return;
                }
                // These locals shadow the fields of the same names, so ReadTiles leaves the
                // stripOffsets and stripByteCounts fields untouched.
                uint[] stripOffsets = new uint[offsetsEntry.IntegerValue];
                int i;
                if (stripOffsets.Length == 1) {
                    stripOffsets[0] = offsetsEntry.UnsignedValue;
                } else {
                    long pos = streamReader.BaseStream.Seek(offsetsEntry.UnsignedValue, SeekOrigin.Begin);
                    for (i = 0; i < stripOffsets.Length; i++) {
                        if (offsetsEntry.FieldType == TiffFieldType.Long) {
                            stripOffsets[i] = streamReader.ReadUInt32();
                        } else {
                            stripOffsets[i] = streamReader.ReadUInt16();
                        }
                    }
                }
                TiffIfdEntry bytecountsEntry = entries[TiffTagNumber.TileByteCounts];
                if (!IsWithinStream(0L, bytecountsEntry.IntegerValue)) {
                    return;
                }
                uint[] stripByteCounts = new uint[bytecountsEntry.IntegerValue];
                if (stripByteCounts.Length == 1) {
                    stripByteCounts[0] = bytecountsEntry.UnsignedValue;
                } else {
                    long pos = streamReader.BaseStream.Seek(bytecountsEntry.UnsignedValue, SeekOrigin.Begin);
                    for (i = 0; i < stripByteCounts.Length; i++) {
                        if (bytecountsEntry.FieldType == TiffFieldType.Long) {
                            stripByteCounts[i] = streamReader.ReadUInt32();
                        } else {
                            stripByteCounts[i] = streamReader.ReadUInt16();
                        }
                    }
                }
                // Offsets and counts are paired by index, so a length mismatch stops the method
                // before any tile is read.
                if (stripByteCounts.Length != stripOffsets.Length) {
                    return;
                }
                for (i = 0; i < stripOffsets.Length; i++) {
                    // The whole tile must lie inside the stream before its buffer is allocated.
                    if (!IsWithinStream(stripOffsets[i], stripByteCounts[i])) {
                        return;
                    }
                    byte[] stripData = new byte[stripByteCounts[i]];
                    long pos = streamReader.BaseStream.Seek(stripOffsets[i], SeekOrigin.Begin);
                    // A short read stops the loop, and the partial tile is not added.
                    if (streamReader.BaseStream.Read(stripData, 0, stripData.Length) != stripData.Length) {
                        return;
                    }
                    tiles.Add(stripData);
                }
            }
        }
        /// <summary>
        /// Reads with the same rules as ReadTiles, but keeps the arrays in fields and reads no
        /// pixel data. It signals every failure by leaving stripOffsets null, and ReadStrips and
        /// both deferred handlers rely on that null test.
        /// </summary>
        private void ReadStripOffsets() {
            if (entries.ContainsKey(TiffTagNumber.StripOffsets) && entries.ContainsKey(TiffTagNumber.StripByteCounts)) {
                TiffIfdEntry offsetsEntry = entries[TiffTagNumber.StripOffsets];
                if (!IsWithinStream(0L, offsetsEntry.IntegerValue)) {
                    stripOffsets = null;
                    return;
                }
                stripOffsets = new uint[offsetsEntry.IntegerValue];
                int i;
                if (stripOffsets.Length == 1) {
                    stripOffsets[0] = offsetsEntry.UnsignedValue;
                } else {
                    long pos = streamReader.BaseStream.Seek(offsetsEntry.UnsignedValue, SeekOrigin.Begin);
                    for (i = 0; i < stripOffsets.Length; i++) {
                        if (offsetsEntry.FieldType == TiffFieldType.Long) {
                            stripOffsets[i] = streamReader.ReadUInt32();
                        } else {
                            stripOffsets[i] = streamReader.ReadUInt16();
                        }
                    }
                }
                TiffIfdEntry bytecountsEntry = entries[TiffTagNumber.StripByteCounts];
                if (!IsWithinStream(0L, bytecountsEntry.IntegerValue)) {
                    stripOffsets = null;
                    return;
                }
                stripByteCounts = new uint[bytecountsEntry.IntegerValue];
                if (stripByteCounts.Length == 1) {
                    stripByteCounts[0] = bytecountsEntry.UnsignedValue;
                } else {
                    long pos = streamReader.BaseStream.Seek(bytecountsEntry.UnsignedValue, SeekOrigin.Begin);
                    for (i = 0; i < stripByteCounts.Length; i++) {
                        if (bytecountsEntry.FieldType == TiffFieldType.Long) {
                            stripByteCounts[i] = streamReader.ReadUInt32();
                        } else {
                            stripByteCounts[i] = streamReader.ReadUInt16();
                        }
                    }
                }
                // After this step, a non-null stripOffsets means both arrays have one entry per
                // strip and every strip lies inside the stream.
                if (stripByteCounts.Length != stripOffsets.Length) {
                    stripOffsets = null;
                }
                if (stripOffsets != null) {
                    for (i = 0; i < stripOffsets.Length; i++) {
                        if (!IsWithinStream(stripOffsets[i], stripByteCounts[i])) {
                            stripOffsets = null;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True when the range from offset to offset + length lies inside the base stream. The last
        /// test compares length with the room left after offset instead of adding the two, so no
        /// sum is formed that could overflow. With a 100-byte stream, offset 90 with length 10
        /// passes, while length 11 fails because 11 &gt; 100 - 90.
        /// </summary>
        private bool IsWithinStream(long offset, long length) {
            long streamLength = streamReader.BaseStream.Length;
            return offset >= 0 && length >= 0 && offset <= streamLength && length <= streamLength - offset;
        }
        /// <summary>
        /// Loads each strip's bytes into strips once ReadStripOffsets has validated them. A short
        /// read returns and keeps the strips read before it.
        /// </summary>
        private void ReadStrips() {
            ReadStripOffsets();
            if (stripOffsets != null) {
                for (int i = 0; i < stripOffsets.Length; i++) {
                    byte[] stripData = new byte[stripByteCounts[i]];
                    streamReader.BaseStream.Seek(stripOffsets[i], SeekOrigin.Begin);
                    if (streamReader.BaseStream.Read(stripData, 0, stripData.Length) != stripData.Length) {
                        return;
                    }
                    strips.Add(stripData);
                }
            }
        }
        /// <summary>
        /// The TIFF ColorMap stores all red values, then all green, then all blue, each 16 bits
        /// wide; this method reorders them into interleaved RGB triples. The tag count sizes the
        /// array, and a third of it is the number of palette entries: 768 values give 256 entries.
        /// </summary>
        internal void ReadColorMap() {
            if (entries.ContainsKey(TiffTagNumber.ColorMap)) {
                TiffIfdEntry colormapEntry = entries[TiffTagNumber.ColorMap];
                if (!IsWithinStream(0L, colormapEntry.IntegerValue)) {
                    return;
                }
                colorMap = new byte[colormapEntry.IntegerValue];
                int n = colormapEntry.IntegerValue / 3;
                long pos = streamReader.BaseStream.Seek(colormapEntry.UnsignedValue, SeekOrigin.Begin);
                byte[] buffer2 = new byte[2];
                for (int i = 0; i < n; i++) {
                    streamReader.BaseStream.Read(buffer2, 0, buffer2.Length);
                    // The first byte read is taken as the high byte. Values up to 255 are kept as
                    // they are, and larger ones are scaled from 0..65535 to 0..255 with rounding.
                    // 65535 gives 255, and 32768 gives 255 * 32768 / 65535 + 0.5 = 128.00..., so
                    // 128.
                    int v = 256 * buffer2[0] + buffer2[1];
                    colorMap[3 * i] = v > 255 ? (byte)(255 * v / 65535.0 + 0.5) : (byte)v;
                }
                // The second pass fills the green slot of each triple and the third pass the blue
                // slot, each reading on from where the previous pass stopped.
                for (int i = 0; i < n; i++) {
                    streamReader.BaseStream.Read(buffer2, 0, buffer2.Length);
                    int v = 256 * buffer2[0] + buffer2[1];
                    colorMap[3 * i + 1] = v > 255 ? (byte)(255 * v / 65535.0 + 0.5) : (byte)v;
                }
                for (int i = 0; i < n; i++) {
                    int numBytes = streamReader.BaseStream.Read(buffer2, 0, buffer2.Length);
                    int v = 256 * buffer2[0] + buffer2[1];
                    colorMap[3 * i + 2] = v > 255 ? (byte)(255 * v / 65535.0 + 0.5) : (byte)v;
                }
            }
        }
        /// <summary>
        /// A single value sits in the entry itself. More values are read from the offset the entry
        /// holds, as 2-byte values for Short and 4-byte values for any other type. Only
        /// bitsPerSample[0] becomes BitsPerComponent; the LZW path also uses the array length as
        /// its Colors count.
        /// </summary>
        internal void ReadBitsPerSample() {
            if (entries.ContainsKey(TiffTagNumber.BitsPerSample)) {
                TiffIfdEntry bitspersampleEntry = entries[TiffTagNumber.BitsPerSample];
                if (bitspersampleEntry.IntegerValue == 1) {
                    bitsPerSample = new uint[1];
                    bitsPerSample[0] = bitspersampleEntry.UnsignedValue;
                } else {
                    streamReader.BaseStream.Seek(bitspersampleEntry.UnsignedValue, SeekOrigin.Begin);
                    bitsPerSample = new uint[bitspersampleEntry.IntegerValue];
                    for (int i = 0; i < bitspersampleEntry.IntegerValue; i++) {
                        if (bitspersampleEntry.FieldType == TiffFieldType.Short) {
                            bitsPerSample[i] = streamReader.ReadUInt16();
                        } else {
                            bitsPerSample[i] = streamReader.ReadUInt32();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads ExtraSamples by the same rules. Elsewhere only whether extraSamples is null
        /// matters: any extra sample makes the decoding paths split the data into 4-byte groups,
        /// keeping three bytes for the image and, for the mask, the fourth.
        /// </summary>
        internal void ReadSampleValues() {
            if (entries.ContainsKey(TiffTagNumber.ExtraSamples)) {
                TiffIfdEntry samplevaluesEntry = entries[TiffTagNumber.ExtraSamples];
                if (samplevaluesEntry.IntegerValue == 1) {
                    extraSamples = new uint[1];
                    extraSamples[0] = samplevaluesEntry.UnsignedValue;
                } else {
                    streamReader.BaseStream.Seek(samplevaluesEntry.UnsignedValue, SeekOrigin.Begin);
                    extraSamples = new uint[samplevaluesEntry.IntegerValue];
                    for (int i = 0; i < samplevaluesEntry.IntegerValue; i++) {
                        if (samplevaluesEntry.FieldType == TiffFieldType.Short) {
                            extraSamples[i] = streamReader.ReadUInt16();
                        } else {
                            extraSamples[i] = streamReader.ReadUInt32();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the photometric mode, compression and predictor from the tags into fields, builds
        /// the stream with BuildImageStream, then adds ColorSpace. Throws TiffDecodeException when
        /// PhotometricInterpretation is absent. The flag is handed on to BuildImageStream
        /// unchanged.
        /// </summary>
        internal PdfCosStream CreateImageStream(bool lastVariable) {
            TiffIfdEntry colorspaceEntry = null;
            photometric = TiffPhotometricMode.WhiteIsZero;
            if (!entries.ContainsKey(TiffTagNumber.PhotometricInterpretation)) {
                throw new TiffDecodeException("Invalid TIFF frame, unknown colorspace.");
            }
            colorspaceEntry = entries[TiffTagNumber.PhotometricInterpretation];
            // The tag value is cast straight to the enum, so a value outside the five cases
            // handled below leaves the stream without a ColorSpace key.
            photometric = (TiffPhotometricMode)(int)colorspaceEntry.UnsignedValue;
            compression = TiffCompression.Uncompressed;
            if (entries.ContainsKey(TiffTagNumber.Compression)) {
                TiffIfdEntry compressionEntry = entries[TiffTagNumber.Compression];
                compression = (TiffCompression)(int)compressionEntry.UnsignedValue;
            }
            predictor = 1;
            if (entries.ContainsKey(TiffTagNumber.Predictor)) {
                TiffIfdEntry samplesperpixelEntry = entries[TiffTagNumber.Predictor];
                predictor = (int)samplesperpixelEntry.UnsignedValue;
            }
            // BuildImageStream gets the just-assigned fields as arguments; in deferred mode its
            // handlers read the same fields directly later on.
            PdfCosStream result = BuildImageStream(compression, predictor, photometric, lastVariable);
            switch (photometric) {
                // Both grey modes map to DeviceGray, and no Decode array is added here for
                // WhiteIsZero.
                case TiffPhotometricMode.WhiteIsZero:
                case TiffPhotometricMode.BlackIsZero:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case TiffPhotometricMode.RGB:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case TiffPhotometricMode.Palette:
                    // With a palette read, ColorSpace becomes [/Indexed /DeviceRGB hival palette],
                    // where hival is the last index: 768 palette bytes give 768 / 3 - 1 = 255. The
                    // palette bytes go through Filter.QuoteResource into a stream marked
                    // FlateDecode. Without a palette, the image falls back to DeviceGray.
                    if (colorMap != null) {
                        PdfCosStream paletteStream = new PdfCosStream();
                        paletteStream[PdfNames.Filter] = PdfNames.FlateDecode;
                        paletteStream.InternalStream = Filter.QuoteResource(new MemoryStream(colorMap));
                        PdfCosArray indexedArray = new PdfCosArray();
                        indexedArray.Add(PdfNames.Indexed);
                        indexedArray.Add(PdfNames.DeviceRGB);
                        indexedArray.Add(new PdfCosNumber(colorMap.Length / 3 - 1));
                        indexedArray.Add(paletteStream);
                        result[PdfNames.ColorSpace] = indexedArray;
                    } else {
                        result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    }
                    break;
                case TiffPhotometricMode.CMYK:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
                    break;
            }
            return result;
        }
        /// <summary>
        /// Creates the image dictionary and, when loading is not deferred, its data. The parameters
        /// are the compression, the predictor, the photometric mode and the flag for
        /// DeferredLengthStream. Each compression branch sets Filter, plus InternalStream when not
        /// deferred. A mask stream collects alpha bytes when extra samples exist.
        /// </summary>
        private PdfCosStream BuildImageStream(TiffCompression lastVariable, int valuesPosition, TiffPhotometricMode variableCache, bool variableLength) {
            PdfCosStream result = null;
            if (!this.deferredLoading) {
                result = new PdfCosStream();
            } else {
                // The main image passes false as the second argument whenever extra samples exist,
                // while the mask stream further down always passes the caller's flag.
                // WriteImageData is attached to sessionCollection, so the pixel data is produced
                // when that delegate runs, not in this method.
                result = new DeferredLengthStream(streamReader.BaseStream, (extraSamples != null) ? false : variableLength);
                ((DeferredLengthStream)result).sessionCollection += WriteImageData;
            }
            result[PdfNames.Subtype] = PdfNames.Image;
            result[PdfNames.Width] = new PdfCosNumber(Width);
            result[PdfNames.Height] = new PdfCosNumber(Height);
            // BitsPerComponent comes from the first BitsPerSample value. The three fax codings
            // fall back to 1 without the tag, and any other frame without it throws.
            if (bitsPerSample != null) {
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(bitsPerSample[0]);
            } else if (lastVariable == TiffCompression.CCITT1D || lastVariable == TiffCompression.Group3Fax || lastVariable == TiffCompression.Group4Fax) {
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(1);
            } else {
                throw new TiffDecodeException("BitsPerComponent cannot be determined for TIFF image.");
            }
            // Created only when extra samples exist; ExtractRgbAndAlpha appends one alpha byte per
            // pixel to it.
            Stream pixelMask16bit = null;
            if (extraSamples != null) {
                pixelMask16bit = new PdfBlockStream();
                maskHasAlpha = false;
            }
            // Decoded pixel bytes of all strips, appended in order, before Filter.QuoteResource or
            // CcittEncoder turns them into the stored data.
            PdfBlockStream imageData = new PdfBlockStream();
            switch (lastVariable) {
                // Strips are joined in order; with extra samples, each strip is first split into
                // RGB and alpha. Filter is set even in deferred mode, because WriteImageData
                // writes the data through a ZlibStreamCodec in compress mode.
                case TiffCompression.Uncompressed:
                    if (!this.deferredLoading) {
                        if (extraSamples != null) {
                            for (int i = 0; i < strips.Count; i++) {
                                Stream inputStream = new MemoryStream(strips[i]);
                                ExtractRgbAndAlpha(inputStream, variableCache, pixelMask16bit).WriteTo(imageData);
                            }
                        } else {
                            for (int i = 0; i < strips.Count; i++) {
                                imageData.Write(strips[i], 0, strips[i].Length);
                            }
                        }
                        imageData.Position = 0L;
                        result.InternalStream = Filter.QuoteResource(imageData);
                    }
                    result[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                // Each strip goes through Filter.SplitControl on its own, then through RGBA
                // splitting when extra samples exist, and the results are appended in strip order.
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Zip:
                    if (!this.deferredLoading) {
                        for (int i = 0; i < strips.Count; i++) {
                            PdfBlockStream flateResult = Filter.SplitControl(new MemoryStream(strips[i]));
                            if (extraSamples != null) {
                                flateResult = ExtractRgbAndAlpha(flateResult, variableCache, pixelMask16bit);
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
                    if (!this.deferredLoading) {
                        PdfCosDictionary lzwParameters = new PdfCosDictionary();
                        // bitsPerSample is used here without a null test. That holds because LZW
                        // is not a fax coding, so a frame without the tag has already thrown
                        // above.
                        lzwParameters[PdfNames.Colors] = new PdfCosNumber(bitsPerSample.Length);
                        lzwParameters[PdfNames.BitsPerComponent] = new PdfCosNumber(bitsPerSample[0]);
                        lzwParameters[PdfNames.Columns] = result[PdfNames.Width];
                        lzwParameters[PdfNames.Predictor] = new PdfCosNumber(2);
                        LzwFilter lzwFilter = new LzwFilter(null);
                        for (int i = 0; i < strips.Count; i++) {
                            lzwFilter.QuoteResource(null, false);
                            PdfBlockStream lzwResult = lzwFilter.PublishServer(new MemoryStream(strips[i]));
                            // With TIFF Predictor 2, each decoded strip also goes through
                            // Filter.SplitQueue with these parameters: Predictor 2, Colors from
                            // the BitsPerSample count, the bits of the first sample and Columns
                            // equal to Width. For an 8-bit RGB image that is 3 colours of 8 bits.
                            if (valuesPosition == 2) {
                                PdfBlockStream result2 = new PdfBlockStream();
                                Filter.SplitQueue(lzwResult, lzwParameters, result2);
                                lzwResult = result2;
                            }
                            if (extraSamples != null) {
                                lzwResult = ExtractRgbAndAlpha(lzwResult, variableCache, pixelMask16bit);
                            }
                            lzwResult.WriteTo(imageData);
                        }
                        imageData.Position = 0L;
                        // A 1-bit LZW image is stored re-encoded by CcittEncoder under
                        // CCITTFaxDecode, with K -1 and BlackIs1 false, replacing the FlateDecode
                        // filter set above. The encoder is told whether the frame is WhiteIsZero.
                        // Deeper images keep FlateDecode.
                        if (bitsPerSample[0] == 1) {
                            CcittEncoder ccittFilter = new CcittEncoder(Width, Height, imageData, variableCache == TiffPhotometricMode.WhiteIsZero);
                            result.InternalStream = ccittFilter.Encode();
                            PdfCosDictionary ccittParameters = new PdfCosDictionary();
                            ccittParameters[PdfNames.Columns] = new PdfCosNumber(Width);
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
                        // For decoding the input, K is 0 for Group3Fax, 1 for CCITT1D and -1 for
                        // Group4Fax. BlackIs1 is true only for WhiteIsZero frames.
                        PdfCosDictionary ccittParameters = new PdfCosDictionary();
                        ccittParameters[PdfNames.Columns] = new PdfCosNumber(Width);
                        ccittParameters[PdfNames.K] = new PdfCosNumber((lastVariable == TiffCompression.Group3Fax) ? 0 : ((lastVariable == TiffCompression.CCITT1D) ? 1 : (-1)));
                        if (variableCache == TiffPhotometricMode.WhiteIsZero) {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(true);
                        } else {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                        }
                        if (!this.deferredLoading) {
                            // Group4Fax and CCITT1D strips are decoded by TiffCcittConverter. By
                            // its parameter order, Width is the line width, Height the total rows,
                            // RowsPerStrip (0 when absent) the rows per strip and FillOrder (1
                            // when absent) the bit order. Height 100 with RowsPerStrip 30 gives
                            // strips of 30, 30, 30 and 10 rows; with 0, the first strip gets all
                            // rows.
                            if (lastVariable == TiffCompression.Group4Fax || lastVariable == TiffCompression.CCITT1D) {
                                int nRowsPerStrip = 0;
                                int rowStart = 1;
                                if (entries.ContainsKey(TiffTagNumber.RowsPerStrip)) {
                                    nRowsPerStrip = (int)entries[TiffTagNumber.RowsPerStrip].UnsignedValue;
                                }
                                if (entries.ContainsKey(TiffTagNumber.FillOrder)) {
                                    rowStart = (int)entries[TiffTagNumber.FillOrder].UnsignedValue;
                                }
                                TiffCcittConverter dataStream = new TiffCcittConverter(lastVariable, Width, Height, nRowsPerStrip, strips, rowStart);
                                imageData = dataStream.ListResource();
                            } else {
                                // Group3Fax strips go through one CcittFaxDecoder, with Rows taken
                                // from RowsPerStrip and Reset called between strips. Rows is set
                                // to null afterwards, because this same dictionary object becomes
                                // the stored DecodeParms.
                                if (entries.ContainsKey(TiffTagNumber.RowsPerStrip)) {
                                    ccittParameters[PdfNames.Rows] = new PdfCosNumber(entries[TiffTagNumber.RowsPerStrip].UnsignedValue);
                                }
                                CcittFaxDecoder reader = new CcittFaxDecoder(ccittParameters);
                                for (int i = 0; i < strips.Count; i++) {
                                    PdfBlockStream result2 = new PdfBlockStream();
                                    reader.Decode(new PdfMemoryStream(strips[i]), result2);
                                    result2.WriteTo(imageData);
                                    reader.Reset();
                                }
                                ccittParameters[PdfNames.Rows] = null;
                            }
                            // Both fax paths end with raw rows for the whole image, which
                            // CcittEncoder encodes as one piece. The file's strip boundaries and
                            // FillOrder therefore do not reach the stored data.
                            imageData.Position = 0L;
                            CcittEncoder ccittEncoder = new CcittEncoder(Width, Height, imageData, false);
                            result.InternalStream = ccittEncoder.Encode();
                        }
                        result[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                        // The K chosen above serves only the decoding. The stored dictionary
                        // always ends with K -1, and in both the immediate and the deferred path
                        // its data comes from CcittEncoder.
                        ccittParameters[PdfNames.K] = new PdfCosNumber(-1.0);
                        result[PdfNames.DecodeParms] = ccittParameters;
                        break;
                    }
                case TiffCompression.JPEG:
                    break;
                case TiffCompression.JPEG2:
                    break;
            }
            // When every alpha byte was 255, the mask adds nothing, so it is emptied and no SMask
            // is attached. In deferred mode the alpha bytes are not known yet, so an SMask is
            // created whenever extra samples exist.
            if (pixelMask16bit != null && !maskHasAlpha) {
                pixelMask16bit.SetLength(0L);
            }
            if (pixelMask16bit != null && pixelMask16bit.Length > 0L || (this.deferredLoading && extraSamples != null)) {
                PdfCosStream sMask = null;
                if (this.deferredLoading) {
                    // WriteAlphaData supplies this mask's data when the delegate runs; the mask is
                    // an 8-bit DeviceGray image of the same size as the main image.
                    sMask = new DeferredLengthStream(streamReader.BaseStream, variableLength);
                    ((DeferredLengthStream)sMask).sessionCollection += WriteAlphaData;
                } else {
                    sMask = new PdfCosStream();
                }
                sMask[PdfNames.Width] = new PdfCosNumber(Width);
                sMask[PdfNames.Height] = new PdfCosNumber(Height);
                sMask[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                sMask[PdfNames.Subtype] = PdfNames.Image;
                sMask[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                sMask[PdfNames.Filter] = PdfNames.FlateDecode;
                if (!this.deferredLoading) {
                    sMask.InternalStream = Filter.QuoteResource(pixelMask16bit);
                }
                result[PdfNames.SMask] = sMask;
            }
            return result;
        }
        /// <summary>
        /// Splits interleaved RGBA rows into RGB rows and appends each alpha byte to the mask
        /// stream when one is given. Only RGB sets a row size; for other modes both buffers are
        /// empty, a read into a zero-length buffer returns 0, and the result is empty. Each pass
        /// handles one row of width pixels, and the count Read returns is only tested against zero.
        /// </summary>
        private PdfBlockStream ExtractRgbAndAlpha(Stream lastVariable, TiffPhotometricMode valuesPosition, Stream variableCache) {
            PdfBlockStream result = new PdfBlockStream();
            int inputStride = 0;
            int outputStride = 0;
            int width = Width;
            bool hasAlpha = false;
            if (valuesPosition == TiffPhotometricMode.RGB) {
                inputStride = 4 * width;
                outputStride = 3 * width;
            }
            byte[] inputBuffer = new byte[inputStride];
            byte[] outputBuffer = new byte[outputStride];
            while (lastVariable.Read(inputBuffer, 0, inputBuffer.Length) > 0) {
                // Width 2 turns R1 G1 B1 A1 R2 G2 B2 A2 into R1 G1 B1 R2 G2 B2, with A1 A2 going
                // to the mask.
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
            // maskHasAlpha is only ever raised here; BuildImageStream clears it before the strips
            // are processed.
            if (hasAlpha) {
                maskHasAlpha = true;
            }
            return result;
        }
        /// <summary>
        /// Deferred handler for the main image. It always rereads the strip offsets, then streams
        /// each strip from the source in chunks of up to bufSize bytes. When extra samples exist,
        /// it drops the fourth byte of each 4-byte group, then feeds the bytes to a ZlibStreamCodec
        /// compressor writing into buffer3. The fax codings are instead decoded, re-encoded with
        /// CcittEncoder and written in one piece. Nothing is written when the offsets fail
        /// validation.
        /// </summary>
        private void WriteImageData(Stream lastVariable, PdfSaveContext valuesPosition, long variableCache) {
            ReadStripOffsets();
            if (stripOffsets == null) {
                return;
            }
            const int bufSize = 1024 * 1024;
            byte[] inBuffer = new byte[bufSize];
            byte[] workingBuffer = new byte[bufSize];
            // rgbStream writes into this fixed array. Its position is reset before each codec
            // call, so the bytes that call wrote sit at the start of buffer3, and the position
            // afterwards counts them; those bytes go to DeployClient.
            byte[] buffer3 = new byte[5242880];
            MemoryStream rgbStream = new MemoryStream(buffer3);
            ZlibStreamCodec tempWriter = new ZlibStreamCodec(rgbStream, ZlibCodecMode.Compress, DeflateCompressionLevel.Default);
            int numBytesRead = 0;
            int mainWidth = 0;
            TiffCompression compression = this.compression;
            int i;
            switch (compression) {
                case TiffCompression.Uncompressed:
                    // CloseActivator receives the given number before the first chunk, and
                    // FormatDrive runs after the last one; every compressed chunk in between goes
                    // through DeployClient.
                    valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                    for (i = 0; i < stripOffsets.Length; i++) {
                        long ret = lastVariable.Seek(stripOffsets[i], SeekOrigin.Begin);
                        SubStream inStream = new SubStream(lastVariable, stripByteCounts[i]);
                        numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                        while (numBytesRead > 0) {
                            if (extraSamples != null) {
                                mainWidth = 0;
                                // Keeps bytes 0 to 2 of each 4-byte pixel, so a full 1,000-byte
                                // chunk yields 750 RGB bytes.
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
                    // After all strips, JoinSymbol and SortConnection run with the position reset
                    // first, so whatever the codec still writes then reaches DeployClient like the
                    // chunks did.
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
                        // Each chunk is decompressed into memoryStream, whose Buffer and Position
                        // give the bytes that call produced; the position is reset before each
                        // call, so only the newest output is used. After each strip, JoinSymbol
                        // and SortConnection run on the decompressor, and its last output is
                        // handled the same way.
                        PdfMemoryStream memoryStream = new PdfMemoryStream(1024 * 1024 * 8);
                        ZlibStreamCodec reader2 = new ZlibStreamCodec(memoryStream, ZlibCodecMode.Decompress, DeflateCompressionLevel.Default);
                        valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                        for (i = 0; i < stripOffsets.Length; i++) {
                            long ret = lastVariable.Seek(stripOffsets[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, stripByteCounts[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                memoryStream.Position = 0L;
                                int readNumBytes = reader2.ChangePlugin(inBuffer, 0, numBytesRead);
                                workingBuffer2 = memoryStream.Buffer;
                                numBytes = memoryStream.Position;
                                if (extraSamples != null) {
                                    mainWidth = 0;
                                    int j;
                                    // The bounds tests keep a trailing partial group from reading
                                    // past numBytes, so 10 bytes give 3 + 3 + 2 = 8 kept bytes.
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
                                if (extraSamples != null) {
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
                        // decoderInStream wraps inBuffer itself, so each chunk read into inBuffer
                        // is what the decoder sees after the position reset. The decoder is
                        // prepared once per strip by QuoteResource(null, true) and BeginDecode,
                        // and SplitQueue runs before each chunk's Decode.
                        MemoryStream decoderInStream = new MemoryStream(inBuffer);
                        PdfMemoryStream decoderOutStream = new PdfMemoryStream(1024 * 1024 * 8);
                        LzwFilter decoder = new LzwFilter(null, true);
                        byte[] workingBuffer2 = null;
                        long numBytes = 0L;
                        int[] sample = new int[5];
                        int sampleRow = 0;
                        int vows = 0;
                        // Samples per pixel are 3 for RGB, 4 for CMYK and 1 for any other mode,
                        // plus one when extra samples exist. That gives at most 5, the size of
                        // sample.
                        int numSamplesPerPixel = 1;
                        TiffPhotometricMode colorProfileColorSpace = this.photometric;
                        if (colorProfileColorSpace == TiffPhotometricMode.RGB) {
                            numSamplesPerPixel = 3;
                        } else if (colorProfileColorSpace == TiffPhotometricMode.CMYK) {
                            numSamplesPerPixel = 4;
                        }
                        if (extraSamples != null) {
                            numSamplesPerPixel++;
                        }
                        int width = Width;
                        valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                        for (i = 0; i < stripOffsets.Length; i++) {
                            // The predictor state starts over for every strip, since each TIFF
                            // strip begins on a new row.
                            sample[4] = sample[3] = sample[2] = sample[1] = sample[0] = 0;
                            sampleRow = 0;
                            vows = 0;
                            decoder.QuoteResource(null, true);
                            decoder.BeginDecode();
                            long ret = lastVariable.Seek(stripOffsets[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, stripByteCounts[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                decoderInStream.Position = 0L;
                                decoderOutStream.Position = 0L;
                                decoder.SplitQueue();
                                decoder.Decode(decoderInStream, decoderOutStream);
                                workingBuffer2 = decoderOutStream.Buffer;
                                numBytes = decoderOutStream.Position;
                                // Undoes horizontal differencing: each byte adds the last decoded
                                // value of the same sample, modulo 256, and the state resets after
                                // width * numSamplesPerPixel bytes, the end of a row. RGB bytes 10
                                // 20 30 5 5 5 become 10 20 30 15 25 35. sample and sampleRow carry
                                // over between chunks of the same strip.
                                if (predictor == 2) {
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
                                if (extraSamples != null) {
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
                        // Chooses K and BlackIs1 as BuildImageStream does. The decoded rows are
                        // likewise re-encoded with CcittEncoder, then passed to UnregisterToolbar
                        // with the given number and written to the output in one piece.
                        PdfCosDictionary ccittParameters = new PdfCosDictionary();
                        ccittParameters[PdfNames.Columns] = new PdfCosNumber(Width);
                        ccittParameters[PdfNames.K] = new PdfCosNumber((this.compression == TiffCompression.CCITT1D) ? 1 : ((this.compression == TiffCompression.Group3Fax) ? 0 : (-1)));
                        if (this.photometric == TiffPhotometricMode.WhiteIsZero) {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(true);
                        } else {
                            ccittParameters[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                        }
                        int nRowsPerStrip = 0;
                        int rowStart = 1;
                        if (entries.ContainsKey(TiffTagNumber.RowsPerStrip)) {
                            nRowsPerStrip = (int)entries[TiffTagNumber.RowsPerStrip].UnsignedValue;
                        }
                        if (entries.ContainsKey(TiffTagNumber.FillOrder)) {
                            rowStart = (int)entries[TiffTagNumber.FillOrder].UnsignedValue;
                        }
                        PdfBlockStream imageData = new PdfBlockStream();
                        // Each strip is read whole and converted on its own. mainNumRowsPerStrip
                        // is the rows left, capped at RowsPerStrip, so Height 100 with
                        // RowsPerStrip 30 converts 30, 30, 30 and 10 rows. With RowsPerStrip 0,
                        // every strip is given the full Height.
                        if (this.compression == TiffCompression.Group4Fax || this.compression == TiffCompression.CCITT1D) {
                            List<byte[]> stripData = new List<byte[]>();
                            int mainHeight = Height;
                            int mainNumRowsPerStrip = Height;
                            for (int i2 = 0; i2 < stripOffsets.Length; i2++) {
                                long ret = lastVariable.Seek(stripOffsets[i2], SeekOrigin.Begin);
                                byte[] buffer2 = new byte[stripByteCounts[i2]];
                                int num = lastVariable.Read(buffer2, 0, buffer2.Length);
                                stripData.Clear();
                                stripData.Add(buffer2);
                                if (nRowsPerStrip != 0) {
                                    mainNumRowsPerStrip = Math.Min(mainHeight, nRowsPerStrip);
                                }
                                TiffCcittConverter binWriter = new TiffCcittConverter(this.compression, Width, mainNumRowsPerStrip, nRowsPerStrip, stripData, rowStart);
                                PdfBlockStream result = binWriter.ListResource();
                                result.WriteTo(imageData);
                                mainHeight -= nRowsPerStrip;
                            }
                        } else {
                            // Group3Fax strips pass through one CcittFaxDecoder, with Reset called
                            // between strips. The loop count comes from the strips list, while the
                            // data is reread through stripOffsets.
                            if (nRowsPerStrip != 0) {
                                ccittParameters[PdfNames.Rows] = new PdfCosNumber(nRowsPerStrip);
                            }
                            CcittFaxDecoder reader2 = new CcittFaxDecoder(ccittParameters);
                            for (i = 0; i < strips.Count; i++) {
                                long ret = lastVariable.Seek(stripOffsets[i], SeekOrigin.Begin);
                                SubStream inStream = new SubStream(lastVariable, stripByteCounts[i]);
                                PdfBlockStream result = new PdfBlockStream();
                                reader2.Decode(inStream, result);
                                result.WriteTo(imageData);
                                reader2.Reset();
                            }
                            ccittParameters[PdfNames.Rows] = null;
                        }
                        imageData.Position = 0L;
                        CcittEncoder ccittEncoder = new CcittEncoder(Width, Height, imageData, false);
                        imageData = (PdfBlockStream)ccittEncoder.Encode();
                        imageData = (PdfBlockStream)valuesPosition.SecurityHandler.UnregisterToolbar(imageData, (int)variableCache, 0);
                        imageData.WriteTo(valuesPosition.Stream);
                        break;
                    }
            }
        }
        /// <summary>
        /// Deferred handler for the SMask. It reads the same strips as WriteImageData but keeps
        /// only the fourth byte of each 4-byte group, then compresses and hands on those alpha
        /// bytes the same way. The fax codings write nothing here.
        /// </summary>
        private void WriteAlphaData(Stream lastVariable, PdfSaveContext valuesPosition, long variableCache) {
            // Rereads the offsets only when they are missing, so offsets already set by
            // WriteImageData are reused.
            if (stripOffsets == null) {
                ReadStripOffsets();
            }
            if (stripOffsets == null) {
                return;
            }
            const int bufSize = 1024 * 1024;
            byte[] inBuffer = new byte[bufSize];
            byte[] workingBuffer = new byte[bufSize];
            int minWidth = 0;
            byte[] buffer3 = new byte[5242880];
            MemoryStream alphaStream = new MemoryStream(buffer3);
            ZlibStreamCodec tempWriter = new ZlibStreamCodec(alphaStream, ZlibCodecMode.Compress, DeflateCompressionLevel.Default);
            int numBytesRead = 0;
            TiffCompression compression = this.compression;
            int i;
            switch (compression) {
                case TiffCompression.Uncompressed:
                    valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                    for (i = 0; i < stripOffsets.Length; i++) {
                        long ret = lastVariable.Seek(stripOffsets[i], SeekOrigin.Begin);
                        SubStream inStream = new SubStream(lastVariable, stripByteCounts[i]);
                        numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                        while (numBytesRead > 0) {
                            minWidth = 0;
                            // One alpha byte per pixel: a full 1,000-byte chunk gives 250.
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
                        for (i = 0; i < stripOffsets.Length; i++) {
                            long ret = lastVariable.Seek(stripOffsets[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, stripByteCounts[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                memoryStream.Position = 0L;
                                int readNumBytes = reader.ChangePlugin(inBuffer, 0, numBytesRead);
                                workingBuffer2 = memoryStream.Buffer;
                                numBytes = memoryStream.Position;
                                minWidth = 0;
                                // Only complete 4-byte groups contribute, so 10 bytes give 2 alpha
                                // bytes, taken from offsets 3 and 7.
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
                            // When the decompressor leaves no final output for a strip, the loop
                            // moves straight on to the next strip.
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
                        // Here the pixel size is 3, or 4 with extra samples, whatever the
                        // photometric mode, and sample has room for four values.
                        int numSamplesPerPixel = 3;
                        if (extraSamples != null) {
                            numSamplesPerPixel = 4;
                        }
                        int width = Width;
                        valuesPosition.SecurityHandler.CloseActivator((int)variableCache, 0);
                        for (i = 0; i < stripOffsets.Length; i++) {
                            sample[0] = sample[1] = sample[2] = sample[3] = 0;
                            sampleRow = 0;
                            vows = 0;
                            decoder.QuoteResource(null, true);
                            decoder.BeginDecode();
                            long ret = lastVariable.Seek(stripOffsets[i], SeekOrigin.Begin);
                            SubStream inStream = new SubStream(lastVariable, stripByteCounts[i]);
                            numBytesRead = inStream.Read(inBuffer, 0, inBuffer.Length);
                            while (numBytesRead > 0) {
                                decoderInStream.Position = 0L;
                                decoderOutStream.Position = 0L;
                                decoder.Decode(decoderInStream, decoderOutStream);
                                workingBuffer2 = decoderOutStream.Buffer;
                                numBytes = decoderOutStream.Position;
                                // The same horizontal-differencing undo as in WriteImageData,
                                // applied before the alpha bytes are picked out.
                                if (predictor == 2) {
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
