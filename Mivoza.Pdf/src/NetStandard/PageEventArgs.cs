/*
 * Converts one TIFF frame, described by a tag dictionary that callers fill, into a PDF image
 * stream, plus an 8-bit gray soft-mask stream when extra samples are present. Callers fill
 * ListPackage first. They then run AddPlugin to read strip or tile bytes, and AddBookmark,
 * CloseWindow and UpdateControl to read the palette and per-sample arrays. ReplaceDisk comes last:
 * it reads the colour, compression and predictor tags and builds the result through
 * CreateImageStream. Without deferred loading the strips are decoded at once into in-memory
 * content. With it, ConfigCollection streams are returned whose urlAvailable events call
 * WriteImageData and WriteAlphaData, which re-read the strip layout from the source and push
 * encoded chunks to the frame provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Imaging.Tiff;

namespace Mivoza.Pdf.NetStandard
{
    internal class PageEventArgs
    {
        /// <summary>
        /// Chooses between building the stream content immediately from the strips list and
        /// returning ConfigCollection streams whose content is written later by the urlAvailable
        /// handlers.
        /// </summary>
        private bool deferredLoading;
        /// <summary>
        /// Set by ReplaceDisk from the variableInitialized tag, defaulting to lastNames. The
        /// deferred handlers read it again when they run, so it must stay unchanged between
        /// ReplaceDisk and the write.
        /// </summary>
        private ToolbarToken compression;
        /// <summary>
        /// Set by ReplaceDisk from the pathEnabled tag. It picks the ColorSpace, the BlackIs1 flag
        /// and the bytes per pixel used when undoing predictor 2 in WriteImageData.
        /// </summary>
        private CommandProvider photometric;
        /// <summary>
        /// Defaults to 1 and is replaced by the generatorList tag value. Only the value 2 makes the
        /// decoders add back the horizontal differences.
        /// </summary>
        private int predictor;
        /// <summary>
        /// Its ProcessControl stream is the seekable source that every tag offset points into, and
        /// its Length is the bound FitsInSource checks against.
        /// </summary>
        private NetworkDictionary reader;
        /// <summary>
        /// Each entry keeps its value inline in RegisterBookmark when ProcessControl (the element
        /// count) is 1. Otherwise RegisterBookmark is the source offset where ProcessControl
        /// elements start, and RegisterFunction selects which reader method reads each element.
        /// </summary>
        private Dictionary<PaneToken, ServerInvoker> tags;
        /// <summary>
        /// Null marks a strip layout that could not be read. ReadStrips, WriteImageData and
        /// WriteAlphaData all test for it, and WriteAlphaData reuses a layout already read by
        /// WriteImageData.
        /// </summary>
        private uint[] stripOffsets;
        /// <summary>
        /// Whenever stripOffsets is non-null, this array has the same length, so entry i is the
        /// byte count of the strip starting at stripOffsets[i].
        /// </summary>
        private uint[] stripByteCounts;
        /// <summary>
        /// Raw strip bytes in tag order, appended by ReadStrips. The non-deferred branches of
        /// CreateImageStream decode these and nothing else.
        /// </summary>
        private List<byte[]> strips;
        /// <summary>
        /// Raw tile bytes in tag order, appended by CopyImage and exposed through ToggleDatabase.
        /// </summary>
        private List<byte[]> tiles;
        /// <summary>
        /// Interleaved 8-bit RGB triplets built by AddBookmark. When non-null, lineSet photometric
        /// becomes an Indexed colour space instead of DeviceGray.
        /// </summary>
        private byte[] palette;
        /// <summary>
        /// One entry per sample in a pixel. Its Length is used as the Colors count and as the
        /// per-pixel stride in SplitAlphaChannel, and entry 0 becomes BitsPerComponent.
        /// </summary>
        private uint[] bitsPerSample;
        /// <summary>
        /// Exposed as CleanPlugin. Any non-null value makes the code drop the fourth byte of each
        /// pixel from the image data and route it to an SMask stream.
        /// </summary>
        private uint[] extraSamples;
        /// <summary>
        /// Set by SplitAlphaChannel when any split-off alpha byte is not 255. If it stays false,
        /// the collected alpha is discarded and no SMask is attached in non-deferred mode.
        /// </summary>
        private bool hasAlphaValue;

        /// <summary>
        /// The tag dictionary starts empty and the class never adds to it, so callers must fill it
        /// through ListPackage before any of the reading methods do anything.
        /// </summary>
        internal PageEventArgs(NetworkDictionary reader, bool deferredLoading)
        {
            this.reader = reader;
            this.deferredLoading = deferredLoading;
            tags = new Dictionary<PaneToken, ServerInvoker>();
            strips = new List<byte[]>();
            tiles = new List<byte[]>();
        }

        /// <summary>
        /// Same dictionary instance as the tags field, so entries added through this property are
        /// the ones every reader method and ReplaceDisk consult.
        /// </summary>
        internal Dictionary<PaneToken, ServerInvoker> ListPackage { get { return tags; } }

        /// <summary>
        /// Live list filled by ReadStrips; callers see strips as they are appended.
        /// </summary>
        internal List<byte[]> CloseStream { get { return strips; } }

        /// <summary>
        /// Live list filled by CopyImage.
        /// </summary>
        internal List<byte[]> ToggleDatabase { get { return tiles; } }

        /// <summary>
        /// Null until AddBookmark finds its tag, unless a caller assigns a palette directly;
        /// whatever is assigned here decides the Indexed colour space in ReplaceDisk.
        /// </summary>
        internal byte[] ClearTreeNode { get { return palette; } set { palette = value; } }

        /// <summary>
        /// Assigning here replaces what CloseWindow read; CreateImageStream throws for most
        /// compressions when this is null.
        /// </summary>
        internal uint[] ExitComponent { get { return bitsPerSample; } set { bitsPerSample = value; } }

        /// <summary>
        /// Assigning a non-null array here turns on alpha splitting and SMask creation in
        /// CreateImageStream and in the deferred handlers.
        /// </summary>
        internal uint[] CleanPlugin { get { return extraSamples; } set { extraSamples = value; } }

        /// <summary>
        /// Inline value of the queryToken tag, or -1 when absent. It is written as Width and also
        /// used as the pixel count per row in SplitAlphaChannel and in the predictor-2 loops.
        /// </summary>
        internal int CleanStub
        {
            get
            {
                int n = -1;
                if (tags.ContainsKey(PaneToken.queryToken))
                {
                    n = (int)(tags[PaneToken.queryToken].RegisterBookmark);
                }
                return n;
            }
        }

        /// <summary>
        /// Inline value of the lineSet tag, or -1 when absent; written as Height on both the image
        /// and the SMask stream.
        /// </summary>
        internal int NavigatePackage
        {
            get
            {
                int n = -1;
                if (tags.ContainsKey(PaneToken.lineSet))
                {
                    n = (int)(tags[PaneToken.lineSet].RegisterBookmark);
                }
                return n;
            }
        }

        /// <summary>
        /// Inline value of the line tag, or -1 when the tag is absent.
        /// </summary>
        internal int ClonePackage
        {
            get
            {
                int n = -1;
                if (tags.ContainsKey(PaneToken.line))
                {
                    n = (int)(tags[PaneToken.line].RegisterBookmark);
                }
                return n;
            }
        }

        /// <summary>
        /// Inline value of the nextFilter tag, or -1 when the tag is absent.
        /// </summary>
        internal int IncreaseMemory
        {
            get
            {
                int n = -1;
                if (tags.ContainsKey(PaneToken.nextFilter))
                {
                    n = (int)(tags[PaneToken.nextFilter].RegisterBookmark);
                }
                return n;
            }
        }

        /// <summary>
        /// Reads tiles when both tile tags are present; otherwise reads strips when both strip tags
        /// are present. When both pairs exist only tiles are read, and when neither pair is
        /// complete nothing happens.
        /// </summary>
        internal void AddPlugin()
        {
            if (tags.ContainsKey(PaneToken.fontInitialized) && tags.ContainsKey(PaneToken.uriCollection))
            {
                CopyImage();
            }
            else if(tags.ContainsKey(PaneToken.currentOutput) && tags.ContainsKey(PaneToken.firstId))
            {
                ReadStrips();
            }    
        }

        /// <summary>
        /// Reads the offsets array, then the lengths array, then each tile's bytes into tiles.
        /// Every failed check returns early, so tiles read before a failure stay in the list and
        /// later ones are skipped.
        /// </summary>
        internal void CopyImage()
        {
            if (tags.ContainsKey(PaneToken.fontInitialized) && tags.ContainsKey(PaneToken.uriCollection))
            {
                uint[] offsets;
                ServerInvoker cStreamRef = tags[PaneToken.fontInitialized];
                // A single element is inline and needs no check. For more elements,
                // ProcessControl*2 bytes must fit from the offset, e.g. 4 elements at offset 1000
                // need 1008 <= source length. The long cast keeps the product from overflowing
                // int.
                if (cStreamRef.ProcessControl != 1 && !FitsInSource(cStreamRef.RegisterBookmark, (long)cStreamRef.ProcessControl * 2))
                {
                    return;
                }

                // With a count of 0 the arrays are empty and no tile is read; a count of 1 takes
                // the value from the entry itself rather than seeking.
                offsets = new uint[cStreamRef.ProcessControl];
                if (offsets.Length == 1)
                {
                    offsets[0] = cStreamRef.RegisterBookmark;
                }
                else
                {
                    // Elements are read back to back from the entry's offset, so the seek must
                    // precede the loop and nothing else may move the stream in between.
                    reader.ProcessControl.Seek(cStreamRef.RegisterBookmark, SeekOrigin.Begin);
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        // The entry's type selects the reader method: queryToken reads through
                        // RegisterFunction and anything else through ClearDialog, whose result is
                        // cast to uint.
                        if (cStreamRef.RegisterFunction == CommandType.queryToken)
                        {
                            offsets[i] = reader.RegisterFunction();
                        }
                        else
                        {
                            offsets[i] = (uint)reader.ClearDialog();
                        }
                    }
                }

                uint[] lengths;
                ServerInvoker cLenRefs = tags[PaneToken.uriCollection];
                if (cLenRefs.ProcessControl != 1 && !FitsInSource(cLenRefs.RegisterBookmark, (long)cLenRefs.ProcessControl * 2))
                {
                    return;
                }

                lengths = new uint[cLenRefs.ProcessControl];
                if (lengths.Length == 1)
                {
                    lengths[0] = cLenRefs.RegisterBookmark;
                }
                else
                {
                    reader.ProcessControl.Seek(cLenRefs.RegisterBookmark, SeekOrigin.Begin);
                    for (int i = 0; i < lengths.Length; i++)
                    {
                        if (cLenRefs.RegisterFunction == CommandType.queryToken)
                        {
                            lengths[i] = reader.RegisterFunction();
                        }
                        else
                        {
                            lengths[i] = (uint)reader.ClearDialog();
                        }
                    }
                }

                // Offsets and lengths are paired by index, so mismatched counts stop the method
                // before any tile is read.
                if (lengths.Length != offsets.Length)
                {
                    return;
                }

                for (int i = 0; i < offsets.Length; i++)
                {
                    // Checking bounds before allocating keeps a length larger than the remaining
                    // source from creating the buffer at all.
                    if (!FitsInSource(offsets[i], lengths[i]))
                    {
                        return;
                    }

                    byte[] imageDataBuffer = new byte[lengths[i]];
                    reader.ProcessControl.Seek(offsets[i], SeekOrigin.Begin);
                    // A short read stops the method without adding the partially filled buffer.
                    if (reader.ProcessControl.Read(imageDataBuffer, 0, imageDataBuffer.Length) != imageDataBuffer.Length)
                    {
                        return;
                    }

                    tiles.Add(imageDataBuffer);
                }
            }
        }

        /// <summary>
        /// Same two-array read as CopyImage, but using the strip tags and storing into stripOffsets
        /// and stripByteCounts. It is separate from ReadStrips because the deferred handlers need
        /// the layout without reading the data.
        /// </summary>
        private void ReadStripLayout()
        {
            if (tags.ContainsKey(PaneToken.currentOutput) && tags.ContainsKey(PaneToken.firstId))
            {
                ServerInvoker cStreamRef = tags[PaneToken.currentOutput];
                // Any failure sets stripOffsets to null, which is the only signal consumers check;
                // stripByteCounts may keep a value from an earlier call.
                if (cStreamRef.ProcessControl != 1 && !FitsInSource(cStreamRef.RegisterBookmark, (long)cStreamRef.ProcessControl * 2))
                {
                    stripOffsets = null;
                    return;
                }

                stripOffsets = new uint[cStreamRef.ProcessControl];

                if (stripOffsets.Length == 1)
                {
                    stripOffsets[0] = cStreamRef.RegisterBookmark;
                }
                else
                {
                    reader.ProcessControl.Seek(cStreamRef.RegisterBookmark, SeekOrigin.Begin);
                    for (int i = 0; i < stripOffsets.Length; i++)
                    {
                        if (cStreamRef.RegisterFunction == CommandType.queryToken)
                        {
                            stripOffsets[i] = reader.RegisterFunction();
                        }
                        else
                        {
                            stripOffsets[i] = (uint)reader.ClearDialog();
                        }
                    }
                }

                ServerInvoker cLenRefs = tags[PaneToken.firstId];
                if (cLenRefs.ProcessControl != 1 && !FitsInSource(cLenRefs.RegisterBookmark, (long)cLenRefs.ProcessControl * 2))
                {
                    stripOffsets = null;
                    return;
                }

                stripByteCounts = new uint[cLenRefs.ProcessControl];

                if (stripByteCounts.Length == 1)
                {
                    stripByteCounts[0] = cLenRefs.RegisterBookmark;
                }
                else
                {
                    reader.ProcessControl.Seek(cLenRefs.RegisterBookmark, SeekOrigin.Begin);
                    for (int i = 0; i < stripByteCounts.Length; i++)
                    {
                        if (cLenRefs.RegisterFunction == CommandType.queryToken)
                        {
                            stripByteCounts[i] = reader.RegisterFunction();
                        }
                        else
                        {
                            stripByteCounts[i] = (uint)reader.ClearDialog();
                        }
                    }
                }

                // Setting stripOffsets to null on a count mismatch lets every consumer index
                // stripByteCounts with stripOffsets' index without a separate length check.
                if (stripByteCounts.Length != stripOffsets.Length)
                {
                    stripOffsets = null;
                }
            }
        }

        /// <summary>
        /// Reads the layout, then each strip's bytes into strips. Like CopyImage, it stops at the
        /// first strip that is out of bounds or short-read, keeping the strips already added.
        /// </summary>
        private void ReadStrips()
        {
            ReadStripLayout();
            if (stripOffsets != null)
            {
                
                for (int i = 0; i < stripOffsets.Length; i++)
                {
                    if (!FitsInSource(stripOffsets[i], stripByteCounts[i]))
                    {
                        return;
                    }

                    byte[] imageDataBuffer = new byte[stripByteCounts[i]];
                    reader.ProcessControl.Seek(stripOffsets[i], SeekOrigin.Begin);
                    if (reader.ProcessControl.Read(imageDataBuffer, 0, imageDataBuffer.Length) != imageDataBuffer.Length)
                    {
                        return;
                    }

                    strips.Add(imageDataBuffer);
                }
            }
        }

        /// <summary>
        /// Builds the palette from the outputLength entry. The source holds three consecutive
        /// planes of ProcessControl/3 16-bit values, all first components, then all second, then
        /// all third, which are interleaved into RGB triplets.
        /// </summary>
        internal void AddBookmark()
        {
            if (tags.ContainsKey(PaneToken.outputLength))
            {
                ServerInvoker cStreamRef = tags[PaneToken.outputLength];
                // The bounds check uses ProcessControl*2 bytes, and unlike the other readers it
                // applies even when ProcessControl is 1.
                if (!FitsInSource(cStreamRef.RegisterBookmark, (long)cStreamRef.ProcessControl * 2))
                {
                    return;
                }

                // The array length equals the element count, so 768 entries give 256 triplets and
                // n = 256; any remainder after dividing by 3 leaves trailing zero bytes.
                palette = new byte[cStreamRef.ProcessControl];
                int n = cStreamRef.ProcessControl / 3;
                // The three loops below depend on reading the planes in order without reseeking,
                // so they must stay sequential.
                reader.ProcessControl.Seek(cStreamRef.RegisterBookmark, SeekOrigin.Begin);

                for (int i = 0; i < n; i++)
                {
                    short s = reader.HideDisk();
                    // Scales a 16-bit value to 8 bits with rounding, e.g. 65535 gives 255 and
                    // 32768 gives 127.50195 + 0.5, truncated to 128. The ushort cast makes values
                    // above 32767 count as positive.
                    palette[3 * i] = (byte)((double)byte.MaxValue * ((double)(ushort)s / 65535D) + 0.5);
                }

                for (int i = 0; i < n; i++)
                {
                    short s = reader.HideDisk();
                    palette[3 * i + 1] = (byte)((double)byte.MaxValue * ((double)(ushort)s / 65535D) + 0.5);
                }

                for (int i = 0; i < n; i++)
                {
                    short s = reader.HideDisk();
                    palette[3 * i + 2] = (byte)((double)byte.MaxValue * ((double)(ushort)s / 65535D) + 0.5);
                }
            }
        }

        /// <summary>
        /// Reads the per-sample array into bitsPerSample; without the reasonDisposed tag the field
        /// keeps its previous value.
        /// </summary>
        internal void CloseWindow()
        {
            if (tags.ContainsKey(PaneToken.reasonDisposed))
            {
                ServerInvoker cStreamRef = tags[PaneToken.reasonDisposed];

                // One sample is stored inline, so no bounds check or seek is needed.
                if (cStreamRef.ProcessControl == 1)
                {
                    bitsPerSample = new uint[1];
                    bitsPerSample[0] = cStreamRef.RegisterBookmark;
                }
                else
                {
                    if (!FitsInSource(cStreamRef.RegisterBookmark, (long)cStreamRef.ProcessControl * 2))
                    {
                        return;
                    }

                    reader.ProcessControl.Seek(cStreamRef.RegisterBookmark, SeekOrigin.Begin);
                    bitsPerSample = new uint[cStreamRef.ProcessControl];

                    for (int i = 0; i < cStreamRef.ProcessControl; i++)
                    {
                        // The type test here differs from the offset readers: childUrl reads
                        // through ClearDialog, and every other type through RegisterFunction.
                        if (cStreamRef.RegisterFunction == CommandType.childUrl)
                        {
                            bitsPerSample[i] = (uint)reader.ClearDialog();
                        }
                        else
                        {
                            bitsPerSample[i] = reader.RegisterFunction();
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Same read as CloseWindow, but for the filterCollection entry into extraSamples. A
        /// non-null result turns on alpha splitting everywhere in this class.
        /// </summary>
        internal void UpdateControl()
        {
            if (tags.ContainsKey(PaneToken.filterCollection))
            {
                ServerInvoker cStreamRef = tags[PaneToken.filterCollection];

                if (cStreamRef.ProcessControl == 1)
                {
                    extraSamples = new uint[1];
                    extraSamples[0] = cStreamRef.RegisterBookmark;
                }
                else
                {
                    if (!FitsInSource(cStreamRef.RegisterBookmark, (long)cStreamRef.ProcessControl * 2))
                    {
                        return;
                    }

                    reader.ProcessControl.Seek(cStreamRef.RegisterBookmark, SeekOrigin.Begin);
                    extraSamples = new uint[cStreamRef.ProcessControl];

                    for (int i = 0; i < cStreamRef.ProcessControl; i++)
                    {
                        if (cStreamRef.RegisterFunction == CommandType.childUrl)
                        {
                            extraSamples[i] = (uint)reader.ClearDialog();
                        }
                        else
                        {
                            extraSamples[i] = reader.RegisterFunction();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both values are longs, so offset + length cannot overflow for uint inputs; e.g. offset
        /// 100 and length 50 pass only when the source is at least 150 bytes long.
        /// </summary>
        private bool FitsInSource(long offset, long length)
        {
            return offset >= 0 && length >= 0 && offset + length <= reader.ProcessControl.Length;
        }

        /// <summary>
        /// Reads the colour, compression and predictor tags into fields, builds the stream, then
        /// sets its ColorSpace. The strips, palette, bitsPerSample and extraSamples must already be
        /// loaded for the non-deferred content to be complete.
        /// </summary>
        internal PdfCosStream ReplaceDisk(bool ownsStream)
        {
            ServerInvoker cStreamRef = null;
            photometric = CommandProvider.lastNames;
            // Without the pathEnabled tag there is no colour model to map, so the frame is
            // rejected before anything is built.
            if (!tags.ContainsKey(PaneToken.pathEnabled))
            {
                throw new TiffDecodeException("Invalid TIFF frame, unknown colorspace.");
            }

            cStreamRef = tags[PaneToken.pathEnabled];
            photometric = (CommandProvider)(int)cStreamRef.RegisterBookmark;

            // The fields are set before CreateImageStream runs because the urlAvailable handlers
            // attached there read compression, photometric and predictor from these fields later.
            compression = ToolbarToken.lastNames;
            if (tags.ContainsKey(PaneToken.variableInitialized))
            {
                ServerInvoker cCompression = tags[PaneToken.variableInitialized];
                compression = (ToolbarToken)(int)cCompression.RegisterBookmark;
            }

            predictor = 1;
            if (tags.ContainsKey(PaneToken.generatorList))
            {
                ServerInvoker sampleFormat = tags[PaneToken.generatorList];
                predictor = (int)sampleFormat.RegisterBookmark;
            }

            // Passing the values as arguments and storing them in the fields are both needed: the
            // immediate decode uses the arguments and the deferred handlers use the fields.
            PdfCosStream tiffImageStream = CreateImageStream(compression, predictor, photometric, ownsStream);

            // Photometric values not listed here leave ColorSpace unset on the stream.
            switch (photometric)
            {
                case CommandProvider.lastNames:
                case CommandProvider.childUrl:
                    tiffImageStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    break;
                case CommandProvider.queryToken:
                    tiffImageStream[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
                    break;
                case CommandProvider.lineSet:
                {
                    // With a palette, the colour space becomes [Indexed DeviceRGB hival lookup],
                    // where the lookup is a FlateDecode stream of the RGB triplets.
                    if (palette != null) // palette
                    {
                        PdfCosStream indexedPalette = new PdfCosStream();
                        indexedPalette[PdfNames.Filter] = PdfNames.FlateDecode;
                        indexedPalette.InternalStream = MemoryLoader.ProcessControl(new MemoryStream(palette));
                        PdfCosArray imageColorSpace = new PdfCosArray();
                        imageColorSpace.Add(PdfNames.Indexed);
                        imageColorSpace.Add(PdfNames.DeviceRGB);
                        // hival is the highest palette index, e.g. a 768-byte palette gives 768 /
                        // 3 - 1 = 255.
                        imageColorSpace.Add(new PdfCosNumber((double)(palette.Length / 3 - 1)));
                        imageColorSpace.Add(indexedPalette);
                        tiffImageStream[PdfNames.ColorSpace] = imageColorSpace;
                    }
                    else
                    {
                        tiffImageStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                    }

                    break;
                }
                case CommandProvider.variableInitialized:
                    tiffImageStream[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
                    break;
            }

            return tiffImageStream;
        }

        /// <summary>
        /// Creates either an in-memory stream or a deferred ConfigCollection, sets the image
        /// entries, and then, only when not deferred, decodes the strips into content for the
        /// chosen compression. It finally attaches an SMask stream when alpha was split off or
        /// deferred writing will produce it.
        /// </summary>
        private PdfCosStream CreateImageStream(ToolbarToken compression, int predictor, CommandProvider photometric, bool ownsStream)
        {
            PdfCosStream tiffImageStream = null;
            
            if (!deferredLoading)
            {
                tiffImageStream = new Mivoza.Pdf.Core.Cos.PdfCosStream();
            }
            else
            {
                // With extra samples, ownsStream is handed to the SMask ConfigCollection created
                // below instead, so only that stream is given ownership of the shared source
                // stream.
                ConfigCollection sourceCosStream = new ConfigCollection(reader.ProcessControl, CleanPlugin != null ? false : ownsStream);
                // The handler runs at write time and reads strips from the stream it is given, so
                // the strip layout is read again then rather than taken from the strips list.
                sourceCosStream.urlAvailable += WriteImageData;
                tiffImageStream = sourceCosStream;
            }
            
            tiffImageStream[PdfNames.Subtype] = PdfNames.Image;
            tiffImageStream[PdfNames.Width] = new PdfCosNumber(CleanStub);
            tiffImageStream[PdfNames.Height] = new PdfCosNumber(NavigatePackage);

            // BitsPerComponent comes from the first sample. Without bitsPerSample it is 1 only for
            // the three compressions handled by the CCITT branch; any other compression throws.
            if (bitsPerSample != null)
            {
                tiffImageStream[PdfNames.BitsPerComponent] = new PdfCosNumber(bitsPerSample[0]);
            }
            else if (compression == ToolbarToken.childUrl || compression == ToolbarToken.queryToken || compression == ToolbarToken.lineSet)
            {
                tiffImageStream[PdfNames.BitsPerComponent] = new PdfCosNumber(1);
            }
            else
            {
                throw new TiffDecodeException("BitsPerComponent cannot be determined for TIFF image.");
            }

            // Collects the alpha bytes split off by SplitAlphaChannel across all strips; it is
            // only created when extra samples exist.
            PdfBlockStream tmpReadStream = null;

            if (CleanPlugin != null)
            {
                tmpReadStream = new PdfBlockStream();
            }

            // Accumulates the decoded pixel bytes of all strips in strip order; it becomes the
            // stream content once it is rewound.
            PdfBlockStream sourceCosStream2 = new PdfBlockStream();

            switch (compression)
            {
                case ToolbarToken.lastNames:
                    // In deferred mode only the Filter entry is set here; the content comes from
                    // WriteImageData.
                    if (!deferredLoading)
                    {
                        if (CleanPlugin != null)
                        {
                            // With extra samples, every strip passes through SplitAlphaChannel,
                            // which keeps three bytes per pixel and appends the fourth to
                            // tmpReadStream.
                            for (int i = 0; i < strips.Count; i++)
                            {
                                SplitAlphaChannel(new MemoryStream(strips[i]), photometric, tmpReadStream).WriteTo(sourceCosStream2);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < strips.Count; i++)
                            {
                                sourceCosStream2.Write(strips[i], 0, strips[i].Length);
                            }
                        }

                        // Rewinding is required because the writes above leave the position at the
                        // end and the content is taken from the current position.
                        sourceCosStream2.Position = 0L;
                        tiffImageStream.InternalStream = MemoryLoader.ProcessControl(sourceCosStream2);
                    }

                    tiffImageStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                case ToolbarToken.lockID:
                case ToolbarToken.fontCache:
                    if (!deferredLoading)
                    {
                        for (int i = 0; i < strips.Count; i++)
                        {
                            // Each strip is passed through MemoryLoader.RegisterBookmark
                            // separately before the optional alpha split, so strips are processed
                            // independently.
                            PdfBlockStream tmp2ReadStream = MemoryLoader.RegisterBookmark(new MemoryStream(strips[i]));
                            if (CleanPlugin != null)
                            {
                                tmp2ReadStream = SplitAlphaChannel(tmp2ReadStream, photometric, tmpReadStream);
                            }
                            tmp2ReadStream.WriteTo(sourceCosStream2);
                        }

                        sourceCosStream2.Position = 0L;
                        tiffImageStream.InternalStream = MemoryLoader.ProcessControl(sourceCosStream2);
                    }

                    tiffImageStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                case ToolbarToken.reasonDisposed:
                    if (!deferredLoading)
                    {
                        Mivoza.Pdf.Core.Cos.PdfCosDictionary decodeParms = new Mivoza.Pdf.Core.Cos.PdfCosDictionary();
                        // These parameters describe the decoded strip for the predictor pass:
                        // Colors is the sample count, Columns the image width and Predictor 2 the
                        // horizontal-differencing predictor.
                        decodeParms[PdfNames.Colors] = new PdfCosNumber(bitsPerSample.Length);
                        decodeParms[PdfNames.BitsPerComponent] = new PdfCosNumber(bitsPerSample[0]);
                        decodeParms[PdfNames.Columns] = tiffImageStream[PdfNames.Width];
                        decodeParms[PdfNames.Predictor] = new PdfCosNumber(2);
                        // One PageQueue serves all strips; RemovePath is called before each strip
                        // so state from the previous strip does not carry over.
                        PageQueue psCosStream = new PageQueue((PdfCosDictionary)null);

                        for (int i = 0; i < strips.Count; i++)
                        {
                            psCosStream.RemovePath(null, false);

                            PdfBlockStream tmpCosStream = psCosStream.SaveAction(new MemoryStream(strips[i]));
                            // Only predictor 2 is undone; the intermediate result goes to a new
                            // block stream, which then replaces tmpCosStream.
                            if (predictor == 2)
                            {
                                PdfBlockStream p2ReadStream = new PdfBlockStream();
                                MemoryLoader.IncreaseTreeNode(tmpCosStream, decodeParms, p2ReadStream);
                                tmpCosStream = p2ReadStream;
                            }

                            if (CleanPlugin != null)
                            {
                                tmpCosStream = SplitAlphaChannel(tmpCosStream, photometric, tmpReadStream);
                            }

                            tmpCosStream.WriteTo(sourceCosStream2);
                        }

                        sourceCosStream2.Position = 0L;
                        tiffImageStream.InternalStream = MemoryLoader.ProcessControl(sourceCosStream2);
                    }

                    tiffImageStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    break;
                case ToolbarToken.childUrl:
                case ToolbarToken.queryToken:
                case ToolbarToken.lineSet:

                    Mivoza.Pdf.Core.Cos.PdfCosDictionary ccittParms = new Mivoza.Pdf.Core.Cos.PdfCosDictionary();
                    ccittParms[PdfNames.Columns] = new PdfCosNumber(CleanStub);
                    // The source K is 0 for queryToken, 1 for childUrl and -1 for lineSet, and the
                    // BlackIs1 flag follows photometric lastNames; these only steer the decoding
                    // below.
                    int k = (compression == ToolbarToken.queryToken) ? 0 : ((compression == ToolbarToken.childUrl) ? 1 : -1);
                    ccittParms[PdfNames.K] = new PdfCosNumber(k);
                    if (photometric == CommandProvider.lastNames)
                    {
                        ccittParms[PdfNames.BlackIs1] = new PdfCosBoolean(true);
                    }

                    if (!deferredLoading)
                    {
                        // lineSet strips are decoded as a whole by MenuStack, using the
                        // syncObjectID tag (default 0) and the urlAvailable tag (default 1) as
                        // extra parameters.
                        if (compression == ToolbarToken.lineSet)
                        {
                            int syncObjID = 0;
                            int ccittOptions = 1;
                            if (tags.ContainsKey(PaneToken.syncObjectID))
                            {
                                syncObjID = (int)tags[PaneToken.syncObjectID].RegisterBookmark;
                            }

                            if (tags.ContainsKey(PaneToken.urlAvailable))
                            {
                                ccittOptions = (int)tags[PaneToken.urlAvailable].RegisterBookmark;
                            }

                            MenuStack qtDecoder = new MenuStack(compression, CleanStub, NavigatePackage, syncObjID, strips, ccittOptions);
                            sourceCosStream2 = qtDecoder.CleanProcess();
                        }
                        else
                        {
                            // For the other two compressions the syncObjectID value is passed as
                            // Rows to ComponentLayout. Rows is removed again after decoding so it
                            // does not reach the stored parameters.
                            if (tags.ContainsKey(PaneToken.syncObjectID))
                            {
                                ccittParms[PdfNames.Rows] = new PdfCosNumber(tags[PaneToken.syncObjectID].RegisterBookmark);
                            }

                            ComponentLayout ccittDecoder = new ComponentLayout(ccittParms);

                            for (int i = 0; i < strips.Count; i++)
                            {
                                PdfBlockStream tmp3ReadStream = new PdfBlockStream();
                                ccittDecoder.DeployPartition(new MemoryStream(strips[i]), tmp3ReadStream);
                                tmp3ReadStream.WriteTo(sourceCosStream2);
                                // SaveServer runs after each strip so the next strip starts with
                                // fresh decoder state.
                                ccittDecoder.SaveServer();
                            }

                            ccittParms[PdfNames.Rows] = null;
                        }

                        sourceCosStream2.Position = 0L;
                        // The decoded bitmap is encoded again with the image width and height, so
                        // the stored content no longer uses the source strip encoding.
                        CcittEncoder ccittEncoder = new CcittEncoder(CleanStub, NavigatePackage, sourceCosStream2);
                        tiffImageStream.InternalStream = ccittEncoder.Encode();
                    }

                    tiffImageStream[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                    // The stored DecodeParms always hold K -1 and BlackIs1 false, matching the
                    // re-encoded content rather than the source values set above, while Columns
                    // stays the image width.
                    ccittParms[PdfNames.K] = new PdfCosNumber(-1.0);
                    ccittParms[PdfNames.BlackIs1] = new PdfCosBoolean(false);
                    tiffImageStream[PdfNames.DecodeParms] = ccittParms;
                    break;

                // For these compressions, and for any value not listed, neither content nor Filter
                // is set.
                case ToolbarToken.variableInitialized:
                case ToolbarToken.pathEnabled:
                    break;
            }

            // If every split-off alpha byte was 255 the collected alpha is emptied, so the
            // following test skips the SMask in non-deferred mode.
            if (tmpReadStream != null && !hasAlphaValue)
            {
                tmpReadStream.SetLength(0L);
            }

            // An SMask is added only with extra samples, and then either when alpha bytes survived
            // or when deferred; in deferred mode alpha is unknown until writing, so the SMask is
            // always attached.
            if (((tmpReadStream != null && tmpReadStream.Length > 0) || deferredLoading) && CleanPlugin != null)
            {
                PdfCosStream tiffAlphaImageStream = null;
                if (deferredLoading)
                {
                    // The SMask ConfigCollection receives ownsStream and WriteAlphaData as its
                    // writer, and reads from the same source stream as the image.
                    ConfigCollection sourcePdfCosStream = new ConfigCollection(reader.ProcessControl, ownsStream);
                    sourcePdfCosStream.urlAvailable += WriteAlphaData;
                    tiffAlphaImageStream = sourcePdfCosStream;
                }
                else
                {
                    tiffAlphaImageStream = new Mivoza.Pdf.Core.Cos.PdfCosStream();
                }

                tiffAlphaImageStream[PdfNames.Width] = new PdfCosNumber(CleanStub);
                tiffAlphaImageStream[PdfNames.Height] = new PdfCosNumber(NavigatePackage);
                tiffAlphaImageStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
                tiffAlphaImageStream[PdfNames.Subtype] = PdfNames.Image;
                tiffAlphaImageStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
                tiffAlphaImageStream[PdfNames.Filter] = PdfNames.FlateDecode;

                if (!deferredLoading)
                {
                    tiffAlphaImageStream.InternalStream = MemoryLoader.ProcessControl(tmpReadStream);
                }
                tiffImageStream[PdfNames.SMask] = tiffAlphaImageStream;
            }

            return tiffImageStream;
        }

        /// <summary>
        /// Splits interleaved pixels one row at a time: it reads bitsPerSample.Length * width
        /// bytes, keeps the first three bytes of each pixel, and sends the fourth byte to
        /// tmpReadStream. Example: width 2 with four samples reads R G B A R G B A and writes R G B
        /// R G B, with both A bytes going to the alpha stream.
        /// </summary>
        private PdfBlockStream SplitAlphaChannel(Stream imageDataStream, CommandProvider photometric, Stream tmpReadStream)
        {
            PdfBlockStream pdfBlockStream = new PdfBlockStream();
            int buf1Len = 0;
            int buf2Len = 0;
            int rows = CleanStub;

            // Only queryToken photometric sizes the buffers. For other values both buffers are
            // empty, Read of zero bytes returns 0, and the loop ends at once with an empty result.
            if (photometric == CommandProvider.queryToken)
            {
                buf1Len = bitsPerSample.Length * rows;
                buf2Len = 3 * rows;
            }
            byte[] buffer1 = new byte[buf1Len];
            byte[] buffer2 = new byte[buf2Len];
            // Each pass handles a whole buffer regardless of how many bytes Read returned.
            while (imageDataStream.Read(buffer1, 0, buffer1.Length) > 0)
            {
                for (int i = 0; i < rows; i++)
                {
                    System.Array.Copy(buffer1, i * bitsPerSample.Length, buffer2, 3 * i, 3);
                }

                if (tmpReadStream != null)
                {
                    for (int i = 0; i < rows; i++)
                    {
                        // The alpha offset is fixed at 4 * i + 3, so this step follows a four-byte
                        // pixel layout.
                        tmpReadStream.WriteByte(buffer1[4 * i + 3]);
                        if (buffer1[4 * i + 3] != byte.MaxValue)
                        {
                            hasAlphaValue = true;
                        }
                    }
                }

                pdfBlockStream.Write(buffer2, 0, buffer2.Length);
            }

            return pdfBlockStream;
        }

        /// <summary>
        /// Writes the image content for a deferred stream straight from the source. It reads the
        /// strip layout again, then, for each compression, reads strips in 1 MiB fragments,
        /// optionally drops the fourth byte of each pixel, encodes the fragments through
        /// packBitsEncoder into chunkBuffer, and passes each chunk to frameProvider.FormatAddin.
        /// </summary>
        private void WriteImageData(Stream sourceStream, WindowTable frameProvider, long frameIndex)
        {

            // The layout is read through reader, while the strip bytes are read from sourceStream,
            // so both must refer to the same data.
            ReadStripLayout();

            if (stripOffsets == null)
            {
                return;
            }

            byte[] fragmentBuffer = new byte[1048576];

            byte[] outBuffer = new byte[1048576];

            // The chunk MemoryStream wraps a fixed 5 MiB array, and a MemoryStream over a fixed
            // array cannot grow, so the output of one SaveAction must fit in 5 MiB.
            byte[] chunkBuffer = new byte[1024 * 1024 * 5];
            MemoryStream chunkMemoryStream = new MemoryStream(chunkBuffer);
            // One encoder serves all strips, so its state runs across strip boundaries and is
            // flushed only once, after the last strip.
            PcitureSite packBitsEncoder = new PcitureSite(chunkMemoryStream, SelectionOptions.lastNames, ImageLayout.fontCache);
            int sourceDataLength = 0;
            int cnt = 0;
            byte[] memoryBuffer = null;
            long bufferLength = 0L;

            switch (compression)
            {
                case ToolbarToken.lastNames:

                    // AddBookmark opens the frame's output before any chunk is written, and
                    // UpdateControl at the end of the case closes it; every case keeps this
                    // bracket.
                    frameProvider.FormatAddin.AddBookmark((int)frameIndex, 0);
                    
                    for (int i = 0; i < stripOffsets.Length; i++)
                    {
                        sourceStream.Seek(stripOffsets[i], SeekOrigin.Begin);
                        // The strip's byte count is passed with the source stream, so the reads
                        // below go from the strip start up to that count.
                        PluginFactory tiffFrameStream = new PluginFactory(sourceStream, stripByteCounts[i]);
                        sourceDataLength = tiffFrameStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        while (sourceDataLength > 0)
                        {
                            if (CleanPlugin != null)
                            {
                                cnt = 0;
                                // Keeps three of every four bytes, e.g. 8 fragment bytes R G B A R
                                // G B A become 6 bytes R G B R G B in outBuffer.
                                for (int k = 0; k < sourceDataLength; k += 4)
                                {
                                    outBuffer[cnt++] = fragmentBuffer[k];
                                    outBuffer[cnt++] = fragmentBuffer[k + 1];
                                    outBuffer[cnt++] = fragmentBuffer[k + 2];
                                }

                                // The chunk stream is rewound before each encode, so afterwards
                                // its Position equals the number of bytes to pass to CloseWindow,
                                // and chunkBuffer can be reused.
                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(outBuffer, 0, cnt);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }
                            else
                            {
                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(fragmentBuffer, 0, sourceDataLength);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }

                            sourceDataLength = tiffFrameStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        }
                    }

                    // ListPackage and CloseStream flush what the encoder still holds; the rewind
                    // first makes the flushed bytes start at 0 so the final CloseWindow writes
                    // exactly those bytes.
                    chunkMemoryStream.Position = 0L;
                    packBitsEncoder.ListPackage();
                    packBitsEncoder.CloseStream();
                    frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                    frameProvider.FormatAddin.UpdateControl(frameProvider.DocumentStream);
                    break;

                case ToolbarToken.lockID:
                case ToolbarToken.fontCache:

                    memoryBuffer = null;
                    bufferLength = 0L;
                    // The intermediate buffer is 8 MiB. Its Buffer and Position are read after
                    // each SaveAction, so the bytes produced are Buffer[0..Position).
                    PdfMemoryStream memoryStream = new PdfMemoryStream(8388608);
                    PcitureSite lzwEncoder = new PcitureSite(memoryStream, SelectionOptions.childUrl, ImageLayout.fontCache);

                    frameProvider.FormatAddin.AddBookmark((int)frameIndex, 0);
                    
                    for (int i = 0; i < stripOffsets.Length; i++)
                    {
                        sourceStream.Seek(stripOffsets[i], SeekOrigin.Begin);
                        PluginFactory udo = new PluginFactory(sourceStream, stripByteCounts[i]);
                        sourceDataLength = udo.Read(fragmentBuffer, 0, fragmentBuffer.Length);

                        while (sourceDataLength > 0)
                        {
                            // Rewinding before each fragment means only the output for that
                            // fragment is read back below.
                            memoryStream.Position = 0L;

                            lzwEncoder.SaveAction(fragmentBuffer, 0, sourceDataLength);
                            memoryBuffer = memoryStream.Buffer;
                            bufferLength = memoryStream.Position;

                            // With extra samples, the same three-of-four byte selection is applied
                            // to the intermediate output, with bounds checks so a trailing partial
                            // group does not read past bufferLength.
                            if (CleanPlugin != null)
                            {
                                cnt = 0;
                                for (int k = 0; k < bufferLength; k += 4)
                                {
                                    outBuffer[cnt++] = memoryBuffer[k];
                                    if (k + 1 < bufferLength)
                                    {
                                        outBuffer[cnt++] = memoryBuffer[k + 1];
                                    }

                                    if (k + 2 < bufferLength)
                                    {
                                        outBuffer[cnt++] = memoryBuffer[k + 2];
                                    }
                                }

                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(outBuffer, 0, cnt);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }
                            else
                            {
                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(memoryBuffer, 0, (int)bufferLength);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }

                            sourceDataLength = udo.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        }

                        // After each strip, lzwEncoder is flushed and its remaining output goes
                        // through the same path, so nothing it holds carries into the next strip.
                        memoryStream.Position = 0L;
                        lzwEncoder.ListPackage();
                        lzwEncoder.CloseStream();
                        memoryBuffer = memoryStream.Buffer;
                        bufferLength = memoryStream.Position;

                        // A flush that produces no bytes is skipped, so no empty chunk is written.
                        if (bufferLength > 0L)
                        {
                            if (CleanPlugin != null)
                            {
                                cnt = 0;
                                for (int k = 0; k < bufferLength; k += 4)
                                {
                                    outBuffer[cnt++] = memoryBuffer[k];
                                    if (k + 1 < bufferLength)
                                    {
                                        outBuffer[cnt++] = memoryBuffer[k + 1];
                                    }

                                    if (k + 2 < bufferLength)
                                    {
                                        outBuffer[cnt++] = memoryBuffer[k + 2];
                                    }
                                }

                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(outBuffer, 0, cnt);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }
                            else
                            {
                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(memoryBuffer, 0, (int)bufferLength);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }
                        }
                    }

                    chunkMemoryStream.Position = 0L;
                    packBitsEncoder.ListPackage();
                    packBitsEncoder.CloseStream();
                    frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                    frameProvider.FormatAddin.UpdateControl(frameProvider.DocumentStream);
                    break;

                case ToolbarToken.reasonDisposed:

                    // outMemoryStream is a view over fragmentBuffer. It is rewound each pass, so
                    // the PageQueue reads the bytes just read from the strip and writes its result
                    // to differenceMemoryStream.
                    MemoryStream outMemoryStream = new MemoryStream(fragmentBuffer);
                    PdfMemoryStream differenceMemoryStream = new PdfMemoryStream(8388608);
                    
                    PageQueue psTiffDifferenceEncoder = new PageQueue(null, true);
                    
                    // Holds the last decoded value for each byte slot of a pixel. It is cleared at
                    // the start of every strip and at every row end, so differences never run
                    // across rows.
                    int[] previousRowsArray = new int[4];
                    int previousRowsPosition = 0;
                    int currentRowsIx = 0;

                    // Bytes per pixel are 1 by default, 3 for queryToken and 4 for
                    // variableInitialized photometric, plus one when extra samples exist; e.g. RGB
                    // with alpha gives 4.
                    int bytesInPixel = 1;
                    
                    switch (photometric)
                    {
                        case CommandProvider.queryToken:
                            bytesInPixel = 3;
                            break;
                        
                        case CommandProvider.variableInitialized:
                            bytesInPixel = 4;
                            break;
                    }

                    if (CleanPlugin != null)
                    {
                        bytesInPixel++;
                    }

                    int rows = CleanStub;
                    frameProvider.FormatAddin.AddBookmark((int)frameIndex, 0);
                    
                    for (int t = 0; t < stripOffsets.Length; t++)
                    {
                        sourceStream.Seek(stripOffsets[t], SeekOrigin.Begin);
                        PluginFactory pdfStream = new PluginFactory(sourceStream, stripByteCounts[t]);
                        memoryBuffer = null;
                        bufferLength = 0L;

                        // Each strip starts at a row boundary, so the predictor state and the
                        // position within the row are reset here.
                        previousRowsArray[0] = previousRowsArray[1] = previousRowsArray[2] = previousRowsArray[3] = 0;
                        previousRowsPosition = 0;
                        currentRowsIx = 0;
                        
                        // RemovePath and GenerateActivator prepare the shared PageQueue for a new
                        // strip before its first fragment is decoded.
                        psTiffDifferenceEncoder.RemovePath(null, true);
                        psTiffDifferenceEncoder.GenerateActivator();

                        sourceDataLength = pdfStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);

                        while (sourceDataLength > 0)
                        {
                            outMemoryStream.Position = 0L;
                            differenceMemoryStream.Position = 0L;

                            psTiffDifferenceEncoder.FormatAddin();
                            psTiffDifferenceEncoder.SaveAction(outMemoryStream, differenceMemoryStream);

                            memoryBuffer = differenceMemoryStream.Buffer;
                            bufferLength = differenceMemoryStream.Position;
                            // Undoes horizontal differencing by adding each byte to the previous
                            // value of the same slot modulo 256. Example with 3 bytes per pixel
                            // and width 2: 10 20 30 5 5 5 becomes 10 20 30 15 25 35, then the
                            // state resets because one row is 6 bytes.
                            if (predictor == 2)
                            {
                                for (int k = 0; k < bufferLength; k++)
                                {
                                    currentRowsIx = k % bytesInPixel;
                                    memoryBuffer[k] = (byte)((memoryBuffer[k] + previousRowsArray[currentRowsIx]) % 256);
                                    previousRowsArray[currentRowsIx] = memoryBuffer[k];
                                    previousRowsPosition++;
                                    // The position wraps at width * bytesInPixel, the byte length
                                    // of one row; reaching 0 marks a row end.
                                    previousRowsPosition %= rows * bytesInPixel;
                                    
                                    if (previousRowsPosition == 0)
                                    {
                                        previousRowsArray[0] = previousRowsArray[1] = previousRowsArray[2] = previousRowsArray[3] = 0;
                                        previousRowsPosition = 0;
                                        currentRowsIx = 0;
                                    }
                                }
                            }
                            // The alpha byte is removed after the predictor pass, because
                            // differencing covers every sample, including the fourth.
                            if (CleanPlugin != null)
                            {
                                cnt = 0;
                                for (int k = 0; k < bufferLength; k += 4)
                                {
                                    outBuffer[cnt++] = memoryBuffer[k];
                                    if (k + 1 < bufferLength)
                                    {
                                        outBuffer[cnt++] = memoryBuffer[k + 1];
                                    }

                                    if (k + 2 < bufferLength)
                                    {
                                        outBuffer[cnt++] = memoryBuffer[k + 2];
                                    }
                                }

                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(outBuffer, 0, cnt);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }
                            else
                            {
                                chunkMemoryStream.Position = 0L;
                                packBitsEncoder.SaveAction(memoryBuffer, 0, (int)bufferLength);
                                frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                            }
                            sourceDataLength = pdfStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        }
                    }

                    // The flush happens once, after the last strip, for the same reason as in the
                    // other cases.
                    chunkMemoryStream.Position = 0L;
                    packBitsEncoder.ListPackage();
                    packBitsEncoder.CloseStream();
                    frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                    frameProvider.FormatAddin.UpdateControl(frameProvider.DocumentStream);
                    break;
            }
        }

        /// <summary>
        /// Writes the SMask content for a deferred stream. It follows the same strip loop, decoding
        /// and predictor handling as WriteImageData, but keeps only the fourth byte of each group
        /// of four and encodes those bytes through packBitsEncoder.
        /// </summary>
        private void WriteAlphaData(Stream sourceStream, WindowTable frameProvider, long frameIndex)
        {

            // The layout is read only when missing, so a layout left by an earlier WriteImageData
            // call is reused.
            if (stripOffsets == null)
            {
                ReadStripLayout();
            }

            if (stripOffsets == null)
            {
                return;
            }

            byte[] fragmentBuffer = new byte[1048576];
            byte[] outBuffer = new byte[1048576];
            int outBufferLength = 0;
            byte[] chunkBuffer = new byte[1024 * 1024 * 5];
            MemoryStream chunkMemoryStream = new MemoryStream(chunkBuffer);
            PcitureSite packBitsEncoder = new PcitureSite(chunkMemoryStream, SelectionOptions.lastNames, ImageLayout.fontCache);
            int sourceDataLength = 0;
            byte[] memoryBuffer = null;
            long bufferLength = 0L;

            switch (compression)
            {
                case ToolbarToken.lastNames:

                    frameProvider.FormatAddin.AddBookmark((int)frameIndex, 0);

                    for (int i = 0; i < stripOffsets.Length; i++)
                    {
                        sourceStream.Seek(stripOffsets[i], SeekOrigin.Begin);
                        PluginFactory tiffFrameStream = new PluginFactory(sourceStream, stripByteCounts[i]);

                        sourceDataLength = tiffFrameStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        while (sourceDataLength > 0)
                        {
                            outBufferLength = 0;
                            // Takes byte k + 3 of every four, e.g. 8 bytes R G B A R G B A give
                            // the 2 alpha bytes.
                            for (int k = 0; k < sourceDataLength; k += 4)
                            {
                                outBuffer[outBufferLength++] = fragmentBuffer[k + 3];
                            }

                            chunkMemoryStream.Position = 0L;
                            packBitsEncoder.SaveAction(outBuffer, 0, outBufferLength);
                            frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);

                            sourceDataLength = tiffFrameStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        }
                    }

                    chunkMemoryStream.Position = 0L;
                    packBitsEncoder.ListPackage();
                    packBitsEncoder.CloseStream();
                    frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                    frameProvider.FormatAddin.UpdateControl(frameProvider.DocumentStream);
                    break;

                case ToolbarToken.lockID:
                case ToolbarToken.fontCache:

                    memoryBuffer = null;
                    bufferLength = 0L;
                    PdfMemoryStream memoryStream = new PdfMemoryStream(8388608);
                    PcitureSite lzwEncoder = new PcitureSite(memoryStream, SelectionOptions.childUrl, ImageLayout.fontCache);

                    frameProvider.FormatAddin.AddBookmark((int)frameIndex, 0);

                    for (int i = 0; i < stripOffsets.Length; i++)
                    {
                        sourceStream.Seek(stripOffsets[i], SeekOrigin.Begin);
                        PluginFactory udo = new PluginFactory(sourceStream, stripByteCounts[i]);
                        sourceDataLength = udo.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        while (sourceDataLength > 0)
                        {
                            memoryStream.Position = 0L;
                            lzwEncoder.SaveAction(fragmentBuffer, 0, sourceDataLength);
                            memoryBuffer = memoryStream.Buffer;
                            bufferLength = memoryStream.Position;

                            outBufferLength = 0;
                            // The k + 3 check keeps a trailing group of fewer than four bytes from
                            // reading past the intermediate output.
                            for (int k = 0; k < bufferLength; k += 4)
                            {
                                if (k + 3 < bufferLength)
                                {
                                    outBuffer[outBufferLength++] = memoryBuffer[k + 3];
                                }
                            }
                            chunkMemoryStream.Position = 0L;
                            packBitsEncoder.SaveAction(outBuffer, 0, outBufferLength);
                            frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);

                            sourceDataLength = udo.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        }

                        memoryStream.Position = 0L;
                        lzwEncoder.ListPackage();
                        lzwEncoder.CloseStream();
                        memoryBuffer = memoryStream.Buffer;
                        bufferLength = memoryStream.Position;

                        if (bufferLength > 0L)
                        {
                            outBufferLength = 0;
                            for (int k = 0; k < bufferLength; k += 4)
                            {
                                if (k + 3 < bufferLength)
                                {
                                    outBuffer[outBufferLength++] = memoryBuffer[k + 3];
                                }
                            }
                            chunkMemoryStream.Position = 0L;
                            packBitsEncoder.SaveAction(outBuffer, 0, outBufferLength);
                            frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                        }
                    }

                    chunkMemoryStream.Position = 0L;
                    packBitsEncoder.ListPackage();
                    packBitsEncoder.CloseStream();
                    frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                    frameProvider.FormatAddin.UpdateControl(frameProvider.DocumentStream);
                    break;

                case ToolbarToken.reasonDisposed:

                    MemoryStream outMemoryStream = new MemoryStream(fragmentBuffer);
                    PdfMemoryStream differenceMemoryStream = new PdfMemoryStream(8388608);
                    
                    PageQueue psTiffDifferenceEncoder = new PageQueue(null, true);
                    
                    int[] previousRowsArray = new int[4];
                    int previousRow = 0;
                    int currentRowsIx = 0;
                    // Bytes per pixel are 3, or 4 with extra samples; this value sets the slot
                    // count and row length for undoing predictor 2.
                    int bytesInPixel = 3;
                    
                    if (CleanPlugin != null)
                    {
                        bytesInPixel = 4;
                    }

                    int rows = CleanStub;

                    frameProvider.FormatAddin.AddBookmark((int)frameIndex, 0);

                    for (int t = 0; t < stripOffsets.Length; t++)
                    {
                        sourceStream.Seek(stripOffsets[t], SeekOrigin.Begin);
                        PluginFactory pdfStream = new PluginFactory(sourceStream, stripByteCounts[t]);
                        
                        memoryBuffer = null;
                        bufferLength = 0L;
                        previousRowsArray[0] = previousRowsArray[1] = previousRowsArray[2] = previousRowsArray[3] = 0;
                        previousRow = 0;
                        currentRowsIx = 0;
                        psTiffDifferenceEncoder.RemovePath(null, true);
                        psTiffDifferenceEncoder.GenerateActivator();
                        sourceDataLength = pdfStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);

                        while (sourceDataLength > 0)
                        {
                            outMemoryStream.Position = 0L;
                            differenceMemoryStream.Position = 0L;

                            // The decoded output of each fragment lands at the start of
                            // differenceMemoryStream, so Buffer[0..Position) is that fragment's
                            // result.
                            psTiffDifferenceEncoder.SaveAction(outMemoryStream, differenceMemoryStream);

                            memoryBuffer = differenceMemoryStream.Buffer;
                            bufferLength = differenceMemoryStream.Position;
                            if (predictor == 2)
                            {
                                for (int k = 0; k < bufferLength; k++)
                                {
                                    currentRowsIx = k % bytesInPixel;
                                    memoryBuffer[k] = (byte)((memoryBuffer[k] + previousRowsArray[currentRowsIx]) % 256);
                                    previousRowsArray[currentRowsIx] = memoryBuffer[k];
                                    previousRow++;
                                    previousRow %= rows * bytesInPixel;
                                    if (previousRow == 0)
                                    {
                                        previousRowsArray[0] = previousRowsArray[1] = previousRowsArray[2] = previousRowsArray[3] = 0;
                                        previousRow = 0;
                                        currentRowsIx = 0;
                                    }
                                }
                            }
                            outBufferLength = 0;
                            // Alpha is taken after the predictor pass, since the fourth byte is
                            // also stored as a difference from the previous pixel's fourth byte.
                            for (int k = 0; k < bufferLength; k += 4)
                            {
                                if (k + 3 < bufferLength)
                                {
                                    outBuffer[outBufferLength++] = memoryBuffer[k + 3];
                                }
                            }
                            chunkMemoryStream.Position = 0L;
                            packBitsEncoder.SaveAction(outBuffer, 0, outBufferLength);
                            frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);

                            sourceDataLength = pdfStream.Read(fragmentBuffer, 0, fragmentBuffer.Length);
                        }
                    }
                    
                    chunkMemoryStream.Position = 0L;
                    packBitsEncoder.ListPackage();
                    packBitsEncoder.CloseStream();
                    frameProvider.FormatAddin.CloseWindow(chunkBuffer, 0, (int)chunkMemoryStream.Position, frameProvider.DocumentStream);
                    frameProvider.FormatAddin.UpdateControl(frameProvider.DocumentStream);
                    break;
            }
        }
    }
}
