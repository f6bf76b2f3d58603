/*
 * Decodes PDF stream data through the filters listed for a stream. QueueFactory.LoadMenu walks the
 * filter names in order and hands each step to a decoder. It keeps two PdfBlockStream buffers that
 * swap roles, so every step reads the previous step's output and the caller's source is never
 * written into. RunLength, ASCIIHex, ASCII85, Flate (through OptionsContext) and the TIFF and PNG
 * predictors are decoded in this class; CCITT, JBIG2, DCT, JPX and LZW go to other classes, DCT
 * through ControlHelper, which first decides from the color space whether CMYK inversion applies.
 * The in-class decoders that LoadMenu calls rewind their output to position 0 so the next step
 * reads it from the start, and ListWindow separately rebuilds an Adam7 interlaced image from its
 * seven filtered passes.
 */
using System;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.NetStandard
{
    
    
    /// <summary>
    /// Decodes DCT (JPEG) encoded image data.
    /// </summary>
    internal class ControlHelper
    {
        /// <summary>
        /// Parameters dictionary of the DCT step, taken by LoadMenu from the decodeParams entry at
        /// the same index as the filter; it may be null.
        /// </summary>
        private Mivoza.Pdf.Core.Cos.PdfCosDictionary decodeParams;
        /// <summary>
        /// True when the parameters name a CMYK color space directly or an ICCBased profile with
        /// four components; it is handed to ActionHelper.GenerateDockingPane before decoding.
        /// </summary>
        private bool invertCmyk;
        /// <summary>
        /// Backing field for UnregisterStream; LoadMenu stores its inlineData flag here before
        /// decoding.
        /// </summary>
        private bool unregisterStream;

        
        /// <summary>
        /// With null parameters no color space check runs, and invertCmyk keeps its default of
        /// false.
        /// </summary>
        internal ControlHelper(Mivoza.Pdf.Core.Cos.PdfCosDictionary decodeParams)
        {
            this.decodeParams = decodeParams;
            if ((this.decodeParams != null))
            {
                // Reads /ColorSpace as a string with an empty default; the CMYK decision below
                // looks the entry up again through PdfNames.ColorSpace and checks its object type
                // instead.
                string cs = decodeParams.SelectSolution("/ColorSpace", "");
                this.invertCmyk = this.AddStore(this.decodeParams);
            }
        }

        internal bool UnregisterStream
        {
            get
            {
                return this.unregisterStream;
            }
            set
            {
                this.unregisterStream = value;
            }
        }

        // check if should apply ColorInversion for CMYK image
        private bool AddStore(Mivoza.Pdf.Core.Cos.PdfCosDictionary decodeParams)
        {
            // The result starts false and becomes true only through one of the two color space
            // forms checked below; any other form, such as /DeviceRGB or an array whose first name
            // is not /ICCBased, leaves it false.
            bool test_rzx = false;
            Mivoza.Pdf.Core.Cos.PdfCosName cosName = decodeParams[Mivoza.Pdf.Core.PdfNames.ColorSpace] as Mivoza.Pdf.Core.Cos.PdfCosName;
            if ((cosName != null))
            {
                // A plain name counts as CMYK when it is /DeviceCMYK or the abbreviation /CMYK,
                // which is the short form allowed in inline image dictionaries.
                test_rzx = ((cosName.Value == "/DeviceCMYK") 
                            || (cosName.Value == "/CMYK"));
            }
            else
            {
                // When the entry is not a name, the color space may instead be an array such as
                // [/ICCBased stream], whose first element names the family.
                Mivoza.Pdf.Core.Cos.PdfCosArray colorSpaceCosArray = decodeParams[Mivoza.Pdf.Core.PdfNames.ColorSpace] as Mivoza.Pdf.Core.Cos.PdfCosArray;
                if ((colorSpaceCosArray != null))
                {
                    if ((colorSpaceCosArray.Length > 0))
                    {
                        cosName = colorSpaceCosArray[0] as Mivoza.Pdf.Core.Cos.PdfCosName;
                        if ((cosName != null))
                        {
                            if ((cosName.Value == "/ICCBased"))
                            {
                                // For ICCBased the second element is expected to be the profile
                                // stream; if it is some other object the cast gives null and the
                                // result stays false.
                                Mivoza.Pdf.Core.Cos.PdfCosStream obj = colorSpaceCosArray[1] as Mivoza.Pdf.Core.Cos.PdfCosStream;
                                if ((obj != null))
                                {
                                    // N is the profile's component count, read with a default of
                                    // 0, so a profile stream without N is not treated as CMYK;
                                    // only N = 4 sets the flag.
                                    test_rzx = (obj.Allocate(Mivoza.Pdf.Core.PdfNames.N, 0) == 4);
                                }
                            }
                        }
                    }
                }
            }
            return test_rzx;
        }

        /// <summary>
        /// Runs the DCT decode in three calls, in this order: an ActionHelper is built over the
        /// source, it receives the CMYK inversion flag through GenerateDockingPane, and ExitFile
        /// then writes into destination, with option passed through unchanged (LoadMenu passes
        /// false).
        /// </summary>
        internal void UnregisterResource(System.IO.Stream source, Mivoza.Pdf.Core.PdfStream destination, bool option)
        {
            ActionHelper treemode = new ActionHelper(source);
            treemode.GenerateDockingPane(this.invertCmyk);
            treemode.ExitFile(destination, option);
        }
    }
    
    /// <summary>
    /// Holds five integer fields and no behaviour; a new instance has them all at zero.
    /// </summary>
    internal class ConfigLayout
    {
        internal int idLength;
        
        internal int parentGenerator;
        
        internal int previousKeywords;
        
        internal int childKeywords;
        
        internal int addressCollection;
        
        public ConfigLayout()
        {
        }
    }
    
    /// <summary>
    /// Holds four arrays allocated with every instance, three of 17 entries and one of 256, all
    /// zero at construction; nothing in this class acts on them.
    /// </summary>
    internal class ToolboxService
    {
        
        internal int[] idLength = new int[17];
        
        internal short[] parentGenerator = new short[17];
        
        internal short[] previousKeywords = new short[17];
        
        internal int[] childKeywords = new int[256];
        
        public ToolboxService()
        {
        }
    }
    
    /// <summary>
    /// Decoding of the PDF stream filters
    /// </summary>
    internal class QueueFactory
    {
        
        /// <summary>
        /// Every member of QueueFactory is static, so this constructor does nothing.
        /// </summary>
        public QueueFactory()
        {
        }
        
        /// <summary>
        /// Decodes a stream through its filters into a new stream
        /// </summary>
        /// <param name="sourceStream">This is a temp stream of raw stream data</param>
        /// <param name="filters"></param>
        /// <param name="decodeParams"></param>
        /// <returns></returns>
        internal static Mivoza.Pdf.Core.PdfBlockStream LoadMenu(System.IO.Stream sourceStream, Mivoza.Pdf.Core.Cos.PdfCosArray filters, Mivoza.Pdf.Core.Cos.PdfCosArray decodeParams)
        {
            Mivoza.Pdf.Core.PdfBlockStream destStream = new Mivoza.Pdf.Core.PdfBlockStream();
            // A fresh buffer is passed in, but the five-argument overload overwrites the
            // reference, so the caller receives whichever stream that overload selected. Because
            // inlineData is false, Flate uses the plain inflate path.
            LoadMenu(sourceStream, filters, decodeParams, false, ref destStream);
            // This can be null when filters is null and sourceStream is not a PdfBlockStream,
            // because the overload then returns the source cast to PdfBlockStream.
            return destStream;
        }
        
        /// <summary>
        /// decode stream, WORK STREAM
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="filters"></param>
        /// <param name="decodeParams"></param>
        /// <param name="inlineData"></param>
        /// <param name="destStream"></param>
        internal static void LoadMenu(System.IO.Stream sourceStream, Mivoza.Pdf.Core.Cos.PdfCosArray filters, Mivoza.Pdf.Core.Cos.PdfCosArray decodeParams, bool inlineData, ref Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // viewLength tracks the stream that becomes the result; with a null filter array it
            // stays the source, and no rewind happens.
            System.IO.Stream viewLength = sourceStream;
            // apply filter in order
            if ((filters != null))
            {
                if ((filters.Length > 0))
                {
                    // bs is the input of the current step and bs1 its output. At the start bs is
                    // the caller's source, cast to a PdfBlockStream.
                    Mivoza.Pdf.Core.PdfBlockStream bs = sourceStream as Mivoza.Pdf.Core.PdfBlockStream;
                    Mivoza.Pdf.Core.PdfBlockStream bs1 = new Mivoza.Pdf.Core.PdfBlockStream();
                    // needSwap records whether the previous step wrote into bs1. isImage becomes
                    // true once any recognised filter has run, whatever its kind.
                    bool needSwap = true;
                    bool isImage = false;
                    // Filters run in array order, and each one reads its decode parameters from
                    // the same index of decodeParams.
                    for (int i = 0; (i < filters.Length); i++)
                    {
                        if ((i > 0))
                        {
                            // Before every step after the first, the previous output in bs1
                            // becomes the new input. If bs is still the caller's source, a new
                            // buffer takes its place first, so the truncation below never clears
                            // the source. Example for [/ASCII85Decode, /FlateDecode]: step 0
                            // writes buffer B from the source; step 1 creates C, swaps so bs = B
                            // and bs1 = C, and Flate writes into C, which becomes the result.
                            if (needSwap)
                            {
                                if ((bs == sourceStream))
                                {
                                    bs = new Mivoza.Pdf.Core.PdfBlockStream();
                                }
                                Mivoza.Pdf.Core.PdfBlockStream temp = bs;
                                bs = bs1;
                                bs1 = temp;
                                bs1.SetLength(0L, false);
                            }
                        }
                        // needSwap is reset for each step. Only the branch for an unrecognised
                        // name clears it, so the next step reads the same input and writes into
                        // the same empty output instead of swapping.
                        needSwap = true;
                        // Filter names are compared in their string form with the leading slash,
                        // as either the full name or the abbreviation.
                        string item = filters[i].ToString();
                        if ((item == "/ASCIIHexDecode" 
                                    || (item == "/AHx")))
                        {
                            // The ASCIIHex, ASCII85 and RunLength decoders read bs from its
                            // current position up to their end marker or end of stream, and they
                            // rewind bs1 when done.
                            QueueFactory.ViewLine(bs, bs1);
                            isImage = true;
                        }
                        else if ((item == "/ASCII85Decode" 
                                    || (item == "/A85")))
                        {
                            QueueFactory.UnregisterStream(bs, bs1);
                            isImage = true;
                        }
                        else if ((item == "/RunLengthDecode" 
                                    || (item == "/RL")))
                        {
                            QueueFactory.ChangeTemplate(bs, bs1);
                            isImage = true;
                        }
                        else if ((item == "/FlateDecode" 
                                    || (item == "/Fl")))
                        {
                            // For inline image data, the inflate path used here also moves bs back
                            // to just past the compressed bytes the inflater consumed; other
                            // streams use the plain inflate.
                            if (inlineData)
                            {
                                QueueFactory.UnregisterResource(bs, bs1);
                            }
                            else
                            {
                                QueueFactory.ReplaceBookmark(bs, bs1);
                            }
                            // A parameters dictionary on a Flate step is handled as predictor data
                            // in the same step. The inflated bytes are swapped into bs, again
                            // replacing the source reference with a new buffer first, and
                            // DetachBitmap undoes the predictor into the emptied bs1.
                            Mivoza.Pdf.Core.Cos.PdfCosDictionary parms = decodeParams[i] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
                            if ((parms != null))
                            {
                                if ((bs == sourceStream))
                                {
                                    bs = new Mivoza.Pdf.Core.PdfBlockStream();
                                }
                                Mivoza.Pdf.Core.PdfBlockStream temp = bs;
                                bs = bs1;
                                bs1 = temp;
                                bs1.SetLength(0L, false);
                                QueueFactory.DetachBitmap(bs, parms, bs1);
                            }
                            isImage = true;
                        }
                        else if ((item == "/CCITTFaxDecode" 
                                    || (item == "/CCF")))
                        {
                            // CCITT decoding is handed to PageEventArgs with this step's
                            // parameters, which may be null.
                            Mivoza.Pdf.Core.Cos.PdfCosDictionary parms = decodeParams[i] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
                            PageEventArgs CcittHelper = new PageEventArgs(parms);
                            CcittHelper.DisableReference(bs, bs1);
                            isImage = true;
                        }
                        else if ((item == "/JBIG2Decode" 
                                    || (item == "/JBIG2")))
                        {
                            // A JBIG2 failure is caught and the step's output is truncated to
                            // empty, so the chain continues with no data rather than throwing.
                            try
                            {
                                Mivoza.Pdf.Core.Cos.PdfCosDictionary parms = decodeParams[i] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
                                DriveEditor jb2 = new DriveEditor(parms);
                                jb2.ChangeTemplate(bs, bs1);
                            }
                            catch (System.Exception)
                            {
                                bs1.SetLength(0L, false);
                            }
                            isImage = true;
                        }
                        else if ((item == "/DCTDecode" 
                                    || (item == "/DCT")))
                        {
                            Mivoza.Pdf.Core.Cos.PdfCosDictionary parms = decodeParams[i] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
                            // DCT decoding goes through ControlHelper, which checks the color
                            // space for CMYK inversion; the inline flag is stored on it before
                            // decoding.
                            ControlHelper dcttool = new ControlHelper(parms);
                            dcttool.UnregisterStream = inlineData;
                            dcttool.UnregisterResource(bs, bs1, false);
                            isImage = true;
                        }
                        else if ((item == "/JPXDecode" 
                                    || (item == "/JPX")))
                        {
                            try
                            {
                                // JPX errors are handled the same way as JBIG2 errors: the output
                                // is emptied and the chain goes on.
                                PackageSerializer jreader = new PackageSerializer();
                                jreader.UnregisterStream(bs, bs1);
                            }
                            catch (Exception)
                            {
                                bs1.SetLength(0L, false);
                            }
                            isImage = true;
                        }
                        else if ((item == "/LZWDecode" 
                                    || (item == "/LZW")))
                        {
                            Mivoza.Pdf.Core.Cos.PdfCosDictionary parms = decodeParams[i] as Mivoza.Pdf.Core.Cos.PdfCosDictionary;
                            // For LZW, OpenTreeNode is called on the FunctionTree before
                            // OpenEmulator decodes bs into bs1.
                            FunctionTree lzw = new FunctionTree(parms);
                            lzw.OpenTreeNode();
                            lzw.OpenEmulator(bs, bs1);
                            isImage = true;
                        }
                        else
                        {
                            // not image type
                            needSwap = false;
                        }
                    }
                    // If no recognised filter ran, bs is still the caller's source and becomes the
                    // result unchanged; otherwise bs1 holds the last step's output.
                    if (((bs == sourceStream) 
                                && !isImage))
                    {
                        viewLength = bs;
                    }
                    else
                    {
                        viewLength = bs1;
                    }
                }
                else
                {
                    // no filter
                    viewLength = sourceStream as Mivoza.Pdf.Core.PdfBlockStream;
                }
            }
            // reset the position for resulted stream
            if (((viewLength != null) 
                        && (filters != null)))
            {
                if ((filters.Length > 0))
                {
                    // The result is rewound only when the filter array is non-empty; with a null
                    // array the source keeps its current position.
                    viewLength.Position = 0L;
                }
            }
            // The result is cast to PdfBlockStream; a result of another stream type becomes null
            // here.
            destStream = viewLength as Mivoza.Pdf.Core.PdfBlockStream;
        }
        
        /// <summary>
        /// Run length decoder
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destStream"></param>
        internal static void ChangeTemplate(System.IO.Stream sourceStream, Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // A literal run is at most 128 bytes (length byte 127 plus one), so this buffer holds
            // any run.
            byte[] b = new byte[128];
            int i;
            int n;
            while (true)
            {
                // Each run starts with a length byte. A value of 0-127 copies the next i+1 bytes,
                // 129-255 repeats the next byte 257-i times, and 128 or end of stream ends
                // decoding.
                i = sourceStream.ReadByte();
                if ((i == 128 
                            || (i == -1)))
                {
                    break;
                }
                else if ((i < 128))
                {
                    n = sourceStream.Read(b, 0, (i + 1));
                    destStream.Write(b, 0, n);
                    // A short literal read means the data ended inside a run; the bytes that
                    // arrived are kept and decoding stops.
                    if ((n == (i + 1)))
                    {
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                n = sourceStream.ReadByte();
                if ((n == -1))
                {
                    break;
                }
                // The repeat count is 257 - i: for example, 255 gives 2 copies and 129 gives 128
                // copies.
                for (int j = 0; (j < (257 - i)); j++)
                {
                    destStream.WriteByte(((byte)(n)));
                }
            }
            destStream.Position = 0L;
        }
        
        /// <summary>
        /// ASCII-Hex decoder. Hex digits are paired into bytes, whitespace is skipped
        /// and a final '>' ends the data; an odd last digit is padded with zero.
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destStream"></param>
        internal static void ViewLine(System.IO.Stream sourceStream, Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // part1 keeps the first digit of a pair until the second arrives, and which is true
            // while such a digit is pending.
            int part1 = 0;
            int part2 = 0;
            int c;
            bool which = false;
            while (true)
            {
                c = sourceStream.ReadByte();
                if ((c < 0))
                {
                    break;
                }
                // Bytes accepted by BookmarkToken.ChangeTemplate are digits, and
                // BookmarkToken.ViewLine gives their value; the first digit of a pair becomes the
                // high nibble. Example: "4F" gives 0x4F.
                if (BookmarkToken.ChangeTemplate(c))
                {
                    if ((! which))
                    {
                        part1 = BookmarkToken.ViewLine(c);
                        which = true;
                    }
                    else
                    {
                        part2 = BookmarkToken.ViewLine(c);
                        part2 = ((part1 << 4) 
                                    | part2);
                        destStream.WriteByte(((byte)(part2)));
                        which = false;
                    }
                    continue;
                }
                else if ((c == 62))
                {
                    // '>', EOD
                    if ((! which))
                    {
                        break;
                    }
                    else
                    {
                        // A lone digit before '>' fills the high nibble and the low nibble is
                        // zero, so "4F6>" gives 0x4F then 0x60.
                        part2 = (part1 << 4);
                        destStream.WriteByte(((byte)(part2)));
                        break;
                    }
                }
                else if ((! ResourceStream.ViewLine(c)))
                {
                    break;
                }
            }
            destStream.Position = 0L;
        }
        
        /// <summary>
        /// ASCII-85 decoder. Groups of five characters give four bytes, 'z' gives
        /// four zero bytes and '~' ends the data, flushing a partial group.
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destStream"></param>
        internal static void UnregisterStream(System.IO.Stream sourceStream, Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // i counts the characters of the current group (0-4), and d accumulates their base-85
            // value.
            int i = 0;
            int d = 0;
            int c;
            while (true)
            {
                c = sourceStream.ReadByte();
                if ((c < 0))
                {
                    break;
                }
                else if (((c >= 33) 
                            && (c <= 117)))
                {
                    if ((i == 4))
                    {
                        d = ((d * 85) 
                                    + (c - 33));
                        destStream.WriteByte(((byte)(((d 
                                                    >> 24) 
                                                    & 0xFF))));
                        destStream.WriteByte(((byte)(((d 
                                                    >> 16) 
                                                    & 0xFF))));
                        destStream.WriteByte(((byte)(((d 
                                                    >> 8) 
                                                    & 0xFF))));
                        destStream.WriteByte(((byte)((d 
                                                & 0xFF))));
                        d = 0;
                        i = 0;
                        continue;
                    }
                    else
                    {
                        d = ((d * 85) 
                                    + (c - 33));
                        i++;
                        continue;
                    }
                }
                // 'z'
                else if (((c == 0x7A) 
                            && (i == 0)))
                {
                    destStream.WriteByte(((byte)(0)));
                    destStream.WriteByte(((byte)(0)));
                    destStream.WriteByte(((byte)(0)));
                    destStream.WriteByte(((byte)(0)));
                    continue;
                }
                else if ((c == 0x7e))
                {
                    // '~' starts the end marker. The next byte, normally '>', is consumed without
                    // being checked, and then any partial group is flushed.
                    c = sourceStream.ReadByte();
                    // A partial group of n characters yields n-1 bytes, so one leftover character
                    // yields nothing.
                    switch (i)
                    {
                        case 0:
                            break;
                        case 1:
                            break;
                        case 2:
                            // 2 chars output 1 byte
                            d = ((d * 614125) 
                                        + 16777215);
                            destStream.WriteByte(((byte)(((d 
                                                    >> 24) 
                                                    & 0xFF))));
                            break;
                        case 3:
                            // 3 chars output 2 bytes
                            d = ((d * 7225) 
                                        + 65535);
                            destStream.WriteByte(((byte)(((d 
                                                    >> 24) 
                                                    & 0xFF))));
                            destStream.WriteByte(((byte)(((d 
                                                    >> 16) 
                                                    & 0xFF))));
                            break;
                        case 4:
                            // 4 chars output 3 bytes
                            d = ((d * 85) 
                                        + 255);
                            destStream.WriteByte(((byte)(((d 
                                                    >> 24) 
                                                    & 0xFF))));
                            destStream.WriteByte(((byte)(((d 
                                                    >> 16) 
                                                    & 0xFF))));
                            destStream.WriteByte(((byte)(((d 
                                                    >> 8) 
                                                    & 0xFF))));
                            break;
                    }
                    break;
                }
                else if ((! 
                        ResourceStream.ViewLine(c)))
                {
                    break;
                }
            }
            destStream.Position = 0L;
        }

#region gzip methods
        /// <summary>
        /// Inflates the source into the destination, ignoring decoding errors
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destStream"></param>
        /// <param name="kind"></param>
        private static void AddStore(System.IO.Stream sourceStream, Mivoza.Pdf.Core.PdfBlockStream destStream, ServerTable kind) 
        {
            // Input is fed to the OptionsContext in 4096-byte chunks until Read returns 0.
            int split1 = 4096;
            byte[] buffer = new byte[split1];
            // OptionsContext writes into destStream. kind comes from the caller:
            // ServerTable.parentGenerator from ReplaceBookmark, ServerTable.idLength from
            // QuoteActivity.
            OptionsContext helper = new OptionsContext(destStream, kind, Memory.timerLength);
            // Any exception, from reading or from the decoder, is swallowed here, leaving
            // destStream with whatever was written before it.
            try
            {
                int len1 = sourceStream.Read(buffer, 0, split1);
                while ((len1 > 0))
                {
                    helper.DeleteSelection(buffer, 0, len1);
                    len1 = sourceStream.Read(buffer, 0, split1);
                }
                // FormatMenuItem and then SplitStore run once, after the last chunk has been fed.
                helper.FormatMenuItem();
                helper.SplitStore();
            }
            catch (System.Exception ) 
            {
            }
            // The output is rewound even after a swallowed error, so callers always read from its
            // start.
            destStream.Position = 0L;
        }

        /// <summary>
        /// Inflates the source and moves the source back over the bytes left after the compressed data
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destStream"></param>
        private static void UnregisterResource(System.IO.Stream sourceStream, Mivoza.Pdf.Core.PdfBlockStream destStream) 
        {
            int split1 = 4096;
            int decoded1 = 0;
            byte[] buffer = new byte[split1];
            {
                // Unlike AddStore, this path has no try block, so decoding errors reach the
                // caller.
                OptionsContext helper2 = new OptionsContext(destStream, ServerTable.parentGenerator, Memory.timerLength);
                int len2 = sourceStream.Read(buffer, 0, split1);
                while ((len2 > 0)) 
                {
                    // A positive count from DeleteSelection is the number of bytes of this chunk
                    // left after the compressed data. The source moves back by that count and
                    // reading stops. Example: if a 4096-byte read leaves 100 over, the position
                    // ends 3996 bytes past where reading began.
                    decoded1 = helper2.DeleteSelection(buffer, 0, len2);
                    if ((decoded1 > 0)) 
                    {
                        sourceStream.Position = (sourceStream.Position - decoded1);
                        break;
                    }
                    len2 = sourceStream.Read(buffer, 0, split1);
                }
                // The decoder is finished with the same two calls as in AddStore, including when
                // the compressed data ended early.
                helper2.FormatMenuItem();
                helper2.SplitStore();
            }
            destStream.Position = 0L;
        }


        /// <summary>
        /// Inflates the source into a new stream
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <returns></returns>
        internal static Mivoza.Pdf.Core.PdfBlockStream ReplaceBookmark(System.IO.Stream sourceStream) 
        {
            Mivoza.Pdf.Core.PdfBlockStream outputStream = new Mivoza.Pdf.Core.PdfBlockStream();
            // Decoding starts at the source's current position; unlike QuoteActivity, this does
            // not rewind the source.
            QueueFactory.AddStore(sourceStream, outputStream, ServerTable.parentGenerator);
            return outputStream;
        }
        /// <summary>
        /// Inflates the source into the destination
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destinationStream"></param>
        internal static void ReplaceBookmark(System.IO.Stream sourceStream, Mivoza.Pdf.Core.PdfBlockStream destinationStream) 
        {
            QueueFactory.AddStore(sourceStream, destinationStream, ServerTable.parentGenerator);
        }

        #endregion

#region zlib methods

        /// <summary>
        /// Decode with zlib decoder
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <returns></returns>
        internal static Mivoza.Pdf.Core.PdfBlockStream QuoteActivity(System.IO.Stream sourceStream)
        {
            // The source is rewound first, so the whole stream is decoded whatever its position;
            // this requires a seekable source.
            sourceStream.Position = 0L;
            Mivoza.Pdf.Core.PdfBlockStream outputStream = new Mivoza.Pdf.Core.PdfBlockStream();
            QueueFactory.AddStore(sourceStream, outputStream, ServerTable.idLength);
            return outputStream;
        }
        /// <summary>
        /// Decode with zlib decoder
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="destinationStream"></param>
        internal static void QuoteActivity(System.IO.Stream sourceStream, Mivoza.Pdf.Core.PdfBlockStream destinationStream)
        {
            // Same as the overload above, but writes into a caller-supplied destination.
            sourceStream.Position = 0L;
            QueueFactory.AddStore(sourceStream, destinationStream, ServerTable.idLength);
        }

        #endregion


        /// <summary>
        /// Undo prediction filters
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="decodeParams"></param>
        /// <param name="destStream"></param>
        internal static void DetachBitmap(System.IO.Stream sourceStream, Mivoza.Pdf.Core.Cos.PdfCosDictionary decodeParams, Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // Missing entries fall back to these defaults: Predictor 0, BitsPerComponent 8, Colors
            // 1, Columns 1.
            int mode = decodeParams.Allocate("/Predictor", ((int)(0)));
            int bpc = decodeParams.Allocate("/BitsPerComponent", 8);
            int components = decodeParams.Allocate("/Colors", 1);
            int columns = decodeParams.Allocate("/Columns", 1);
            // npp becomes the byte length of one row and twtm the bytes per pixel (at least 1);
            // both stay 0 for predictors that do not use them.
            int npp = 0;
            int twtm = 0;
            // Only predictor 2 and the PNG values 10-15 need the row geometry, so only they are
            // validated.
            if (((mode == 2) 
                        || ((mode >= 10) 
                        && (mode <= 15))))
            {
                if (((bpc <= 0) 
                            || (components <= 0) 
                            || (columns <= 0)))
                {
                    throw new System.IO.InvalidDataException("Invalid predictor parameters");
                }
                long pixelBits = (((long)(bpc)) * components);
                // This check keeps pixelBits * columns + 7 within int range before the row length
                // is formed, so the casts below cannot overflow.
                if (((pixelBits > (int.MaxValue - 7L)) 
                            || (columns > ((int.MaxValue - 7L) / pixelBits))))
                {
                    throw new System.IO.InvalidDataException("Invalid predictor parameters");
                }
                // Row and pixel sizes round up to whole bytes. Example: 8 bits, 3 colors and 100
                // columns give pixelBits 24, npp (2400 + 7) / 8 = 300 and twtm 3; 1 bit, 1 color
                // and 10 columns give npp 2 and twtm 1.
                npp = ((int)((((pixelBits * columns) + 7L) / 8L)));
                twtm = ((int)(((pixelBits + 7L) / 8L)));
                // A single row longer than all the data is rejected before any output is written.
                if ((npp > sourceStream.Length))
                {
                    throw new System.IO.InvalidDataException("Predictor row length exceeds the stream data");
                }
            }
            switch (mode)
            {
                // Predictor 0 copies the source unchanged; the source is cast to PdfBlockStream,
                // which is what LoadMenu passes in.
                case 0:
                    (sourceStream as Mivoza.Pdf.Core.PdfBlockStream).WriteTo(destStream);
                    break;
                case 1:
                    // no prediction
                    byte[] bytes = new byte[65536];
                    // The rest of the source is copied in 64 KB blocks until Read returns 0.
                    while (true)
                    {
                        int num = sourceStream.Read(bytes, 0, bytes.Length);
                        if ((num <= 0))
                        {
                            break;
                        }
                        else
                        {
                            destStream.Write(bytes, 0, num);
                        }
                    }
                    break;
                case 2:
                    // TIFF prediction needs the row length in bytes plus columns, components and
                    // bpc to locate each packed sample.
                    QueueFactory.OpenTreeNode(sourceStream, npp, columns, components, bpc, destStream);
                    break;
                // Values 10-15 share one path: each row's own filter byte picks the PNG filter, so
                // the specific value matters only for being in this range.
                case 10:
                    // PNG None on all rows
                case 11:
                    // PNG Sub on all rows
                case 12:
                    // PNG Up on all rows
                case 13:
                    // PNG Average on all rows
                case 14:
                    // PNG Paeth on all rows
                case 15:
                    // optimal prediction per-row
                    QueueFactory.OpenEmulator(sourceStream, npp, twtm, destStream);
                    break;
            }
            // The output is rewound for the next filter step in every case, including Predictor
            // values that match no case and write nothing.
            destStream.Position = 0L;
        }
        
        /// <summary>
        /// Undo TIFF Predictor 2: each sample of a row is the horizontal delta
        /// to the previous sample of the same component.
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="rowLength"></param>
        /// <param name="columns"></param>
        /// <param name="components"></param>
        /// <param name="bpc"></param>
        /// <param name="destStream"></param>
        private static void OpenTreeNode(System.IO.Stream sourceStream, int rowLength, int columns, int components, int bpc, Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // cr holds the encoded row and outRow the decoded one. prior holds, for each
            // component, the last decoded sample of the current row.
            byte[] cr = new byte[rowLength];
            byte[] outRow = new byte[rowLength];
            int[] prior = new int[components];
            int k;
            for (int i = 0; (i < components); i++)
            {
                prior[i] = 0;
            }
            // Only whole rows are decoded; a final short row is dropped.
            while ((sourceStream.Read(cr, 0, cr.Length) >= cr.Length))
            {
                for (k = 0; (k < columns); k++)
                {
                    for (int i = 0; (i < components); i++)
                    {
                        int sample = 0;
                        // index counts samples across the row, component by component within each
                        // pixel. For sub-byte depths, index >> 3, >> 2 or >> 1 selects the byte,
                        // and the remainder selects the bits within it, highest bits first.
                        int index = ((k * components) 
                                    + i);
                        // Only 1, 2, 4 and 8 bits per component are unpacked; for any other depth
                        // sample stays 0 and nothing is stored in outRow.
                        switch (bpc)
                        {
                            case 1:
                                sample = (((int)(cr[(index >> 3)])) 
                                            >> (7 
                                            - (index & 7)));
                                sample = (sample 
                                            & 1);
                                break;
                            case 2:
                                sample = (((int)(cr[(index >> 2)])) 
                                            >> ((3 
                                            - (index & 3)) 
                                            * 2));
                                sample = (sample 
                                            & 3);
                                break;
                            case 4:
                                sample = (((int)(cr[(index >> 1)])) 
                                            >> ((1 
                                            - (index & 1)) 
                                            * 4));
                                sample = (sample 
                                            & 15);
                                break;
                            case 8:
                                sample = ((int)(cr[index]));
                                break;
                            case 3:
                                break;
                        }
                        // The delta is added to the previous sample and wrapped to the sample
                        // size. Example with 8 bits and one component: encoded 10, 5, 250 decode
                        // to 10, 15, 9 (265 mod 256).
                        int val = ((sample + prior[i]) 
                                    % (1 
                                    << (bpc % 32)));
                        switch (bpc)
                        {
                            case 1:
                                // Sub-byte samples are ORed into place, which relies on outRow
                                // being zero at the start of each row.
                                outRow[(index >> 3)] = ((byte)((outRow[(index >> 3)] 
                                            | (val 
                                            << (7 
                                            - (index & 7))))));
                                break;
                            case 2:
                                outRow[(index >> 2)] = ((byte)((outRow[(index >> 2)] 
                                            | (val 
                                            << ((3 
                                            - (index & 3)) 
                                            * 2)))));
                                break;
                            case 4:
                                outRow[(index >> 1)] = ((byte)((outRow[(index >> 1)] 
                                            | (val 
                                            << ((1 
                                            - (index & 1)) 
                                            * 4)))));
                                break;
                            case 8:
                                outRow[index] = ((byte)(val));
                                break;
                            case 3:
                                break;
                        }
                        prior[i] = val;
                    }
                }
                destStream.Write(outRow, 0, outRow.Length);
                // outRow is cleared for the OR packing of the next row, and prior is reset because
                // prediction restarts at each row's first pixel.
                System.Array.Clear(outRow, 0, outRow.Length);
                System.Array.Clear(prior, 0, prior.Length);
            }
        }
        
        /// <summary>
        /// Undo PNG Prediction Filter
        /// 
        /// Each row starts with its filter type byte:
        ///  * 0  none
        ///  * 1  sub
        ///  * 2  up
        ///  * 3  average
        ///  * 4  Paeth
        /// Bpp = bytes per-pixel (3 for RGB, 1 for grayscale)
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="rowLength"></param>
        /// <param name="bytesPerPixel"></param>
        /// <param name="destStream"></param>
        private static void OpenEmulator(System.IO.Stream sourceStream, int rowLength, int bytesPerPixel, Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // a receives the filtered row, b the reconstructed row, and c the previous
            // reconstructed row. c starts as zeros, so on the first row Up, Average and Paeth see
            // a zero row above.
            byte[] a = new byte[rowLength];
            byte[] b = new byte[rowLength];
            byte[] c = new byte[rowLength];
            // Each encoded row is one filter byte followed by rowLength bytes, read from the start
            // of the source.
            sourceStream.Position = 0L;
            bool watch1 = true;
            int filter = 0;
            while (watch1)
            {
                // At end of data ReadByte returns -1, which reaches the default case and stops the
                // loop without writing another row.
                filter = sourceStream.ReadByte();
                int len = sourceStream.Read(a, 0, rowLength);
                switch (filter)
                {
                    case 0:
                        // Every filter case leaves its result in b and then copies it into c as
                        // the row above for the next line.
                        System.Buffer.BlockCopy(a, 0, b, 0, rowLength);
                        System.Buffer.BlockCopy(b, 0, c, 0, rowLength);
                        break;
                    // Sub: the first pixel has no left neighbour and is copied; later bytes add
                    // the byte bytesPerPixel positions to the left. Example with one byte per
                    // pixel: 1, 2, 3 decode to 1, 3, 6.
                    case 1:
                        for (int i = 0; (i < bytesPerPixel); i++)
                        {
                            b[i] = a[i];
                        }
                        for (int i = bytesPerPixel; (i < rowLength); i++)
                        {
                            b[i] = ((byte)((a[i] 
                                        + b[(i - bytesPerPixel)])));
                        }
                        System.Array.Copy(b, c, rowLength);
                        break;
                    case 2:
                        // Up: each byte adds the byte at the same position in the previous row,
                        // wrapping at 256.
                        for (int i = 0; (i < rowLength); i++)
                        {
                            b[i] = ((byte)((a[i] 
                                        + c[i])));
                        }
                        System.Array.Copy(b, c, rowLength);
                        break;
                    case 3:
                        // Average: the first pixel adds half the byte above, and later bytes add
                        // the floor of (left + above) / 2. The operands are ints, so a sum of up
                        // to 510 does not wrap before halving.
                        for (int i = 0; (i < bytesPerPixel); i++)
                        {
                            b[i] = ((byte)((a[i] 
                                        + (c[i] / 2))));
                        }
                        for (int i = bytesPerPixel; (i < rowLength); i++)
                        {
                            b[i] = ((byte)((a[i] 
                                        + ((b[(i - bytesPerPixel)] 
                                        + c[i]) / 2))));
                        }
                        System.Array.Copy(b, c, rowLength);
                        break;
                    case 4:
                        for (int i = 0; (i < bytesPerPixel); i++)
                        {
                            b[i] = ((byte)((a[i] 
                                        + QueueFactory.DeleteSelection(0, c[i], 0))));
                        }
                        for (int i = bytesPerPixel; (i < rowLength); i++)
                        {
                            b[i] = ((byte)((a[i] 
                                        + QueueFactory.DeleteSelection(b[(i - bytesPerPixel)], c[i], c[(i - bytesPerPixel)]))));
                        }
                        System.Array.Copy(b, c, rowLength);
                        break;
                    default:
                        // An unknown filter type also ends decoding here, so no later rows are
                        // written.
                        watch1 = false;
                        break;
                }
                if (watch1)
                {
                    destStream.Write(b, 0, rowLength);
                }
                // A short read means the data ran out; the row just handled has already been
                // written, and the loop ends.
                if ((len < rowLength))
                {
                    watch1 = false;
                }
            }
        }
        
        /// <summary>
        /// Decode ADAM7 interlaced rows: each of the seven sub images is unfiltered
        /// with the PNG row filters and its pixels are placed at their positions.
        /// </summary>
        /// <param name="sourceStream"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="components"></param>
        /// <param name="destStream"></param>
        /// <returns></returns>
        internal static Mivoza.Pdf.Core.PdfBlockStream ListWindow(System.IO.Stream sourceStream, int width, int height, int components, Mivoza.Pdf.Core.PdfBlockStream destStream)
        {
            // components = bytes per pixel for the overall image.
            int[] ovsx = new int[7];
            // number of sub images in x dimension
            int[] tf4 = new int[7];
            // number of sub images in y dimension
            ovsx[0] = (((width - 1) 
                        / 8) 
                        + 1);
            // Each pass width counts columns from the pass's start offset in steps of its stride,
            // as (width - start - 1) / stride + 1, and heights are counted the same way. Example
            // for a 10 by 10 image: widths 2, 1, 3, 2, 5, 5, 10 and heights 2, 2, 1, 3, 2, 5, 5.
            tf4[0] = (((height - 1) 
                        / 8) 
                        + 1);
            ovsx[1] = (((width - 5) 
                        / 8) 
                        + 1);
            tf4[1] = (((height - 1) 
                        / 8) 
                        + 1);
            ovsx[2] = (((width - 1) 
                        / 4) 
                        + 1);
            tf4[2] = (((height - 5) 
                        / 8) 
                        + 1);
            ovsx[3] = (((width - 3) 
                        / 4) 
                        + 1);
            tf4[3] = (((height - 1) 
                        / 4) 
                        + 1);
            ovsx[4] = (((width - 1) 
                        / 2) 
                        + 1);
            tf4[4] = (((height - 3) 
                        / 4) 
                        + 1);
            ovsx[5] = (((width - 2) 
                        / 2) 
                        + 1);
            tf4[5] = (((height - 1) 
                        / 2) 
                        + 1);
            // The seventh pass covers every column of the odd rows.
            ovsx[6] = width;
            tf4[6] = (((height - 2) 
                        / 2) 
                        + 1);
            // decode each subimage
            Mivoza.Pdf.Core.PdfBlockStream temp = new Mivoza.Pdf.Core.PdfBlockStream();
            // First stage: the rows of each pass are unfiltered in order and appended to temp, so
            // temp holds the decoded passes back to back.
            for (int i = 0; (i < 7); i++)
            {
                // Row length in bytes. components is used as bytes per pixel, both for this size
                // and for the left-neighbour distance of the Sub, Average and Paeth filters.
                int slice1 = (ovsx[i] 
                            * components);
                // sub image row length
                byte[] prior = new byte[slice1];
                // Here prior receives the filtered row, cr the reconstructed row and gt the
                // previous reconstructed row. New zeroed arrays for each pass mean every pass's
                // first row sees a zero row above.
                byte[] cr = new byte[slice1];
                byte[] gt = new byte[slice1];
                int j = 0;
                int filter1 = 0;
                while ((j < tf4[i]))
                {
                    // Each row is a filter byte (0-4) followed by slice1 bytes, with the same
                    // filter arithmetic as OpenEmulator.
                    filter1 = sourceStream.ReadByte();
                    // 0-4
                    int len = sourceStream.Read(prior, 0, slice1);
                    ++j;
                    switch (filter1)
                    {
                        case 0:
                            System.Buffer.BlockCopy(prior, 0, cr, 0, slice1);
                            System.Buffer.BlockCopy(cr, 0, gt, 0, slice1);
                            break;
                        case 1:
                            for (int t = 0; (t < components); t++)
                            {
                                cr[t] = prior[t];
                            }
                            for (int t = components; (t < slice1); t++)
                            {
                                cr[t] = ((byte)((prior[t] 
                                            + cr[(t - components)])));
                            }
                            System.Array.Copy(cr, gt, slice1);
                            break;
                        case 2:
                            for (int t = 0; (t < slice1); t++)
                            {
                                cr[t] = ((byte)((prior[t] 
                                            + gt[t])));
                            }
                            System.Array.Copy(cr, gt, slice1);
                            break;
                        case 3:
                            for (int t = 0; (t < components); t++)
                            {
                                cr[t] = ((byte)((prior[t] 
                                            + (gt[t] / 2))));
                            }
                            for (int t = components; (t < slice1); t++)
                            {
                                cr[t] = ((byte)((prior[t] 
                                            + ((cr[(t - components)] 
                                            + gt[t]) / 2))));
                            }
                            System.Array.Copy(cr, gt, slice1);
                            break;
                        case 4:
                            for (int t = 0; (t < components); t++)
                            {
                                cr[t] = ((byte)((prior[t] 
                                            + QueueFactory.DeleteSelection(0, gt[t], 0))));
                            }
                            for (int t = components; (t < slice1); t++)
                            {
                                cr[t] = ((byte)((prior[t] 
                                            + QueueFactory.DeleteSelection(cr[(t - components)], gt[t], gt[(t - components)]))));
                            }
                            System.Array.Copy(cr, gt, slice1);
                            break;
                    }
                    // Each row is appended to temp at its pass's row length, which is the layout
                    // the second stage reads back.
                    temp.Write(cr, 0, slice1);
                }
            }
            // Second stage: temp is read back from the start, one pixel at a time, in the same
            // pass order.
            temp.Position = 0L;
            // The output is sized for the whole image, width * height * components bytes, before
            // pixels are written at computed positions.
            destStream.SetLength((width * height * components));
            byte[] r = new byte[components];
            int xp = 0;
            // actual Column Position
            int yp = 0;
            // actual Row Position
            // restore interleaved sub images
            for (int i = 0; (i < 7); i++)
            {
                for (int j = 0; (j < tf4[i]); j++)
                {
                    for (int t = 0; (t < ovsx[i]); t++)
                    {
                        int len = temp.Read(r, 0, r.Length);
                        // This maps a pass pixel to image coordinates from its column t and row j.
                        // Example: pass 3 with t = 1 and j = 1 lands at x 6, y 4.
                        switch (i)
                        {
                            case 0:
                                xp = (8 * t);
                                yp = (8 * j);
                                break;
                            case 1:
                                xp = ((8 * t) 
                                            + 4);
                                yp = (8 * j);
                                break;
                            case 2:
                                xp = (4 * t);
                                yp = ((8 * j) 
                                            + 4);
                                break;
                            case 3:
                                xp = ((4 * t) 
                                            + 2);
                                yp = (4 * j);
                                break;
                            case 4:
                                xp = (2 * t);
                                yp = ((4 * j) 
                                            + 2);
                                break;
                            case 5:
                                xp = ((2 * t) 
                                            + 1);
                                yp = (2 * j);
                                break;
                            case 6:
                                xp = t;
                                yp = ((2 * j) 
                                            + 1);
                                break;
                        }
                        // The byte offset of pixel (xp, yp) in the row-major image is (yp * width
                        // + xp) * components. Example with width 10 and 3 bytes per pixel: x 6, y
                        // 4 gives (40 + 6) * 3 = 138.
                        destStream.Position = ((int)(((long)((((yp * width) 
                                            + xp) 
                                            * components)))));
                        destStream.Write(r, 0, r.Length);
                    }
                }
            }
            // destStream is returned with its position after the last pixel written, not rewound.
            return destStream;
        }

        /// <summary>
        /// Paeth predictor over the left, above and upper-left bytes. With p = left + up -
        /// upperLeft, pa, pb and pc are the distances of p from left, up and upperLeft; the nearest
        /// one wins, with ties going to left, then up. Example: left 10, up 20, upperLeft 15 give
        /// distances 5, 5 and 0, so 15 is returned.
        /// </summary>
        private static int DeleteSelection(int left, int up, int upperLeft)
        {
            // This p equals the usual estimate minus upperLeft, so its absolute value is already
            // the distance to upperLeft.
            int p = ((up - upperLeft) 
                        + (left - upperLeft));
            int pa = ((up - upperLeft) 
                        < 0 
                        ? (upperLeft 
                        - up) 
                        : (up 
                        - upperLeft));
            int pb = ((left 
                        - upperLeft) 
                        < 0 
                        ? (upperLeft 
                        - left) 
                        : (left 
                        - upperLeft));
            int pc = (p 
                        < 0 
                        ? -p 
                        : p);
            if (((pa 
                        > pb) 
                        || (pa 
                        > pc)))
            {
                if ((pb 
                            > pc))
                {
                    return upperLeft;
                }
                else
                {
                    return up;
                }
            }
            else
            {
                return left;
            }
        }
    }
    
    internal static class Control
    {
        /// <summary>
        /// Entry n equals 2^n - 1, the value with the lowest n bits set, for n from 0 to 16.
        /// </summary>
        internal static readonly int[] idLength = new int[] { 0, 1, 3, 7, 15, 31, 63, 127, 255, 511, 1023, 2047, 4095, 8191, 16383, 32767, 65535 };
    }
}
