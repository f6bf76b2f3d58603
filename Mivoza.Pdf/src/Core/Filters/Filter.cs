/*
 * Decodes PDF stream data through its declared filter chain and holds the individual decoders:
 * run-length, ASCIIHex, ASCII85, Flate, and the TIFF and PNG row predictors, plus Adam7
 * de-interlacing. RebuildControl turns a stream's /Filter and /DecodeParms entries into two
 * index-aligned arrays. For Flate or LZW with parameters, it inserts a separate "/Prediction" step
 * that carries those parameters. UpdateRegistry then runs the steps in order, and each step's
 * output stream becomes the next step's input. BuildBuilder runs every step except the last
 * through UpdateRegistry, then decodes that last step straight into the strips of a
 * PdfImageStream.
 */
using System;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.NetStandard;

namespace Mivoza.Pdf.Core.Filters
{
    /// <summary>
    /// Has no fields, and every member is static, so the methods share no state between calls and
    /// depend only on their arguments.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class Filter
    {
        #region static methods

        /// <summary>
        /// Fills filters and decodeParams so that decodeParams[i] holds the parameters for
        /// filters[i]. Both arrays are filled in place and are the arrays that UpdateRegistry and
        /// BuildBuilder later walk.
        /// </summary>
        internal static void RebuildControl(PdfCosStream stream, PdfCosArray filters, PdfCosArray decodeParams)
        {
            // /Filter may be a single name or an array of names, and /DecodeParms may likewise be
            // a single dictionary or an array; both shapes are flattened into the same array form.
            PdfCosArray filterArray = stream[PdfNames.Filter] as PdfCosArray;

            if (filterArray == null)
            {
                PdfCosName filterName = stream[PdfNames.Filter] as PdfCosName;

                if (filterName != null)
                    filters.Add(filterName);
            }
            else
                filters.AddRange(filterArray);

            PdfCosArray paramsArray = stream[PdfNames.DecodeParms] as PdfCosArray;

            if (paramsArray == null)
            {
                PdfCosDictionary paramsDictionary = stream[PdfNames.DecodeParms] as PdfCosDictionary;

                if (paramsDictionary != null)
                    decodeParams.Add(paramsDictionary);
            }
            else
                decodeParams.AddRange(paramsArray);

            // Appends one null per filter, so decodeParams is at least as long as filters and
            // decodeParams[index] never runs past the end for filters that had no parameters.
            for (int index = 0; index < filters.Length; index++)
                decodeParams.Add(PdfCosNull.FormatNode);

            for (int index = 0; index < filters.Length; index++)
            {
                string name = (filters[index] as PdfCosName).Value;

                // For DCT, the parameter slot holds the stream object itself instead of any
                // /DecodeParms entry, so the DCT step later receives the stream in place of its
                // own parameters.
                if (name == "/DCTDecode" || name == "/DCT")
                    decodeParams[index] = stream;
                else if ((name == "/CCITTFaxDecode") || (name == "/CCF"))
                {
                    // The fax parameter dictionary is changed in place: the stream's /Height value
                    // is copied into it so the fax decoder can use the image height.
                    PdfCosDictionary faxParams = decodeParams[index] as PdfCosDictionary;

                    if (faxParams != null)
                        faxParams[PdfNames.Height] = stream[PdfNames.Height];
                }
                else if ((name == "/FlateDecode" || name == "/Fl" || name == "/LZWDecode" || name == "/LZW"))
                {
                    // Predictor parameters are moved off the Flate or LZW entry onto a new
                    // "/Prediction" entry inserted just after it. Example: filters [/FlateDecode]
                    // with params [dict] become filters [/FlateDecode, /Prediction] with params
                    // [null, dict, null]. The loop then sees "/Prediction" at index+1, which
                    // matches none of these branches.
                    PdfCosDictionary predictorParams = decodeParams[index] as PdfCosDictionary;

                    if (predictorParams != null)
                    {
                        decodeParams[index] = PdfCosNull.FormatNode;
                        filters.Insert(index + 1, new PdfCosName("/Prediction"));
                        decodeParams.Insert(index + 1, predictorParams);
                    }
                }
            }
        }

        /// <summary>
        /// Applies every entry of filters in order, starting from input. Each branch replaces
        /// result with the decoded stream, so step N reads what step N-1 produced. Names the switch
        /// does not recognise leave result unchanged. decodeParams must be aligned with filters, as
        /// RebuildControl arranges.
        /// </summary>
        internal static PdfStream UpdateRegistry(PdfStream input, PdfCosArray filters, PdfCosArray decodeParams, bool inlineImage)
        {
            PdfStream result = input;

            for (int index = 0; index < filters.Length; index++)
            {
                // Names are compared in their written form with the leading slash, and both the
                // full name and the inline-image abbreviation are accepted for each filter.
                string filterName = filters[index].ToString();

                if (filterName == "/ASCIIHexDecode" || filterName == "/AHx")
                    result = SearchPartition(result);
                else if (filterName == "/ASCII85Decode" || filterName == "/A85")
                    result = UpdateAspect(result);
                else if (filterName == "/RunLengthDecode" || filterName == "/RL")
                    result = SearchPlugin(result);
                else if (filterName == "/FlateDecode" || filterName == "/Fl")
                    if (inlineImage == true)
                        result = CopyAction(result);
                    else
                        result = SplitControl(result);
                else if (filterName == "/Prediction")
                {
                    // The synthetic "/Prediction" step only runs when its slot holds a dictionary;
                    // otherwise the Flate or LZW output passes through untouched.
                    PdfCosDictionary predictorParams = decodeParams[index] as PdfCosDictionary;

                    if (predictorParams != null)
                        result = SplitQueue(result, predictorParams);
                }
                else if (filterName == "/CCITTFaxDecode" || filterName == "/CCF")
                {
                    var faxFilter = new CcittFaxDecoder(decodeParams[index] as PdfCosDictionary);

                    result = faxFilter.Decode(result);
                }
                else if (filterName == "/JBIG2Decode" || filterName == "/JBIG2")
                    try
                    {
                        // If JBIG2 decoding throws, the stream being decoded is truncated to zero
                        // length, so later steps and callers see empty data rather than an
                        // exception.
                        var jbig2Filter = new Jbig2Filter(decodeParams[index] as PdfCosDictionary);

                        result = jbig2Filter.Decode(result);
                    }
                    catch
                    {
                        result.SetLength(0);
                    }

                else if (filterName == "/DCTDecode" || filterName == "/DCT")
                {
                    // For inline images PartialDecode is switched on; the same flag also selects
                    // CopyAction over SplitControl for Flate.
                    var dctFilter = new DctDecodeFilter(decodeParams[index] as PdfCosDictionary) { PartialDecode = inlineImage };

                    var decoded = dctFilter.Decode(result, false, true);

                    result = decoded;
                }
                else if (filterName == "/JPXDecode" || filterName == "/JPX")
                    try
                    {
                        // If JPX decoding throws, result keeps the undecoded input. The two values
                        // returned by reference are discarded here; BuildBuilder is the path that
                        // passes them on to its caller.
                        int firstValue = 0;
                        int secondValue = 0;

                        var jpxFilter = new SelectionSettings();

                        result = jpxFilter.UpdateRegistry(result, false, ref firstValue, ref secondValue);
                    }
                    catch
                    {
                    }
                else if (filterName == "/LZWDecode" || filterName == "/LZW")
                {
                    // BeginDecode is called before the try, so only a failure inside PublishServer
                    // is swallowed, and it leaves result as the stream from before this step.
                    var lzwFilter = new LzwFilter(decodeParams[index] as PdfCosDictionary);

                    lzwFilter.BeginDecode();

                    try
                    {
                        result = lzwFilter.PublishServer(result);
                    }
                    catch
                    {
                    }
                }
            }

            // The output is rewound only when at least one filter ran; with an empty filter list
            // the caller's own stream comes back at whatever position it already had.
            if (result != null)
                if (filters.Length > 0)
                    result.Position = 0;

            return result;
        }

        /// <summary>
        /// Decodes all filters but the last through UpdateRegistry, then decodes the last one
        /// directly into the strips of a new PdfImageStream. The caller's filters array loses its
        /// last entry. decodeParams is not shortened, but UpdateRegistry walks only filters.Length
        /// entries, so the final parameter slot is read here alone.
        /// </summary>
        internal static PdfImageStream BuildBuilder(PdfStream input, PdfCosArray filters, PdfCosArray decodeParams, bool decodeImages, bool inlineImage, bool jpxFlag, int imageLength, ref int jpxInfo, ref int stripCount)
        {
            int lastIndex = filters.Length - 1;

            // "/None" stands for an empty filter list, which selects the plain-copy branch further
            // down.
            PdfCosName lastFilter = new PdfCosName("/None");

            PdfCosDictionary lastParams = null;

            if (lastIndex >= 0)
            {
                lastFilter = filters[lastIndex] as PdfCosName;

                lastParams = decodeParams[lastIndex] as PdfCosDictionary;

                filters.RemoveAt(lastIndex);
            }

            // Decodes every filter but the last, because the last one was already removed from
            // filters.
            PdfStream decoded = UpdateRegistry(input, filters, decodeParams, inlineImage);

            string filterName = lastFilter.ToString();

            PdfImageStream image;

            // When image decoding is off and the last filter is DCT or JPX, the compressed bytes
            // are copied as they are into a single strip sized to the decoded length, so the
            // caller gets the encoded image data.
            if (((filterName == "/DCTDecode") || (filterName == "/DCT") || (filterName == "/JPXDecode") || (filterName == "/JPX")) && decodeImages == false)
            {
                image = new PdfImageStream((int)decoded.Length, 1);

                for (int index = 0; index < image.Strips.Length; index++)
                    decoded.Read(image.Strips[index], 0, image.Strips[index].Length);
            }
            else
            {
                // Otherwise the image is sized from the caller's imageLength and stripCount, and
                // the last filter writes into it. The run-length decoder uses that preset length
                // as an upper bound for literal runs.
                image = new PdfImageStream(imageLength, stripCount);

                if (filterName == "/None")
                    for (int index = 0; index < image.Strips.Length; index++)
                        decoded.Read(image.Strips[index], 0, image.Strips[index].Length);
                else if (filterName == "/ASCIIHexDecode" || filterName == "/AHx")
                    SearchPartition(decoded, image);
                else if (filterName == "/ASCII85Decode" || filterName == "/A85")
                    UpdateAspect(decoded, image);
                else if (filterName == "/RunLengthDecode" || filterName == "/RL")
                    SearchPlugin(decoded, image);
                else if (filterName == "/FlateDecode" || filterName == "/Fl")
                    if (inlineImage == true)
                        CopyAction(decoded, image);
                    else
                        SplitControl(decoded, image);
                else if (filterName == "/Prediction")
                {
                    if (lastParams != null)
                        SplitQueue(decoded, lastParams, image);
                }
                else if (filterName == "/CCITTFaxDecode" || filterName == "/CCF")
                {
                    var faxFilter = new CcittFaxDecoder(lastParams);

                    faxFilter.Decode(decoded, image);
                }
                else if (filterName == "/JBIG2Decode" || filterName == "/JBIG2")
                {
                    try
                    {
                        var jbig2Filter = new Jbig2Filter(lastParams);

                        jbig2Filter.Decode(decoded, image);
                    }
                    catch
                    {
                        // A JBIG2 failure empties the image instead of propagating the exception.
                        image.SetLength(0);
                    }
                }
                else if (filterName == "/DCTDecode" || filterName == "/DCT")
                {
                    var dctFilter = new DctDecodeFilter(lastParams) { PartialDecode = inlineImage };

                    dctFilter.Decode(decoded, image, false, true);
                }
                else if (filterName == "/JPXDecode" || filterName == "/JPX")
                    try
                    {
                        var jpxFilter = new SelectionSettings();

                        // Only the JPX path forwards jpxFlag and the two by-reference counters, so
                        // jpxInfo and stripCount can change only when the last filter is JPX.
                        jpxFilter.UpdateRegistry(decoded, image, jpxFlag, ref jpxInfo, ref stripCount);
                    }
                    catch
                    {
                    }
                else if (filterName == "/LZWDecode" || filterName == "/LZW")
                {
                    var lzwFilter = new LzwFilter(lastParams);

                    lzwFilter.BeginDecode();

                    try
                    {
                        lzwFilter.Decode(decoded, image);
                    }
                    catch
                    {
                    }
                }
            }

            // Whichever branch ran, the image is handed back rewound.
            image.Position = 0;

            return image;
        }

        /// <summary>
        /// Run-length decoding into a new block stream; the overload below does the work and
        /// rewinds the output.
        /// </summary>
        internal static PdfBlockStream SearchPlugin(Stream input)
        {
            PdfBlockStream output = new PdfBlockStream();

            SearchPlugin(input, output);

            return output;
        }

        /// <summary>
        /// Each length byte L selects an action. L below 128 copies the next L+1 bytes literally. L
        /// above 128 repeats the next byte 257-L times. L equal to 128, or end of input, stops
        /// decoding. Example: 02 'a' 'b' 'c' gives "abc", and FE 'x' gives "xxx".
        /// </summary>
        internal static void SearchPlugin(Stream input, PdfStream output)
        {
            byte[] buffer = new byte[128];
            int length = 0;
            int count = 0;
            long limit = -1;
            bool truncated = false;
            // A PdfImageStream is created already sized, so its Length serves as a limit on how
            // much a literal run may write; other streams have no limit (-1).
            var imageStream = output as PdfImageStream;
            if (imageStream != null)
                limit = imageStream.Length;
            while (true)
            {
                length = input.ReadByte();
                if (length == 128 || length == -1)
                {
                    break;
                }
                if (length < 128)
                {
                    // A literal run that would pass the limit is shortened to the space left, and
                    // decoding stops after that run. Repeat runs are not checked against the
                    // limit.
                    if (limit != -1 && length + 1 > limit - output.Position)
                    {
                        length = (int)(limit - output.Position - 1);
                        truncated = true;
                    }
                    // The 128-byte buffer is always large enough, because length+1 is at most 128
                    // here.
                    count = input.Read(buffer, 0, length + 1);
                    output.Write(buffer, 0, count);
                    // A short read means the input ended inside a literal run; the bytes that did
                    // arrive are kept and decoding stops.
                    if (count == length + 1 && !truncated)
                    {
                        continue;
                    }
                    break;
                }
                // A repeat run with no byte after its length byte ends decoding without writing
                // anything.
                count = input.ReadByte();
                if (count == -1)
                {
                    break;
                }
                for (int index = 0; index < 257 - length; index++)
                {
                    output.WriteByte((byte)count);
                }
            }
            output.Position = 0;
        }

        internal static PdfBlockStream SearchPartition(Stream input)
        {
            PdfBlockStream output = new PdfBlockStream();

            SearchPartition(input, output);

            return output;
        }

        /// <summary>
        /// ASCIIHex decoding: pairs of hex digits become one byte each, and whitespace between
        /// digits is skipped. '&gt;' ends the data. If input runs out with one digit left over,
        /// that digit is dropped. Any other character also ends decoding.
        /// </summary>
        internal static void SearchPartition(Stream input, PdfStream output)
        {
            int highNibble = 0;

            int value = 0;

            bool hasHighNibble = false;

            while (true)
            {
                int ch = input.ReadByte();

                if (ch < 0)
                {
                    break;
                }
                if (PdfTokenizer.IsHexDigit(ch))
                {
                    if (!hasHighNibble)
                    {
                        highNibble = PdfTokenizer.HexDigitValue(ch);

                        hasHighNibble = true;
                    }
                    else
                    {
                        value = PdfTokenizer.HexDigitValue(ch);

                        // The first digit supplies the high four bits. Example: "4F" gives 0x4F.
                        value = (highNibble << 4) | value;

                        output.WriteByte((byte)value);

                        hasHighNibble = false;
                    }
                }
                else
                {
                    if (ch == '>')
                    {
                        if (!hasHighNibble)
                        {
                            break;
                        }

                        // An odd digit before '>' is padded with a zero low nibble, so "A>" yields
                        // 0xA0.
                        value = highNibble << 4;

                        output.WriteByte((byte)value);

                        break;
                    }
                    else
                    {
                        // Any other non-whitespace byte stops decoding, keeping the bytes already
                        // written.
                        if (!PdfSyntaxHelper.IsWhitespace(ch))
                        {
                            break;
                        }
                    }
                }
            }
            output.Position = 0;
        }

        internal static PdfBlockStream UpdateAspect(Stream input)
        {
            PdfBlockStream output = new PdfBlockStream();

            UpdateAspect(input, output);

            return output;
        }

        /// <summary>
        /// ASCII85 decoding: characters '!' to 'u' are base-85 digits worth ch-33, and five digits
        /// form one 32-bit group written as four big-endian bytes. 'z' at a group boundary stands
        /// for four zero bytes. "~" ends the data, and any byte after it is consumed without being
        /// checked.
        /// </summary>
        internal static void UpdateAspect(Stream input, PdfStream output)
        {
            int count = 0;

            int value = 0;

            while (true)
            {
                int ch = input.ReadByte();

                if (ch < 0)
                {
                    break;
                }

                if (ch >= '!' && ch <= 'u')
                {
                    if (count == 4)
                    {
                        // The fifth digit completes the group: value is d1*85^4 + d2*85^3 +
                        // d3*85^2 + d4*85 + d5, and its four bytes are written high byte first.
                        value = (value * 85) + (ch - 33);

                        output.WriteByte((byte)((value >> 24) & 0xff));
                        output.WriteByte((byte)((value >> 16) & 0xff));
                        output.WriteByte((byte)((value >> 8) & 0xff));
                        output.WriteByte((byte)(value & 0xff));

                        value = 0;
                        count = 0;
                    }
                    else
                    {
                        value = (value * 85) + (ch - 33);

                        count++;
                    }
                }
                else if (ch == 'z' && count == 0)
                {
                    // 'z' counts only at a group boundary. Inside a group it is outside the digit
                    // range and falls through to the branch that ends decoding.
                    output.WriteByte(0);
                    output.WriteByte(0);
                    output.WriteByte(0);
                    output.WriteByte(0);
                }
                else
                {
                    if (ch == '~')
                    {
                        // The character after '~' is read and dropped. A partial group of c digits
                        // then writes c-1 bytes; a single leftover digit writes nothing.
                        ch = input.ReadByte();

                        switch (count)
                        {
                            case 0:
                                break;

                            case 1:
                                break;

                            case 2:
                                // With two digits, value is scaled to the position of a full group
                                // (85^3 = 614125). 0xFFFFFF is added before the top byte is taken.
                                value = (value * 614125) + 16777215;

                                output.WriteByte((byte)((value >> 24) & 0xff));
                                break;

                            case 3:
                                // With three digits the scale is 85^2 and 0xFFFF is added; the top
                                // two bytes are written.
                                value = (value * 7225) + 65535;

                                output.WriteByte((byte)((value >> 24) & 0xff));
                                output.WriteByte((byte)((value >> 16) & 0xff));
                                break;

                            case 4:
                                // With four digits the scale is 85 and 0xFF is added; the top
                                // three bytes are written.
                                value = (value * 85) + 255;

                                output.WriteByte((byte)((value >> 24) & 0xff));
                                output.WriteByte((byte)((value >> 16) & 0xff));
                                output.WriteByte((byte)((value >> 8) & 0xff));
                                break;
                        }

                        break;
                    }
                    else
                    {
                        // Whitespace is skipped. Any other unexpected byte ends decoding, keeping
                        // the groups already written.
                        if (!PdfSyntaxHelper.IsWhitespace(ch))
                        {
                            break;
                        }
                    }
                }
            }
            output.Position = 0;
        }

        /// <summary>
        /// Pushes all of input through a zlib codec that writes into output, in the given
        /// direction, 4096 bytes at a time. It returns the number of bytes the output gained.
        /// </summary>
        static long RunFlate(Stream input, Stream output, ZlibCodecMode mode)
        {
            // The count is measured from the output's starting position, so output may already
            // hold data when this is called.
            long startPosition = output.Position;

            int bufferSize = 4096;

            byte[] buffer = new byte[bufferSize];

            var flate = new ZlibStreamCodec(output, mode, Mivoza.Pdf.NetStandard.DeflateCompressionLevel.Default);

            // Any exception from the codec is swallowed; whatever reached the output before the
            // failure stays there and is counted.
            try
            {
                int count = input.Read(buffer, 0, bufferSize);

                while (count > 0)
                {
                    flate.ChangePlugin(buffer, 0, count);

                    count = input.Read(buffer, 0, bufferSize);
                }
                flate.JoinSymbol();

                flate.SortConnection();
            }
            catch
            {
            }

            // The output is rewound to 0, not to startPosition, so callers always read from the
            // start of the output.
            long endPosition = output.Position;

            output.Position = 0;
            return endPosition - startPosition;
        }

        internal static PdfBlockStream CopyAction(Stream input)
        {
            PdfBlockStream output = new PdfBlockStream();

            CopyAction(input, output);

            return output;
        }

        /// <summary>
        /// Flate decoding for inline images, which stops as soon as the compressed data ends. The
        /// input is left positioned just past the compressed bytes, so the data after them can
        /// still be read.
        /// </summary>
        static void CopyAction(Stream input, PdfStream output)
        {
            int bufferSize = 4096;

            int remaining = 0;

            byte[] buffer = new byte[bufferSize];

            var flate = new ZlibStreamCodec(output, ZlibCodecMode.Decompress, Mivoza.Pdf.NetStandard.DeflateCompressionLevel.Default);

            int count = input.Read(buffer, 0, bufferSize);

            while (count > 0)
            {
                // A positive return is the number of bytes in this chunk that lie past the end of
                // the compressed data. Stepping input back by that amount un-reads them; this
                // requires a seekable input.
                remaining = flate.ChangePlugin(buffer, 0, count);

                if (remaining > 0)
                {
                    input.Position = input.Position - remaining;

                    break;
                }

                count = input.Read(buffer, 0, bufferSize);
            }

            flate.JoinSymbol();

            flate.SortConnection();

            output.Position = 0;
        }

        /// <summary>
        /// Flate-decodes a whole stream with RunFlate. The byte count is not needed because the
        /// returned stream carries its own length.
        /// </summary>
        internal static PdfBlockStream SplitControl(Stream input)
        {
            PdfBlockStream output = new PdfBlockStream();

            RunFlate(input, output, ZlibCodecMode.Decompress);

            return output;
        }

        /// <summary>
        /// Writes into a caller-supplied stream such as an image. RunFlate leaves that stream
        /// rewound.
        /// </summary>
        internal static void SplitControl(Stream input, PdfStream output)
        {
            long length = RunFlate(input, output, ZlibCodecMode.Decompress);
        }

        /// <summary>
        /// Flate-compresses the whole input into a new block stream, rewinding input first so
        /// earlier reads do not skip data.
        /// </summary>
        internal static PdfBlockStream QuoteResource(Stream input)
        {
            input.Position = 0;

            PdfBlockStream output = new PdfBlockStream();

            long length = RunFlate(input, output, ZlibCodecMode.Compress);

            return output;
        }

        /// <summary>
        /// Public entry point for compression. It rewinds input, and returns the number of
        /// compressed bytes with output left at position 0.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static long FlateEncode(Stream input, Stream output)
        {
            input.Position = 0;

            return RunFlate(input, output, ZlibCodecMode.Compress);
        }

        internal static PdfStream SplitQueue(Stream input, PdfCosDictionary predictorParams)
        {
            PdfBlockStream output = new PdfBlockStream();

            SplitQueue(input, predictorParams, output);

            return output;
        }

        /// <summary>
        /// Undoes a predictor. The row layout comes from /BitsPerComponent, /Colors and /Columns,
        /// and the algorithm from /Predictor. Predictor values other than 0, 1, 2 and 10-15 write
        /// nothing, leaving an empty output at position 0.
        /// </summary>
        internal static void SplitQueue(Stream input, PdfCosDictionary predictorParams, PdfStream output)
        {
            // Each entry is read through InsertDrive, with the second argument as the fallback
            // value; the row geometry built from them is used only when validRow holds.
            int predictor = predictorParams.InsertDrive("/Predictor", 0);

            int bitsPerComponent = predictorParams.InsertDrive("/BitsPerComponent", 8);

            int colors = predictorParams.InsertDrive("/Colors", 1);

            int columns = predictorParams.InsertDrive("/Columns", 1);

            // The row size is computed in long arithmetic and rounded up to whole bytes. Example:
            // 8 bits, 3 colors, 5 columns gives 120 bits, so rowLength is 15 and bytesPerPixel is
            // 3. With 1 bit, 1 color and 10 columns, rowLength is 2 and bytesPerPixel rounds up to
            // 1.
            long rowBits = (long)bitsPerComponent * colors * columns;

            // Zero or negative factors, or a row too large for an int, clear validRow. Only the
            // predictors that need row geometry then throw InvalidDataException.
            bool validRow = bitsPerComponent > 0 && colors > 0 && columns > 0 && (rowBits + 7) / 8 <= int.MaxValue;

            int rowLength = validRow ? (int)((rowBits + 7) / 8) : 0;

            int bytesPerPixel = validRow ? (int)(((long)bitsPerComponent * colors + 7) / 8) : 0;

            switch (predictor)
            {
                // Predictor 0 passes the data through by WriteTo, which only works when input is a
                // PdfBlockStream.
                case 0:

                    (input as PdfBlockStream).WriteTo(output);

                    break;

                // Predictor 1 means no prediction; the data is copied in 64 KB chunks until a read
                // returns nothing.
                case 1:

                    byte[] buffer = new byte[65536];

                    while (true)
                    {
                        int count = input.Read(buffer, 0, buffer.Length);
                        if (count <= 0)
                        {
                            break;
                        }

                        output.Write(buffer, 0, count);
                    }

                    break;

                case 2:

                    if (!validRow)
                        throw new InvalidDataException("Invalid predictor parameters.");

                    ApplyTiffPredictor(input, rowLength, columns, colors, bitsPerComponent, output);

                    break;

                // Values 10-15 all select PNG prediction, because every PNG-predicted row names
                // its own filter type in its leading byte.
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:

                    if (!validRow)
                        throw new InvalidDataException("Invalid predictor parameters.");

                    ApplyPngPredictor(input, rowLength, bytesPerPixel, output);

                    break;
            }

            output.Position = 0;
        }

        /// <summary>
        /// TIFF predictor 2. Each sample is stored as the difference from the previous sample of
        /// the same color in that row. Decoding adds the running sum back, modulo
        /// 2^bitsPerComponent. Example, 8 bits with 1 color: 10, 5, 250 decodes to 10, 15, 9, since
        /// 265 mod 256 is 9.
        /// </summary>
        static void ApplyTiffPredictor(Stream input, int rowLength, int columns, int colors, int bitsPerComponent, PdfStream output)
        {
            byte[] inputRow = new byte[rowLength];

            byte[] outputRow = new byte[rowLength];

            // The array holds one running value per color component, and has at least 16 slots.
            int[] previous = new int[Math.Max(16, colors)];

            for (int component = 0; component < colors; component++)
                previous[component] = 0;

            while (true)
            {
                // Only complete rows are decoded; a trailing partial row is dropped.
                if (input.Read(inputRow, 0, inputRow.Length) < inputRow.Length)
                {
                    break;
                }

                Array.Clear(outputRow, 0, outputRow.Length);

                for (int i = 0; i < columns; i++)
                {
                    for (int j = 0; j < colors; j++)
                    {
                        int value = 0;

                        // bitIndex is the sample's position within the row (column * colors +
                        // color). Each case below turns it into a byte offset and shift, with the
                        // most significant bits first.
                        int bitIndex = (i * colors) + j;

                        // Other bit depths match no case, so value stays 0 and nothing is written,
                        // which leaves those output rows zeroed.
                        switch (bitsPerComponent)
                        {
                            case 1:
                                value = (inputRow[bitIndex >> 3] >> (7 - (bitIndex & 7))) & 1;
                                break;

                            case 2:
                                value = (inputRow[bitIndex >> 2] >> ((3 - (bitIndex & 3)) << 1)) & 3;
                                break;

                            case 4:
                                value = (inputRow[bitIndex >> 1] >> ((1 - (bitIndex & 1)) << 2)) & 15;
                                break;

                            case 8:
                                value = (inputRow[bitIndex]);
                                break;

                            case 16:
                                value = (inputRow[bitIndex * 2] << 8) | inputRow[(bitIndex * 2) + 1];
                                break;
                        }

                        var result = 0;

                        // The modulo wraps the sum into the component's range, so a 4-bit 9 + 9
                        // gives 2.
                        result = (value + previous[j]) % (1 << bitsPerComponent);

                        switch (bitsPerComponent)
                        {
                            case 1:
                                outputRow[bitIndex >> 3] = (byte)(outputRow[bitIndex >> 3] | (result << (7 - (bitIndex & 7))));
                                break;

                            case 2:
                                outputRow[bitIndex >> 2] = (byte)(outputRow[bitIndex >> 2] | (result << (((3 - (bitIndex & 3)) << 1))));
                                break;

                            case 4:
                                outputRow[bitIndex >> 1] = (byte)(outputRow[bitIndex >> 1] | (result << (((1 - (bitIndex & 1)) << 2))));
                                break;

                            case 8:
                                outputRow[bitIndex] = (byte)result;
                                break;

                            case 16:
                                outputRow[bitIndex * 2] = (byte)(result >> 8);
                                outputRow[(bitIndex * 2) + 1] = (byte)result;
                                break;
                        }

                        previous[j] = result;
                    }
                }
                output.Write(outputRow, 0, outputRow.Length);

                // Clearing after every row restarts the running sums, because TIFF prediction
                // never carries across rows.
                Array.Clear(previous, 0, previous.Length);
            }
        }

        /// <summary>
        /// PNG prediction. Each row starts with a filter-type byte followed by rowLength bytes, and
        /// the types are None, Sub, Up, Average and Paeth. previous holds the last decoded row and
        /// starts as zeros, so the first row's "above" bytes are 0.
        /// </summary>
        static void ApplyPngPredictor(Stream input, int rowLength, int bytesPerPixel, PdfStream output)
        {
            byte[] raw = new byte[rowLength];

            byte[] current = new byte[rowLength];

            byte[] previous = new byte[rowLength];

            // Rewinds input, so it must be seekable and positioned at the first row's type byte.
            input.Position = 0;

            int filterType = 0;

            bool running = true;

            while (running == true)
            {
                // End of input gives -1, which lands in the default case and stops decoding
                // without writing another row.
                filterType = input.ReadByte();

                int bytesRead = input.Read(raw, 0, rowLength);

                int index;

                switch (filterType)
                {
                    case 0:
                        Buffer.BlockCopy(raw, 0, current, 0, rowLength);

                        Buffer.BlockCopy(current, 0, previous, 0, rowLength);

                        break;

                    // Sub adds the byte one pixel to the left. Example with bytesPerPixel 1: raw
                    // 10, 5, 3 gives 10, 15, 18.
                    case 1:
                        for (index = 0; index < bytesPerPixel; index++)
                            current[index] = raw[index];

                        for (index = bytesPerPixel; index < rowLength; index++)
                            current[index] = (byte)(raw[index] + current[index - bytesPerPixel]);

                        Array.Copy(current, previous, rowLength);

                        break;

                    case 2:
                        for (index = 0; index < rowLength; index++)
                            current[index] = (byte)(raw[index] + previous[index]);

                        Array.Copy(current, previous, rowLength);

                        break;

                    // Average adds the mean of the left and above bytes. The sum is taken in int
                    // arithmetic, so 200 + 100 halves to 150 rather than wrapping at 256.
                    case 3:
                        for (index = 0; index < bytesPerPixel; index++)
                            current[index] = (byte)(raw[index] + (previous[index] / 2));

                        for (index = bytesPerPixel; index < rowLength; index++)
                            current[index] = (byte)(raw[index] + ((current[index - bytesPerPixel] + previous[index]) / 2));

                        Array.Copy(current, previous, rowLength);

                        break;

                    // Paeth uses 0 for the missing left and upper-left neighbours of the first
                    // pixel, which makes it pick the byte above.
                    case 4:
                        for (index = 0; index < bytesPerPixel; index++)
                            current[index] = (byte)(raw[index] + PaethPredictor(0, previous[index], 0));

                        for (index = bytesPerPixel; index < rowLength; index++)
                            current[index] = (byte)(raw[index] + PaethPredictor(current[index - bytesPerPixel], previous[index], previous[index - bytesPerPixel]));

                        Array.Copy(current, previous, rowLength);

                        break;

                    // An unknown filter type ends decoding, and that row is not written.
                    default:
                        running = false;
                        break;
                }

                if (running == true)
                    output.Write(current, 0, rowLength);

                // A short read means this was the last, incomplete row: it is written once, then
                // decoding stops.
                if (bytesRead < rowLength)
                {
                    running = false;
                }
            }
        }

        /// <summary>
        /// Undoes Adam7 interlacing. First each of the seven passes is un-filtered as its own small
        /// PNG image, with its own row length and a fresh zero "previous" row. Then each pixel is
        /// written to its place in output, which is resized to width * height * bytesPerPixel.
        /// Returns output, positioned after the last pixel written.
        /// </summary>
        internal static PdfBlockStream JoinSymbol(Stream input, int width, int height, int bytesPerPixel, PdfBlockStream output)
        {
            int[] passColumns = new int[7];
            int[] passRows = new int[7];

            // Pixel columns and rows in each pass. Example for a 10x10 image: the passes are 2x2,
            // 1x2, 3x1, 2x3, 5x2, 5x5 and 10x5, which is 100 pixels in total.
            passColumns[0] = ((width - 1) / 8) + 1;
            passRows[0] = (height - 1) / 8 + 1;

            passColumns[1] = (width - 5) / 8 + 1;
            passRows[1] = (height - 1) / 8 + 1;

            passColumns[2] = (width - 1) / 4 + 1;
            passRows[2] = (height - 5) / 8 + 1;

            passColumns[3] = (width - 3) / 4 + 1;
            passRows[3] = (height - 1) / 4 + 1;

            passColumns[4] = (width - 1) / 2 + 1;
            passRows[4] = (height - 3) / 4 + 1;

            passColumns[5] = (width - 2) / 2 + 1;
            passRows[5] = (height - 1) / 2 + 1;

            passColumns[6] = width;
            passRows[6] = (height - 2) / 2 + 1;

            int pass;

            PdfBlockStream decodedRows = new PdfBlockStream();

            for (pass = 0; pass < 7; pass++)
            {
                int row, filterType, index, rowLength;

                byte[] raw;

                byte[] current;

                byte[] previous;

                // Row length is in whole pixels, so this path expects bytesPerPixel of at least 1.
                rowLength = passColumns[pass] * bytesPerPixel;

                raw = new byte[rowLength];

                current = new byte[rowLength];

                previous = new byte[rowLength];

                row = 0;

                filterType = 0;

                while (row < passRows[pass])
                {
                    // Unlike ApplyPngPredictor, an unknown filter type here leaves current
                    // unchanged from the previous row and still writes it.
                    filterType = input.ReadByte();

                    input.Read(raw, 0, rowLength);

                    row++;

                    switch (filterType)
                    {
                        case 0:
                            Buffer.BlockCopy(raw, 0, current, 0, rowLength);

                            Buffer.BlockCopy(current, 0, previous, 0, rowLength);

                            break;
                        case 1:
                            for (index = 0; index < bytesPerPixel; index++)
                                current[index] = raw[index];

                            for (index = bytesPerPixel; index < rowLength; index++)
                                current[index] = (byte)(raw[index] + current[index - bytesPerPixel]);

                            Array.Copy(current, previous, rowLength);

                            break;

                        case 2:
                            for (index = 0; index < rowLength; index++)
                                current[index] = (byte)(raw[index] + previous[index]);

                            Array.Copy(current, previous, rowLength);

                            break;

                        case 3:
                            for (index = 0; index < bytesPerPixel; index++)
                                current[index] = (byte)(raw[index] + (previous[index] / 2));

                            for (index = bytesPerPixel; index < rowLength; index++)
                                current[index] = (byte)(raw[index] + ((current[index - bytesPerPixel] + previous[index]) / 2));

                            Array.Copy(current, previous, rowLength);

                            break;

                        case 4:
                            for (index = 0; index < bytesPerPixel; index++)
                                current[index] = (byte)(raw[index] + PaethPredictor(0, previous[index], 0));

                            for (index = bytesPerPixel; index < rowLength; index++)
                                current[index] = (byte)(raw[index] + PaethPredictor(current[index - bytesPerPixel], previous[index], previous[index - bytesPerPixel]));

                            Array.Copy(current, previous, rowLength);

                            break;
                    }
                    // Decoded pass rows are buffered one after another in pass order, which is the
                    // order the placement loop below reads them back.
                    decodedRows.Write(current, 0, rowLength);
                }
            }
            decodedRows.Position = 0;

            // Setting the length first lets the placement loop seek to any pixel.
            output.SetLength(width * height * bytesPerPixel);

            byte[] pixel = new byte[bytesPerPixel];

            int column = 0;

            int targetRow = 0;

            // Adam7 origin and step for each pass, as (column, row): pass 0 (8i, 8r); 1 (8i+4,
            // 8r); 2 (4i, 8r+4); 3 (4i+2, 4r); 4 (2i, 4r+2); 5 (2i+1, 2r); 6 (i, 2r+1).
            for (int passIndex = 0; passIndex < 7; passIndex++)
            {
                for (int rowIndex = 0; rowIndex < passRows[passIndex]; rowIndex++)
                {
                    for (int i = 0; i < passColumns[passIndex]; i++)
                    {
                        decodedRows.Read(pixel, 0, pixel.Length);

                        switch (passIndex)
                        {
                            case 0:
                                column = 8 * i;
                                targetRow = 8 * rowIndex;

                                break;

                            case 1:
                                column = (8 * i) + 4;
                                targetRow = 8 * rowIndex;

                                break;

                            case 2:
                                column = 4 * i;
                                targetRow = (8 * rowIndex) + 4;
                                break;

                            case 3:
                                column = (4 * i) + 2;
                                targetRow = 4 * rowIndex;
                                break;

                            case 4:
                                column = 2 * i;
                                targetRow = (4 * rowIndex) + 2;

                                break;

                            case 5:
                                column = (2 * i) + 1;
                                targetRow = 2 * rowIndex;

                                break;

                            case 6:
                                column = i;
                                targetRow = (2 * rowIndex) + 1;

                                break;
                        }

                        // The byte offset of pixel (column, targetRow) in a row-major image.
                        // Example, width 10 and 3 bytes per pixel: pixel (4, 0) starts at byte 12.
                        output.Position = ((targetRow * width) + column) * bytesPerPixel;

                        output.Write(pixel, 0, pixel.Length);
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// PNG Paeth choice. With p = left + above - upperLeft, it returns whichever of left, above
        /// and upperLeft lies closest to p, preferring left, then above, on ties. Example: left 10,
        /// above 20, upperLeft 15 gives p 15 and distances 5, 5 and 0, so it returns 15.
        /// </summary>
        static int PaethPredictor(int left, int above, int upperLeft)
        {
            // tempZ equals p - left and tempX equals p - above, so the three distances come
            // without computing p itself.
            int tempZ = above - upperLeft;

            int tempX = left - upperLeft;

            int tempY = tempZ + tempX;

            int distanceLeft = tempZ < 0 ? -tempZ : tempZ;

            int distanceAbove = tempX < 0 ? -tempX : tempX;

            int distanceUpperLeft = tempY < 0 ? -tempY : tempY;

            // Left wins only when its distance is no larger than both others; otherwise above wins
            // unless upperLeft is strictly closer.
            if (distanceLeft > distanceAbove || distanceLeft > distanceUpperLeft)
            {
                if (distanceAbove > distanceUpperLeft)
                {
                    return upperLeft;
                }
                return above;
            }
            return left;
        }
        #endregion

    }
}
