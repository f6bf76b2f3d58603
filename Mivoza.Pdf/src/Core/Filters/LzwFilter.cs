/*
 * Decodes PDF LZW-compressed streams and also reads JPEG 2000 images into PDF image streams.
 * LzwFilter keeps its dictionary, output stack and saved start values in a PackageInvoker. The
 * constructor seeds these through QuoteResource, BeginDecode copies the saved values into working
 * fields, and Decode reads variable-width codes from a bit reader, grows the dictionary and writes
 * each code's bytes to the output. PublishServer runs the flag reset, BeginDecode and Decode in
 * that order on a fresh block stream. Encode feeds input through an LzwEncoder, and
 * SelectionSettings uses the Jpeg2k library to interleave component samples into one strip.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Filters
{
    /// <summary>
    /// Decode LZW filter.
    /// </summary>

    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public class LzwFilter
    {
        /// <summary>
        /// Shared decoder state: the code table, the output stack, the finished flag, the
        /// EarlyChange value and the start values that BeginDecode copies into the working fields
        /// below.
        /// </summary>
        private Mivoza.Pdf.NetStandard.PackageInvoker state;

        private BitStreamReader bitReader;

        /// <summary>
        /// Width used at the start and after every clear code (256); SplitControl can change it.
        /// </summary>
        private int initialCodeLength;

        /// <summary>
        /// Current code width in bits, which Decode grows up to a cap of 12.
        /// </summary>
        private int codeLength;

        private int code;

        /// <summary>
        /// Code decoded just before the current one, or -1 right after a clear, when no table entry
        /// may be added.
        /// </summary>
        private int previousCode;

        /// <summary>
        /// Next free table index; 256 and 257 are reserved for clear and end-of-data, so it starts
        /// at 258.
        /// </summary>
        private int nextCode;

        private int entryLength;

        /// <summary>
        /// Initialize LzwFilter.
        /// </summary>
        /// <param name="decodeParms"></param>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public LzwFilter(PdfCosDictionary decodeParms) : this(
                    decodeParms, false)
        {
        }

        /// <summary>
        /// alternateReader selects a ChainedBitReader instead of a plain BitStreamReader.
        /// </summary>
        internal LzwFilter(PdfCosDictionary decodeParms, bool alternateReader)
        {
            // codes start at 9 bits.
            initialCodeLength = 9;
            // initialCodeLength must be set before this call, because QuoteResource copies it into
            // the state as the starting width.
            QuoteResource(decodeParms, alternateReader);
        }

        internal int SplitControl
        {
            get
            {
                return initialCodeLength;
            }

            // Also writes the width into the state, so the next BeginDecode starts with it; clear
            // codes in Decode return to this value too.
            set
            {
                initialCodeLength = value;
                state.ChangePlugin = initialCodeLength;
            }
        }

        /// <summary>
        /// Can be called again to reset: the state object is created once and reused, while the
        /// flag, the table, the start values and the bit reader are all replaced or re-seeded.
        /// </summary>
        internal void QuoteResource(PdfCosDictionary decodeParms, bool alternateReader)
        {
            if (state == null)
            {
                state = new Mivoza.Pdf.NetStandard.PackageInvoker();
            }

            state.SplitQueue = false;
            // The value read under /EarlyChange is subtracted in Decode's width-growth limit; with
            // no dictionary it is 1.
            state.PublishServer = decodeParms != null ? decodeParms.InsertDrive("/EarlyChange", /* pdf default value */1) : 1;
            int i;
            // Entries 0-255 are single-byte roots: first and last byte both equal the index, the
            // length is 1, and the prefix -1 ends the prefix walk in Decode.
            for (i = 0; i < 256; i++)
            {
                state.SearchOutline[i].CopyStream = (byte)i;
                state.SearchOutline[i].CopyAction = (byte)i;
                state.SearchOutline[i].UpdateAspect = 1;
                state.SearchOutline[i].SearchPartition = -1;
            }
            // Entries from 256 up are cleared; Decode fills them as it learns new strings.
            for (int feature = 256; feature < state.SearchOutline.Length; feature++)
            {
                state.SearchOutline[feature].CopyStream = 0;
                state.SearchOutline[feature].CopyAction = 0;
                state.SearchOutline[feature].UpdateAspect = 0;
                state.SearchOutline[feature].SearchPartition = -1;
            }
            state.ChangePlugin = initialCodeLength;
            state.JoinSymbol = -1;
            state.DisconnectServer = 258;
            state.SortConnection = -1;
            if (alternateReader)
            {
                bitReader = new Mivoza.Pdf.NetStandard.ChainedBitReader();
            }
            else
            {
                bitReader = new BitStreamReader();
            }
        }

        /// <summary>
        /// Clears the finished flag so a later Decode reads codes instead of returning at once.
        /// </summary>
        internal void SplitQueue()
        {
            state.SplitQueue = false;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void BeginDecode()
        {
            // Decode works on these fields, not on the state, so each BeginDecode restarts the
            // width, the previous code and the next free index from the saved start values.
            codeLength = state.ChangePlugin;
            code = state.JoinSymbol;
            previousCode = state.SortConnection;
            nextCode = state.DisconnectServer;
            entryLength = 0;
        }

        /// <summary>
        /// Decodes the whole input into a new block stream and rewinds it to 0 so the caller reads
        /// from the start.
        /// </summary>
        internal PdfBlockStream PublishServer(System.IO.Stream input)
        {
            SplitQueue();
            BeginDecode();
            var decoded = new PdfBlockStream();
            this.Decode(input, decoded);
            decoded.Position = 0;
            return decoded;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void Decode(System.IO.Stream stream, System.IO.Stream decodedStream)
        {
            bitReader.TakeHint(stream);

            while (true)
            {
                // Once the finished flag is set, further calls return without reading any codes.
                if (state.SplitQueue)
                {
                    break;
                }

                code = bitReader.ReadBits(codeLength);
                if (code == -1)
                {
                    break;
                }

                // This test reads Length and Position, so the input must support seeking; decoding
                // stops when the stream is consumed and the reader holds no further bits.
                if (stream.Length == stream.Position)
                {
                    if (bitReader.NoMoreData)
                    {
                        state.SplitQueue = true;
                        return;
                    }
                }

                // 257 is the end-of-data code.
                if (code == 257)
                {
                    state.SplitQueue = true;
                    return;
                }

                // 256 is the clear code: the width, the next free index and the previous code
                // return to their start values and no bytes are written.
                if (code == 256)
                {
                    codeLength = initialCodeLength;
                    nextCode = 258;
                    previousCode = -1;
                }
                else
                {
                    // A code beyond the next free index cannot be defined yet, so decoding stops.
                    if (code > nextCode)
                    {
                        break;
                    }

                    // The first code after a start or a clear adds no entry; it only becomes the
                    // prefix for the next entry.
                    if (previousCode == -1)
                    {
                        previousCode = code;
                    }
                    else
                    {
                        // Stops once all 8192 table entries are used.
                        if (nextCode >= state.SearchOutline.Length)
                        {
                            break;
                        }

                        // The new entry is the previous code's string plus one byte: it links to
                        // that prefix, keeps its first byte in CopyAction and is one byte longer;
                        // CopyStream holds the entry's last byte.
                        state.SearchOutline[nextCode].SearchPartition = previousCode;
                        state.SearchOutline[nextCode].CopyAction =
                            state.SearchOutline[previousCode].CopyAction;
                        state.SearchOutline[nextCode].UpdateAspect =
                            (ushort)(state.SearchOutline[previousCode].UpdateAspect + 1);

                        // The appended byte is the first byte of the current code's string. When
                        // the code equals the index being defined, that string starts with the
                        // previous one, so the first byte just copied is reused; e.g. after 65
                        // ('A'), code 258 makes 258 = "AA".
                        if (code < nextCode)
                        {
                            state.SearchOutline[nextCode].CopyStream =
                                state.SearchOutline[code].CopyAction;
                        }
                        else if (code == nextCode)
                        {
                            state.SearchOutline[nextCode].CopyStream =
                                state.SearchOutline[nextCode].CopyAction;
                        }
                        nextCode++;
                        // At width 9 with EarlyChange 1 the limit is 512-1-1 = 510, so reaching
                        // nextCode 511 switches to 10 bits; with EarlyChange 0 the switch happens
                        // at 512.
                        if (nextCode > (1 << codeLength) - state.PublishServer - 1)
                        {
                            codeLength++;
                            // Width stops at 12 bits; entries keep being added at that width until
                            // a clear code arrives.
                            if (codeLength > 12)
                            {
                                codeLength = 12;
                            }
                        }

                        previousCode = code;
                    }

                    // Multi-byte entries are expanded back to front: the last byte goes to the end
                    // of the stack and the walk follows prefix links until a root's -1. For 258 =
                    // prefix 65 plus 'B' (length 2), stack[1] = 'B' and then stack[0] = 'A',
                    // giving "AB".
                    if (code > 255)
                    {
                        entryLength = state.SearchOutline[code].UpdateAspect;
                        state.ShowServer = 0;
                        state.CopyCondition = entryLength;
                        int i = state.CopyCondition;
                        do
                        {
                            state.AllocateAspect[--i] =
                                state.SearchOutline[code].CopyStream;
                            code = state.SearchOutline[code].SearchPartition;
                            if (code < 0)
                            {
                                break;
                            }
                        }
                        while (i > 0);
                    }
                    else
                    {
                        state.AllocateAspect[0] = (byte)code;
                        state.ShowServer = 0;
                        state.CopyCondition = 1;
                    }

                    // Writes the stack from position 0 up to the entry length, which restores the
                    // original byte order.
                    while (state.ShowServer < state.CopyCondition)
                    {
                        decodedStream.WriteByte(state.AllocateAspect[state.ShowServer++]);
                    }
                }
            }
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void Encode(System.IO.Stream input, System.IO.Stream output)
        {
            // do encoding in 1Mb blocks
            byte[] buffer = new byte[1048576];

            var encoder = new Mivoza.Pdf.NetStandard.LzwEncoder( new Mivoza.Pdf.NetStandard.OutputBuffer( output), "");

            // The hash table is allocated and encoding is started before any Encode call, and
            // FinishEncoding follows the last chunk; an empty input gets only the start and finish
            // steps.
            encoder.AllocateHashTable();

            encoder.StartEncoding();

            {
                int byteCount = input.Read(buffer, 0, buffer.Length);
                // Read returns 0 at the end of input, which ends the loop; short reads pass only
                // byteCount bytes.
                while (byteCount > 0)
                {
                    encoder.Encode(buffer, 0, byteCount);
                    byteCount = input.Read(buffer, 0, buffer.Length);
                }
            }

            encoder.FinishEncoding();

        }
    }

}

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Holds the LZW decoder state shared with LzwFilter; each property exposes one field directly,
    /// and the table and stack arrays are allocated once here.
    /// </summary>
    internal class PackageInvoker
    {
        private bool finished;

        private int earlyChange;

        private int codeLength;

        private int code;

        private int previousCode;

        private int nextCode;

        private LzwTableEntry[] table;

        private byte[] stack;

        private int stackPosition;

        private int stackLength;


        // symbol table for decodeLzw
        internal PackageInvoker()
        {
            // 8192 entries, more than the 4096 codes that 12 bits can address, so nextCode can
            // keep advancing at the cap until Decode's full-table check stops it.
            this.table = new LzwTableEntry[8192];
            for (int i = 0; i < this.table.Length; i++)
            {
                this.table[i] = new LzwTableEntry();
            }

            // stack for decodeLzw
            this.stack = new byte[4097];
        }

        /// <summary>
        /// Finished flag, set at end-of-data or when the input runs out.
        /// </summary>
        internal bool SplitQueue
        {
            get
            {
                return this.finished;
            }
            set
            {
                this.finished = value;
            }
        }

        internal int PublishServer
        {
            get
            {
                return this.earlyChange;
            }
            set
            {
                this.earlyChange = value;
            }
        }

        internal int ChangePlugin
        {
            get
            {
                return this.codeLength;
            }
            set
            {
                this.codeLength = value;
            }
        }

        /// <summary>
        /// Start values for the current code, the previous code (-1 means none) and the next free
        /// index, copied by BeginDecode.
        /// </summary>
        internal int JoinSymbol
        {
            get
            {
                return this.code;
            }
            set
            {
                this.code = value;
            }
        }

        internal int SortConnection
        {
            get
            {
                return this.previousCode;
            }
            set
            {
                this.previousCode = value;
            }
        }

        internal int DisconnectServer
        {
            get
            {
                return this.nextCode;
            }
            set
            {
                this.nextCode = value;
            }
        }

        internal LzwTableEntry[] SearchOutline
        {
            get
            {
                return this.table;
            }
        }

        /// <summary>
        /// Output stack: Decode fills it back to front for one entry and then writes it out.
        /// </summary>
        internal byte[] AllocateAspect
        {
            get
            {
                return this.stack;
            }
        }

        /// <summary>
        /// Index of the next stack byte to write; it runs up to CopyCondition, the entry's length.
        /// </summary>
        internal int ShowServer
        {
            get
            {
                return this.stackPosition;
            }
            set
            {
                this.stackPosition = value;
            }
        }

        internal int CopyCondition
        {
            get
            {
                return this.stackLength;
            }
            set
            {
                this.stackLength = value;
            }
        }
    }

    internal class SelectionSettings
    {
        public SelectionSettings()
        {
        }

        /// <summary>
        /// Opens the image only to report its width, height and component count, and disposes it in
        /// the finally block.
        /// </summary>
        internal void RebuildControl(System.IO.Stream input, out int width, out int height, out int components)
        {
            BitMiracle.Jpeg2k.LicenseManager.SetLicense("<LICENSE_KEY_1>", "support@vendor.example");
            BitMiracle.Jpeg2k.J2kImage image = new BitMiracle.Jpeg2k.J2kImage(input);
            try
            {
                BitMiracle.Jpeg2k.J2kDecodingOptions decOptions = new BitMiracle.Jpeg2k.J2kDecodingOptions();
                decOptions.UpsampleComponents = true; // auto upsample channels

                width = image.Width;
                height = image.Height;
                components = image.ComponentsInfo.Count;
            }
            finally
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
        }

        /// <summary>
        /// Starts from a 1x1 stream; the overload resizes it when the passed dimensions differ from
        /// the image's or the stream is empty.
        /// </summary>
        internal Mivoza.Pdf.Core.PdfImageStream UpdateRegistry(System.IO.Stream input, bool dropAlpha, ref int width, ref int height)
        {
            var imageStream = new Mivoza.Pdf.Core.PdfImageStream(1, 1);
            UpdateRegistry(input, imageStream, dropAlpha, ref width, ref height);
            return imageStream;
        }

        /// <summary>
        /// Opens the image with color information ignored, then writes the decoded components as
        /// interleaved 8-bit samples into the first strip.
        /// </summary>
        internal void UpdateRegistry(System.IO.Stream input, Mivoza.Pdf.Core.PdfImageStream imageStream, bool dropAlpha, ref int imageWidth, ref int imageHeight)
        {
            BitMiracle.Jpeg2k.LicenseManager.SetLicense("<LICENSE_KEY_2>", "support@vendor.example");
            BitMiracle.Jpeg2k.J2kOpenOptions openOptions = new BitMiracle.Jpeg2k.J2kOpenOptions();
            openOptions.IgnoreColorInformation = true;
            using (BitMiracle.Jpeg2k.J2kImage image = new BitMiracle.Jpeg2k.J2kImage(input, openOptions))
            {
                BitMiracle.Jpeg2k.J2kDecodingOptions decOptions = new BitMiracle.Jpeg2k.J2kDecodingOptions();
                decOptions.UpsampleComponents = true; // auto upsample channels

                // Starts with all components; dropAlpha removes the trailing channel only when the
                // count is one over the color space's base: sRGB 4 to 3, CMYK 5 to 4, gray 2 to 1.
                // Other color spaces keep every component.
                int writeChannels = image.ComponentsInfo.Count;
                // if alpha and applyalfamask -> max 3 componentes for mask!

                switch (image.ColorSpace)
                {
                    case BitMiracle.Jpeg2k.J2kColorSpace.Srgb:
                        {
                            if (writeChannels == 4 & dropAlpha)
                            {
                                writeChannels = 3; // do not write apha!
                            }
                        }
                        break;

                    case BitMiracle.Jpeg2k.J2kColorSpace.Cmyk:
                        {
                            if (writeChannels == 5 & dropAlpha)
                            {
                                writeChannels = 4;
                            }
                        }
                        break;

                    case BitMiracle.Jpeg2k.J2kColorSpace.Gray:
                        {
                            if (writeChannels == 2 & dropAlpha)
                            {
                                writeChannels = 1;
                            }
                        }
                        break;
                }

                // Rows become width times channels bytes, e.g. 100x50 sRGB with alpha dropped
                // gives 50 rows of 300 bytes; the image size is returned through the ref
                // parameters.
                if (imageWidth != image.Width || imageHeight != image.Height || imageStream.Length <= 0)
                {
                    imageWidth = image.Width;
                    imageHeight = image.Height;
                    var toPackage = new PdfImageStream(imageWidth * writeChannels, imageHeight);
                    imageStream.SetStrips(imageWidth * writeChannels, imageHeight, toPackage.Strips);
                }

                // Any exception during decoding or copying is caught and ignored, and the stream
                // keeps whatever bytes were already written.
                try
                {
                    BitMiracle.Jpeg2k.J2kImageData imageData = image.Decode(decOptions);

                    // Only the first writeChannels components are read, so a dropped alpha must be
                    // the last component.
                    BitMiracle.Jpeg2k.J2kPixels[] components = new BitMiracle.Jpeg2k.J2kPixels[writeChannels];
                    for (int n = 0; n < components.Length; n++)
                    {
                        components[n] = imageData.Components[n].GetPixels();
                    }

                    // The first component's sample count drives the loop, and every component is
                    // indexed with it.
                    int height = components[0].Count;

                    int c;
                    byte[] buffer = imageStream.Strips[0];
                    int dstIndex = 0;
                    // Interleaves samples: with 3 channels, sample m of each component lands at
                    // buffer[3m], buffer[3m+1] and buffer[3m+2]; each cast to byte keeps the low 8
                    // bits.
                    for (int m = 0; m < height; m++)
                    {
                        for (c = 0; c < components.Length; c++)
                        {
                            buffer[dstIndex++] = (byte)components[c][m];
                        }
                    }
                }
                catch
                {
                }

                // Pads to width times height times the full component count, computed as long so
                // the product cannot overflow int; e.g. 100x50 with 4 components needs 20000
                // bytes.
                if (imageStream.Length < (long)imageWidth * imageHeight * image.ComponentsInfo.Count)
                {
                    imageStream.SetLength((long)imageWidth * imageHeight * image.ComponentsInfo.Count);
                }

                imageStream.Position = 0L;
            }
        }
    }
}
