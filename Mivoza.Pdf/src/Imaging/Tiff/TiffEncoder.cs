/*
 * Writes one TIFF frame to a stream: the header, a single image file directory, the resolution
 * rationals, an optional colour map and the strip data. Pixels come either from a PdfStream or row
 * by row from an IImageDataProvider. EncodeFrame lays out the directory, computing every offset in
 * advance from the entry count and palette size. WriteImageDataAndOffsets then writes the strip;
 * when it compresses, it seeks back to patch StripByteCounts and the next-IFD pointer with the
 * real size. The stream's position is used as the file offset, so it must be seekable and at zero
 * where the header starts. DPI, palette, alpha and photometric settings must be set before
 * encoding, because the layout depends on them.
 */
using System;
using System.ComponentModel;
using System.IO;

using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Imaging.Tiff
{
    [EditorBrowsable( EditorBrowsableState.Never )]
    public class TiffEncoder : ImageEncoder
    {
        /// <summary>
        /// Byte length of the provider's image data. It is read only when imageDataProvider is set,
        /// and then it is reported as the strip byte count.
        /// </summary>
        private long _inputLength;
        private int _dpiX;
        private int _dpiY;
        /// <summary>
        /// Packed 3-byte RGB triples. When this is non-null, an extra ColorMap entry is written and
        /// the triples are expanded to 16-bit values just before the strip data.
        /// </summary>
        private byte[] _palette;
        /// <summary>
        /// Adds an ExtraSamples entry and, for RGB, a fourth sample per pixel.
        /// </summary>
        private bool _includeAlphaChannel;
        /// <summary>
        /// Kept as a short because it is written as an IFD SHORT value. It also decides samples per
        /// pixel and whether a 1-bit image declares Group 4.
        /// </summary>
        private short _photometricInterpretation;

        [EditorBrowsable( EditorBrowsableState.Never )]
        public TiffEncoder( int width, int height, PdfStream input )
            : base( width, height, input )
        {
            // Defaults are 96 by 96 DPI and WhiteIsZero; the provider constructor sets the same
            // ones.
            _dpiX = 96;
            _dpiY = 96;
            _photometricInterpretation = (short)TiffPhotometricInterpretation.WhiteIsZero;
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public TiffEncoder( int width, int height, IImageDataProvider imageDataProvider, long imageDataLength )
            : base( width, height, imageDataProvider )
        {
            _dpiX = 96;
            _dpiY = 96;
            _photometricInterpretation = (short)TiffPhotometricInterpretation.WhiteIsZero;
            // A provider has no length of its own, so the caller's figure is stored. For
            // uncompressed output it should equal height times the packed row length, because that
            // many bytes are written.
            _inputLength = imageDataLength;
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public int DpiX
        {
            get
            {
                return _dpiX;
            }
            set
            {
                _dpiX = value;
            }
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public int DpiY
        {
            get
            {
                return _dpiY;
            }
            set
            {
                _dpiY = value;
            }
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public byte[] Palette
        {
            get
            {
                return _palette;
            }
            set
            {
                _palette = value;
            }
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public bool IncludeAlphaChannel
        {
            get
            {
                return _includeAlphaChannel;
            }
            set
            {
                _includeAlphaChannel = value;
            }
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public short PhotometricInterpretation
        {
            get
            {
                return _photometricInterpretation;
            }
            set
            {
                _photometricInterpretation = value;
            }
        }

        /// <summary>
        /// Writes a single frame that carries the header and ends with a zero next-IFD pointer.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public override void Encode( Stream outputStream )
        {
            //compression 1 selects zip
            EncodeFrame( outputStream, (int)TiffEncodableFrame.HeaderFirstFrame | (int)TiffEncodableFrame.EndFrame, 1 );
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public void EncodeFrame( Stream outputStream, int frameType, int compression )
        {
            // 0 gives uncompressed output, 1 gives Zip (Deflate) and any other value gives LZW.
            // The 1-bit grey case below can still replace the choice.
            TiffCompression tiffCompression;
            switch( compression )
            {
                default:
                    tiffCompression = TiffCompression.Lzw;
                    break;
                case 1:
                    tiffCompression = TiffCompression.Zip;
                    break;
                case 0:
                    tiffCompression = TiffCompression.Uncompressed;
                    break;
            }

            BinaryWriter tiffWriter = new BinaryWriter( outputStream );
            // Without HeaderFirstFrame, the IFD is written at the current position. A caller
            // adding a later frame must place the stream where the previous frame's next-IFD
            // pointer points.
            if( (frameType & (int)TiffEncodableFrame.HeaderFirstFrame) == (int)TiffEncodableFrame.HeaderFirstFrame )
            {
                //little endian
                tiffWriter.Write( (Int16)0x4949 );
                //version fixed
                tiffWriter.Write( (Int16)42 );
                //ifd offset, header is 8bytes (2 byte order, 2 version, 4 ifd offset)
                tiffWriter.Write( 8 );
            }

            // Every pointer below is taken as an absolute offset from this position; after the
            // header it is 8.
            Int64 offsetAtIFDStart = outputStream.Position;
            //num of ifd entries
            Int16 ifdEntryCount = _palette != null ? (Int16)16 : (Int16)15;
            // The 15 base entries are the ones written unconditionally below, and palette and
            // alpha each add one. The count must match exactly, because offsetAfterIFDEntries is
            // derived from it.
            if( _includeAlphaChannel )
            {
                ifdEntryCount++;
            }

            // GetRowsPerStrip returns the full height here, so stripCount is 1. The ceiling
            // division would give 7 strips for height 100 and 16 rows per strip. A zero height
            // makes rowsPerStrip zero and the division throws.
            Int32 rowsPerStrip = GetRowsPerStrip();
            Int32 stripCount = (height + rowsPerStrip - 1) / rowsPerStrip;

            tiffWriter.Write( ifdEntryCount );

            //tag id 256 image width
            WriteIFDEntry( tiffWriter, (short)TiffTag.ImageWidth, (short)TiffType.LONG, width );
            //tag id 257 image length (height)
            WriteIFDEntry( tiffWriter, (short)TiffTag.ImageLength, (short)TiffType.LONG, height );
            //tag id 258 bit per sample
            WriteIFDEntry( tiffWriter, (short)TiffTag.BitsPerSample, (short)TiffType.SHORT, bitsPerComponent );

            //tag id 259 image compression
            switch( _photometricInterpretation )
            {
                case (short)TiffPhotometricInterpretation.WhiteIsZero:
                case (short)TiffPhotometricInterpretation.BlackIsZero:
                    {
                        //in the case of group compression, the photometric interpretation is WhiteIsZero.
                        //in that case it is better to leave the group compression specified, to take advantage of it in the decoding.
                        if( bitsPerComponent == 1 )
                        {
                            // A 1-bit grey image comes CCITT Group 4 encoded from its callers, so it
                            // declares Group 4 and its strip data is written as it is, not compressed
                            // again.
                            WriteIFDEntry( tiffWriter, (short)TiffTag.Compression, (short)TiffType.SHORT, (int)TiffCompression.CcittGroup4 );
                            tiffCompression = TiffCompression.Uncompressed;
                        }
                        else
                        {
                            WriteIFDEntry( tiffWriter, (short)TiffTag.Compression, (short)TiffType.SHORT, (int)tiffCompression );
                        }
                    }
                    break;
                default:
                    {
                        WriteIFDEntry( tiffWriter, (short)TiffTag.Compression, (short)TiffType.SHORT, (int)tiffCompression );
                    }
                    break;
            }

            //tag id 262 photometric interpretation
            WriteIFDEntry( tiffWriter, (short)TiffTag.PhotometricInterpretation, (short)TiffType.SHORT, (int)_photometricInterpretation );
            //tag id 266 fill order, bits are in the order pixel0 fillorder01, pixel1 fillorder10,pixel2, pixel3
            WriteIFDEntry( tiffWriter, (short)TiffTag.FillOrder, (short)TiffType.SHORT, (int)TiffFillOrder.MSBToLSB );
            // Each palette byte becomes a 16-bit value, so the colour map takes twice the palette
            // length in bytes: 768 bytes for 256 triples become 1536.
            int colormapEntryCount = _palette != null ? _palette.Length * 2 : 0;

            //tag id273 StripOffsets will point to the area after the X_Resolution and Y_Resolution values and the colormap data (when exists)
            Int64 offsetAfterIFDEntries = offsetAtIFDStart + 2/*ifd fix count number of IFD entry*/+ ifdEntryCount * 12/*12 because each IFD entry is 12 bytes ( 2 tag id, 2 type, 4 count, 4 value )*/ + 4 /*OffsetToNextIDF*/+ 8 /*X resolution rational*/+ 8 /*Y resolution rational*/+ colormapEntryCount/*CLUT entry*/;

            // With a header, 15 entries and no palette: 8 + 2 + 180 + 4 + 8 + 8 = 210. So X
            // resolution sits at 194, Y resolution at 202 and the strip data starts at 210. For
            // one strip the value is that offset itself.
            WriteIFDEntry( tiffWriter, (short)TiffTag.StripOffsets, (short)TiffType.LONG, (int)offsetAfterIFDEntries, stripCount );
            //tag id 277 Samples Per Pixel
            Int32 spp = QuoteResource();
            // QuoteResource derives the count from the photometric interpretation and the alpha
            // flag.
            WriteIFDEntry( tiffWriter, (short)TiffTag.SamplesPerPixel, (short)TiffType.SHORT, spp );
            if( _includeAlphaChannel )
            {
                //tag id 338 Extra Sample Assocaited Alpha
                WriteIFDEntry( tiffWriter, (short)TiffTag.ExtraSamples, (short)TiffType.SHORT, (int)TiffExtraSamples.AssociatedAlpha );
            }
            //tag id 278 RowsPerStrip
            WriteIFDEntry( tiffWriter, (short)TiffTag.RowsPerStrip, (short)TiffType.LONG, rowsPerStrip );

            // Flushing makes the base stream's position cover every entry written so far. The
            // recorded position is then exactly where the StripByteCounts entry starts, so that
            // entry can be rewritten in place.
            tiffWriter.Flush();
            Int64 offsetToStripByteCount = tiffWriter.BaseStream.Position;
            //tag id 279 LONG 4 StripByteCounts
            if( stripCount == 1 )
            {
                // This is the uncompressed source length. The compressed paths later overwrite the
                // whole 12-byte entry once the real size is known.
                WriteIFDEntry( tiffWriter, (short)TiffTag.StripByteCounts, (short)TiffType.LONG, GetStripByteCounts() );
            }
            else
            {
                // With several strips, the value points just past an array of stripCount LONGs
                // that starts at the data offset.
                WriteIFDEntry( tiffWriter, (short)TiffTag.StripByteCounts, (short)TiffType.LONG, (int)(offsetAfterIFDEntries + stripCount * 4), stripCount );
            }

            //tag id 282 X_Resolution
            WriteIFDEntry( tiffWriter, (short)TiffTag.XResolution, (short)TiffType.RATIONAL, (int)(offsetAfterIFDEntries - colormapEntryCount - 16) );
            //tag id 283 Y_Resolution
            WriteIFDEntry( tiffWriter, (short)TiffTag.YResolution, (short)TiffType.RATIONAL, (int)(offsetAfterIFDEntries - colormapEntryCount - 8) );
            //tag id 292 group3 option...
            WriteIFDEntry( tiffWriter, (short)TiffTag.Option, (short)TiffType.LONG, 0 );
            //tag id 293 group4 option...
            WriteIFDEntry( tiffWriter, (short)TiffTag.Zer0Unknown, (short)TiffType.LONG, 0 );
            //unit of measument XY DPI
            WriteIFDEntry( tiffWriter, (short)TiffTag.Unit, (short)TiffType.SHORT, (int)TiffUnit.Inch );
            // The count is the palette length, which equals the number of 16-bit values, three per
            // colour. The value points to the colour map, which sits right before the strip data.
            if( _palette != null )
            {
                //tag id 320
                WriteIFDEntry( tiffWriter, (short)TiffTag.Palette, (short)TiffType.SHORT, (int)(offsetAfterIFDEntries - colormapEntryCount), _palette.Length );
            }
            tiffWriter.Flush();
            // Stays 0 for the last frame; the data writer reads 0 as "no pointer to patch".
            Int64 offsetToNextIFD = 0;
            //OffsetToNextIFD Pointer
            if( (frameType & (int)TiffEncodableFrame.EndFrame) == (int)TiffEncodableFrame.EndFrame )
            {
                //last ifd, it does not need to point to next frame.
                tiffWriter.Write( 0 );
            }
            else
            {
                // The position is recorded because this value assumes the strip holds
                // GetStripByteCounts bytes. Compressed output later replaces it with the real end
                // of the strip.
                offsetToNextIFD = tiffWriter.BaseStream.Position;
                tiffWriter.Write( (Int32)offsetAfterIFDEntries + GetStripByteCounts() );
            }

            //X and Y resolution rationals
            tiffWriter.Write( _dpiX );
            // Each rational is the DPI over 1, so 96 DPI is stored as 96/1.
            tiffWriter.Write( 1 );
            tiffWriter.Write( _dpiY );
            tiffWriter.Write( 1 );

            // The colour map is written to outputStream directly, so the writer is flushed first
            // to keep the rationals ahead of it.
            tiffWriter.Flush();

            if( _palette != null )
            {
                //expand palette to 16 bit colormap values
                byte[] expandedPalette = new byte[colormapEntryCount];
                // ColorMap holds all reds, then all greens, then all blues. For triple i, red goes
                // to slot i, green to slot paletteSize + i and blue to slot 2*paletteSize + i.
                // Each 8-bit value fills both bytes of its slot, so 0x0A becomes 0x0A0A and 0xFF
                // becomes 0xFFFF.
                int paletteSize = _palette.Length / 3;
                for( int index = 0; index < paletteSize; index++ )
                {
                    expandedPalette[2 * index] = _palette[3 * index];
                    expandedPalette[( 2 * index ) + 1] = _palette[3 * index];

                    expandedPalette[2 * ( paletteSize + index )] = _palette[( 3 * index ) + 1];
                    expandedPalette[( 2 * ( paletteSize + index ) ) + 1] = _palette[( 3 * index ) + 1];

                    expandedPalette[2 * ( 2 * paletteSize + index )] = _palette[( 3 * index ) + 2];
                    expandedPalette[( 2 * ( 2 * paletteSize + index ) ) + 1] = _palette[( 3 * index ) + 2];
                }
                outputStream.Write( expandedPalette, 0, colormapEntryCount );
            }

            // Room for two LONG arrays of stripCount entries, filled with zeros. It is written
            // only when there is more than one strip.
            byte[] dummyStripCounts = new byte[stripCount * 4 * 2];
            if( stripCount > 1 )
            {
                tiffWriter.Write( dummyStripCounts );
            }

            tiffWriter.Flush();

            // Passes the strip start, the position of the StripByteCounts entry and the next-IFD
            // pointer position (0 when there is none), so the data writer can patch them.
            WriteImageDataAndOffsets( tiffWriter, tiffCompression, (int)offsetAfterIFDEntries, (int)offsetToStripByteCount, (int)offsetToNextIFD, stripCount );
        }

        protected void WriteIFDEntry( BinaryWriter tiffWriter, Int16 tag, Int16 type, Int32 entryValue )
        {
            // A count of 1 means the value field holds the value itself rather than an offset.
            WriteIFDEntry( tiffWriter, tag, type, entryValue, 1 );
        }

        /// <summary>
        /// Writes one 12-byte little-endian entry: tag, type, count, then a 4-byte value or offset.
        /// A SHORT written as Int32 lands in the first two bytes of the field, where a
        /// little-endian reader looks for a single SHORT.
        /// </summary>
        protected void WriteIFDEntry( BinaryWriter tiffWriter, Int16 tag, Int16 type, Int32 entryValue, Int32 valueCount )
        {
            tiffWriter.Write( tag );
            tiffWriter.Write( type );
            tiffWriter.Write( valueCount );
            tiffWriter.Write( entryValue );
        }

        protected virtual Int32 GetRowsPerStrip()
        {
            // The whole image forms one strip.
            return height;
        }

        /// <summary>
        /// The single strip's size before compression; it is also used for the next-IFD guess. The
        /// provider case uses the length given to the constructor.
        /// </summary>
        protected virtual Int32 GetStripByteCounts()
        {
            //all data, single strip per entire page
            if( imageDataProvider != null )
            {
                return (int)_inputLength;
            }
            return (int)input.Length;
        }

        /// <summary>
        /// Maps the photometric interpretation to samples per pixel: 1 for grey and palette, 3 for
        /// RGB (4 with alpha), 4 for CMYK, and 1 for any other value.
        /// </summary>
        private Int32 QuoteResource()
        {
            Int32 spp = 1;
            if( _photometricInterpretation == (short)TiffPhotometricInterpretation.WhiteIsZero ||
                _photometricInterpretation == (short)TiffPhotometricInterpretation.BlackIsZero ||
                _photometricInterpretation == (short)TiffPhotometricInterpretation.Palette )
            {
                spp = 1;
            }
            else if( _photometricInterpretation == (short)TiffPhotometricInterpretation.RGB )
            {
                spp = 3;
                if( _includeAlphaChannel )
                {
                    spp++;
                }
            }
            else if( _photometricInterpretation == (short)TiffPhotometricInterpretation.CMYK )
            {
                spp = 4;
            }
            return spp;
        }

        /// <summary>
        /// Compresses the whole PdfStream at once. Zip takes its size from Filter.FlateEncode, and
        /// LZW measures it from the stream position. It then patches the same entries as
        /// WriteImageDataAndOffsets, reading only input, never the provider.
        /// </summary>
        protected virtual void WriteImageDataAndOffsetsOld( BinaryWriter tw, TiffCompression tiffCompression,
                                                         Int32 stripOffsets, Int32 offsetToStripByteCount, Int32 offsetToNextIFD, Int32 stripCount )
        {
            //write image
            if( tiffCompression != TiffCompression.Uncompressed )
            {

                Int64 offset = tw.BaseStream.Position;
                Int64 size = 0;
                if( tiffCompression == TiffCompression.Zip )
                {
                    size = Filter.FlateEncode( input, tw.BaseStream );
                }
                else
                {
                    LzwFilter f = new LzwFilter( new PdfCosDictionary() );
                    f.Encode( input, tw.BaseStream );
                    size = ( tw.BaseStream.Position - offset );
                }

                tw.Flush();

                offset += size;
                //Update stripbyte count in the IFD entry
                long seekResult = tw.Seek( (int)offsetToStripByteCount, SeekOrigin.Begin );
                WriteIFDEntry( tw, (short)TiffTag.StripByteCounts, (short)TiffType.LONG, (int)size );
                //Update offset to next IFD in case there is a strip offset in which the image entire page exceeds a strip
                if( offsetToNextIFD > 0 )
                {
                    seekResult = tw.Seek( (int)offsetToNextIFD, SeekOrigin.Begin );
                    tw.Write( stripOffsets + (int)size );
                }

                //Update the position of the tw stream to point to the image data
                seekResult = tw.BaseStream.Seek( (int)offset, SeekOrigin.Begin );

            }
            else
            {
                input.WriteTo( tw.BaseStream );
            }
        }

        /// <summary>
        /// Writes the strip data. When it compresses, it rewrites StripByteCounts and the next-IFD
        /// pointer with the real size, then seeks back to the end of the data so a following frame
        /// can be appended.
        /// </summary>
        protected virtual void WriteImageDataAndOffsets( BinaryWriter tw, TiffCompression tiffCompression,
                                                         Int32 stripOffsets, Int32 offsetToStripByteCount, Int32 offsetToNextIFD, Int32 stripCount )
        {
            //write image
            if( tiffCompression != TiffCompression.Uncompressed )
            {

                Int64 offset = tw.BaseStream.Position;

                // Rows are packed to whole bytes. Width 100 with 1 sample of 1 bit gives (100 + 7)
                // / 8 = 13 bytes.
                byte[] line = new byte[( width * QuoteResource() * bitsPerComponent + 7 ) / 8];
                Int64 size = 0;

                if( tiffCompression == TiffCompression.Zip )
                {
                    // The memory stream wraps a fixed 256 KiB buffer and cannot grow. It only ever
                    // holds the deflate output produced for one row before being drained.
                    byte[] compressedData = new byte[1024 * 64 * 4];
                    var compressedDStream = new MemoryStream( compressedData );

                    tw.BaseStream.Write( new byte[] { 0x78, 0x9C }, 0, 2 );//zlib header, 0x78 and 0x9c indicates default compression.
                    // Adler-32 starts with s1 = 1 and s2 = 0 and is summed over the uncompressed
                    // bytes, as the zlib trailer requires.
                    uint adler1 = 1;
                    uint adler2 = 0;
                    if( imageDataProvider != null )
                    {
                        size = PublishServer( tw.BaseStream, line, compressedData, compressedDStream, ref adler1, ref adler2 );
                    }
                    else
                    {
                        size = SplitQueue( tw.BaseStream, line, compressedData, compressedDStream, ref adler1, ref adler2 );
                    }

                    // The helper disposes the deflate stream before returning, which pushes its
                    // last block into compressedData. Those tail bytes are written after all row
                    // chunks and before the checksum.
                    size += 2; //for the two bytes 0x78, 0x9C
                               //write everything down
                    tw.BaseStream.Write( compressedData, 0, (int)compressedDStream.Position );
                    size += compressedDStream.Position;

                    //write adler32 checksum
                    tw.BaseStream.WriteByte( (byte)( adler2 >> 8 ) );
                    tw.BaseStream.WriteByte( (byte)( adler2 ) );
                    tw.BaseStream.WriteByte( (byte)( adler1 >> 8 ) );
                    tw.BaseStream.WriteByte( (byte)( adler1 ) );
                    // The trailer is Adler-32 big-endian, s2 then s1, and each sum is below 65521
                    // so two bytes each suffice. The size then totals 2 + deflate bytes + 4, the
                    // full zlib stream length.
                    size += 4;
                }
                else
                {
                    if( imageDataProvider != null )
                    {
                        // One LZW encoder receives every row read from the provider and writes
                        // straight to the base stream. The size is therefore measured afterwards
                        // from the stream position.
                        LzwEncoder imageDataStream = new LzwEncoder( new OutputBuffer( tw.BaseStream ), "" );
                        bool imageDataWriteStatus = imageDataStream.AllocateHashTable();
                        bool codeTableStatus = imageDataStream.StartEncoding();
                        bool lineWriteStatus;
                        for( int y = 0; y < height; y++ )
                        {
                            imageDataProvider.ReadProcessedImageLine( y, line, 0, line.Length );
                            lineWriteStatus = imageDataStream.Encode( line, 0, line.Length );
                        }
                        bool finalizeImageWrite = imageDataStream.FinishEncoding();
                    }
                    else
                    {
                        LzwFilter f = new LzwFilter( new PdfCosDictionary() );
                        f.Encode( input, tw.BaseStream );
                    }

                    size = ( tw.BaseStream.Position - offset );
                }

                // Flushed before seeking, so the pending bytes land at the end of the strip and
                // not in the patched entries.
                tw.Flush();

                // The offset now marks the end of the strip data, which is where the stream is
                // returned after patching.
                offset += size;
                //Update stripbyte count in the IFD entry
                tw.Seek( (int)offsetToStripByteCount, SeekOrigin.Begin );
                // Rewriting the full entry at its recorded position replaces the uncompressed
                // length with the compressed size.
                WriteIFDEntry( tw, (short)TiffTag.StripByteCounts, (short)TiffType.LONG, (int)size );

                //Update offset to next IFD in case there is a strip offset in which the image entire page exceeds a strip
                if( offsetToNextIFD > 0 )
                {
                    // For a non-final frame, the next IFD starts right after this strip. A strip
                    // at 210 with 5000 compressed bytes gives 5210.
                    long seekResult = tw.Seek( (int)offsetToNextIFD, SeekOrigin.Begin );
                    tw.Write( stripOffsets + (int)size );
                }

                //Update the position of the tw stream to point to the image data
                tw.BaseStream.Seek( (int)offset, SeekOrigin.Begin );

            }
            else
            {
                // Nothing is patched here: StripByteCounts keeps the GetStripByteCounts value, so
                // the bytes written must match it.
                if( imageDataProvider != null )
                {

                    int samplePerPixel = QuoteResource();
                    // Rows are packed to whole bytes, as in the compressed path.
                    byte[] line = new byte[( width * samplePerPixel * bitsPerComponent + 7 ) / 8];

                    for( int y = 0; y < height; y++ )
                    {
                        imageDataProvider.ReadProcessedImageLine( y, line, 0, line.Length );

                        tw.BaseStream.Write( line, 0, line.Length );
                    }
                }
                else
                {
                    // The PdfStream is copied as it is; its length was already declared.
                    input.WriteTo( tw.BaseStream );
                }
            }
        }

        /// <summary>
        /// Deflates the rows read from input one at a time. After each row it drains
        /// compressedDStream to tw and updates the Adler-32 sums on the uncompressed row. The
        /// returned count leaves out the final block that disposal writes, which the caller adds.
        /// </summary>
        private Int64 SplitQueue( Stream tw, byte[] line, byte[] compressedData,
                                          MemoryStream compressedDStream, ref uint adler1, ref uint adler2 )
        {
            long size = 0;
            // leaveOpen is true so the caller can still read compressedDStream's position and
            // bytes after the deflate stream is disposed.
            using( System.IO.Compression.DeflateStream compressionStream = new System.IO.Compression.DeflateStream( compressedDStream,
                System.IO.Compression.CompressionMode.Compress, true ) )
            {//leave the target stream open
                for( int y = 0; y < height; y++ )
                {
                    // Reads a whole row, repeating short reads. At the end of the input the rest
                    // of the row is zero-filled.
                    int filled = input.ReadAtLeast( line, line.Length, false );
                    Array.Clear( line, filled, line.Length - filled );
                    compressionStream.Write( line, 0, line.Length );

                    // Draining and rewinding after every row keeps the fixed buffer from filling.
                    // DeflateStream may buffer a row and emit nothing, which adds zero here.
                    tw.Write( compressedData, 0, (int)compressedDStream.Position );
                    size += compressedDStream.Position;
                    compressedDStream.Position = 0;

                    //compute adler32
                    for( int index = 0; index < line.Length; index++ )
                    {
                        // Both sums are reduced modulo 65521 after every byte, so they stay below
                        // 65521.
                        adler1 = ( adler1 + line[index] ) % 65521;
                        adler2 = ( adler2 + adler1 ) % 65521;
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Works like SplitQueue, but each row is filled in full by the provider, with no
        /// end-of-input handling.
        /// </summary>
        private Int64 PublishServer( Stream tw, byte[] line, byte[] compressedData,
                                     MemoryStream compressedDStream, ref uint adler1, ref uint adler2 )
        {
            long size = 0;
            using( System.IO.Compression.DeflateStream compressionStream = new System.IO.Compression.DeflateStream( compressedDStream,
                System.IO.Compression.CompressionMode.Compress, true ) )
            {//leave the target stream open

                for( int y = 0; y < height; y++ )
                {
                    // The provider writes exactly line.Length bytes of row y into the buffer.
                    imageDataProvider.ReadProcessedImageLine( y, line, 0, line.Length );

                    compressionStream.Write( line, 0, line.Length );

                    tw.Write( compressedData, 0, (int)compressedDStream.Position );
                    size += compressedDStream.Position;
                    // Rewinding lets the next row's output reuse the buffer from its start.
                    compressedDStream.Position = 0;

                    //compute adler32
                    for( int index = 0; index < line.Length; index++ )
                    {
                        adler1 = ( adler1 + line[index] ) % 65521;
                        adler2 = ( adler2 + adler1 ) % 65521;
                    }
                }
            }
            return size;
        }
    }
}
