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
        private Mivoza.Pdf.NetStandard.PackageInvoker state;

        private BitStreamReader bitReader;

        private int initialCodeLength;

        private int codeLength;

        private int code;

        private int previousCode;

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
        /// The alternate flag only chooses which bit reader class reads the codes.
        /// </summary>
        internal LzwFilter(PdfCosDictionary decodeParms, bool alternateReader)
        {
            // codes start at 9 bits.
            initialCodeLength = 9;
            QuoteResource(decodeParms, alternateReader);
        }

        internal int SplitControl
        {
            get
            {
                return initialCodeLength;
            }

            set
            {
                initialCodeLength = value;
                // Keeps the saved state in step so the next BeginDecode uses the new starting
                // width.
                state.ChangePlugin = initialCodeLength;
            }
        }

        internal void QuoteResource(PdfCosDictionary decodeParms, bool alternateReader)
        {
            if (state == null)
            {
                state = new Mivoza.Pdf.NetStandard.PackageInvoker();
            }

            state.SplitQueue = false;
            // EarlyChange defaults to 1 when no decode parameters are given or the key is absent.
            state.PublishServer = decodeParms != null ? decodeParms.InsertDrive("/EarlyChange", /* pdf default value */1) : 1;
            int i;
            // Entries 0 to 255 are single bytes: first and last byte equal the index, length 1 and
            // no prefix.
            for (i = 0; i < 256; i++)
            {
                state.SearchOutline[i].CopyStream = (byte)i;
                state.SearchOutline[i].CopyAction = (byte)i;
                state.SearchOutline[i].UpdateAspect = 1;
                state.SearchOutline[i].SearchPartition = -1;
            }
            // Every higher entry is emptied so no string from an earlier stream survives.
            for (int feature = 256; feature < state.SearchOutline.Length; feature++)
            {
                state.SearchOutline[feature].CopyStream = 0;
                state.SearchOutline[feature].CopyAction = 0;
                state.SearchOutline[feature].UpdateAspect = 0;
                state.SearchOutline[feature].SearchPartition = -1;
            }
            state.ChangePlugin = initialCodeLength;
            state.JoinSymbol = -1;
            // 256 and 257 are the clear and end-of-data codes, so the first new entry is 258.
            state.DisconnectServer = 258;
            state.SortConnection = -1;
            if (alternateReader)
            {
                bitReader = new Mivoza.Pdf.NetStandard.SolutionCollection();
            }
            else
            {
                bitReader = new BitStreamReader();
            }
        }

        internal void SplitQueue()
        {
            state.SplitQueue = false;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void BeginDecode()
        {
            codeLength = state.ChangePlugin;
            code = state.JoinSymbol;
            previousCode = state.SortConnection;
            nextCode = state.DisconnectServer;
            entryLength = 0;
        }

        /// <summary>
        /// Resets the working fields from the saved state first, so each call decodes from a fresh
        /// table and the configured code width.
        /// </summary>
        internal PdfBlockStream PublishServer(System.IO.Stream input)
        {
            BeginDecode();
            var decoded = new PdfBlockStream();
            this.Decode(input, decoded);
            decoded.Position = 0;
            return decoded;
        }
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public void Decode(System.IO.Stream stream, System.IO.Stream decodedStream)
        {
            // Decode uses the running fields (code width, next code, previous code) as they are,
            // so call BeginDecode first when starting a new stream.
            bitReader.TakeHint(stream);

            while (true)
            {
                if (state.SplitQueue)
                {
                    break;
                }

                // A result of -1 means the bit reader could not supply codeLength more bits;
                // decoding stops without setting the finished flag.
                code = bitReader.ReadBits(codeLength);
                if (code == -1)
                {
                    break;
                }

                // Once the input is fully consumed and the bit reader has no buffered bits left,
                // the stream counts as finished even without an end-of-data code.
                if (stream.Length == stream.Position)
                {
                    if (bitReader.NoMoreData)
                    {
                        state.SplitQueue = true;
                        return;
                    }
                }

                // Code 257 is the end-of-data marker; the finished flag makes later Decode calls
                // return at once until QuoteResource or SplitQueue resets it.
                if (code == 257)
                {
                    state.SplitQueue = true;
                    return;
                }

                // Code 256 clears the dictionary: width returns to the initial length, new entries
                // restart at 258, and the next code is taken as a literal start with no entry
                // added.
                if (code == 256)
                {
                    codeLength = initialCodeLength;
                    nextCode = 258;
                    previousCode = -1;
                }
                else
                {
                    // A code above nextCode cannot be built from the table yet, so decoding stops
                    // there and keeps what was written.
                    if (code > nextCode)
                    {
                        break;
                    }

                    // First code after a clear or at start only becomes the previous code; no
                    // entry is added because there is no prefix yet.
                    if (previousCode == -1)
                    {
                        previousCode = code;
                    }
                    else
                    {
                        // The table holds 8192 entries; when it is full no more entries can be
                        // added and decoding stops.
                        if (nextCode >= state.SearchOutline.Length)
                        {
                            break;
                        }

                        // The new entry is the previous entry plus one byte: its prefix is
                        // previousCode, its first byte is the prefix's first byte and its length
                        // is one more.
                        state.SearchOutline[nextCode].SearchPartition = previousCode;
                        state.SearchOutline[nextCode].CopyAction =
                            state.SearchOutline[previousCode].CopyAction;
                        state.SearchOutline[nextCode].UpdateAspect =
                            (ushort)(state.SearchOutline[previousCode].UpdateAspect + 1);

                        // The added byte is the first byte of the current code's string when that
                        // entry already exists.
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
                        // Width grows once nextCode passes (1 << codeLength) - earlyChange - 1.
                        // With 9 bits and the default early change of 1 the limit is 510, so at
                        // nextCode 511 codes become 10 bits; with early change 0 the switch
                        // happens at 512.
                        if (nextCode > (1 << codeLength) - state.PublishServer - 1)
                        {
                            codeLength++;
                            // Width is capped at 12 bits, so codes stay below 4096 even though the
                            // table is larger.
                            if (codeLength > 12)
                            {
                                codeLength = 12;
                            }
                        }

                        previousCode = code;
                    }

                    // Codes above 255 are unwound through their prefix chain; each step yields one
                    // byte, filled into the stack from the end back to the front so the bytes come
                    // out in order.
                    if (code > 255)
                    {
                        entryLength = state.SearchOutline[code].UpdateAspect;
                        state.ShowServer = 0;
                        // The stack holds 4097 bytes, which covers the longest string a 12-bit
                        // table can build.
                        state.CopyCondition = entryLength;
                        int i = state.CopyCondition;
                        do
                        {
                            state.AllocateAspect[--i] =
                                state.SearchOutline[code].CopyStream;
                            code = state.SearchOutline[code].SearchPartition;
                            // A prefix of -1 marks a single-byte root entry, where the chain ends.
                            if (code < 0)
                            {
                                break;
                            }
                        }
                        while (i > 0);
                    }
                    else
                    {
                        // Codes 0 to 255 stand for themselves, a one-byte string.
                        state.AllocateAspect[0] = (byte)code;
                        state.ShowServer = 0;
                        state.CopyCondition = 1;
                    }

                    // Writes the assembled string to the output one byte at a time.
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

            // Encoding goes through the encoder object created here; output only receives data
            // through it.
            var encoder = new Mivoza.Pdf.NetStandard.MenuService( new Mivoza.Pdf.NetStandard.ConfigConverter( output), "");

            encoder.ExtractDeployment();

            encoder.DisconnectOptions();

            {
                // Input is fed in 1 MiB blocks until Read returns 0, then the encoder is
                // finalized.
                int byteCount = input.Read(buffer, 0, buffer.Length);
                while (byteCount > 0)
                {
                    encoder.HideActivator(buffer, 0, byteCount);
                    byteCount = input.Read(buffer, 0, buffer.Length);
                }
            }

            encoder.DeployReference();

        }
    }

}

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Holds the decoding dictionary, the byte stack for unwinding strings and the values
    /// BeginDecode restores.
    /// </summary>
    internal class PackageInvoker
    {
        private bool finished;

        private int earlyChange;

        private int codeLength;

        private int code;

        private int previousCode;

        private int nextCode;

        private ViewContext[] table;

        private byte[] stack;

        private int stackPosition;

        private int stackLength;


        // symbol table for decodeLzw
        internal PackageInvoker()
        {
            // 8192 entries are allocated up front and each slot is filled so table lookups never
            // hit a null entry.
            this.table = new ViewContext[8192];
            for (int i = 0; i < this.table.Length; i++)
            {
                this.table[i] = new ViewContext();
            }

            // stack for decodeLzw
            this.stack = new byte[4097];
        }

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

        internal ViewContext[] SearchOutline
        {
            get
            {
                return this.table;
            }
        }

        internal byte[] AllocateAspect
        {
            get
            {
                return this.stack;
            }
        }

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

    internal class BuilderCollection
    {
        private DateTime startTime = new DateTime(100);

        private DateTime endTime = new DateTime(100);

        public BuilderCollection()
        {
        }

        internal TimeSpan BuildBuilder
        {
            get
            {
                return (this.endTime - this.startTime);
            }
        }

        /// <summary>
        /// Runs the JPEG 2000 decoder chain only far enough to learn the output width, height and
        /// component count.
        /// </summary>
        internal void SearchPlugin(System.IO.Stream input, out int width, out int height, out int components)
        {
            startTime = DateTime.Now;

            Resource caStream = new StreamConverter(input);
            LineService parameterList = new LineService(UpdateAspect());

            ContextType jp2Header = new ContextType(caStream);
            jp2Header.CopyAction();

            // For a JP2 file the codestream starts after the file header, so the reader is moved
            // to the offset the header reports.
            if (jp2Header.lastVariable)
            {
                caStream.DisconnectOptions(jp2Header.UpdateAspect);
            }

            XmlFileType pi = new XmlFileType();

            ActivatorProvider decoder;
            try
            {
                decoder = new ActivatorProvider(caStream, parameterList, pi);
            }
            catch (IOException e)
            {
                throw new Exception("Codestream too short or bad header, unable to decode.", e);
            }

            int numComp = decoder.ListResource;

            ClientService breader = decoder.SaveOptions;

            int[] res = new int[numComp];
            for (int n = 0; n < numComp; n++)
            {
                res[n] = decoder.SelectSolution(n);
            }

            DomainManager hi;
            try
            {
                hi = DomainManager.NavigateEditor(caStream, decoder, parameterList, breader, false, pi);
            }
            catch (IOException e)
            {
                throw new Exception("Error while reading bit stream header or parsing packets.", e);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate bit stream reader.", e);
            }

            DatabaseSite entropyDecoder;
            try
            {
                entropyDecoder = decoder.DeleteDisk(hi, parameterList);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate entropy decoder.", e);
            }

            DirectoryContext roiDeScaler;
            try
            {
                roiDeScaler = (DirectoryContext)decoder.ListCommand(entropyDecoder, parameterList, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate roi de-scaler.", e);
            }

            SymbolList dequantizer;
            try
            {
                dequantizer = (SymbolList)decoder.SaveComponent(roiDeScaler, res, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate dequantizer.", e);
            }

            ResourceInfo invWT;
            try
            {
                invWT = ResourceInfo.SelectCommand(dequantizer, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate inverse wavelet transform.", e);
            }

            int otherPrefBitNum = hi.ReplaceConfig;
            invWT.PublishPath = otherPrefBitNum;

            PaneContext img2b = new PaneContext(new FormStream(invWT, 0), breader, res, parameterList);

            PartitionService output;
            // Colour handling runs only for JP2 files and only when the nocolorspace parameter is
            // "Off"; a plain codestream uses the wavelet output directly.
            if (jp2Header.lastVariable)
            {
                string colorSpace = parameterList.SearchPlugin("nocolorspace");
                if (colorSpace.Equals("Off"))
                {
                    try
                    {
                        BitmapProvider cm = new BitmapProvider(caStream, decoder, parameterList);
                        PartitionService pcm = decoder.UncheckProcess(img2b, cm);
                        PartitionService fs = decoder.DisablePackage(pcm, cm);
                        PartitionService min_max = decoder.QuoteEmulator(fs, cm);
                        PartitionService channel = decoder.NavigateCondition(min_max, cm);

                        output = channel;
                    }
                    catch (Exception)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    output = img2b;
                }
            }
            else
            {
                output = img2b;
            }

            PartitionService lastChainedPPMorGDX = output;
            // Falls back to the wavelet output if the colour chain produced nothing.
            if (output == null)
            {
                lastChainedPPMorGDX = img2b;
            }

            width = lastChainedPPMorGDX.DeleteAssembly;
            height = lastChainedPPMorGDX.ProcessDrive;
            components = lastChainedPPMorGDX.ReplaceDisk;
        }

        internal Mivoza.Pdf.Core.PdfBlockStream SearchPartition(System.IO.Stream input, ref int width, ref int height)
        {
            var decoded = new PdfBlockStream();
            SearchPartition(input, decoded, ref width, ref height);
            return decoded;
        }

        /// <summary>
        /// Decodes the image tile by tile into pixels, interleaving components as 8-bit samples.
        /// </summary>
        internal void SearchPartition(System.IO.Stream input, Mivoza.Pdf.Core.PdfStream pixels, ref int imageWidth, ref int imageHeight)
        {
            startTime = DateTime.Now;

            Resource caStream = new StreamConverter(input);
            LineService parameterList = new LineService(UpdateAspect());

            ContextType jp2Header = new ContextType(caStream);
            jp2Header.CopyAction();

            if (jp2Header.lastVariable)
            {
                caStream.DisconnectOptions(jp2Header.UpdateAspect);
            }

            XmlFileType pi = new XmlFileType();

            ActivatorProvider decoder;
            try
            {
                decoder = new ActivatorProvider(caStream, parameterList, pi);
            }
            catch (IOException e)
            {
                throw new Exception("Codestream too short or bad header, unable to decode.", e);
            }

            int numComp = decoder.ListResource;

            ClientService breader = decoder.SaveOptions;

            int[] res = new int[numComp];
            for (int n = 0; n < numComp; n++)
            {
                res[n] = decoder.SelectSolution(n);
            }

            DomainManager hi;
            try
            {
                hi = DomainManager.NavigateEditor(caStream, decoder, parameterList, breader, false, pi);
            }
            catch (IOException e)
            {
                throw new Exception("Error while reading bit stream header or parsing packets.", e);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate bit stream reader.", e);
            }

            DatabaseSite entropyDecoder;
            try
            {
                entropyDecoder = decoder.DeleteDisk(hi, parameterList);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate entropy decoder.", e);
            }

            DirectoryContext roiDeScaler;
            try
            {
                roiDeScaler = (DirectoryContext)decoder.ListCommand(entropyDecoder, parameterList, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate roi de-scaler.", e);
            }

            SymbolList dequantizer;
            try
            {
                dequantizer = (SymbolList)decoder.SaveComponent(roiDeScaler, res, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate dequantizer.", e);
            }

            ResourceInfo invWT;
            try
            {
                invWT = ResourceInfo.SelectCommand(dequantizer, breader);
            }
            catch (ArgumentException e)
            {
                throw new Exception("Cannot instantiate inverse wavelet transform.", e);
            }

            int otherPrefBitNum = hi.ReplaceConfig;
            invWT.PublishPath = otherPrefBitNum;

            PaneContext img2b = new PaneContext(new FormStream(invWT, 0), breader, res, parameterList);

            PartitionService output;
            if (jp2Header.lastVariable)
            {
                string colorSpace = parameterList.SearchPlugin("nocolorspace");
                if (colorSpace.Equals("Off"))
                {
                    try
                    {
                        BitmapProvider cm = new BitmapProvider(caStream, decoder, parameterList);
                        PartitionService pcm = decoder.UncheckProcess(img2b, cm);
                        PartitionService fs = decoder.DisablePackage(pcm, cm);
                        PartitionService min_max = decoder.QuoteEmulator(fs, cm);
                        PartitionService channel = decoder.NavigateCondition(min_max, cm);

                        output = channel;
                    }
                    catch (Exception)
                    {
                        throw new Exception();
                    }
                }
                else
                {
                    output = img2b;
                }
            }
            else
            {
                output = img2b;
            }

            PartitionService lastChainedPPMorGDX = output;
            if (output == null)
            {
                lastChainedPPMorGDX = img2b;
            }

            int components = lastChainedPPMorGDX.ReplaceDisk;
            // rowSize is computed in long so large images do not overflow; for example 1000 pixels
            // with 3 components gives 3000 bytes per row.
            long rowSize = (long)lastChainedPPMorGDX.DeleteAssembly * components;

            // The pixel stream is sized to the whole image before any tile is written.
            pixels.SetLength(rowSize * lastChainedPPMorGDX.ProcessDrive);

            imageWidth = lastChainedPPMorGDX.DeleteAssembly;
            imageHeight = lastChainedPPMorGDX.ProcessDrive;

            MethodTable tilesize = lastChainedPPMorGDX.ReduceDrive(null);

            int m = 0;
            for (int n = 0; n < tilesize.valuesPosition; n++)
            {
                for (int t = 0; t < tilesize.lastVariable; t++)
                {
                    lastChainedPPMorGDX.PrintTemplate(t, n);

                    int width = lastChainedPPMorGDX.IncreaseServer(m, 0);
                    int height = lastChainedPPMorGDX.HideComponent(m, 0);

                    // Offsets of the current tile inside the output, taken as the tile origin
                    // minus the image offset divided by subsampling and rounded up.
                    int hoff = lastChainedPPMorGDX.CloneBitmap(0) - (int)Math.Ceiling((float)lastChainedPPMorGDX.EnableActivator / lastChainedPPMorGDX.FreeSelection(0));
                    int voff = lastChainedPPMorGDX.LoadView(0) - (int)Math.Ceiling((float)lastChainedPPMorGDX.DisconnectReference / lastChainedPPMorGDX.TestActivity(0));

                    DiskContext[] blk = new DiskContext[lastChainedPPMorGDX.ReplaceDisk];
                    int[] offset = new int[lastChainedPPMorGDX.ReplaceDisk];
                    int[] maxval = new int[lastChainedPPMorGDX.ReplaceDisk];
                    int[] bitsshift = new int[lastChainedPPMorGDX.ReplaceDisk];
                    for (int i = 0; i < lastChainedPPMorGDX.ReplaceDisk; i++)
                    {
                        blk[i] = new DiskContext();
                        // Level shift back to unsigned samples: for 8 bits the offset is 128 and
                        // the largest value 255.
                        offset[i] = (1 << (lastChainedPPMorGDX.ClosePlugin(0) - 1));
                        maxval[i] = (1 << lastChainedPPMorGDX.ClosePlugin(0)) - 1;
                        bitsshift[i] = lastChainedPPMorGDX.OpenTreeNode(0);
                    }

                    // One buffer holds height samples for each component, interleaved.
                    byte[] bytesBuf = new byte[height * lastChainedPPMorGDX.ReplaceDisk];

                    for (int k = 0; k < width; k++)
                    {
                        // copy tile line segment
                        for (int i = lastChainedPPMorGDX.ReplaceDisk - 1; i >= 0; i--)
                        {
                            blk[i].activeOptions = 0;
                            blk[i].timerAvailable = k;
                            blk[i].categoryDisposed = height;
                            blk[i].userDataID = 1;

                            // Components are requested in reverse order; each block covers one run
                            // of height samples at position k.
                            lastChainedPPMorGDX.UnregisterCommand(blk[i], i);
                        }

                        int[] idx = new int[lastChainedPPMorGDX.ReplaceDisk];
                        for (int i = lastChainedPPMorGDX.ReplaceDisk - 1; i >= 0; i--)
                        {
                            // Reading starts at the last sample of each block and moves backwards
                            // while j counts down.
                            idx[i] = blk[i].parentColor + height - 1;
                        }

                        for (int j = height - 1; j >= 0; j--)
                        {
                            int[] outComp = new int[lastChainedPPMorGDX.ReplaceDisk];
                            for (int i = lastChainedPPMorGDX.ReplaceDisk - 1; i >= 0; i--)
                            {
                                // Samples are shifted by the fractional bit count, then
                                // level-shifted into the unsigned range.
                                outComp[i] = (blk[i].uriMap[idx[i]--] >> bitsshift[i]) + offset[i];

                                outComp[i] = (outComp[i] < 0) ? 0 : ((outComp[i] > maxval[i]) ? maxval[i] : outComp[i]); // clip dc shifted value to available dynamic range

                                if (lastChainedPPMorGDX.ClosePlugin(i) != 8)
                                {
                                    // rescale value to 8 bits
                                    outComp[i] = (int)Math.Round((outComp[i] / Math.Pow(2, lastChainedPPMorGDX.ClosePlugin(i))) * 255.0);
                                }
                            }

                            int b_index = j * lastChainedPPMorGDX.ReplaceDisk;

                            // Only 1, 3 or 4 components are copied; other counts leave the buffer
                            // zero.
                            switch (lastChainedPPMorGDX.ReplaceDisk)
                            {
                                case 1:
                                    {
                                        bytesBuf[b_index] = (byte)outComp[0];
                                    }
                                    break;

                                case 3:
                                    {
                                        bytesBuf[b_index] = (byte)(outComp[0]);
                                        bytesBuf[b_index + 1] = (byte)(outComp[1]);
                                        bytesBuf[b_index + 2] = (byte)(outComp[2]);
                                    }
                                    break;

                                case 4:
                                    {
                                        bytesBuf[b_index] = (byte)(outComp[0]);
                                        bytesBuf[b_index + 1] = (byte)(outComp[1]);
                                        bytesBuf[b_index + 2] = (byte)(outComp[2]);
                                        bytesBuf[b_index + 3] = (byte)(outComp[3]);
                                    }

                                    break;
                            }
                        }

                        // Each run goes to row voff + k starting at column hoff, counted in bytes
                        // of the interleaved row.
                        long seek = ((long)(voff + k) * rowSize) + (long)hoff * lastChainedPPMorGDX.ReplaceDisk;

                        // Runs that would fall outside the pixel stream are skipped rather than
                        // written.
                        if (seek >= 0 && seek + bytesBuf.Length <= pixels.Length)
                        {
                            pixels.Position = seek;
                            pixels.Write(bytesBuf, 0, bytesBuf.Length);
                        }
                    }

                    m++;
                }
            }

            this.endTime = DateTime.Now;
        }

        /// <summary>
        /// Default parameter set for the decoder; nocolorspace "Off" turns the colour stages on.
        /// </summary>
        internal LineService UpdateAspect()
        {
            return new LineService
            {
                { "Cverber", "on" }, { "Cer", "on" }, { "Rno_roi", null }, { "IcolorSpacedebug", null }, { "res", "5" }, { "rate", "-1" }, { "nbytes", "-1" }, { "parsing", "on" }, { "ncb_quit", "-1" }, { "l_quit", "-1" }, { "poc_quit", "Off" }, { "m_quit", "-1" }, { "one_tp", "Off" }, { "comp_transf", "on" }, { "cdstr_info", "Off" }, { "nocolorspace", "Off" }, { "colorspace_debug", "Off" }
            };
        }
    }

    internal class SelectionSettings
    {
        public SelectionSettings()
        {
        }

        /// <summary>
        /// Opens the image only to read its size and component count; the image is disposed before
        /// returning.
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

        internal Mivoza.Pdf.Core.PdfImageStream UpdateRegistry(System.IO.Stream input, bool dropAlpha, ref int width, ref int height)
        {
            var imageStream = new Mivoza.Pdf.Core.PdfImageStream(1, 1);
            UpdateRegistry(input, imageStream, dropAlpha, ref width, ref height);
            return imageStream;
        }

        internal void UpdateRegistry(System.IO.Stream input, Mivoza.Pdf.Core.PdfImageStream imageStream, bool dropAlpha, ref int imageWidth, ref int imageHeight)
        {
            BitMiracle.Jpeg2k.LicenseManager.SetLicense("<LICENSE_KEY_2>", "support@vendor.example");
            BitMiracle.Jpeg2k.J2kOpenOptions openOptions = new BitMiracle.Jpeg2k.J2kOpenOptions();
            // Colour information in the file is ignored, so samples are copied as stored.
            openOptions.IgnoreColorInformation = true;
            using (BitMiracle.Jpeg2k.J2kImage image = new BitMiracle.Jpeg2k.J2kImage(input, openOptions))
            {
                BitMiracle.Jpeg2k.J2kDecodingOptions decOptions = new BitMiracle.Jpeg2k.J2kDecodingOptions();
                decOptions.UpsampleComponents = true; // auto upsample channels

                int writeChannels = image.ComponentsInfo.Count;
                // if alpha and applyalfamask -> max 3 componentes for mask!

                switch (image.ColorSpace)
                {
                    case BitMiracle.Jpeg2k.J2kColorSpace.Srgb:
                        {
                            // With dropAlpha set, one trailing channel is left out: sRGB 4 to 3,
                            // CMYK 5 to 4, gray 2 to 1.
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

                // The strip buffer is rebuilt only when the size changes or the stream is empty;
                // its row width is width times written channels, for example 100 pixels with 3
                // channels gives 300 bytes.
                if (imageWidth != image.Width || imageHeight != image.Height || imageStream.Length <= 0)
                {
                    imageWidth = image.Width;
                    imageHeight = image.Height;
                    var toPackage = new PdfImageStream(imageWidth * writeChannels, imageHeight);
                    imageStream.SetStrips(imageWidth * writeChannels, imageHeight, toPackage.Strips);
                }

                try
                {
                    BitMiracle.Jpeg2k.J2kImageData imageData = image.Decode(decOptions);

                    // Only the first writeChannels components are read, which drops the alpha
                    // channel when requested.
                    BitMiracle.Jpeg2k.J2kPixels[] components = new BitMiracle.Jpeg2k.J2kPixels[writeChannels];
                    for (int n = 0; n < components.Length; n++)
                    {
                        components[n] = imageData.Components[n].GetPixels();
                    }

                    int height = components[0].Count;

                    int c;
                    byte[] buffer = imageStream.Strips[0];
                    int dstIndex = 0;
                    for (int m = 0; m < height; m++)
                    {
                        for (c = 0; c < components.Length; c++)
                        {
                            // Samples are interleaved per pixel: with 3 channels pixel m takes
                            // bytes 3m to 3m + 2.
                            buffer[dstIndex++] = (byte)components[c][m];
                        }
                    }
                }
                catch
                {
                }

                // The stream is then grown to at least width times height times all components,
                // counting any dropped channel.
                if (imageStream.Length < (long)imageWidth * imageHeight * image.ComponentsInfo.Count)
                {
                    imageStream.SetLength((long)imageWidth * imageHeight * image.ComponentsInfo.Count);
                }

                // The stream is rewound so readers start at the first pixel.
                imageStream.Position = 0L;
            }
        }
    }
}
