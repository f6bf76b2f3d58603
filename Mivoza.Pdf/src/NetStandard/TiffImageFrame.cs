/*
 * Reads one TIFF image directory's tables and pixel data from a shared stream and turns them into
 * a PDF image stream, with an optional soft-mask stream for alpha. Tags are looked up in the
 * Entries dictionary. ReadBitsPerSample, ReadExtraSamples, ReadColorMap and ReadImageData load the
 * tables and the strip or tile bytes, and CreateImageStream then builds the dictionary and its
 * data. In immediate mode the strips held in memory are decoded and re-encoded at once. In
 * deferred mode BuildImageStream returns an IndirectLengthStream whose childId event later runs
 * WriteImageData or WriteAlphaData, which stream strips from the source into the save context.
 * Each table or data read starts with a seek, so the shared stream's position is not kept between
 * calls.
 */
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
        /// <summary>
        /// When true, no pixel data is copied into memory at build time. BuildImageStream hooks
        /// WriteImageData, and WriteAlphaData when there are extra samples, so the data is read
        /// from the reader's stream during save.
        /// </summary>
        private bool _deferredLoading;
        private TiffCompression _compress;
        private TiffPhotometric _photometric;
        private int _predictor;
        /// <summary>
        /// This is the source of all bytes. Its BaseStream length bounds every count and offset
        /// check, and every table or data read here moves its position.
        /// </summary>
        private FontDataReader _reader;
        /// <summary>
        /// Directory entries are keyed by tag. The members of this class only look tags up, and
        /// they treat a missing tag as either a default value or nothing to do.
        /// </summary>
        private Dictionary<TiffTagCode, TiffDirectoryEntry> _ifdEntries;
        /// <summary>
        /// _rstripOffset and _rstripByteCount are parallel arrays filled by ReadStripOffsets. A
        /// null _rstripOffset is the signal that the strip data is unusable, so both strip
        /// consumers test it before touching _rstripByteCount.
        /// </summary>
        private uint[] _rstripOffset;
        private uint[] _rstripByteCount;
        private List<byte[]> _strips;
        private List<byte[]> _tiles;
        /// <summary>
        /// Holds the palette interleaved as R,G,B bytes per entry, scaled to 0..255 by
        /// ReadColorMap. CreateImageStream turns it into an Indexed color space.
        /// </summary>
        private byte[] _colorMap;
        /// <summary>
        /// Bit depth per channel. BuildImageStream uses element 0 as BitsPerComponent and the array
        /// length as the channel count in the LZW predictor parameters.
        /// </summary>
        private uint[] _bitsPerSample;
        /// <summary>
        /// Non-null once an ExtraSamples tag has been read. Its presence alone, not its values,
        /// switches the builders to treating each pixel as four bytes with alpha in the last one.
        /// </summary>
        private uint[] _extraSamples;
        /// <summary>
        /// ExtractRgbAndAlpha sets this once any alpha byte differs from 255, and nothing clears
        /// it, so it covers every strip processed so far. BuildImageStream drops the collected
        /// alpha while it stays false.
        /// </summary>
        private bool _mustCopyAlpha;

        /// <summary>
        /// The first argument is the reader used for all later seeks, and the second turns on
        /// deferred loading. The strip and tile lists start empty, so a frame whose data is never
        /// read builds an image with no pixel bytes.
        /// </summary>
        internal TiffImageFrame(FontDataReader pesDesigner, bool rgDataDesigner)
        {
            _reader = pesDesigner;
            _deferredLoading = rgDataDesigner;
            _ifdEntries = new Dictionary<TiffTagCode, TiffDirectoryEntry>();
            _strips = new List<byte[]>();
            _tiles = new List<byte[]>();
        }

        /// <summary>
        /// The dictionary is returned itself, not a copy, so entries added through it are what
        /// every other member reads.
        /// </summary>
        internal Dictionary<TiffTagCode, TiffDirectoryEntry> Entries
        {
            get { return _ifdEntries; }
        }

        /// <summary>
        /// ReadStrips fills this list in table order, and BuildImageStream concatenates the strips
        /// in that order, so list order is row order in the output.
        /// </summary>
        internal List<byte[]> Strips
        {
            get { return _strips; }
        }

        /// <summary>
        /// ReadTiles fills this list; BuildImageStream builds its data from Strips.
        /// </summary>
        internal List<byte[]> Tiles
        {
            get { return _tiles; }
        }

        internal byte[] ColorMap
        {
            get { return _colorMap; }
            set { _colorMap = value; }
        }

        internal uint[] BitsPerSample
        {
            get { return _bitsPerSample; }
            set { _bitsPerSample = value; }
        }

        internal uint[] ExtraSamples
        {
            get { return _extraSamples; }
            set { _extraSamples = value; }
        }

        /// <summary>
        /// Returns -1 when the ImageWidth tag is absent. BuildImageStream writes the value straight
        /// into the PDF Width, and ExtractRgbAndAlpha sizes its row buffers from it.
        /// </summary>
        internal int Width
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.ImageWidth))
                    v = (int)_ifdEntries[TiffTagCode.ImageWidth].ValueOrOffset;

                return v;
            }
        }

        /// <summary>
        /// Returns -1 when ImageLength is absent. This value becomes the PDF Height and is passed
        /// to CcittEncoder.
        /// </summary>
        internal int Height
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.ImageLength))
                    v = (int)_ifdEntries[TiffTagCode.ImageLength].ValueOrOffset;

                return v;
            }
        }

        /// <summary>
        /// Returns 0 when the tag is absent. The stored rational goes through an int cast before it
        /// is widened to double.
        /// </summary>
        internal double XResolution
        {
            get
            {
                double v = 0;

                if (_ifdEntries.ContainsKey(TiffTagCode.XResolution))
                    v = (int)_ifdEntries[TiffTagCode.XResolution].RationalValue;

                return v;
            }
        }

        /// <summary>
        /// Returns 0 when YResolution is absent, with the same int cast as XResolution.
        /// </summary>
        internal double YResolution
        {
            get
            {
                double v = 0;

                if (_ifdEntries.ContainsKey(TiffTagCode.YResolution))
                    v = (int)_ifdEntries[TiffTagCode.YResolution].RationalValue;

                return v;
            }
        }

        /// <summary>
        /// Returns -1 when the TileWidth tag is absent, the same sentinel that Width uses.
        /// </summary>
        internal int TileWidth
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.TileWidth))
                    v = (int)_ifdEntries[TiffTagCode.TileWidth].ValueOrOffset;

                return v;
            }
        }

        /// <summary>
        /// Returns -1 when TileLength is absent.
        /// </summary>
        internal int TileLength
        {
            get
            {
                int v = -1;

                if (_ifdEntries.ContainsKey(TiffTagCode.TileLength))
                    v = (int)_ifdEntries[TiffTagCode.TileLength].ValueOrOffset;

                return v;
            }
        }

        /// <summary>
        /// Tiles win when both tile tags are present, and strips are then not read at all. A
        /// directory with only one of the two tile tags falls through to the strip check. If
        /// neither pair of tags is present, nothing is read and both lists stay empty.
        /// </summary>
        internal void ReadImageData()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.TileOffsets))
            {
                if (_ifdEntries.ContainsKey(TiffTagCode.TileByteCounts))
                {
                    ReadTiles();
                    return;
                }
            }

            if (_ifdEntries.ContainsKey(TiffTagCode.StripOffsets) && _ifdEntries.ContainsKey(TiffTagCode.StripByteCounts))
                ReadStrips();
        }

        /// <summary>
        /// Loads every tile's bytes into _tiles. When an offset or byte-count table has one entry,
        /// the value sits in ValueOrOffset itself. Otherwise ValueOrOffset is the file position of
        /// an array whose entries are 32-bit for Long and 16-bit for any other data type. A failed
        /// check returns early and keeps the tiles already added, so _tiles can hold only the first
        /// part of the image.
        /// </summary>
        internal void ReadTiles()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.TileOffsets))
            {
                if (_ifdEntries.ContainsKey(TiffTagCode.TileByteCounts))
                {
                    TiffDirectoryEntry rstripOffsetId = _ifdEntries[TiffTagCode.TileOffsets];

                    // This is a size check before allocating: the entry's element count must not
                    // exceed the stream's byte length, so an array of that count is never
                    // requested for a tiny file.
                    if (!CountFitsInStream(rstripOffsetId))
                        return;

                    uint[] offsetCounts = new uint[rstripOffsetId.Count];
                    TiffDirectoryEntry rstripByteCountId;
                    uint[] byteCounts;

                    // For example, a single tile at position 4096 stores 4096 in ValueOrOffset
                    // directly, while three tiles store the position of a table that holds three
                    // offsets.
                    if (offsetCounts.Length == 1)
                    {
                        offsetCounts[0] = rstripOffsetId.ValueOrOffset;
                    }
                    else
                    {
                        // Seeks to the table and reads Count entries one after another at the
                        // width given by the entry's data type.
                        _reader.BaseStream.Seek((long)rstripOffsetId.ValueOrOffset, SeekOrigin.Begin);

                        for (int a = 0; a < offsetCounts.Length; ++a)
                        {
                            if (rstripOffsetId.DataType == TiffDataType.Long)
                            {
                                offsetCounts[a] = _reader.ReadUInt32();
                            }
                            else
                            {
                                offsetCounts[a] = _reader.ReadUInt16();
                            }
                        }
                    }

                    rstripByteCountId = _ifdEntries[TiffTagCode.TileByteCounts];

                    if (!CountFitsInStream(rstripByteCountId))
                        return;

                    byteCounts = new uint[rstripByteCountId.Count];

                    if (byteCounts.Length == 1)
                    {
                        byteCounts[0] = rstripByteCountId.ValueOrOffset;
                    }
                    else
                    {
                        _reader.BaseStream.Seek((long)rstripByteCountId.ValueOrOffset, SeekOrigin.Begin);

                        for (int a = 0; a < byteCounts.Length; ++a)
                        {
                            if (rstripByteCountId.DataType == TiffDataType.Long)
                            {
                                byteCounts[a] = _reader.ReadUInt32();
                            }
                            else
                            {
                                byteCounts[a] = _reader.ReadUInt16();
                            }
                        }
                    }

                    // Offsets and byte counts pair up by index, so tables of different lengths end
                    // the read before any tile is loaded.
                    if (byteCounts.Length != offsetCounts.Length)
                        return;

                    for (int a = 0; a < offsetCounts.Length; ++a)
                    {
                        // Stops at the first tile whose byte range runs past the end of the
                        // stream; the tiles before it stay in _tiles.
                        if (!FitsInStream(offsetCounts[a], byteCounts[a]))
                            return;

                        // FitsInStream has already capped the count at int.MaxValue, so this cast
                        // cannot wrap to a negative size.
                        byte[] strip = new byte[(int)byteCounts[a]];

                        _reader.BaseStream.Seek((long)offsetCounts[a], SeekOrigin.Begin);

                        // A short read, returning fewer bytes than the count, ends the loop
                        // without adding the partial tile.
                        if (_reader.BaseStream.Read(strip, 0, strip.Length) != strip.Length)
                            return;

                        _tiles.Add(strip);
                    }
                }
            }
        }

        /// <summary>
        /// Fills _rstripOffset and _rstripByteCount from the StripOffsets and StripByteCounts tags,
        /// using the same inline-or-table rule as ReadTiles. ReadStrips calls it, and in deferred
        /// mode WriteImageData and WriteAlphaData call it at save time; each call rebuilds the
        /// arrays. If either tag is missing, the arrays keep whatever they held before.
        /// </summary>
        private void ReadStripOffsets()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.StripOffsets) && _ifdEntries.ContainsKey(TiffTagCode.StripByteCounts))
            {
                TiffDirectoryEntry rstripOffsetId = _ifdEntries[TiffTagCode.StripOffsets];

                // Every failure path nulls _rstripOffset and leaves _rstripByteCount as it is,
                // because callers test only _rstripOffset.
                if (!CountFitsInStream(rstripOffsetId))
                {
                    _rstripOffset = null;
                    return;
                }

                _rstripOffset = new uint[rstripOffsetId.Count];

                if (_rstripOffset.Length == 1)
                {
                    _rstripOffset[0] = rstripOffsetId.ValueOrOffset;
                }
                else
                {
                    _reader.BaseStream.Seek((long)rstripOffsetId.ValueOrOffset, SeekOrigin.Begin);

                    for (int a = 0; a < _rstripOffset.Length; ++a)
                    {
                        if (rstripOffsetId.DataType == TiffDataType.Long)
                        {
                            _rstripOffset[a] = _reader.ReadUInt32();
                        }
                        else
                        {
                            _rstripOffset[a] = _reader.ReadUInt16();
                        }
                    }
                }

                // The byte-count table is read only after the offsets succeed, and its own size
                // check also reports failure through _rstripOffset.
                TiffDirectoryEntry rstripByteCountId = _ifdEntries[TiffTagCode.StripByteCounts];

                if (!CountFitsInStream(rstripByteCountId))
                {
                    _rstripOffset = null;
                    return;
                }

                _rstripByteCount = new uint[rstripByteCountId.Count];

                if (_rstripByteCount.Length == 1)
                {
                    _rstripByteCount[0] = rstripByteCountId.ValueOrOffset;
                }
                else
                {
                    _reader.BaseStream.Seek((long)rstripByteCountId.ValueOrOffset, SeekOrigin.Begin);

                    for (int a = 0; a < _rstripByteCount.Length; ++a)
                    {
                        if (rstripByteCountId.DataType == TiffDataType.Long)
                        {
                            _rstripByteCount[a] = _reader.ReadUInt32();
                        }
                        else
                        {
                            _rstripByteCount[a] = _reader.ReadUInt16();
                        }
                    }
                }

                // For example, three offsets with two byte counts give no usable strips at all,
                // rather than two.
                if (_rstripByteCount.Length != _rstripOffset.Length)
                    _rstripOffset = null;
            }
        }

        /// <summary>
        /// Rejects an entry whose element count exceeds the stream's length in bytes; for example,
        /// Count 5000 fails against a 4000-byte stream. Callers run it before allocating an array
        /// of that count.
        /// </summary>
        private bool CountFitsInStream(TiffDirectoryEntry tag)
        {
            return (long)tag.Count <= _reader.BaseStream.Length;
        }

        /// <summary>
        /// True when the byte range from offset of the given length lies inside the stream and the
        /// length fits an int-sized array. The end is tested as length &lt;= streamLength - offset,
        /// which cannot overflow because offset &lt;= streamLength is checked first. For example,
        /// with a 1000-byte stream and offset 900, length 100 passes and length 101 fails.
        /// </summary>
        private bool FitsInStream(long offset, long length)
        {
            long streamLength = _reader.BaseStream.Length;
            return offset >= 0 && length >= 0 && length <= int.MaxValue
                && offset <= streamLength && length <= streamLength - offset;
        }

        /// <summary>
        /// Loads each strip into _strips in table order. The first strip that falls outside the
        /// stream or reads short stops the loop and keeps the strips already added, so the image
        /// can hold fewer rows than Height.
        /// </summary>
        private void ReadStrips()
        {
            ReadStripOffsets();

            if (_rstripOffset != null)
            {
                // The loop runs over _rstripOffset's length, which ReadStripOffsets has already
                // matched against _rstripByteCount's length, or else nulled.
                for (int a = 0; a < _rstripOffset.Length; ++a)
                {
                    if (!FitsInStream(_rstripOffset[a], _rstripByteCount[a]))
                        return;

                    byte[] strip = new byte[(int)_rstripByteCount[a]];
                    _reader.BaseStream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);

                    if (_reader.BaseStream.Read(strip, 0, strip.Length) != strip.Length)
                        return;

                    _strips.Add(strip);
                }
            }
        }

        /// <summary>
        /// The palette is stored as three consecutive planes of 16-bit values: all reds, then all
        /// greens, then all blues, each plane Count/3 long. The three loops read the planes in that
        /// order and interleave them as R,G,B per entry. If Count is not a multiple of three, the
        /// trailing bytes of _colorMap stay zero.
        /// </summary>
        internal void ReadColorMap()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.ColorMap))
            {
                TiffDirectoryEntry colormapTag = _ifdEntries[TiffTagCode.ColorMap];

                if (!CountFitsInStream(colormapTag))
                    return;

                const byte colormapComponents = 255;

                _colorMap = new byte[colormapTag.Count];
                int colormapTableEntries = colormapTag.Count / 3;

                // The palette is always read from the position in ValueOrOffset; this method has
                // no inline case.
                _reader.BaseStream.Seek((long)colormapTag.ValueOrOffset, SeekOrigin.Begin);

                for (int i = 0; i < colormapTableEntries; ++i)
                {
                    int colr = _reader.ReadUInt16();
                    // Each value v becomes 255*v/65535 rounded by adding 0.5 before the byte cast.
                    // For example, 65535 gives 255, 32768 gives 128.002 and so 128, and 0 gives 0.
                    _colorMap[3 * i] = (byte)(colormapComponents * colr / 65535.0 + 0.5);
                }

                for (int i = 0; i < colormapTableEntries; ++i)
                {
                    int colg = _reader.ReadUInt16();
                    _colorMap[3 * i + 1] = (byte)(colormapComponents * colg / 65535.0 + 0.5);
                }

                for (int i = 0; i < colormapTableEntries; ++i)
                {
                    int colb = _reader.ReadUInt16();
                    _colorMap[3 * i + 2] = (byte)(colormapComponents * colb / 65535.0 + 0.5);
                }
            }
        }

        /// <summary>
        /// A single value is taken inline from ValueOrOffset. Several values are read from the
        /// table at that position, as 16-bit when the type is Short and 32-bit otherwise. For
        /// example, 8-bit RGB has Count 3, so three shorts are read and _bitsPerSample becomes
        /// {8,8,8}. A missing tag leaves the array null, which BuildImageStream accepts only for
        /// fax compressions.
        /// </summary>
        internal void ReadBitsPerSample()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.BitsPerSample))
            {
                TiffDirectoryEntry nbitstag = _ifdEntries[TiffTagCode.BitsPerSample];

                if (!CountFitsInStream(nbitstag))
                    return;

                if (nbitstag.Count == 1)
                {
                    _bitsPerSample = new uint[1];
                    _bitsPerSample[0] = nbitstag.ValueOrOffset;
                }
                else
                {
                    _reader.BaseStream.Seek((long)nbitstag.ValueOrOffset, SeekOrigin.Begin);
                    _bitsPerSample = new uint[nbitstag.Count];

                    for (int a = 0; a < nbitstag.Count; ++a)
                    {
                        if (nbitstag.DataType == TiffDataType.Short)
                        {
                            _bitsPerSample[a] = _reader.ReadUInt16();
                        }
                        else
                        {
                            _bitsPerSample[a] = _reader.ReadUInt32();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same inline-or-table rule as ReadBitsPerSample. A successful read leaves
        /// _extraSamples non-null, and from then on the builders and save-time writers split
        /// four-byte pixels into color and alpha.
        /// </summary>
        internal void ReadExtraSamples()
        {
            if (_ifdEntries.ContainsKey(TiffTagCode.ExtraSamples))
            {
                TiffDirectoryEntry sampleValuestag = _ifdEntries[TiffTagCode.ExtraSamples];

                if (!CountFitsInStream(sampleValuestag))
                    return;

                if (sampleValuestag.Count == 1)
                {
                    _extraSamples = new uint[1];
                    _extraSamples[0] = sampleValuestag.ValueOrOffset;
                }
                else
                {
                    _reader.BaseStream.Seek((long)sampleValuestag.ValueOrOffset, SeekOrigin.Begin);
                    _extraSamples = new uint[sampleValuestag.Count];

                    for (int a = 0; a < sampleValuestag.Count; ++a)
                    {
                        if (sampleValuestag.DataType == TiffDataType.Short)
                        {
                            _extraSamples[a] = _reader.ReadUInt16();
                        }
                        else
                        {
                            _extraSamples[a] = _reader.ReadUInt32();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads PhotometricInterpretation, Compression and Predictor into fields, builds the image
        /// with BuildImageStream, and then sets ColorSpace from the photometric value. The values
        /// are stored in fields because WriteImageData runs later in deferred mode and reads
        /// _compress, _photometric and _predictor at that point. The index flag is passed on to the
        /// deferred streams.
        /// </summary>
        internal PdfCosStream CreateImageStream(bool index)
        {
            TiffDirectoryEntry photometricTag = null;

            _photometric = TiffPhotometric.WhiteIsZero;
            if (_ifdEntries.ContainsKey(TiffTagCode.PhotometricInterpretation))  //Photometric interpretation tag
            {
                photometricTag = _ifdEntries[TiffTagCode.PhotometricInterpretation];
                _photometric = (TiffPhotometric)(int)photometricTag.ValueOrOffset;
            }
            else
            {
                // A missing PhotometricInterpretation tag ends the build with TiffDecodeException
                // before any stream is created, so the WhiteIsZero default above is never used on
                // its own.
                throw new TiffDecodeException("Invalid TIFF frame, unknown colorspace.");
            }

            // Without a Compression tag the data is treated as uncompressed; without a Predictor
            // tag the predictor is 1, which skips predictor undoing.
            _compress = TiffCompression.Uncompressed;
            if (_ifdEntries.ContainsKey(TiffTagCode.Compression))
            {
                TiffDirectoryEntry compressTag = _ifdEntries[TiffTagCode.Compression];
                _compress = (TiffCompression)(int)compressTag.ValueOrOffset;
            }

            _predictor = 1;
            if (_ifdEntries.ContainsKey(TiffTagCode.Predictor))
            {
                TiffDirectoryEntry colormapBitDepthTag = _ifdEntries[TiffTagCode.Predictor];
                _predictor = (int)colormapBitDepthTag.ValueOrOffset;
            }

            PdfCosStream result = BuildImageStream(_compress, _predictor, _photometric, index);

            // Photometric values outside these five cases leave ColorSpace unset on the result.
            switch (_photometric)
            {
                case TiffPhotometric.WhiteIsZero:
                case TiffPhotometric.BlackIsZero:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case TiffPhotometric.RGB:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case TiffPhotometric.Palette:
                    // Without a loaded color map, a palette image falls back to DeviceGray, so its
                    // indexes show as gray levels.
                    if (_colorMap != null)
                    {
                        // The lookup table becomes its own stream, flagged FlateDecode and holding
                        // the interleaved R,G,B bytes.
                        PdfCosStream iccProfileStream = new PdfCosStream();
                        iccProfileStream[PdfNames.Filter] = PdfNames.FlateDecode;
                        iccProfileStream.InternalStream = PdfStreamFilters.CloneServer(new MemoryStream(_colorMap));

                        PdfCosArray colorspace = new PdfCosArray();
                        colorspace.Add(PdfNames.Indexed);
                        colorspace.Add(PdfNames.DeviceRGB);
                        // This is the highest palette index: a 768-byte map holds 256 entries and
                        // gives 255.
                        colorspace.Add(new PdfCosNumber(_colorMap.Length / 3 - 1));
                        colorspace.Add(iccProfileStream);

                        result[PdfNames.ColorSpace] = colorspace;
                    }
                    else
                    {
                        result[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    }
                    break;
                case TiffPhotometric.CMYK:
                    result[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Creates the image dictionary and, unless loading is deferred, its data. Each compression
        /// case turns _strips into one stream and may split alpha into outputStream. In deferred
        /// mode only the dictionary entries are set here, and WriteImageData writes the data at
        /// save time. The colormapBitDepth parameter carries the Predictor value, and only the LZW
        /// case reads it.
        /// </summary>
        private PdfCosStream BuildImageStream(TiffCompression compress, int colormapBitDepth, TiffPhotometric photometricInterpretation, bool index)
        {
            PdfCosStream result = null;

            if (!_deferredLoading)
            {
                result = new PdfCosStream();
            }
            else
            {
                // When extra samples exist, the image stream gets false for its index flag, while
                // the alpha stream below gets the caller's value.
                IndirectLengthStream memoryStreamConvertResult = new IndirectLengthStream(_reader.BaseStream, (_extraSamples != null) ? false : index);
                memoryStreamConvertResult.childId += WriteImageData;
                result = memoryStreamConvertResult;
            }

            result[PdfNames.Subtype] = PdfNames.Image;
            result[PdfNames.Width] = new PdfCosNumber(Width);
            result[PdfNames.Height] = new PdfCosNumber(Height);

            // Only the first channel's depth is written. Fax data without a BitsPerSample tag gets
            // 1 bit, and any other compression without the tag throws.
            if (_bitsPerSample != null)
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(_bitsPerSample[0]);
            else if (compress == TiffCompression.CCITT1D || compress == TiffCompression.Group3Fax || compress == TiffCompression.Group4Fax)
                result[PdfNames.BitsPerComponent] = new PdfCosNumber(1);
            else
                throw new TiffDecodeException("BitsPerComponent cannot be determined for TIFF image.");

            PdfBlockStream outputStream = null;

            // outputStream collects alpha bytes only when there are extra samples; otherwise it
            // stays null, and ExtractRgbAndAlpha is not called.
            if (_extraSamples != null)
                outputStream = new PdfBlockStream();

            // inputStream gathers the decoded color bytes of all strips in order and becomes the
            // image data.
            PdfBlockStream inputStream = new PdfBlockStream();

            switch (compress)
            {
                case TiffCompression.Uncompressed:
                    {
                        // In deferred mode nothing is read here; only the Filter entry is set.
                        if (!_deferredLoading)
                        {

                            if (_extraSamples != null)
                            {
                                for (int a = 0; a < _strips.Count; ++a)
                                {
                                    // Each strip is split on its own: its color bytes are appended
                                    // to inputStream and its alpha bytes to outputStream.
                                    ExtractRgbAndAlpha(new MemoryStream(_strips[a]), photometricInterpretation, outputStream).WriteTo(inputStream);
                                }
                            }
                            else
                            {
                                for (int a = 0; a < _strips.Count; ++a)
                                {
                                    inputStream.Write(_strips[a], 0, _strips[a].Length);
                                }
                            }

                            inputStream.Position = 0;
                            result.InternalStream = PdfStreamFilters.CloneServer(inputStream);
                        }

                        // FlateDecode is set in both modes; in deferred mode WriteImageData
                        // compresses the data with a FlateWriter in compress mode to match.
                        result[PdfNames.Filter] = PdfNames.FlateDecode;
                        break;
                    }
                case TiffCompression.AdobeDeflate:
                case TiffCompression.Deflate:
                    {

                        // Each strip is inflated separately, because TIFF compresses every strip
                        // on its own. The decoded results are then joined in strip order.
                        if (!_deferredLoading)
                        {
                            for (int a = 0; a < _strips.Count; ++a)
                            {
                                PdfBlockStream decodedStripStream = PdfStreamFilters.Inflate(new MemoryStream(_strips[a]));

                                if (_extraSamples != null)
                                    decodedStripStream = ExtractRgbAndAlpha(decodedStripStream, photometricInterpretation, outputStream);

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
                        // The Filter is set first so the deferred case has one. A 1-bit image
                        // replaces it with CCITTFaxDecode below.
                        result[PdfNames.Filter] = PdfNames.FlateDecode;

                        if (!_deferredLoading)
                        {
                            // These parameters describe TIFF predictor 2 for ApplyPredictor:
                            // Colors is the channel count and Columns the image width. For
                            // example, 8-bit RGB 100 pixels wide gives Colors 3, BitsPerComponent
                            // 8 and Columns 100.
                            PdfCosDictionary predictorParms = new PdfCosDictionary();
                            predictorParms[PdfNames.Colors] = new PdfCosNumber(_bitsPerSample.Length);
                            predictorParms[PdfNames.BitsPerComponent] = new PdfCosNumber(_bitsPerSample[0]);
                            predictorParms[PdfNames.Columns] = result[PdfNames.Width];
                            predictorParms[PdfNames.Predictor] = new PdfCosNumber(2);

                            LzwFilter memoryStreamToMemoryStreamFate = new LzwFilter(null);

                            for (int a = 0; a < _strips.Count; ++a)
                            {
                                // The LZW filter is reset before each strip, since every strip
                                // starts a new code table.
                                memoryStreamToMemoryStreamFate.QuoteResource(null, false);

                                PdfBlockStream predictorStream = memoryStreamToMemoryStreamFate.PublishServer(new MemoryStream(_strips[a]));

                                // Differencing is undone only when the Predictor tag is 2; with 1,
                                // the decoded bytes are used as they are.
                                if (colormapBitDepth == 2)
                                {
                                    PdfBlockStream reversePredictorStream = new PdfBlockStream();
                                    PdfStreamFilters.ApplyPredictor(predictorStream, predictorParms, reversePredictorStream);
                                    predictorStream = reversePredictorStream;
                                }

                                if (_extraSamples != null)
                                    predictorStream = ExtractRgbAndAlpha(predictorStream, photometricInterpretation, outputStream);

                                predictorStream.WriteTo(inputStream);
                            }

                            inputStream.Position = 0;

                            // Bilevel LZW images are re-encoded with CcittEncoder and described as
                            // K -1 fax data. BlackIs1 is true for every photometric value except
                            // WhiteIsZero.
                            if (_bitsPerSample[0] == 1)
                            {
                                CcittEncoder ccittEncoder = new CcittEncoder(Width, Height, inputStream);

                                result.InternalStream = ccittEncoder.Encode();
                                PdfCosDictionary kaladas = new PdfCosDictionary();

                                kaladas[PdfNames.Columns] = new PdfCosNumber(Width);
                                kaladas[PdfNames.K] = new PdfCosNumber(-1);
                                kaladas[PdfNames.BlackIs1] = new PdfCosBoolean(photometricInterpretation != TiffPhotometric.WhiteIsZero);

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
                        // This dictionary first drives decoding of the source strips and is then
                        // rewritten for the re-encoded output, so its final K and BlackIs1
                        // describe CcittEncoder's data, not the source.
                        PdfCosDictionary noCompressionParms = new PdfCosDictionary();
                        noCompressionParms[PdfNames.Columns] = new PdfCosNumber(Width);
                        int k;

                        // Group3Fax maps to K 0, CCITT1D maps to 1, and Group4Fax, through the
                        // default arm, maps to -1.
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
                        if (photometricInterpretation == TiffPhotometric.WhiteIsZero)
                            noCompressionParms[PdfNames.BlackIs1] = new PdfCosBoolean(true);

                        if (!_deferredLoading)
                        {
                            // Group 4 strips go to TiffFaxDecoder all at once, together with
                            // RowsPerStrip and the FillOrder value. When those tags are absent,
                            // RowsPerStrip is 0 and FillOrder is 1. The sixth constructor argument
                            // receives FillOrder, whatever the local variable is called.
                            if (compress == TiffCompression.Group4Fax)
                            {
                                int rowsPerStrip = 0;

                                int blackIsZero = 1;
                                if (_ifdEntries.ContainsKey(TiffTagCode.RowsPerStrip))
                                    rowsPerStrip = (int)_ifdEntries[TiffTagCode.RowsPerStrip].ValueOrOffset;
                                if (_ifdEntries.ContainsKey(TiffTagCode.FillOrder))
                                    blackIsZero = (int)_ifdEntries[TiffTagCode.FillOrder].ValueOrOffset;

                                TiffFaxDecoder lzwEncoder = new TiffFaxDecoder(compress, Width, Height, rowsPerStrip, _strips, blackIsZero);
                                inputStream = lzwEncoder.Decode();
                            }
                            else
                            {
                                // Rows is set from RowsPerStrip so each strip decodes as its own
                                // block. The filter is reset between strips, and Rows is cleared
                                // afterwards so it does not carry into the output parameters.
                                if (_ifdEntries.ContainsKey(TiffTagCode.RowsPerStrip))
                                    noCompressionParms[PdfNames.Rows] = new PdfCosNumber(_ifdEntries[TiffTagCode.RowsPerStrip].ValueOrOffset);
                                CcittFaxFilter embeddedImageDecoder = new CcittFaxFilter(noCompressionParms);

                                for (int a = 0; a < _strips.Count; ++a)
                                {
                                    PdfBlockStream decodedStripStrem = new PdfBlockStream();
                                    embeddedImageDecoder.Decode(new MemoryStream(_strips[a]), decodedStripStrem);
                                    decodedStripStrem.WriteTo(inputStream);
                                    embeddedImageDecoder.Reset();
                                }
                                noCompressionParms[PdfNames.Rows] = null;
                            }

                            inputStream.Position = 0;
                            // Whatever the source coding, the decoded bits are re-encoded once for
                            // the whole image by CcittEncoder, using the image's Width and Height.
                            CcittEncoder ccittEncoder = new CcittEncoder(Width, Height, inputStream);

                            result.InternalStream = ccittEncoder.Encode();
                        }

                        // The output parameters are fixed to K -1 and BlackIs1 false, replacing
                        // the source K and any BlackIs1 set for WhiteIsZero.
                        result[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                        noCompressionParms[PdfNames.K] = new PdfCosNumber(-1);
                        noCompressionParms[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                        result[PdfNames.DecodeParms] = noCompressionParms;
                        break;
                    }
                // JPEG and JPEG2 leave Filter unset and attach no data.
                case TiffCompression.JPEG:
                    {
                        break;
                    }
                case TiffCompression.JPEG2:
                    {
                        break;
                    }
            }

            // Collected alpha is discarded when every alpha byte was 255, so a fully opaque image
            // gets no SMask.
            if (outputStream != null && !_mustCopyAlpha)
                outputStream.SetLength(0);

            // In deferred mode an SMask is created whenever extra samples exist, because opacity
            // is not examined until WriteAlphaData runs.
            if ((outputStream != null && outputStream.Length > 0) || (_deferredLoading && _extraSamples != null))
            {
                PdfCosStream alphaStream = null;

                if (_deferredLoading)
                {
                    IndirectLengthStream memoryStreamConvertResult = new IndirectLengthStream(_reader.BaseStream, index);
                    memoryStreamConvertResult.childId += WriteAlphaData;
                    alphaStream = memoryStreamConvertResult;
                }
                else
                {
                    alphaStream = new PdfCosStream();
                }

                // The soft mask is 8-bit gray with one byte per pixel, which matches what the
                // alpha extractors write.
                alphaStream[PdfNames.Width] = new PdfCosNumber(Width);
                alphaStream[PdfNames.Height] = new PdfCosNumber(Height);
                alphaStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                alphaStream[PdfNames.Subtype] = PdfNames.Image;
                alphaStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;

                alphaStream[PdfNames.Filter] = PdfNames.FlateDecode;

                if (!_deferredLoading)
                    alphaStream.InternalStream = PdfStreamFilters.CloneServer(outputStream);

                result[PdfNames.SMask] = alphaStream;
            }

            return result;
        }

        /// <summary>
        /// Reads one row of Width pixels per Read call and copies the first three bytes of each
        /// pixel into the result. When opacityStream is given, it also writes byte 3 of each pixel
        /// there. The color copy steps by the channel count in _bitsPerSample, while the alpha read
        /// steps by 4. For example, with Width 2 and four channels, R0 G0 B0 A0 R1 G1 B1 A1 yields
        /// R0 G0 B0 R1 G1 B1 and alpha A0 A1.
        /// </summary>
        private PdfBlockStream ExtractRgbAndAlpha(System.IO.Stream inputStream, TiffPhotometric photometricInterpretation, System.IO.Stream opacityStream)
        {
            PdfBlockStream result = new PdfBlockStream();
            int maxCells = 0, maxCellsAlpha = 0;
            int cellWidth = Width;

            // Only RGB gets row buffers. For any other photometric value both lengths stay 0, a
            // zero-byte Read returns 0, and the method returns an empty stream.
            if (photometricInterpretation == TiffPhotometric.RGB)
            {
                maxCells = _bitsPerSample.Length * cellWidth;
                maxCellsAlpha = 3 * cellWidth;
            }

            byte[] inputRow = new byte[maxCells];
            byte[] outputRow = new byte[maxCellsAlpha];

            while (inputStream.Read(inputRow, 0, inputRow.Length) > 0)
            {
                for (var x = 0; x < cellWidth; x++)
                {
                    Buffer.BlockCopy(inputRow, x * _bitsPerSample.Length, outputRow, 3 * x, 3);
                }

                if (opacityStream != null)
                {
                    for (var x = 0; x < cellWidth; x++)
                    {
                        opacityStream.WriteByte(inputRow[4 * x + 3]);
                        if (inputRow[4 * x + 3] != 255)
                            _mustCopyAlpha = true;
                    }
                }

                result.Write(outputRow, 0, outputRow.Length);
            }

            return result;
        }

        /// <summary>
        /// Save-time writer for deferred images. It re-reads the strip tables, then pulls chunks of
        /// up to 1 MB from each strip, decodes them according to _compress, and passes deflated
        /// output through builder.SecurityHandler to builder.Stream. The compressor writes into a
        /// fixed 5 MB buffer whose position is reset before each write, so only the bytes from that
        /// write are passed on. The stream argument must be the source that the strip offsets point
        /// into.
        /// </summary>
        private void WriteImageData(System.IO.Stream stream, PdfSaveContext builder,
            long groupBreakIndex)
        {
            ReadStripOffsets();

            // With no usable strips nothing is written, including the handler calls.
            if (_rstripOffset == null)
                return;

            byte[] rawRowData = new byte[1048576]; //Take 1 MB, should be enough
            byte[] stripBuffer = new byte[1048576];
            byte[] convertBuffer = new byte[5242880]; //Take 5 MB for convert buffer
            MemoryStream b2mConvertBuffer = new MemoryStream(convertBuffer);
            // A single compressor spans all strips, so they form one deflate stream that is
            // finished only after the last strip.
            FlateWriter btomConvertBuffer = new FlateWriter(b2mConvertBuffer, FlateMode.Compress, FlateCompressionLevel.Default);

            int count = 0;
            int rawRowLength = 0;
            switch (_compress)
            {
                case TiffCompression.Uncompressed:
                    // CloseActivator is called once before any data, and FormatDrive once after
                    // the last chunk. Together they bracket every DeployClient call for this
                    // object.
                    builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                    for (int a = 0; a < _rstripOffset.Length; ++a)
                    {
                        // Each strip is read from its own offset through a StreamSlice limited to
                        // its byte count, so a read never crosses into the next strip; large
                        // strips take several passes of the while loop.
                        stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                        StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);
                        rawRowLength = dds.Read(rawRowData, 0, rawRowData.Length);

                        while (rawRowLength > 0)
                        {
                            // For example, a chunk R G B A R G B A becomes R G B R G B, six bytes
                            // handed to the compressor.
                            if (_extraSamples != null)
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

                    // Flush and End drain what the compressor still holds, and those last bytes go
                    // out with the same reset-then-deploy pattern.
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
                        // Inflated output lands in this 8 MB buffer. Its position is reset before
                        // each write, so bytes from 0 up to Position are exactly what that chunk
                        // produced.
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

                                if (_extraSamples != null)
                                {
                                    // Convert CMYK to CMY
                                    count = 0;
                                    // The index checks keep partial pixels at the end of a chunk;
                                    // for example, a 6-byte chunk yields bytes 0, 1, 2, 4 and 5.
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

                            // After each strip the decompressor is flushed and ended, so output
                            // held back at the strip's end is handled before the next strip.
                            decompressWriteStream.Position = 0;

                            decompressStream.Flush();
                            decompressStream.End();

                            compressedRowData = decompressWriteStream.Buffer;
                            compressedRowLength = decompressWriteStream.Position;

                            if (compressedRowLength > 0)
                            {
                                if (_extraSamples != null)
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
                        // decompressStream wraps rawRowData itself, so after its position is
                        // reset, the LZW filter reads the chunk just loaded from the slice.
                        MemoryStream decompressStream = new MemoryStream(rawRowData);
                        PdfMemoryStream unpredictStream = new PdfMemoryStream(8388608);
                        LzwFilter memoryStreamToMemoryStreamFate = new LzwFilter(null, true);
                        int[] unpredictorHelper = { 0, 0, 0, 0 };
                        byte[] unpredictedRowData = null;
                        long unpredictedRowLength = 0;

                        int unpredictorPos = 0;
                        int unpredictorComponent = 0;
                        // Bytes per pixel for undoing the predictor: 1 by default, 3 for RGB and 4
                        // for CMYK, plus 1 when extra samples exist; RGB with alpha gives 4.
                        int unpredictorComponents = 1;
                        var sMaxValue = Width;

                        switch (_photometric)
                        {
                            case TiffPhotometric.RGB:
                                unpredictorComponents = 3;
                                break;
                            case TiffPhotometric.CMYK:
                                unpredictorComponents = 4;
                                break;
                        }

                        if (_extraSamples != null)
                            unpredictorComponents += 1;

                        builder.SecurityHandler.CloseActivator((int)groupBreakIndex, 0);

                        for (int a = 0; a < _rstripOffset.Length; ++a)
                        {
                            // Predictor history and the LZW filter are reset at each strip start,
                            // since every strip begins on a new row and a new code table.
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

                                // Differencing is undone byte by byte: each byte adds the last
                                // value of its component, modulo 256, and the sum becomes that
                                // component's new last value. unpredictorPos counts bytes across
                                // chunks and clears the history every Width times components
                                // bytes, at each row start. For example, with 3 components, 10 5 5
                                // 2 1 1 becomes 10 5 5 12 6 6.
                                if (_predictor == 2)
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

                                // This is the same three-of-four split as in the other paths, and
                                // it also keeps partial trailing pixels.
                                if (_extraSamples != null)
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

                                // Reads the next chunk of the current strip; a result of 0 moves
                                // on to the next strip.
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
                        // Fax data is not streamed chunk by chunk: all strips are decoded into
                        // memory and the whole image is re-encoded once, so this path holds the
                        // full bitmap.
                        PdfCosDictionary noCompressionParms = new PdfCosDictionary();
                        noCompressionParms[PdfNames.Columns] = new PdfCosNumber(Width);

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

                        // Decoding the source uses the same K mapping and WhiteIsZero rule as
                        // BuildImageStream.
                        if (_photometric == TiffPhotometric.WhiteIsZero)
                            noCompressionParms[PdfNames.BlackIs1] = new PdfCosBoolean(true);

                        PdfBlockStream outputStream = new PdfBlockStream();
                        PdfBlockStream inputStream = new PdfBlockStream();

                        CcittFaxFilter embeddedImageDecoder = new CcittFaxFilter(noCompressionParms);

                        for (int a = 0; a < _rstripOffset.Length; ++a)
                        {
                            stream.Seek((long)_rstripOffset[a], SeekOrigin.Begin);
                            StreamSlice dds = new StreamSlice(stream, _rstripByteCount[a]);

                            outputStream.SetLength(0, false);
                            embeddedImageDecoder.Decode(dds, inputStream);
                            inputStream.WriteTo(outputStream);
                        }

                        outputStream.Position = 0;
                        // The re-encoded image is passed to UnregisterToolbar with the object
                        // index and written to builder.Stream in one piece; this branch makes no
                        // CloseActivator or FormatDrive calls.
                        CcittEncoder ccittEncoder = new CcittEncoder(Width, Height, outputStream);

                        outputStream = (PdfBlockStream)ccittEncoder.Encode();
                        outputStream = (PdfBlockStream)builder.SecurityHandler.UnregisterToolbar(outputStream, (int)groupBreakIndex, 0);
                        outputStream.WriteTo(builder.Stream);
                        break;
                    }
                // JPEG and JPEG2 write nothing.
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

        /// <summary>
        /// Save-time writer for the SMask of a deferred image. It decodes the strips the way
        /// WriteImageData does but keeps only byte 3 of every four, one alpha byte per pixel, and
        /// deflates the result with the same reset-then-deploy pattern. The strip tables are read
        /// only when _rstripOffset is still null, so the tables WriteImageData left behind are
        /// reused.
        /// </summary>
        private void WriteAlphaData(System.IO.Stream stream, PdfSaveContext builder,
            long groupBreakIndex)
        {
            if (_rstripOffset == null)
                ReadStripOffsets();

            if (_rstripOffset == null)
                return;

            // Buffers are sized as in WriteImageData: 1 MB per source chunk and 5 MB for
            // compressed output.
            byte[] rawRowData = new byte[1048576]; //Take 1 MB, should be enough
            byte[] stripBuffer = new byte[1048576];
            int count = 0;
            byte[] convertBuffer = new byte[5242880];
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
                            // For example, R G B A R G B A gives A A.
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
                                // Only complete four-byte groups yield alpha; for example, a
                                // 10-byte chunk gives bytes 3 and 7, and bytes 8 and 9 are
                                // dropped.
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
                        // Components start at 3 here whatever the photometric value, plus 1 for
                        // extra samples, so RGBA data is unpredicted with 4 components.
                        int unpredictorComponents = 3;

                        if (_extraSamples != null)
                            unpredictorComponents += 1;

                        var sMaxValue = Width;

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

                                // Each chunk is decoded right after its bytes are loaded;
                                // QuoteResource and BeginDecode reset the filter at the strip
                                // start.
                                memoryStreamToMemoryStreamFate.Decode(decompressStream, unpredictStream);

                                unpredictedRowData = unpredictStream.Buffer;
                                unpredictedRowLength = unpredictStream.Position;

                                // Predictor undoing matches WriteImageData's LZW path, so the
                                // byte-3 positions line up with the unpredicted pixels.
                                if (_predictor == 2)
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
                // No alpha is written for JPEG or JPEG2.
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
