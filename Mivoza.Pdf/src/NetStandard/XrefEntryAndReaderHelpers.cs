/*
 * Supports reading and writing PDF data. NetworkManager pairs a stream with its security handler,
 * an array of offsets and a current offset, and XrefEntry records an offset, a generation and a
 * one-character type along with a PdfCosObject attached later. PdfStringHelper turns text into PDF
 * byte strings and back, writes hex strings, parses numbers from raw bytes, and formats and parses
 * PDF and XMP dates using the UTC offset from LocalTimeZone. ReadAheadStream reads a base stream
 * in 64 KiB blocks so byte reads, peeks and line reads are mostly served from memory. WindowStream
 * exposes a fixed-length slice of a base stream, starting where that stream was positioned when
 * the window was built.
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Holds one stream with its id, security handler and flag, plus a mutable offsets array and
    /// current offset. Those two are set through properties after construction, so offsets stays
    /// null until a caller assigns or resizes it.
    /// </summary>
    internal class NetworkManager
    {
        int id;
        Stream stream;

        PdfSecurityHandler securityHandler;
        /// <summary>
        /// Indexed by position, so index n holds the offset recorded for entry n; ResizeOffsets
        /// keeps that index range large enough.
        /// </summary>
        long[] offsets;

        long currentOffset;
        bool flag;
        internal NetworkManager(int id, Stream stream, PdfSecurityHandler securityHandler, bool flag)
        {
            this.id = id;
            this.stream = stream;
            this.flag = flag;
            this.securityHandler = securityHandler;
        }
        internal int Id
        {
            get
            {
                return this.id;
            }
        }
        internal Stream Stream
        {
            get
            {
                return this.stream;
            }
        }
        internal PdfSecurityHandler SecurityHandler
        {
            get
            {
                return this.securityHandler;
            }
            set
            {
                this.securityHandler = value;
            }
        }
        internal long[] Offsets
        {
            get
            {
                return this.offsets;
            }
            set
            {
                this.offsets = value;
            }
        }
        internal long CurrentOffset
        {
            get
            {
                return this.currentOffset;
            }
            set
            {
                this.currentOffset = value;
            }
        }
        internal bool Flag
        {
            get
            {
                return this.flag;
            }
        }
        /// <summary>
        /// Grows or shrinks the array to exactly maxIndex + 1 elements so that maxIndex itself
        /// becomes a valid index. For example, maxIndex 9 gives 10 slots. Array.Resize keeps
        /// existing values, fills new slots with zero, and creates a fresh array when offsets is
        /// null.
        /// </summary>
        internal void ResizeOffsets(long maxIndex)
        {
            Array.Resize(ref this.offsets, (int)(maxIndex + 1L));
        }
    
    }

  
    /// <summary>
    /// One cross-reference record: where an object lives, its generation, a type character, and the
    /// object once it has been loaded.
    /// </summary>
    internal class XrefEntry
    {
        long offset;

        int generation;
        char entryType;

        PdfCosObject cosObject;
        internal XrefEntry(long offset, int generation, char entryType)
        {
            this.offset = offset;
            this.generation = generation;
            this.entryType = entryType;
        }

        /// <summary>
        /// Copies the three values and the CosObject reference, so the copy and the source point to
        /// the same PdfCosObject instance.
        /// </summary>
        internal XrefEntry(XrefEntry other)
        {
            this.offset = other.offset;
            this.generation = other.generation;
            this.entryType = other.entryType;
            this.cosObject = other.CosObject;
        }
        internal long Offset
        {
            get
            {
                return this.offset;
            }
        }
        internal int Generation
        {
            get
            {
                return this.generation;
            }
        }
        internal char EntryType
        {
            get
            {
                return this.entryType;
            }
        }
        internal PdfCosObject CosObject
        {
            get
            {
                return this.cosObject;
            }
            set
            {
                this.cosObject = value;
            }
        }
    }

    internal class PdfStringHelper
    {
        /// <summary>
        /// Returns null for null text. When PdfEncoding.PrintLine accepts the text, the result is
        /// the FE FF byte-order mark followed by UTF-16 big-endian code units, which is two bytes
        /// per char plus two. For example, "A" becomes FE FF 00 41. Otherwise the text goes through
        /// the WinAnsi codec, one byte per character.
        /// </summary>
        internal static byte[] EncodeText(string text)
        {
            byte[] returnValue = null;

            if (text != null)
            {
                if (PdfEncoding.PrintLine(text))
                {
                    returnValue = new byte[text.Length * 2 + 2];
                    returnValue[0] = 0xFE;
                    returnValue[1] = 0xFF;
                    UnicodeEncoding.BigEndianUnicode.GetBytes(text, 0, text.Length, returnValue, 2);
                }
                else
                {
                    returnValue = WinAnsiTextCodec.Instance.GetBytes(text);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reverses EncodeText for a slice of data. Null data or a count of zero or less yields an
        /// empty string.
        /// </summary>
        internal static string DecodeText(byte[] data, int offset, int count)
        {
            if (data != null)
            {
                if (count > 0)
                {
                    // The byte-order-mark check runs only when the slice lies fully inside data. A
                    // slice that runs past the end goes straight to the WinAnsi codec.
                    if (data.Length >= offset + count)
                    {
                        if (offset + 1 < data.Length)
                        {
                            // FE FF marks UTF-16 big-endian and FF FE marks little-endian. The two
                            // mark bytes are skipped, so count - 2 bytes are decoded.
                            if (data[offset] == 0xFE && data[offset + 1] == 0xFF)
                            {
                                return UnicodeEncoding.BigEndianUnicode.GetString(data, offset + 2, count - 2);
                            }
                            else if (data[offset] == 0xFF && data[offset + 1] == 0xFE)
                            {
                                return UnicodeEncoding.Unicode.GetString(data, offset + 2, count - 2);
                            }
                        }

                        return WinAnsiTextCodec.Instance.GetString(data, offset, count);
                    }
                    else
                    {
                        return WinAnsiTextCodec.Instance.GetString(data, offset, count);
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Writes a PDF hex string: the bytes as uppercase two-digit hex between angle brackets.
        /// For example, bytes 0A FF give "&lt;0AFF&gt;", and null or empty data gives "&lt;&gt;".
        /// </summary>
        internal static string ToHexString(byte[] data)
        {
            var returnValue = new StringBuilder();
            StringBuilder temp = returnValue.Append("<");

            if (data != null)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    StringBuilder temp1 = returnValue.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}", data[i]);
                }
            }

            returnValue.Append(">");


            return returnValue.ToString();
        }

        /// <summary>
        /// Parses an ASCII decimal number by scanning the bytes from right to left. Each digit adds
        /// its value times the current place value, a period divides what has been gathered by that
        /// place value and restarts it at one, and a minus sign negates what has been gathered. LF,
        /// CR, space and any other byte are skipped. For example, "-12.5" goes 5, then 0.5 at the
        /// period, then 2.5, then 12.5, then -12.5.
        /// </summary>
        internal static double ParseNumber(byte[] data, int offset, int count)
        {
            double returnValue = 0;
            double denominator = 1;

            // The right-to-left order is what lets the fractional digits be scaled at the period
            // without knowing how many there are in advance.
            for (int j = offset + count - 1; j >= offset; --j)
            {
                switch (data[j])
                {
                    case 0xA:
                        {
                            break;
                        }
                    case 0xD:
                        {
                            break;
                        }

                    case 0x20:
                        {
                            break;
                        }
                    case 0x2E:
                        {
                            returnValue /= denominator;
                            denominator = 1;
                            break;
                        }
                    case 0x2D:
                        {
                            returnValue = -returnValue;
                            break;
                        }
                    case 0x30:
                    case 0x31:
                    case 0x32:
                    case 0x33:
                    case 0x34:
                    case 0x35:
                    case 0x36:
                    case 0x37:
                    case 0x38:
                    case 0x39:
                        {
                            returnValue += (data[j] - 0x30) * denominator;
                            denominator *= 10;

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Produces an XMP-style timestamp such as yyyy-MM-ddTHH:mm:ss+HH:mm. DateTime.MinValue
        /// stands for "no date" and is replaced by the current local time.
        /// </summary>
        internal static string FormatXmpDate(DateTime date)
        {
            if (date == DateTime.MinValue)
            {
                date = DateTime.Now;
            }

            string returnValue = date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

            TimeSpan zone = LocalTimeZone.GetUtcOffset(date);

            // The sign comes from Ticks rather than Hours because an offset such as minus thirty
            // minutes has Hours equal to 0. Here Ticks is negative, so the result is "-00:30".
            // Hours and minutes are then written as absolute values.
            string sign = zone.Ticks < 0 ? "-" : "+";
            int hours = zone.Hours < 0 ? -zone.Hours : zone.Hours;
            int minutes = zone.Minutes < 0 ? -zone.Minutes : zone.Minutes;

            returnValue = returnValue + sign + hours.ToString("00", CultureInfo.InvariantCulture) + ":" + minutes.ToString("00", CultureInfo.InvariantCulture);
            return returnValue;
        }

        /// <summary>
        /// Same logic as FormatXmpDate but in PDF date syntax: "D:" plus yyyyMMddHHmmss, then the
        /// sign, hours, an apostrophe, minutes and a closing apostrophe.
        /// </summary>
        internal static string FormatPdfDate(DateTime date)
        {
            if (date == DateTime.MinValue)
            {
                date = DateTime.Now;
            }

            string returnValue = "D:" + date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);

            TimeSpan zone = LocalTimeZone.GetUtcOffset(date);

            string sign = zone.Ticks < 0 ? "-" : "+";
            int hours = zone.Hours < 0 ? -zone.Hours : zone.Hours;
            int minutes = zone.Minutes < 0 ? -zone.Minutes : zone.Minutes;

            returnValue = returnValue + sign + hours.ToString("00", CultureInfo.InvariantCulture) + "'" + minutes.ToString("00", CultureInfo.InvariantCulture) + "'";
            return returnValue;
        }

        /// <summary>
        /// Parses a PDF date back to local time. It returns DateTime.MinValue for null, an empty
        /// string, or a date part that does not match yyyyMMddHHmmss exactly.
        /// </summary>
        internal static DateTime ParsePdfDate(string text)
        {
            DateTime returnValue = DateTime.MinValue;
            if (text != "")
            {
                if (text != null)
                {
                    if (text.StartsWith("D:"))
                    {
                        text = text.Substring(2);
                    }

                    int ind = -1;
                    // The first '+', '-' or 'Z' starts the time-zone suffix, so the date part must
                    // not contain any of these characters.
                    ind = text.IndexOfAny(new char[] { '+', '-', 'Z' });
                    string tz = "";
                    if (ind != -1)
                    {
                        tz = text.Substring(ind);
                        text = text.Substring(0, ind);
                    }
                    int sign = 1;
                    if (tz.Length > 0)
                    {
                        if (!tz.StartsWith("Z"))
                        {
                            if (tz.StartsWith("-"))
                            {
                                sign = -1;
                            }

                            // Drops the sign and apostrophes, so a suffix of +05'30' becomes
                            // "0530", read as 5 hours and 30 minutes. A 'Z' suffix, or no suffix,
                            // is treated as UTC ("0000").
                            tz = tz.Substring(1);
                            tz = tz.Replace("'", "");
                        }
                        else
                        {
                            tz = "0000";
                        }
                    }
                    else
                    {
                        tz = "0000";
                    }

                    try
                    {
                        // The parsed value is the local clock time written in the string, so
                        // subtracting the signed offset turns it into UTC before ToLocalTime. For
                        // example, 10:00 with +05'30' becomes 04:30 UTC.
                        returnValue = DateTime.ParseExact(text, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        // If the suffix is shorter than four digits, these parses throw after the
                        // date has already been assigned. The catch then returns the date without
                        // any offset adjustment.
                        int hours = sign * System.Int32.Parse(tz.Substring(0, 2));
                        int minutes = sign * System.Int32.Parse(tz.Substring(2, 2));

                        returnValue = returnValue.AddHours(-hours);
                        returnValue = returnValue.AddMinutes(-minutes);
                        returnValue = returnValue.ToLocalTime();
                    }
                    catch
                    {
                    }
                }
            }

            return returnValue;
        }

    }

/// <summary>
/// Serves reads from a 64 KiB block copied from the base stream. bufferStart is the base offset of
/// readBuffer[0], bufferLength is how many bytes that block holds, and bufferPosition is the next
/// unread index within it. Writes go straight to the base stream and do not update readBuffer.
/// </summary>
internal class ReadAheadStream : PdfStream
    {
        Stream baseStream;
        byte[] readBuffer;
        int bufferLength;
        int bufferPosition;
        long bufferStart;
        internal ReadAheadStream(Stream stream)
        {
            this.baseStream = stream;
            this.bufferPosition = 0;
            this.bufferStart = stream.Position;
            // The first block is loaded immediately, so Position, Peek and ReadByte work without a
            // separate fill step.
            this.readBuffer = new byte[65536];
            this.bufferLength = stream.Read(this.readBuffer, 0, this.readBuffer.Length);
        }
        public override long Length
        {
            get
            {
                return this.baseStream.Length;
            }
        }
        public override long Position
        {
            get
            {
                // The logical position can lag behind the base stream's own position, which
                // usually points just past the loaded block.
                return this.bufferStart + this.bufferPosition;
            }
            set
            {
                if (value != this.Position)
                {
                    // Targets inside the loaded block only move bufferPosition. A target before
                    // the block, or at or past its end, seeks the base stream and loads a new
                    // block starting at the target.
                    if (value == this.bufferStart)
                    {
                        bufferPosition = 0;
                    }
                    else if (value < this.bufferStart)
                    {
                        this.baseStream.Position = value;
                        this.bufferStart = this.baseStream.Position;
                        this.bufferPosition = 0;
                        this.bufferLength = this.baseStream.Read(this.readBuffer, 0, this.readBuffer.Length);
                    }
                    else if (value - this.bufferStart < bufferLength)
                    {
                        bufferPosition = (int)(value - this.bufferStart);
                    }
                    else
                    {
                        this.baseStream.Position = value;
                        this.bufferStart = this.baseStream.Position;
                        this.bufferPosition = 0;
                        this.bufferLength = this.baseStream.Read(this.readBuffer, 0, this.readBuffer.Length);
                    }
                }
            }
        }
        public override bool CanRead
        {
            get
            {
                return baseStream.CanRead;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return this.baseStream.CanWrite;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return this.baseStream.CanSeek;
            }
        }
        /// <summary>
        /// Copies what is left in the block first, then reads the rest directly from the base
        /// stream into the caller's array. After either a direct read or an exactly exhausted
        /// block, it loads a fresh block starting at the base stream's position. For example, with
        /// 6 bytes left and count 10, 6 come from the block and up to 4 from the base stream.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            int returnValue = count < this.bufferLength - this.bufferPosition ? count : this.bufferLength - this.bufferPosition;
            Array.Copy(this.readBuffer, this.bufferPosition, buffer, offset, returnValue);
            this.bufferPosition += returnValue;
            count -= returnValue;
            offset += returnValue;
            bool positionOfBuffer = false;
            if (count > 0)
            {
                returnValue += this.baseStream.Read(buffer, offset, count);
                positionOfBuffer = true;
            }
            else if (this.bufferPosition == this.bufferLength)
            {
                // The base stream may already sit past the block after earlier direct reads or
                // peeks, so it is moved back to the block's end before refilling.
                this.baseStream.Position = this.bufferStart + this.bufferLength;
                positionOfBuffer = true;
            }

            if (positionOfBuffer)
            {
                this.bufferStart = this.baseStream.Position;
                this.bufferPosition = 0;
                this.bufferLength = this.baseStream.Read(this.readBuffer, 0, this.readBuffer.Length);
            }

            return returnValue;
        }
        /// <summary>
        /// When the block is used up, the next block starts right after it. A refill that returns
        /// zero bytes means end of stream, reported as -1.
        /// </summary>
        public override int ReadByte()
        {
            if (this.bufferPosition == this.bufferLength)
            {
                this.bufferStart += this.bufferLength;
                this.baseStream.Position = this.bufferStart;
                this.bufferPosition = 0;
                this.bufferLength = this.baseStream.Read(this.readBuffer, 0, this.readBuffer.Length);
            }

            if (this.bufferPosition < this.bufferLength)
            {
                return readBuffer[bufferPosition++];
            }
            else
            {
                return -1;
            }
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.baseStream.Write(buffer, offset, count);
        }
        public override void WriteByte(byte value)
        {
            this.baseStream.WriteByte(value);
        }
        public override void SetLength(long value)
        {
            this.baseStream.SetLength(value);
        }
        public override void Flush()
        {
            this.baseStream.Flush();
        }
        /// <summary>
        /// Each origin is turned into an absolute target and applied through the Position setter,
        /// so the block logic above decides whether a base seek and refill happen. End is measured
        /// from the base stream's Length.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    this.Position = offset;
                    break;
                case System.IO.SeekOrigin.Current:
                    this.Position += offset;
                    break;
                case System.IO.SeekOrigin.End:
                    this.Position = this.baseStream.Length + offset;
                    break;
            }


            return this.Position;
        }

        /// <summary>
        /// Reads one line into the caller's array, including its terminator of LF, CR LF or a lone
        /// CR, and returns the number of bytes stored. It stops early when the array is full or at
        /// end of stream.
        /// </summary>
        internal int ReadLine(byte[] line)
        {
            int returnValue = 0;

            int temp = 0;
            while (returnValue < line.Length && temp != -1)
            {
                temp = ReadByte();
                if (temp == -1)
                    break;
                line[returnValue] = (byte)temp;
                returnValue++;

                // After a CR, one LF is consumed only if it follows immediately and the array
                // still has room. Otherwise temp is set to LF just to end the loop, and a
                // following LF, if any, stays unread.
                if (temp == 0x0D)
                {
                    temp = Peek();
                    if (temp == 0x0A && returnValue < line.Length)
                    {
                        temp = ReadByte();
                        line[returnValue] = (byte)temp;
                        returnValue++;
                    }
                    else
                    {
                        temp = 0x0A;
                    }
                }

                if (temp == 0x0A)
                {
                    break;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Returns the next byte without advancing. Inside the block it just reads readBuffer. Past
        /// the block it reads one byte from the base stream and restores that stream's position,
        /// leaving the block state untouched.
        /// </summary>
        public override int Peek()
        {
            int returnValue = -1;

            if (this.bufferPosition < this.bufferLength)
            {
                returnValue = this.readBuffer[this.bufferPosition];
            }
            else
            {
                long originalStreamPosition = this.baseStream.Position;
                returnValue = this.baseStream.ReadByte();
                if (returnValue != -1)
                {
                    this.baseStream.Position = originalStreamPosition;
                }
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Presents length bytes of the base stream, starting at its position when constructed, as a
    /// stream whose positions run from 0 to length. Position and base-stream position are kept in
    /// step, so reads rely on the base stream not being moved by other code in between.
    /// </summary>
    internal class WindowStream : Stream
    {
        Stream baseStream;
        long position;
        long startPosition;
        long length;

        internal WindowStream(Stream stream, long length)
        {
            this.baseStream = stream;
            this.length = length;
            this.position = 0;
            this.startPosition = stream.Position;
        }
        public override long Length
        {
            get { return this.length; }
        }
        public override long Position
        {
            get
            {
                return this.position;
            }
            // A change of position is applied only when the value is below length. In that case
            // the base stream is seeked to the matching absolute offset, startPosition + value.
            set
            {
                if (value != this.Position)
                {
                    if (value < this.length)
                    {
                        position = value;
                        long pos = baseStream.Seek(startPosition + position, SeekOrigin.Begin);
                    }
                }
            }
        }
        public override bool CanRead
        {
            get
            {
                return this.baseStream.CanRead;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return this.baseStream.CanWrite;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return this.baseStream.CanSeek;
            }
        }
        /// <summary>
        /// Clamps count to the bytes left in the window, so a read never crosses its end. Position
        /// advances by the number of bytes the base stream actually returned.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.position + count > this.length)
            {
                count = (int)(this.length - this.position);
            }

            int returnValue = this.baseStream.Read(buffer, offset, count);
            this.position += returnValue;
            return returnValue;
        }
        /// <summary>
        /// Returns -1 once position reaches length, even if the base stream has more data.
        /// </summary>
        public override int ReadByte()
        {
            if (this.position < this.length)
            {
                this.position++;
                return this.baseStream.ReadByte();
            }

            return -1;
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            this.baseStream.Write(buffer, offset, count);
        }
        public override void WriteByte(byte value)
        {
            this.baseStream.WriteByte(value);
        }
        /// <summary>
        /// Only changes the window's length; the base stream's length is left as it is.
        /// </summary>
        public override void SetLength(long value)
        {
            this.length = value;
        }
        public override void Flush()
        {
            this.baseStream.Flush();
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    this.Position = offset;
                    break;
                case System.IO.SeekOrigin.Current:
                    this.Position += offset;
                    break;
                case System.IO.SeekOrigin.End:
                    this.Position = this.length + offset;
                    break;
            }

            return this.Position;
        }

    }
    

    /// <summary>
    /// Supplies the local UTC offset for a given date through TimeZoneInfo.Local, so
    /// daylight-saving differences follow the date passed in rather than the current date.
    /// </summary>
    internal class LocalTimeZone
    {
        internal static TimeSpan GetUtcOffset(DateTime date)
        {
            TimeSpan returnValue = TimeZoneInfo.Local.GetUtcOffset(date);


            return returnValue;
        }


    }


}
