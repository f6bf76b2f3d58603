/*
 * Decodes a JPEG image read from a stream into 8-bit component samples. ResolveToolbar walks the
 * markers, and the segment parsers fill the frame, table and scan state in fields.
 * GenerateDockingPane picks one of two paths. For progressive frames, or scans that do not cover
 * every component, every scan is decoded into full-size planes and UpdateStub then transforms them
 * all at once. Otherwise ProcessVector decodes one MCU row at a time on demand. The caller
 * constructs the helper on a stream, calls GenerateDockingPane, then pulls pixels through
 * ExitFile, EnablePane or ChangeServer; AddDevice drops the sample buffers.
 */
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Services;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Every method talks to the others through the fields: the header parsers fill the component,
    /// table and scan fields, the entropy decoders share one bit buffer, and the read methods share
    /// one pixel cursor. Calls must therefore follow the order the fields expect.
    /// </summary>
    internal class ActionHelper
    {
        /// <summary>
        /// Set to true by the progressive frame header (marker 194) and to false by markers
        /// 192/193. Together with parentGenerator it chooses between the full-plane path and the
        /// row-streaming path.
        /// </summary>
        private bool idLength;
        /// <summary>
        /// True when the latest scan header lists as many components as the frame, so a single scan
        /// carries all of the image data.
        /// </summary>
        private bool parentGenerator;
        /// <summary>
        /// MCU width in pixels: the largest horizontal sampling factor times 8, worked out in
        /// GenerateDockingPane.
        /// </summary>
        private int previousKeywords;
        /// <summary>
        /// MCU height in pixels: the largest vertical sampling factor times 8.
        /// </summary>
        private int childKeywords;
        /// <summary>
        /// Image width rounded up to a whole number of MCUs. It is also the row stride of every
        /// plane in syncObjectToken.
        /// </summary>
        private int addressCollection;
        /// <summary>
        /// Image height rounded up to a whole number of MCUs.
        /// </summary>
        private int versionPosition;
        /// <summary>
        /// Color transform mode. -1 means not decided yet; a nonzero value turns on the fixed-point
        /// conversion of the first three components in ProcessVector and UpdateStub.
        /// </summary>
        private int timerLength;
        /// <summary>
        /// Set when an APP0 segment carries the JFIF identifier. It makes three-component images
        /// use the color transform.
        /// </summary>
        private bool valuesDisposed;
        /// <summary>
        /// Set once an Adobe APP14 segment has been read. RebuildNetwork exposes it.
        /// </summary>
        private bool previousPropStore;
        /// <summary>
        /// Restart interval in MCUs from the DRI segment. Zero means restart markers are never
        /// checked.
        /// </summary>
        private int idCollection;
        /// <summary>
        /// One more than the highest quantization table id seen, but only when the tables arrive in
        /// order.
        /// </summary>
        private int generatorInstance;
        private int childWrapper;
        private int firstOptions;
        /// <summary>
        /// Component index of the next sample that EnablePane returns.
        /// </summary>
        private int addressInitialized;
        /// <summary>
        /// Column of the next pixel to be returned.
        /// </summary>
        private int reasonCache;
        /// <summary>
        /// Row of the next pixel to be returned. Once it reaches syncObjectList, every read method
        /// returns -1 or does nothing.
        /// </summary>
        private int nextUserData;
        /// <summary>
        /// Row inside the streaming buffers currentSession. When it equals childKeywords, the next
        /// read decodes a new MCU row first.
        /// </summary>
        private int idHeader;
        /// <summary>
        /// MCUs left before a restart marker is expected. AttachPciture reloads it from
        /// idCollection.
        /// </summary>
        private int pathList;
        /// <summary>
        /// Restart marker expected next. It runs from 208 to 215 and then wraps back to 208.
        /// </summary>
        private int optionsToken;
        /// <summary>
        /// Pending end-of-band run in progressive AC scans: the number of further blocks whose band
        /// holds only refinement bits.
        /// </summary>
        private int captionHandle;
        /// <summary>
        /// Byte currently being split into bits by CloseDialog.
        /// </summary>
        private int propStoreEnabled;
        /// <summary>
        /// Bits of propStoreEnabled not yet consumed. Zero makes CloseDialog fetch a new byte.
        /// </summary>
        private int valuesInstance;

        /// <summary>
        /// One descriptor per frame component. It holds the component id, the horizontal and
        /// vertical sampling factors, the quantization table index, and in addressCollection the
        /// running DC predictor.
        /// </summary>
        private ConfigLayout[] windowHandle = new ConfigLayout[4];

        /// <summary>
        /// Header of the current scan: included components, table selectors, spectral range and the
        /// two successive-approximation nibbles.
        /// </summary>
        private PcitureConverter handlerLength = new PcitureConverter();

        /// <summary>
        /// Four quantization tables of 64 entries each, stored in row-major block order because
        /// UnregisterTreeNode writes them through childLock.
        /// </summary>
        private short[][] colorCount = new short[4][];

        /// <summary>
        /// DC Huffman tables, chosen by the scan's high-nibble selector.
        /// </summary>
        private ToolboxService[] dataSet = new ToolboxService[4];

        /// <summary>
        /// AC Huffman tables, chosen by the scan's low-nibble selector.
        /// </summary>
        private ToolboxService[] nextQuery = new ToolboxService[4];

        /// <summary>
        /// Streaming buffers, indexed as component, row inside the current MCU row, then column.
        /// Each row is addressCollection samples wide after upsampling.
        /// </summary>
        private int[][][] currentSession = new int[4][][];

        /// <summary>
        /// Full-size planes of addressCollection × versionPosition ints per component. They hold
        /// coefficients while scans are decoded and samples after UpdateStub.
        /// </summary>
        private int[][] syncObjectToken = new int[4][];

        /// <summary>
        /// Clamp table. Entry reasonDisposed + v gives v limited to 0..255 for v from -256 to 511;
        /// for example v = 300 gives 255 and v = -5 gives 0.
        /// </summary>
        private int[] wrapperDisposed = new int[768];

        /// <summary>
        /// Input stream. Every byte the decoder reads comes from here through ResolveSymbol.
        /// </summary>
        private Stream lastContainer;

        /// <summary>
        /// When true, ExitFile treats each pixel as four CMYK bytes and converts them to RGB.
        /// </summary>
        private bool sessionCount;

        /// <summary>
        /// Maps the k-th coefficient in stream order to its row-major index in an 8×8 block. For
        /// example, entry 2 is 8, the first coefficient of the second row.
        /// </summary>
        private static readonly int[] childLock = {

             0,  1,  8, 16,  9,  2,  3, 10,

            17, 24, 32, 25, 18, 11,  4,  5,

            12, 19, 26, 33, 40, 48, 41, 34,

            27, 20, 13,  6,  7, 14, 21, 28,

            35, 42, 49, 56, 57, 50, 43, 36,

            29, 22, 15, 23, 30, 37, 44, 51,

            58, 59, 52, 45, 38, 31, 39, 46,

            53, 60, 61, 54, 47, 55, 62, 63

        };

        /// <summary>
        /// Fixed-point multipliers for the butterfly stages of SplitDirectory. The products are
        /// rounded and then shifted right by 8, 10, 12 or 14 bits.
        /// </summary>
        private const int lockID = 4017;
        private const int addressCache = 799;
        private const int filterMap = 3406;
        private const int colorSet = 2276;
        private const int childId = 1567;
        private const int generatorAvailable = 3784;
        private const int cancelToken = 5793;
        private const int lastFont = 2896;
        /// <summary>
        /// Multipliers in 16.16 fixed point for the color transform. Each sum gets 32768 added
        /// before the shift by 16, so the result rounds to nearest.
        /// </summary>
        private const int currentId = 91881;
        private const int pathAvailable = -22553;
        private const int firstMessage = -46802;
        private const int fontCount = 116130;
        /// <summary>
        /// Offset of the identity section in wrapperDisposed. It also sets the table's size, which
        /// is three times this value.
        /// </summary>
        private const int reasonDisposed = 256;

        /// <summary>
        /// Nonzero once the clamp table has been built. It is always zero when the constructor
        /// reaches the check.
        /// </summary>
        private int namesInstance;
        /// <summary>
        /// Image width in pixels from the frame header. DeployView exposes it.
        /// </summary>
        private int lastValues;
        /// <summary>
        /// Image height in pixels from the frame header. UpdateCondition exposes it.
        /// </summary>
        private int syncObjectList;
        /// <summary>
        /// Number of frame components, from 1 to 4. Zero means no valid frame header has been read.
        /// </summary>
        private int uriLength;
        /// <summary>
        /// Value taken from the APP1 entry in QuoteToolbar. It stays 1 when no such entry is found.
        /// </summary>
        private int activeAddress;

        /// <summary>
        /// Only stores the stream and resets the state; nothing is read until GenerateDockingPane
        /// runs.
        /// </summary>
        internal ActionHelper(Stream idLength)
        {
            this.lastContainer = idLength;
            this.timerLength = -1;
            this.idLength = this.parentGenerator = false;
            this.lastValues = this.syncObjectList = 0;
            this.activeAddress = 1;
            this.previousKeywords = this.childKeywords = 0;
            this.uriLength = 0;
            this.addressInitialized = 0;
            this.reasonCache = this.nextUserData = this.idHeader = 0;
            // Each component gets 32 row slots. The row arrays are allocated later by
            // GenerateDockingPane, once the MCU height is known.
            this.currentSession[0] = new int[32][];
            this.currentSession[1] = new int[32][];
            this.currentSession[2] = new int[32][];
            this.currentSession[3] = new int[32][];
            this.colorCount[0] = new short[64];
            this.colorCount[1] = new short[64];
            this.colorCount[2] = new short[64];
            this.colorCount[3] = new short[64];
            this.dataSet[0] = new ToolboxService();
            this.dataSet[1] = new ToolboxService();
            this.dataSet[2] = new ToolboxService();
            this.dataSet[3] = new ToolboxService();
            this.nextQuery[0] = new ToolboxService();
            this.nextQuery[1] = new ToolboxService();
            this.nextQuery[2] = new ToolboxService();
            this.nextQuery[3] = new ToolboxService();

            int i = 0;
            int j;
            for (; i < 4; i++)
            {
                for (j = 0; j < 32; j++) this.currentSession[i][j] = null;
                this.syncObjectToken[i] = null;
            }

            // Fills the clamp table in three bands: indices 0..255 get 0, indices 256..511 get
            // their offset i, and indices 512..767 get 255. For example, entry 256 + 40 holds 40.
            if (this.namesInstance == 0)
            {
                i = -reasonDisposed;
                for (; i < 0; i++) this.wrapperDisposed[reasonDisposed + i] = 0;
                i = 0;
                for (; i < reasonDisposed; i++) this.wrapperDisposed[reasonDisposed + i] = i;
                i = reasonDisposed;
                for (; i < 2 * reasonDisposed; i++) this.wrapperDisposed[reasonDisposed + i] = 255;
                this.namesInstance = 1;
            }
        }

        /// <summary>
        /// Image width in pixels.
        /// </summary>
        internal int DeployView
        {
            get { return this.lastValues; }
        }

        /// <summary>
        /// Image height in pixels.
        /// </summary>
        internal int UpdateCondition
        {
            get { return this.syncObjectList; }
        }

        /// <summary>
        /// Component count of the frame.
        /// </summary>
        internal int CleanResource
        {
            get { return this.uriLength; }
        }

        /// <summary>
        /// Value read from the APP1 segment, or 1 by default.
        /// </summary>
        internal int EditNode
        {
            get { return this.activeAddress; }
        }

        /// <summary>
        /// True when an Adobe APP14 segment was present.
        /// </summary>
        internal bool RebuildNetwork
        {
            get { return this.previousPropStore; }
        }

        /// <summary>
        /// Starts decoding. The argument only sets the CMYK flag that ExitFile uses. Every
        /// per-image field is cleared before the headers up to the first scan are parsed, so one
        /// instance can be reused on the same stream.
        /// </summary>
        internal void GenerateDockingPane(bool idLength)
        {
            this.sessionCount = idLength;
            this.idLength = this.parentGenerator = false;
            this.lastValues = this.syncObjectList = 0;
            this.uriLength = 0;
            this.generatorInstance = 0;
            this.childWrapper = 0;
            this.firstOptions = 0;
            this.valuesDisposed = false;
            this.previousPropStore = false;
            this.idCollection = 0;

            // On a header failure or a stream that ends early, the row cursor is moved to the end
            // so that every later read returns nothing.
            if (!this.ResolveToolbar())
            {
                this.nextUserData = this.syncObjectList;
                return;
            }

            // A one-component scan is never interleaved, so its blocks are laid out as 8×8
            // whatever sampling factors it declares.
            if (this.uriLength == 1) this.windowHandle[0].parentGenerator = this.windowHandle[0].previousKeywords = 1;

            this.previousKeywords = this.windowHandle[0].parentGenerator;
            this.childKeywords = this.windowHandle[0].previousKeywords;

            int i = 1;
            for (; i < this.uriLength; i++)
            {
                if (this.windowHandle[i].parentGenerator > this.previousKeywords) this.previousKeywords = this.windowHandle[i].parentGenerator;
                if (this.windowHandle[i].previousKeywords > this.childKeywords) this.childKeywords = this.windowHandle[i].previousKeywords;
            }

            // For example, factors 2×2, 1×1, 1×1 give an MCU of 16×16 pixels.
            this.previousKeywords *= 8;
            this.childKeywords *= 8;

            // The color transform is decided here only when no Adobe segment set it. A
            // three-component image uses the transform if it is JFIF or if its component ids are
            // not 'R','G','B'; any other component count gets no transform.
            if (this.timerLength == -1)
            {
                if (this.uriLength == 3)
                {
                    if (this.valuesDisposed) this.timerLength = 1;
                    else if (this.windowHandle[0].idLength == 'R' && this.windowHandle[1].idLength == 'G' && this.windowHandle[2].idLength == 'B') this.timerLength = 0;
                    else this.timerLength = 1;
                }
                else this.timerLength = 0;
            }

            // Full-plane path. It is taken when the frame is progressive, or when the first scan
            // leaves out some components, so every scan must be stored before any pixel can be
            // produced.
            if (this.idLength || !this.parentGenerator)
            {
                // Rounds the size up to whole MCUs. For example, width 100 with a 16-pixel MCU
                // gives (100 + 15) / 16 × 16 = 112.
                this.addressCollection = (this.lastValues + this.previousKeywords - 1) / this.previousKeywords * this.previousKeywords;
                this.versionPosition = (this.syncObjectList + this.childKeywords - 1) / this.childKeywords * this.childKeywords;

                i = 0;
                for (; i < this.uriLength; i++) this.syncObjectToken[i] = new int[this.addressCollection * this.versionPosition];

                // One pass per scan. The restart marker and the entropy state are reset before
                // each scan, and ResolveToolbar then reads the next scan's headers. The loop ends
                // when ResolveToolbar meets the end-of-image marker or an error.
                bool flag;
                do
                {
                    this.optionsToken = 208;
                    this.AttachPciture();
                    this.ChangeOptions();
                    flag = this.ResolveToolbar();
                }
                while (flag);

                // Turns the stored coefficients into samples only after the last scan, because
                // progressive scans keep refining the same coefficients.
                this.UpdateStub();

                this.addressInitialized = 0;
                this.reasonCache = 0;
                this.nextUserData = 0;
            }

            else
            {
                // Streaming path. Only one MCU row per component is kept, and it is
                // addressCollection samples wide.
                this.addressCollection = (this.lastValues + this.previousKeywords - 1) / this.previousKeywords * this.previousKeywords;

                i = 0;
                int j;
                for (; i < this.uriLength; i++)
                {
                    for (j = 0; j < this.childKeywords; j++) this.currentSession[i][j] = new int[this.addressCollection];
                }

                this.addressInitialized = 0;
                this.reasonCache = 0;
                this.nextUserData = 0;
                // Setting the buffer row to the MCU height marks the buffer as empty, so the first
                // read makes ProcessVector decode MCU row 0.
                this.idHeader = this.childKeywords;
                this.optionsToken = 208;

                this.AttachPciture();
            }
        }

        /// <summary>
        /// Produces the output. With parentGenerator set, the stream must be a PdfArgbStream, and
        /// its Buffer gets one packed ARGB int per pixel in row order. Otherwise each row is
        /// written as interleaved component bytes, num per pixel.
        /// </summary>
        internal void ExitFile(Stream idLength, bool parentGenerator)
        {
            // Four bytes per pixel are set aside for a three-component image when CMYK output is
            // requested. ChangeServer writes only three of them, so the fourth stays zero.
            int num = (uriLength == 3 && sessionCount) ? 4 : uriLength;
            int i;

            if (parentGenerator)
            {
                byte[] L0a = new byte[num];
                int[] L1a = (idLength as PdfArgbStream).Buffer;

                // CMYK route: each byte is scaled to 0..1 and converted by PdfColorUtility, and
                // each channel is scaled back with rounding. For example, 0.5 becomes 128.
                if (sessionCount)
                {
                    double r = 0, g = 0, b = 0;
                    double[] cmyk = new double[4];
                    byte rb = 0, gb = 0, bb = 0;
                    for (i = 0; i < lastValues * syncObjectList; i++)
                    {
                        ChangeServer(L0a, 0);

                        cmyk[0] = L0a[0] / 255.0;
                        cmyk[1] = L0a[1] / 255.0;
                        cmyk[2] = L0a[2] / 255.0;
                        cmyk[3] = L0a[3] / 255.0;

                        PdfColorUtility.ConvertCmykToRgb(cmyk, 0, ref r, ref g, ref b);

                        rb = (byte)(r * 255 + 0.5);
                        gb = (byte)(g * 255 + 0.5);
                        bb = (byte)(b * 255 + 0.5);

                        // Alpha is fixed at 255. The unchecked cast lets the 0xff000000 constant
                        // become a negative int.
                        L1a[i] = unchecked((int)0xff000000) + (rb << 16) + (gb << 8) + bb;
                    }
                    return;
                }

                for (i = 0; i < this.lastValues * this.syncObjectList; i++)
                {
                    this.ChangeServer(L0a, 0);
                    // For one- or two-component images the index selection repeats the first byte.
                    // With num = 1, for example, red, green and blue all come from L0a[0], which
                    // gives gray.
                    L1a[i] = unchecked((int)0xff000000) + (L0a[0] << 16) + (L0a[num > 1 ? 1 : 0] << 8) + L0a[num > 2 ? 2 : 0];
                }
            }
            else
            {
                // One row buffer holds lastValues pixels of num bytes and is written to the stream
                // once per image row.
                byte[] L5a = new byte[num * this.lastValues];

                int n, i1 = 0;
                for (; i1 < this.syncObjectList; i1++)
                {
                    int p = 0;
                    for (n = 0; n < this.lastValues; n++)
                    {
                        this.ChangeServer(L5a, p);
                        p += num;
                    }
                    idLength.Write(L5a, 0, L5a.Length);
                }
            }
        }

        /// <summary>
        /// Releases every plane and row buffer. After this call the buffers have to be rebuilt by
        /// GenerateDockingPane before any further read.
        /// </summary>
        internal void AddDevice()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 32; j++) this.currentSession[i][j] = null;
                this.syncObjectToken[i] = null;
            }
        }

        /// <summary>
        /// Returns the next single sample and moves the cursor. Samples come in component order
        /// within a pixel, then pixel by pixel along a row, then row by row. The result is -1 after
        /// the last row.
        /// </summary>
        internal int EnablePane()
        {
            if (this.nextUserData >= this.syncObjectList) return -1;

            int i, j;

            if (this.idLength || !this.parentGenerator)
            {
                // In the planes, pixel (x, y) sits at y × addressCollection + x, so the padding
                // columns are skipped when the cursor wraps at lastValues.
                i = this.syncObjectToken[this.addressInitialized][this.nextUserData * this.addressCollection + this.reasonCache];
                j = ++this.addressInitialized;
                if (j == this.uriLength)
                {
                    this.addressInitialized = 0;
                    j = ++this.reasonCache;
                    if (j == this.lastValues)
                    {
                        this.reasonCache = 0;
                        this.nextUserData++;
                    }
                }
            }

            else
            {
                // The buffered MCU row is used up, so the next one is decoded. A decoding failure
                // ends the image.
                if (this.idHeader >= this.childKeywords)
                {
                    if (!this.ProcessVector())
                    {
                        this.nextUserData = this.syncObjectList;
                        return -1;
                    }

                    this.addressInitialized = 0;
                    this.reasonCache = 0;
                    this.idHeader = 0;
                }
                i = this.currentSession[this.addressInitialized][this.idHeader][this.reasonCache];
                j = ++this.addressInitialized;
                if (j == this.uriLength)
                {
                    this.addressInitialized = 0;
                    j = ++this.reasonCache;
                    if (j == this.lastValues)
                    {
                        this.reasonCache = 0;
                        this.nextUserData++;
                        this.idHeader++;
                        // After the last image row, the next marker is read so that the
                        // end-of-image marker gets consumed; the result is ignored.
                        if (this.nextUserData == this.syncObjectList)
                        {
                            this.CheckSolution();
                        }
                    }
                }
            }
            return i;
        }

        /// <summary>
        /// Writes all components of the next pixel into the array, starting at the given offset,
        /// and moves one pixel on. It does nothing once every row has been read.
        /// </summary>
        internal void ChangeServer(byte[] idLength, int parentGenerator)
        {
            if (this.nextUserData >= this.syncObjectList) return;

            int i, j;
            if (this.idLength || !this.parentGenerator)
            {
                for (i = 0; i < this.uriLength; i++)
                    idLength[i + parentGenerator] = (byte)this.syncObjectToken[i][this.nextUserData * this.addressCollection + this.reasonCache];

                this.addressInitialized = 0;
                j = ++this.reasonCache;
                if (j == this.lastValues)
                {
                    this.reasonCache = 0;
                    this.nextUserData++;
                    return;
                }
            }

            else
            {
                if (this.idHeader >= this.childKeywords)
                {
                    if (!this.ProcessVector())
                    {
                        this.nextUserData = this.syncObjectList;
                        return;
                    }

                    this.addressInitialized = 0;
                    this.reasonCache = 0;
                    this.idHeader = 0;
                }

                for (int n = 0; n < this.uriLength; n++)
                    idLength[n + parentGenerator] = (byte)this.currentSession[n][this.idHeader][this.reasonCache];

                this.addressInitialized = 0;
                j = ++this.reasonCache;
                if (j == this.lastValues)
                {
                    this.reasonCache = 0;
                    this.nextUserData++;
                    this.idHeader++;

                    if (this.nextUserData == this.syncObjectList)
                    {
                        this.CheckSolution();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current sample without moving the cursor. On the streaming path it can still
        /// decode the next MCU row, which resets the buffer position.
        /// </summary>
        private int Allocate()
        {
            if (this.nextUserData >= this.syncObjectList) return -1;

            if (this.idLength || !this.parentGenerator)
                return this.syncObjectToken[this.addressInitialized][this.nextUserData * this.addressCollection + this.reasonCache];

            if (this.idHeader >= this.childKeywords)
            {
                if (!this.ProcessVector())
                {
                    this.nextUserData = this.syncObjectList;
                    return -1;
                }

                this.addressInitialized = 0;
                this.reasonCache = 0;
                this.idHeader = 0;
            }
            return this.currentSession[this.addressInitialized][this.idHeader][this.reasonCache];
        }

        /// <summary>
        /// Restart state. Dropping the bit buffer discards any leftover bits before a restart
        /// marker, every DC predictor goes back to zero, and the end-of-band run is cleared.
        /// </summary>
        private void AttachPciture()
        {
            this.valuesInstance = 0;
            this.pathList = this.idCollection;

            for (int i = 0; i < this.uriLength; i++)
                this.windowHandle[i].addressCollection = 0;

            this.captionHandle = 0;
        }

        /// <summary>
        /// Decodes one MCU row of an interleaved baseline scan into currentSession. It goes MCU by
        /// MCU across the padded width, and within each MCU component by component and block by
        /// block. Each block is decoded, dequantized, inverse-transformed and upsampled. It returns
        /// false on an entropy error or a restart marker out of order.
        /// </summary>
        private bool ProcessVector()
        {
            int n, line, line1, num, num1, num2, num3, k, p = 0;
            int[] L0a = new int[64], L1a = new int[64];
            int[] L2a, L3a;

            while (p < this.lastValues)
            {
                // When the interval has run out, the next marker must be the expected restart
                // marker. Only then is the decoder state reset.
                if (this.idCollection > 0 && this.pathList == 0)
                {
                    if (this.TestProject() != this.optionsToken) return false;
                    if (++this.optionsToken == 216) this.optionsToken = 208;
                    this.AttachPciture();
                }

                n = 0;
                for (; n < this.uriLength; n++)
                {
                    int num7 = this.windowHandle[n].parentGenerator;
                    int num20 = this.windowHandle[n].previousKeywords;
                    // Pixels covered by one block of this component, with the upsampling factors
                    // derived from it. For example, with a 16-pixel MCU and horizontal factor 1,
                    // num22 = 16 and num27 = 2, so each sample is repeated twice across.
                    int num22 = this.previousKeywords / num7;
                    int num25 = this.childKeywords / num20;
                    int num27 = num22 / 8;
                    int num29 = num25 / 8;

                    k = 0;
                    // The block loops step by the covered size, so a component with factors h × v
                    // decodes h × v blocks per MCU. For example, factors 2×2 place blocks at
                    // (0,0), (8,0), (0,8) and (8,8).
                    while (k < this.childKeywords)
                    {
                        line = 0;
                        while (line < this.previousKeywords)
                        {
                            if (!this.SelectContext(this.dataSet[this.handlerLength.previousKeywords[n]],
                                                    this.nextQuery[this.handlerLength.childKeywords[n]],
                                                    ref this.windowHandle[n].addressCollection, L0a))
                                return false;

                            this.SplitDirectory(this.colorCount[this.windowHandle[n].childKeywords], L0a, L1a);

                            // Fast path for no upsampling: the 8×8 result is copied row by row
                            // into the buffer.
                            if (num27 == 1 && num29 == 1)
                            {
                                num1 = 0;
                                line1 = 0;
                                while (num1 < 8)
                                {
                                    L2a = this.currentSession[n][k + num1];
                                    L2a[p + line] = L1a[line1];
                                    L2a[p + line + 1] = L1a[line1 + 1];
                                    L2a[p + line + 2] = L1a[line1 + 2];
                                    L2a[p + line + 3] = L1a[line1 + 3];
                                    L2a[p + line + 4] = L1a[line1 + 4];
                                    L2a[p + line + 5] = L1a[line1 + 5];
                                    L2a[p + line + 6] = L1a[line1 + 6];
                                    L2a[p + line + 7] = L1a[line1 + 7];
                                    num1++;
                                    line1 += 8;
                                }
                            }

                            else if (num27 == 2 && num29 == 2)
                            {
                                num1 = 0;
                                line1 = 0;
                                while (num1 < 16)
                                {
                                    L2a = this.currentSession[n][k + num1];
                                    L3a = this.currentSession[n][k + num1 + 1];

                                    L2a[p + line] = L2a[p + line + 1] = L3a[p + line] = L3a[p + line + 1] = L1a[line1];
                                    L2a[p + line + 2] = L2a[p + line + 3] = L3a[p + line + 2] = L3a[p + line + 3] = L1a[line1 + 1];
                                    L2a[p + line + 4] = L2a[p + line + 5] = L3a[p + line + 4] = L3a[p + line + 5] = L1a[line1 + 2];
                                    L2a[p + line + 6] = L2a[p + line + 7] = L3a[p + line + 6] = L3a[p + line + 7] = L1a[line1 + 3];
                                    L2a[p + line + 8] = L2a[p + line + 9] = L3a[p + line + 8] = L3a[p + line + 9] = L1a[line1 + 4];
                                    L2a[p + line + 10] = L2a[p + line + 11] = L3a[p + line + 10] = L3a[p + line + 11] = L1a[line1 + 5];
                                    L2a[p + line + 12] = L2a[p + line + 13] = L3a[p + line + 12] = L3a[p + line + 13] = L1a[line1 + 6];
                                    L2a[p + line + 14] = L2a[p + line + 15] = L3a[p + line + 14] = L3a[p + line + 15] = L1a[line1 + 7];

                                    num1 += 2;
                                    line1 += 8;
                                }
                            }

                            else
                            {
                                // General case: each sample is repeated num27 times across and
                                // num29 times down.
                                line1 = 0;
                                num1 = 0;
                                num2 = 0;
                                while (num1 < 8)
                                {
                                    num = 0;
                                    num3 = 0;
                                    while (num < 8)
                                    {
                                        for (int num6 = 0; num6 < num29; num6++)
                                        {
                                            for (int num5 = 0; num5 < num27; num5++)
                                                this.currentSession[n][k + num2 + num6][p + line + num3 + num5] = L1a[line1];
                                        }
                                        line1++;
                                        num++;
                                        num3 += num27;
                                    }
                                    num1++;
                                    num2 += num29;
                                }
                            }
                            line += num22;
                        }
                        k += num25;
                    }
                }

                this.pathList--;

                // The color transform runs after every component of the MCU has been written,
                // because each output needs all three inputs. The second and third components are
                // centered on 128, and the results go through the clamp table.
                if (this.timerLength != 0)
                {
                    int t;
                    if (this.uriLength == 3)
                    {
                        k = 0;
                        for (; k < this.childKeywords; k++)
                        {
                            line = 0;
                            for (; line < this.previousKeywords; line++)
                            {
                                t = this.currentSession[0][k][p + line];
                                line1 = this.currentSession[1][k][p + line] - 128;
                                num = this.currentSession[2][k][p + line] - 128;

                                num1 = (t << 16) + currentId * num + 32768 >> 16;
                                this.currentSession[0][k][p + line] = this.wrapperDisposed[reasonDisposed + num1];

                                num2 = (t << 16) + pathAvailable * line1 + firstMessage * num + 32768 >> 16;
                                this.currentSession[1][k][p + line] = this.wrapperDisposed[reasonDisposed + num2];

                                num3 = (t << 16) + fontCount * line1 + 32768 >> 16;
                                this.currentSession[2][k][p + line] = this.wrapperDisposed[reasonDisposed + num3];
                            }
                        }
                    }
                    else if (this.uriLength == 4)
                    {
                        k = 0;
                        for (; k < this.childKeywords; k++)
                        {
                            line = 0;
                            for (; line < this.previousKeywords; line++)
                            {
                                t = this.currentSession[0][k][p + line];
                                line1 = this.currentSession[1][k][p + line] - 128;
                                num = this.currentSession[2][k][p + line] - 128;

                                num1 = (t << 16) + currentId * num + 32768 >> 16;
                                this.currentSession[0][k][p + line] = 255 - this.wrapperDisposed[reasonDisposed + num1];

                                num2 = (t << 16) + pathAvailable * line1 + firstMessage * num + 32768 >> 16;
                                this.currentSession[1][k][p + line] = 255 - this.wrapperDisposed[reasonDisposed + num2];

                                num3 = (t << 16) + fontCount * line1 + 32768 >> 16;
                                this.currentSession[2][k][p + line] = 255 - this.wrapperDisposed[reasonDisposed + num3];
                            }
                        }
                    }
                }

                p += this.previousKeywords;
            }
            return true;
        }

        /// <summary>
        /// Decodes one whole scan into the full planes. A scan with one component is not
        /// interleaved: its MCU is a single block, which covers j × k pixels of the upsampled grid.
        /// It returns quietly on any error.
        /// </summary>
        private void ChangeOptions()
        {
            int i, j, k, l;
            int[] a = new int[64];

            if (this.handlerLength.parentGenerator == 1)
            {
                i = 0;
                for (; i < this.uriLength; i++)
                    if (this.handlerLength.idLength[i]) break;
                // Finds the one included component so that its block size can be used. For
                // example, a 16-pixel MCU and horizontal factor 1 give j = 16.
                j = this.previousKeywords / this.windowHandle[i].parentGenerator;
                k = this.childKeywords / this.windowHandle[i].previousKeywords;
            }
            else
            {
                j = this.previousKeywords;
                k = this.childKeywords;
            }

            int q = 0;
            while (q < this.syncObjectList)
            {
                int m = 0;
                while (m < this.lastValues)
                {
                    if (this.idCollection > 0 && this.pathList == 0)
                    {
                        if (this.TestProject() != this.optionsToken) return;
                        if (++this.optionsToken == 216) this.optionsToken = 208;
                        this.AttachPciture();
                    }

                    i = 0;
                    for (; i < this.uriLength; i++)
                    {
                        if (this.handlerLength.idLength[i])
                        {
                            int num8 = this.windowHandle[i].parentGenerator;
                            int num9 = this.windowHandle[i].previousKeywords;
                            int num10 = this.previousKeywords / num8;
                            int num11 = this.childKeywords / num9;
                            int num12 = num11 / 8;

                            l = 0;
                            while (l < k)
                            {
                                int p;
                                int[] L0a;

                                // Coefficients of a block are stored at the top-left of the area
                                // it covers: 8 consecutive columns on rows spaced num12 apart. For
                                // example, with 2×2 upsampling, the block at (x, y) uses columns
                                // x..x+7 on rows y, y+2, …, y+14.
                                for (int n = 0; n < j; n += num10)
                                {
                                    L0a = this.syncObjectToken[i];
                                    p = (q + l) * this.addressCollection + (m + n);
                                    int num2 = 0;
                                    int num3 = 0;
                                    while (num2 < 8)
                                    {
                                        a[num3] = L0a[p];
                                        a[num3 + 1] = L0a[p + 1];
                                        a[num3 + 2] = L0a[p + 2];
                                        a[num3 + 3] = L0a[p + 3];
                                        a[num3 + 4] = L0a[p + 4];
                                        a[num3 + 5] = L0a[p + 5];
                                        a[num3 + 6] = L0a[p + 6];
                                        a[num3 + 7] = L0a[p + 7];
                                        p += this.addressCollection * num12;

                                        num2++;
                                        num3 += 8;
                                    }

                                    // Progressive scans refine the coefficients already stored, so
                                    // the block is read, updated and written back. Baseline
                                    // decoding writes a new block over it.
                                    if (this.idLength)
                                    {
                                        if (!this.InsertTemplate(this.dataSet[this.handlerLength.previousKeywords[i]], this.nextQuery[this.handlerLength.childKeywords[i]],
                                                            ref this.windowHandle[i].addressCollection, a)) return;
                                    }
                                    else if (!this.SelectContext(this.dataSet[this.handlerLength.previousKeywords[i]], this.nextQuery[this.handlerLength.childKeywords[i]],
                                                            ref this.windowHandle[i].addressCollection, a)) return;

                                    L0a = this.syncObjectToken[i];
                                    p = (q + l) * this.addressCollection + (m + n);
                                    num2 = 0;
                                    num3 = 0;
                                    while (num2 < 8)
                                    {
                                        L0a[p] = a[num3];
                                        L0a[p + 1] = a[num3 + 1];
                                        L0a[p + 2] = a[num3 + 2];
                                        L0a[p + 3] = a[num3 + 3];
                                        L0a[p + 4] = a[num3 + 4];
                                        L0a[p + 5] = a[num3 + 5];
                                        L0a[p + 6] = a[num3 + 6];
                                        L0a[p + 7] = a[num3 + 7];
                                        p += this.addressCollection * num12;

                                        num2++;
                                        num3 += 8;
                                    }
                                }
                                l += num11;
                            }
                        }
                    }
                    // The restart countdown goes down once per MCU, after all of the scan's
                    // components.
                    this.pathList--;
                    m += j;
                }
                q += k;
            }
        }

        /// <summary>
        /// Decodes one baseline block in zigzag order into row-major coefficients. It returns false
        /// when a Huffman code or a bit cannot be read.
        /// </summary>
        private bool SelectContext(ToolboxService idLength, ToolboxService parentGenerator, ref int previousKeywords, int[] childKeywords)
        {
            int i;
            // DC: the table gives a bit count. That many bits are read as a signed difference and
            // added to the component's running predictor.
            int num3 = this.CopyReference(idLength);
            if (num3 == 9999) return false;

            int l;
            if (num3 > 0)
            {
                l = this.CloseToolbox(num3);
                if (l == 9999) return false;
            }
            else l = 0;

            childKeywords[0] = previousKeywords += l;
            int k;
            // Clears the AC coefficients, because the AC stream only sends nonzero ones.
            for (k = 1; k < 64; k++) childKeywords[k] = 0;

            k = 1;
            int num6;
            while (k < 64)
            {
                i = 0;
                l = this.CopyReference(parentGenerator);
                // Merges up to three consecutive codes 0xF0 into a skip count of 16 zeros each
                // before the next code is looked at.
                for (; l == 0xF0 && i < 48; i += 16, l = this.CopyReference(parentGenerator)) ;
                if (l == 9999) return false;
                // A code of 0 ends the block, and the remaining coefficients stay zero.
                if (l == 0) break;
                // The high nibble is a run of zeros and the low nibble a bit count. For example,
                // 0x23 skips 2 positions and reads a 3-bit value.
                i += (l >> 4) & 15;
                num3 = l & 15;
                l = this.CloseToolbox(num3);
                if (l == 9999) return false;

                // A value whose position runs past 63 is read but dropped, which keeps the bit
                // stream aligned.
                if ((k += i) < 64)
                {
                    num6 = childLock[k++];
                    childKeywords[num6] = l;
                }
            }
            return true;
        }

        /// <summary>
        /// Progressive block update. The scan header gives the spectral range
        /// handlerLength.addressCollection..versionPosition, the first-pass or refinement flag
        /// handlerLength.windowHandle, and the bit shift handlerLength.handlerLength. The block
        /// keeps its earlier values, and bits are added to them.
        /// </summary>
        private bool InsertTemplate(ToolboxService idLength, ToolboxService parentGenerator, ref int previousKeywords, int[] childKeywords)
        {
            int i;
            int num;
            int num5;

            int num4 = this.handlerLength.addressCollection;
            if (num4 == 0)
            {
                // First DC pass: the difference is decoded as in the baseline decoder and shifted
                // left into position. A DC refinement pass adds one bit at the current shift.
                if (this.handlerLength.windowHandle == 0)
                {
                    i = this.CopyReference(idLength);
                    if (i == 9999) return false;

                    if (i > 0)
                    {
                        num = this.CloseToolbox(i);
                        if (num == 9999) return false;
                    }
                    else num = 0;

                    childKeywords[0] += (previousKeywords += num) << this.handlerLength.handlerLength;
                }
                else
                {
                    num = this.CloseDialog();
                    if (num == -1) return false;
                    childKeywords[0] += num << this.handlerLength.handlerLength;
                }
                num4++;
            }

            // A scan with only DC coefficients ends here.
            if (this.handlerLength.versionPosition == 0) return true;

            // Inside an end-of-band run, this block gets no new coefficients; only the nonzero
            // ones in the band receive one correction bit each.
            if (this.captionHandle > 0)
            {
                while (num4 <= this.handlerLength.versionPosition)
                {
                    num5 = childLock[num4++];
                    if (childKeywords[num5] != 0)
                    {
                        num = this.CloseDialog();
                        if (num == -1) return false;
                        if (num != 0) childKeywords[num5] += 1 << this.handlerLength.handlerLength;
                    }
                }
                this.captionHandle--;
                return true;
            }

            while (num4 <= this.handlerLength.versionPosition)
            {
                i = this.CopyReference(parentGenerator);
                if (i == 9999) return false;

                int num6, num7;
                // A code of 0xF0 skips 16 zero coefficients. Nonzero ones met on the way get a
                // correction bit but do not count toward the 16.
                if (i == 0xF0)
                {
                    num6 = 0;
                    while (num6 < 16)
                    {
                        num5 = childLock[num4++];
                        if (childKeywords[num5] == 0) num6++;
                        else
                        {
                            num = this.CloseDialog();
                            if (num == -1) return false;
                            if (num != 0) childKeywords[num5] += 1 << this.handlerLength.handlerLength;
                        }
                    }
                }
                else
                {
                    // End-of-band run: r extra bits give a run of (1 << r) + bits blocks. For
                    // example, r = 3 with bits 101 gives 13. This block is the first of the run,
                    // so the count is reduced by one before breaking out.
                    if ((i & 0xf) == 0)
                    {
                        num5 = i >> 4;
                        this.captionHandle = 0;
                        num6 = 0;
                        for (; num6 < num5; num6++)
                        {
                            if ((num = this.CloseDialog()) == -1)
                                return false;
                            this.captionHandle = (this.captionHandle << 1) | num;
                        }

                        this.captionHandle += 1 << num5;

                        while (num4 <= this.handlerLength.versionPosition)
                        {
                            num5 = childLock[num4++];
                            if (childKeywords[num5] != 0)
                            {
                                num = this.CloseDialog();
                                if (num == -1) return false;
                                if (num != 0) childKeywords[num5] += 1 << this.handlerLength.handlerLength;
                            }
                        }

                        this.captionHandle--;
                        break;
                    }

                    // Run of r zeros with an s-bit value. The loop below consumes r + 1 zero
                    // positions and refines the nonzero ones it passes. The value lands on the
                    // last zero, so with r = 2 and no nonzero coefficients, positions z and z+1
                    // are skipped and z+2 gets the value.
                    num7 = (i >> 4) & 15;
                    int j = i & 15;

                    int num3 = this.CloseToolbox(j);
                    if (num3 == 9999) return false;

                    num6 = 0;

                    do
                    {
                        num5 = childLock[num4++];
                        while (childKeywords[num5] != 0)
                        {
                            num = this.CloseDialog();
                            if (num == -1) return false;
                            if (num != 0) childKeywords[num5] += 1 << this.handlerLength.handlerLength;

                            num5 = childLock[num4++];
                        }
                        num6++;
                    }
                    while (num6 <= num7);

                    childKeywords[num5] = num3 << this.handlerLength.handlerLength;
                }
            }

            return true;
        }

        /// <summary>
        /// Used only on the full-plane path. It visits each MCU of every plane, turns each block's
        /// stored coefficients into samples and writes them back upsampled over the same area. The
        /// coefficients are first copied into a, because the output overwrites the cells that held
        /// them.
        /// </summary>
        private void UpdateStub()
        {
            int num17, num18, num19, num20, num21, optLength2, optLength, num38, num36, num34, num32,
                num8, n, num12, num13, num, num9, num22, num23, num24, num25, num26, i;
            int[] L0a, L1a, L2a;

            int[] a = new int[64];
            int[] data = new int[64];

            short[] L3a;
            int num2 = 0;
            while (num2 < this.versionPosition)
            {
                i = 0;
                while (i < this.addressCollection)
                {
                    int num6;
                    for (int ji = 0; ji < this.uriLength; ji++)
                    {
                        L3a = this.colorCount[this.windowHandle[ji].childKeywords];

                        num22 = this.windowHandle[ji].parentGenerator;
                        num23 = this.windowHandle[ji].previousKeywords;

                        num24 = this.previousKeywords / num22;
                        num25 = this.childKeywords / num23;
                        num26 = num24 / 8;
                        num6 = num25 / 8;

                        num17 = 0;
                        while (num17 < this.childKeywords)
                        {
                            num18 = 0;
                            while (num18 < this.previousKeywords)
                            {
                                L0a = this.syncObjectToken[ji];
                                num19 = (num2 + num17) * this.addressCollection + (i + num18);

                                num20 = 0;
                                optLength2 = 0;
                                while (num20 < 8)
                                {
                                    a[optLength2] = L0a[num19];
                                    a[optLength2 + 1] = L0a[num19 + 1];
                                    a[optLength2 + 2] = L0a[num19 + 2];
                                    a[optLength2 + 3] = L0a[num19 + 3];
                                    a[optLength2 + 4] = L0a[num19 + 4];
                                    a[optLength2 + 5] = L0a[num19 + 5];
                                    a[optLength2 + 6] = L0a[num19 + 6];
                                    a[optLength2 + 7] = L0a[num19 + 7];
                                    num19 += this.addressCollection * num6;

                                    num20++;
                                    optLength2 += 8;
                                }

                                // Dequantizing changes a in place. Because of that, the block is
                                // read again from the plane on every visit, never reused.
                                this.SplitDirectory(L3a, a, data);

                                L0a = this.syncObjectToken[ji];
                                num19 = (num2 + num17) * this.addressCollection + (i + num18);

                                if (num26 == 1 && num6 == 1)
                                {
                                    num20 = 0;
                                    optLength2 = 0;
                                    while (num20 < 8)
                                    {
                                        L0a[num19] = data[optLength2] & 0xff;
                                        L0a[num19 + 1] = data[optLength2 + 1] & 0xff;
                                        L0a[num19 + 2] = data[optLength2 + 2] & 0xff;
                                        L0a[num19 + 3] = data[optLength2 + 3] & 0xff;
                                        L0a[num19 + 4] = data[optLength2 + 4] & 0xff;
                                        L0a[num19 + 5] = data[optLength2 + 5] & 0xff;
                                        L0a[num19 + 6] = data[optLength2 + 6] & 0xff;
                                        L0a[num19 + 7] = data[optLength2 + 7] & 0xff;
                                        num19 += this.addressCollection;

                                        num20++;
                                        optLength2 += 8;
                                    }
                                }

                                else if (num26 == 2 && num6 == 2)
                                {
                                    int num7 = num19 + this.addressCollection;
                                    num20 = 0;
                                    optLength2 = 0;
                                    while (num20 < 16)
                                    {
                                        L0a[num19] = L0a[num19 + 1] = L0a[num7] = L0a[num7 + 1] = data[optLength2] & 0xff;
                                        L0a[num19 + 2] = L0a[num19 + 3] = L0a[num7 + 2] = L0a[num7 + 3] = data[optLength2 + 1] & 0xff;
                                        L0a[num19 + 4] = L0a[num19 + 5] = L0a[num7 + 4] = L0a[num7 + 5] = data[optLength2 + 2] & 0xff;
                                        L0a[num19 + 6] = L0a[num19 + 7] = L0a[num7 + 6] = L0a[num7 + 7] = data[optLength2 + 3] & 0xff;
                                        L0a[num19 + 8] = L0a[num19 + 9] = L0a[num7 + 8] = L0a[num7 + 9] = data[optLength2 + 4] & 0xff;
                                        L0a[num19 + 10] = L0a[num19 + 11] = L0a[num7 + 10] = L0a[num7 + 11] = data[optLength2 + 5] & 0xff;
                                        L0a[num19 + 12] = L0a[num19 + 13] = L0a[num7 + 12] = L0a[num7 + 13] = data[optLength2 + 6] & 0xff;
                                        L0a[num19 + 14] = L0a[num19 + 15] = L0a[num7 + 14] = L0a[num7 + 15] = data[optLength2 + 7] & 0xff;
                                        num19 += this.addressCollection * 2;
                                        num7 += this.addressCollection * 2;

                                        num20 += 2;
                                        optLength2 += 8;
                                    }
                                }

                                else
                                {
                                    optLength2 = 0;

                                    num20 = 0;
                                    num21 = 0;
                                    while (num20 < 8)
                                    {
                                        optLength = 0;
                                        num38 = 0;
                                        while (optLength < 8)
                                        {
                                            num36 = num19 + num38;

                                            for (num32 = 0; num32 < num6; num32++)
                                            {
                                                for (num34 = 0; num34 < num26; num34++)
                                                    L0a[num36 + num34] = data[optLength2] & 0xff;

                                                num36 += this.addressCollection;
                                            }
                                            optLength2++;

                                            optLength++;
                                            num38 += num26;
                                        }
                                        num19 += this.addressCollection * num6;

                                        num20++;
                                        num21 += num6;
                                    }
                                }
                                num18 += num24;
                            }
                            num17 += num25;
                        }
                    }

                    // The color transform is applied per MCU, after all of its components have
                    // been converted. It is the same transform as in ProcessVector, but it works
                    // on rows of the planes.
                    if (this.timerLength != 0)
                    {
                        if (this.uriLength == 3)
                        {
                            num17 = 0;
                            for (; num17 < this.childKeywords; num17++)
                            {
                                L0a = this.syncObjectToken[0];
                                num19 = (num2 + num17) * this.addressCollection + i;

                                L1a = this.syncObjectToken[1];
                                num20 = (num2 + num17) * this.addressCollection + i;

                                L2a = this.syncObjectToken[2];
                                optLength2 = (num2 + num17) * this.addressCollection + i;

                                num18 = 0;
                                for (; num18 < this.previousKeywords; num18++)
                                {
                                    n = L0a[num19];
                                    num8 = L1a[num20] - 128;
                                    num12 = L2a[optLength2] - 128;

                                    num13 = (n << 16) + currentId * num12 + 32768 >> 16;
                                    L0a[num19++] = this.wrapperDisposed[reasonDisposed + num13];

                                    num = (n << 16) + pathAvailable * num8 + firstMessage * num12 + 32768 >> 16;
                                    L1a[num20++] = this.wrapperDisposed[reasonDisposed + num];

                                    num9 = (n << 16) + fontCount * num8 + 32768 >> 16;
                                    L2a[optLength2++] = this.wrapperDisposed[reasonDisposed + num9];
                                }
                            }
                        }

                        else if (this.uriLength == 4)
                        {
                            num17 = 0;
                            for (; num17 < this.childKeywords; num17++)
                            {
                                L0a = this.syncObjectToken[0];
                                num19 = (num2 + num17) * this.addressCollection + i;

                                L1a = this.syncObjectToken[1];
                                num20 = (num2 + num17) * this.addressCollection + i;

                                L2a = this.syncObjectToken[2];
                                optLength2 = (num2 + num17) * this.addressCollection + i;

                                num18 = 0;
                                for (; num18 < this.previousKeywords; num18++)
                                {
                                    n = L0a[num19];
                                    num8 = L1a[num20] - 128;
                                    num12 = L2a[optLength2] - 128;

                                    num13 = (n << 16) + currentId * num12 + 32768 >> 16;
                                    L0a[num19++] = 255 - this.wrapperDisposed[reasonDisposed + num13];

                                    num = (n << 16) + pathAvailable * num8 + firstMessage * num12 + 32768 >> 16;
                                    L1a[num20++] = 255 - this.wrapperDisposed[reasonDisposed + num];

                                    num9 = (n << 16) + fontCount * num8 + 32768 >> 16;
                                    L2a[optLength2++] = 255 - this.wrapperDisposed[reasonDisposed + num9];
                                }
                            }
                        }
                    }

                    i += this.previousKeywords;
                }

                num2 += this.childKeywords;
            }
        }

        /// <summary>
        /// Dequantizes the block in place by multiplying with the quantization table, then runs a
        /// separable 8×8 inverse transform in fixed point: rows first, then columns. Each result is
        /// shifted and level-shifted into the clamp table.
        /// </summary>
        private void SplitDirectory(short[] idLength, int[] parentGenerator, int[] previousKeywords)
        {
            int num, num2, num3, num4, num5, num6, num7, num8, n;

            int i = 0;
            for (; i < 64; i++)
                parentGenerator[i] *= idLength[i];

            i = 0;
            for (; i < 64; i += 8)
            {
                // When every AC term of a row is zero, the row becomes its scaled DC value
                // repeated eight times, and the butterfly is skipped.
                if (parentGenerator[i + 1] == 0 && parentGenerator[i + 2] == 0 && parentGenerator[i + 3] == 0 &&
                    parentGenerator[i + 4] == 0 && parentGenerator[i + 5] == 0 && parentGenerator[i + 6] == 0 && parentGenerator[i + 7] == 0)
                {
                    n = (cancelToken * parentGenerator[i] + 512) >> 10;
                    parentGenerator[i] = n;
                    parentGenerator[i + 1] = n;
                    parentGenerator[i + 2] = n;
                    parentGenerator[i + 3] = n;
                    parentGenerator[i + 4] = n;
                    parentGenerator[i + 5] = n;
                    parentGenerator[i + 6] = n;
                    parentGenerator[i + 7] = n;
                }

                else
                {
                    num = (cancelToken * parentGenerator[i] + 128) >> 8;
                    num2 = (cancelToken * parentGenerator[i + 4] + 128) >> 8;
                    num3 = parentGenerator[i + 2];
                    num4 = parentGenerator[i + 6];
                    num5 = (lastFont * (parentGenerator[i + 1] - parentGenerator[i + 7]) + 128) >> 8;
                    num8 = (lastFont * (parentGenerator[i + 1] + parentGenerator[i + 7]) + 128) >> 8;
                    num6 = parentGenerator[i + 3] << 4;
                    num7 = parentGenerator[i + 5] << 4;
                    n = (num - num2 + 1) >> 1;
                    num = (num + num2 + 1) >> 1;
                    num2 = n;
                    n = (num3 * generatorAvailable + num4 * childId + 128) >> 8;
                    num3 = (num3 * childId - num4 * generatorAvailable + 128) >> 8;
                    num4 = n;
                    n = (num5 - num7 + 1) >> 1;
                    num5 = (num5 + num7 + 1) >> 1;
                    num7 = n;
                    n = (num8 + num6 + 1) >> 1;
                    num6 = (num8 - num6 + 1) >> 1;
                    num8 = n;
                    n = (num - num4 + 1) >> 1;
                    num = (num + num4 + 1) >> 1;
                    num4 = n;
                    n = (num2 - num3 + 1) >> 1;
                    num2 = (num2 + num3 + 1) >> 1;
                    num3 = n;
                    n = (num5 * colorSet + num8 * filterMap + 2048) >> 12;
                    num5 = (num5 * filterMap - num8 * colorSet + 2048) >> 12;
                    num8 = n;
                    n = (num6 * addressCache + num7 * lockID + 2048) >> 12;
                    num6 = (num6 * lockID - num7 * addressCache + 2048) >> 12;
                    num7 = n;
                    parentGenerator[i] = num + num8;
                    parentGenerator[i + 7] = num - num8;
                    parentGenerator[i + 1] = num2 + num7;
                    parentGenerator[i + 6] = num2 - num7;
                    parentGenerator[i + 2] = num3 + num6;
                    parentGenerator[i + 5] = num3 - num6;
                    parentGenerator[i + 3] = num4 + num5;
                    parentGenerator[i + 4] = num4 - num5;
                }
            }

            i = 0;
            for (; i < 8; i++)
            {
                // The same shortcut is used for columns. Column results are scaled by larger
                // shifts, because the row pass kept extra fractional bits.
                if (parentGenerator[i + 8] == 0 && parentGenerator[i + 16] == 0 && parentGenerator[i + 24] == 0 &&
                    parentGenerator[i + 32] == 0 && parentGenerator[i + 40] == 0 && parentGenerator[i + 48] == 0 && parentGenerator[i + 56] == 0)
                {
                    n = (cancelToken * parentGenerator[i] + 8192) >> 14;
                    parentGenerator[i] = n;
                    parentGenerator[i + 8] = n;
                    parentGenerator[i + 16] = n;
                    parentGenerator[i + 24] = n;
                    parentGenerator[i + 32] = n;
                    parentGenerator[i + 40] = n;
                    parentGenerator[i + 48] = n;
                    parentGenerator[i + 56] = n;
                }

                else
                {
                    num = (cancelToken * parentGenerator[i] + 2048) >> 12;
                    num2 = (cancelToken * parentGenerator[i + 32] + 2048) >> 12;
                    num3 = parentGenerator[i + 16];
                    num4 = parentGenerator[i + 48];
                    num5 = (lastFont * (parentGenerator[i + 8] - parentGenerator[i + 56]) + 2048) >> 12;
                    num8 = (lastFont * (parentGenerator[i + 8] + parentGenerator[i + 56]) + 2048) >> 12;
                    num6 = parentGenerator[i + 24];
                    num7 = parentGenerator[i + 40];
                    n = (num - num2 + 1) >> 1;
                    num = (num + num2 + 1) >> 1;
                    num2 = n;
                    n = (num3 * generatorAvailable + num4 * childId + 2048) >> 12;
                    num3 = (num3 * childId - num4 * generatorAvailable + 2048) >> 12;
                    num4 = n;
                    n = (num5 - num7 + 1) >> 1;
                    num5 = (num5 + num7 + 1) >> 1;
                    num7 = n;
                    n = (num8 + num6 + 1) >> 1;
                    num6 = (num8 - num6 + 1) >> 1;
                    num8 = n;
                    n = (num - num4 + 1) >> 1;
                    num = (num + num4 + 1) >> 1;
                    num4 = n;
                    n = (num2 - num3 + 1) >> 1;
                    num2 = (num2 + num3 + 1) >> 1;
                    num3 = n;
                    n = (num5 * colorSet + num8 * filterMap + 2048) >> 12;
                    num5 = (num5 * filterMap - num8 * colorSet + 2048) >> 12;
                    num8 = n;
                    n = (num6 * addressCache + num7 * lockID + 2048) >> 12;
                    num6 = (num6 * lockID - num7 * addressCache + 2048) >> 12;
                    num7 = n;
                    parentGenerator[i] = num + num8;
                    parentGenerator[i + 56] = num - num8;
                    parentGenerator[i + 8] = num2 + num7;
                    parentGenerator[i + 48] = num2 - num7;
                    parentGenerator[i + 16] = num3 + num6;
                    parentGenerator[i + 40] = num3 - num6;
                    parentGenerator[i + 24] = num4 + num5;
                    parentGenerator[i + 32] = num4 - num5;
                }
            }

            i = 0;
            for (; i < 64; i++)
            {
                // The index is 384 + round(x / 16), which reaches the clamp table at x / 16 + 128.
                // For example, x = 0 gives 128. An index outside the table leaves the output entry
                // unchanged.
                n = reasonDisposed * 3 / 2 + ((parentGenerator[i] + 8) >> 4);
                if (n >= 0 && n < this.wrapperDisposed.Length)
                    previousKeywords[i] = this.wrapperDisposed[n];
            }
        }

        /// <summary>
        /// Canonical Huffman decoding, one bit per step for code lengths 1 to 16. For each length
        /// j, parentGenerator[j] is the first code, previousKeywords[j] the number of codes and
        /// idLength[j] the offset of their symbols. It returns 9999 when the stream ends or no code
        /// matches within 16 bits.
        /// </summary>
        private int CopyReference(ToolboxService idLength)
        {
            short index = 0;
            int i;
            int j = 0; do
            {
                if ((i = this.CloseDialog()) == -1) return 0x270f;
                index = (short)((index << 1) + i);
                j++;

                // For example, with three codes of length 2 (00, 01, 10), the bits 01 give index
                // 1, which lies inside the range, so the second symbol of that length is returned.
                if (index >= idLength.parentGenerator[j] && index - idLength.parentGenerator[j] < idLength.previousKeywords[j])
                {
                    index = (short)(index - idLength.parentGenerator[j]);
                    return idLength.childKeywords[idLength.idLength[j] + index];
                }
            }
            while (j < 16); return 0x270f;
        }

        /// <summary>
        /// Reads a value of the given bit count and sign-extends it: a leading 0 bit marks a
        /// negative value. For example, 3 bits 010 give 2 - 7 = -5, and 110 gives 6. A count of 0
        /// reads nothing and returns 0, because C# masks the shift count -1 to 31 and the
        /// comparison fails.
        /// </summary>
        private int CloseToolbox(int idLength)
        {
            int num = 0;
            {
                int i;
                int j = 0; for (; j < idLength; j++)
                {
                    if ((i = this.CloseDialog()) == -1) return 0x270f;
                    num = (num << 1) + i;
                }
            }
            if (num < (1 << (idLength - 1)))
                num -= (1 << idLength) - 1;

            return num;
        }

        /// <summary>
        /// Returns bits most significant first. After a 0xFF byte, the extra 0xFF fill bytes are
        /// skipped, and the byte after them must be 0; any other value is a marker and gives -1,
        /// and that byte has already been consumed.
        /// </summary>
        private int CloseDialog()
        {
            if (this.valuesInstance == 0)
            {
                int num;
                if ((num = this.ResolveSymbol()) == -1) return -1;
                if (num == 0xff)
                {
                    int num2;
                    do num2 = this.ResolveSymbol(); while (num2 == 0xff);
                    if (num2 != 0) return -1;
                }
                this.propStoreEnabled = num;
                this.valuesInstance = 8;
            }
            int num3 = (this.propStoreEnabled >> (this.valuesInstance - 1)) & 1;
            this.valuesInstance--;
            return num3;
        }

        /// <summary>
        /// Reads markers and their segments until a scan header has been parsed, then returns true.
        /// The end-of-image marker, a failing parser or an unknown marker below 0xE0 gives false.
        /// Unknown APPn and later segments are skipped using their length.
        /// </summary>
        internal bool ResolveToolbar()
        {
            bool flag;
            int num = 0;
            flag = false;
            while (!flag)
            {
                num = this.TestProject();

                switch (num)
                {
                    case 192:
                    case 193:
                        if (!this.ChangeFile()) return false;
                        break;

                    case 194:
                        if (!this.NavigateConfig()) return false;
                        break;

                    case 196:
                        if (!this.DisableToolbar()) return false;
                        break;

                    case 0xd8:
                        break;

                    case 217:
                        return false;

                    case 218:
                        if (!this.FindMenu()) return false;
                        flag = true;
                        break;

                    case 0xdb:
                        if (!this.UnregisterTreeNode()) return false;
                        break;

                    case 0xdd:
                        if (!this.NavigateStub()) return false;
                        break;

                    case 0xe0:
                        if (!this.IncreaseView()) return false;
                        break;

                    case 0xe1:
                        this.QuoteToolbar();
                        break;

                    case 0xee:
                        if (!this.FormatPackage()) return false;
                        break;

                    default:
                        {
                            if (num >= 0xe0)
                            {
                                // The length field counts its own two bytes, so length - 2 bytes
                                // are skipped.
                                int num3 = this.ExtractFile() - 2;
                                for (int i = 0; i < num3; i++)
                                {
                                    int num2 = this.ResolveSymbol();
                                }
                            }
                            else return false;
                            break;
                        }
                }
            }
            return true;
        }

        /// <summary>
        /// Frame header for markers 192/193: length, precision, height, width and component count.
        /// For each component it reads an id, a byte whose high nibble is the horizontal sampling
        /// factor and low nibble the vertical one, and a quantization table index. The whole header
        /// is read before the checks run.
        /// </summary>
        private bool ChangeFile()
        {
            int num = this.ExtractFile();
            int hT0, Ta;

            int bits = this.ResolveSymbol();
            this.syncObjectList = this.ExtractFile();
            this.lastValues = this.ExtractFile();
            this.uriLength = this.ResolveSymbol();
            if (this.uriLength <= 0 || this.uriLength > 4)
            {
                this.uriLength = 0;
                return false;
            }
            if (bits != 8) return false;
            if (this.lastValues <= 0 || this.syncObjectList <= 0) return false;

            for (hT0 = 0; hT0 < this.uriLength; hT0++)
            {
                this.windowHandle[hT0] = new ConfigLayout();
                this.windowHandle[hT0].idLength = this.ResolveSymbol();
                Ta = this.ResolveSymbol();
                this.windowHandle[hT0].parentGenerator = (Ta >> 4) & 15;
                this.windowHandle[hT0].previousKeywords = Ta & 15;
                this.windowHandle[hT0].childKeywords = this.ResolveSymbol();
                if (this.windowHandle[hT0].parentGenerator == 0 || this.windowHandle[hT0].previousKeywords == 0 ||
                    this.windowHandle[hT0].childKeywords < 0 || this.windowHandle[hT0].childKeywords >= 4)
                    return false;
            }

            this.idLength = false;

            return true;
        }

        /// <summary>
        /// Same frame layout as ChangeFile, but it marks the image as progressive.
        /// </summary>
        private bool NavigateConfig()
        {
            this.ExtractFile();
            int Ea = this.ResolveSymbol();
            this.syncObjectList = this.ExtractFile();
            this.lastValues = this.ExtractFile();
            this.uriLength = this.ResolveSymbol();
            if (this.uriLength <= 0 || this.uriLength > 4)
            {
                this.uriLength = 0;
                return false;
            }
            if (Ea != 8) return false;
            if (this.lastValues <= 0 || this.syncObjectList <= 0) return false;

            for (int Ka = 0; Ka < this.uriLength; Ka++)
            {
                this.windowHandle[Ka] = new ConfigLayout();
                this.windowHandle[Ka].idLength = this.ResolveSymbol();
                int I5 = this.ResolveSymbol();
                this.windowHandle[Ka].parentGenerator = (I5 >> 4) & 15;
                this.windowHandle[Ka].previousKeywords = I5 & 15;
                this.windowHandle[Ka].childKeywords = this.ResolveSymbol();
                if (this.windowHandle[Ka].parentGenerator == 0 || this.windowHandle[Ka].previousKeywords == 0 ||
                    this.windowHandle[Ka].childKeywords < 0 || this.windowHandle[Ka].childKeywords >= 4)
                    return false;
            }
            this.idLength = true;
            return true;
        }

        /// <summary>
        /// Scan header. The component count must be 1 to 4, and the remaining length must equal 2 ×
        /// count + 3. For example, 3 components need a length field of 12. Each listed id is mapped
        /// to its frame index, and the test at the same position is made first to save a search.
        /// </summary>
        private bool FindMenu()
        {
            int i, num;

            int num3 = this.ExtractFile() - 2;
            this.handlerLength.parentGenerator = this.ResolveSymbol();

            if (this.handlerLength.parentGenerator <= 0 || this.handlerLength.parentGenerator > 4)
            {
                this.handlerLength.parentGenerator = 0;
                return false;
            }
            num3--;

            if (num3 != 2 * this.handlerLength.parentGenerator + 3)
                return false;

            this.parentGenerator = this.handlerLength.parentGenerator == this.uriLength;

            i = 0;
            for (; i < this.uriLength; i++)
                this.handlerLength.idLength[i] = false;

            int num4;
            for (int n = 0; n < this.handlerLength.parentGenerator; n++)
            {
                num = this.ResolveSymbol();
                if (n < this.uriLength && num == this.windowHandle[n].idLength)
                    i = n;
                else
                {
                    for (i = 0; i < this.uriLength; i++)
                    {
                        if (num == this.windowHandle[i].idLength)
                            break;
                    }

                    if (i == this.uriLength)
                        return false;
                }

                this.handlerLength.idLength[i] = true;
                num4 = this.ResolveSymbol();
                // The high nibble selects the DC table and the low nibble the AC table. Both must
                // be below 4.
                if (num4 < 0 || ((num4 >> 4) & 15) >= 4 || (num4 & 15) >= 4)
                    return false;
                this.handlerLength.previousKeywords[i] = (num4 >> 4) & 15;
                this.handlerLength.childKeywords[i] = num4 & 15;
            }

            this.handlerLength.addressCollection = this.ResolveSymbol();
            this.handlerLength.versionPosition = this.ResolveSymbol();
            // Only progressive scans have their spectral range checked, which must satisfy 0 ≤
            // start ≤ end ≤ 63.
            if (this.idLength && (this.handlerLength.addressCollection < 0 || this.handlerLength.versionPosition > 63 ||
                this.handlerLength.addressCollection > this.handlerLength.versionPosition))
                return false;
            num4 = this.ResolveSymbol();
            this.handlerLength.windowHandle = (num4 >> 4) & 15;
            this.handlerLength.handlerLength = num4 & 15;

            return true;
        }

        /// <summary>
        /// Quantization tables, several per segment. In each table byte, the high nibble picks
        /// 8-bit (0) or 16-bit (1) entries and the low nibble the id. A table uses 65 or 129 bytes
        /// of the length.
        /// </summary>
        private bool UnregisterTreeNode()
        {
            int num;
            int num3 = this.ExtractFile() - 2;
            while (num3 > 0)
            {
                int bits = this.ResolveSymbol();

                int num2 = (bits >> 4) & 15;
                bits &= 15;

                if (num2 > 1 || bits >= 4)
                    return false;

                if (bits == this.generatorInstance)
                    this.generatorInstance = bits + 1;

                for (num = 0; num < 64; num++)
                {
                    // Entries arrive in zigzag order and are stored through childLock in row-major
                    // order, which matches the layout SplitDirectory multiplies against.
                    if (num2 != 0) this.colorCount[bits][childLock[num]] = (short)this.ExtractFile();
                    else this.colorCount[bits][childLock[num]] = (short)this.ResolveSymbol();
                }
                if (num2 != 0) num3 -= 129;
                else num3 -= 65;
            }
            return true;
        }

        /// <summary>
        /// Huffman tables, several per segment. Bit 16 of the class byte selects an AC table, and
        /// the low nibble is the id. From the 16 length counts it builds the first code, the count
        /// and the symbol offset for each length; the symbols follow.
        /// </summary>
        private bool DisableToolbar()
        {
            ToolboxService tree;
            int num = this.ExtractFile() - 2;
            while (num > 0)
            {
                int bits = this.ResolveSymbol();
                num--;

                if ((bits & 15) >= 4) return false;

                if ((bits & 16) != 0)
                {
                    bits &= 15;
                    if (bits >= this.firstOptions) this.firstOptions = bits + 1;
                    tree = this.nextQuery[bits];
                }
                else
                {
                    bits &= 15;
                    if (bits >= this.childWrapper) this.childWrapper = bits + 1;
                    tree = this.dataSet[bits];
                }

                short num2;
                int len = 0;
                num2 = 0;
                int num3 = 1;
                for (; num3 <= 16; num3++)
                {
                    int num4 = this.ResolveSymbol();

                    tree.idLength[num3] = len;

                    tree.parentGenerator[num3] = num2;

                    tree.previousKeywords[num3] = (short)num4;

                    len += num4;
                    // Canonical codes: after the count for this length is added, the next length's
                    // first code is twice the result. For example, counts 0, 2, 1 give first codes
                    // 0, 0 and 4 for lengths 1, 2 and 3.
                    num2 = (short)((num2 + num4) << 1);
                }

                num -= 16;

                if (len > tree.childKeywords.Length) return false;

                num3 = 0;
                for (; num3 < len; num3++)
                    tree.childKeywords[num3] = this.ResolveSymbol();

                num -= len;
            }
            return true;
        }

        /// <summary>
        /// Restart interval segment. Its length must be exactly 4.
        /// </summary>
        private bool NavigateStub()
        {
            if (this.ExtractFile() != 4) return false;
            this.idCollection = this.ExtractFile();

            return true;
        }

        /// <summary>
        /// APP0 segment. When it is at least 5 bytes long and starts with the JFIF identifier, the
        /// JFIF flag is set. Whatever else it holds is skipped.
        /// </summary>
        private bool IncreaseView()
        {
            int i, v0;
            char[] JFIF = new char[5];

            i = this.ExtractFile();
            i -= 2;
            if (i >= 5)
            {
                for (v0 = 0; v0 < 5; v0++)
                {
                    int kh2;
                    if ((kh2 = this.ResolveSymbol()) == -1) return false;

                    JFIF[v0] = (char)kh2;
                }
                i -= 5;
                if (JFIF[0] == 'J' && JFIF[1] == 'F' && JFIF[2] == 'I' && JFIF[3] == 'F' && JFIF[4] == 0 && !valuesDisposed) valuesDisposed = true;
            }

            while (i > 0)
            {
                if (this.ResolveSymbol() == -1) return false;
                i--;
            }

            return true;
        }

        /// <summary>
        /// APP14 segment. Its first 12 bytes must contain "Adobe", and the last of them becomes the
        /// transform mode, replacing the rule in GenerateDockingPane. The loop skips the rest, up
        /// to the declared length.
        /// </summary>
        private bool FormatPackage()
        {
            int i, num2;
            char[] a = new char[12];

            i = this.ExtractFile();
            if (i < 14) return false;

            for (num2 = 0; num2 < a.Length; num2++)
            {
                int num1;
                if ((num1 = this.ResolveSymbol()) == -1) return false;
                a[num2] = (char)num1;
            }
            if (new string(a).IndexOf("Adobe") == -1) return false;
            this.timerLength = a[11];
            this.previousPropStore = true;

            num2 = 14;
            for (; num2 < i; num2++)
                if (this.ResolveSymbol() == -1) return false;

            return true;
        }

        /// <summary>
        /// APP1 segment. The body is read into memory, and its first four bytes are compared with a
        /// fixed signature. If they match and the following 16-bit value is zero, MenuItemInvoker
        /// parses the data from that position, and one entry of its first directory, when present,
        /// sets activeAddress.
        /// </summary>
        private void QuoteToolbar()
        {
            byte[] data = new byte[64];
            byte[] buffer2 = new byte[PdfNumberReader.ReadUShort(this.lastContainer, data) - 2];
            int bytesRead = this.lastContainer.Read(buffer2, 0, buffer2.Length);
            MemoryStream stream = new MemoryStream(buffer2);
            stream.Read(data, 0, 4);

            if (data[0] == 0x45 && data[1] == 120 && data[2] == 0x69 && data[3] == 0x66)
            {
                if (PdfNumberReader.ReadUShort(stream, data) != 0) return;
                long pos = stream.Position;
                MenuItemInvoker tiffSegment = new MenuItemInvoker();
                tiffSegment.ViewLine(stream, pos, false, false);
                DatabaseOptions orientationEntry = null;
                if (tiffSegment.ChangeTemplate[0].FormatMenuItem.TryGetValue(AssistantStream.childWrapper, out orientationEntry)) this.activeAddress = (int)orientationEntry.ReplaceBookmark;
            }
        }

        /// <summary>
        /// Reads the next marker and reports whether it is the end-of-image marker.
        /// </summary>
        private bool CheckSolution()
        {
            if (this.TestProject() != 217) return false;
            return true;
        }

        /// <summary>
        /// Skips bytes until a 0xFF, then skips any further 0xFF bytes and returns the first
        /// nonzero byte after them. A zero byte is a stuffed data byte, and scanning goes on. At
        /// the end of the stream the result is -1.
        /// </summary>
        private int TestProject()
        {
            int marker;
            for (; ; )
            {
                marker = ResolveSymbol();

                if (marker != 255)
                {
                    if (marker != -1)
                        continue;
                }

                do
                    marker = ResolveSymbol();
                while (marker == 255);

                if (marker != 0)
                    break;
            }
            return marker;
        }

        /// <summary>
        /// Reads a two-byte value with the high byte first. It returns -1 if either byte is
        /// missing.
        /// </summary>
        private int ExtractFile()
        {
            int num;
            if ((num = this.ResolveSymbol()) == -1) return -1;

            int num2;
            if ((num2 = this.ResolveSymbol()) == -1) return -1;
            return (num << 8) + num2;
        }

        /// <summary>
        /// Every input byte passes through here; the result is -1 at the end of the stream.
        /// </summary>
        private int ResolveSymbol()
        {
            return this.lastContainer.ReadByte();
        }
    }
}
