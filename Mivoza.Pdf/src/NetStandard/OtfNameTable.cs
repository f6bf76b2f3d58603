using System;
using Mivoza.Pdf.Graphics.Fonts.Otf;

namespace Mivoza.Pdf.NetStandard
{
    /// <summary>
    /// Represents name table.
    /// </summary>
    internal class OtfNameTable : OtfTable
    {
        /// <summary>
        /// Latin font family.
        /// </summary>
        private string latinFontFamily;

        /// <summary>
        /// Cjk font family.
        /// </summary>
        private string cjkFontFamily;

        /// <summary>
        /// Name table format.
        /// </summary>
        private ushort format;

        /// <summary>
        /// Records count.
        /// </summary>
        private ushort count;

        /// <summary>
        /// Offset of the string storage.
        /// </summary>
        private ushort stringOffset;

        /// <summary>
        /// Records.
        /// </summary>
        private OtfNameRecord[] records;

        /// <summary>
        /// Initializes a new instance of the <see cref="OtfNameTable"/> class.
        /// </summary>
        internal OtfNameTable()
        {
            // 'name'
            tag = 0x6E616D65;
            // Both names start as the sentinel, so Read can tell a found value from a missing one.
            latinFontFamily = cNotknown;
            cjkFontFamily = cNotknown;
        }

        /// <summary>
        /// Returns Latin Font Family.
        /// </summary>
        internal string LatinFontFamily
        {
            get { return latinFontFamily; }
            set { latinFontFamily = value; }
        }

        /// <summary>
        /// Returns CJK Font Family.
        /// </summary>
        internal string CjkFontFamily
        {
            get { return cjkFontFamily; }
            set { cjkFontFamily = value; }
        }

        /// <summary>
        /// Returns name table format.
        /// </summary>
        internal ushort Format
        {
            get { return format; }
            set { format = value; }
        }

        /// <summary>
        /// Returns records count.
        /// </summary>
        internal ushort Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// Returns offset of the string storage.
        /// </summary>
        internal ushort StringOffset
        {
            get { return stringOffset; }
            set { stringOffset = value; }
        }

        /// <summary>
        /// Returns records.
        /// </summary>
        internal OtfNameRecord[] Records
        {
            get { return records; }
            set { records = value; }
        }

        /// <summary>
        /// This sentinel marks a name not yet found. The comparisons are ordinary string equality,
        /// so a font whose real name is "Unknown" would be treated as missing.
        /// </summary>
        private const string cNotknown = "Unknown";

        /// <summary>
        /// Reads a stream as name table.
        /// </summary>
        /// <param name="stream">Stream to read.</param>
        /// <param name="offset">Stream Offset</param>
        /// <returns>Read value.</returns>
        internal static OtfNameTable Read(System.IO.Stream stream, uint offset)
        {
            long starting = stream.Position;
            OtfNameTable result = new OtfNameTable();

            // An offset of zero skips the length check, and IsValid keeps its default.
            if (offset > 0)
            {
                result.IsValid = starting + offset <= stream.Length;
            }

            // Header fields are read in file order: format, count, then stringOffset. The stream
            // must be positioned at the table start.
            result.format = DisposeBitmap(stream, ref result.isValid);
            result.count = DisposeBitmap(stream, ref result.isValid);
            result.stringOffset = DisposeBitmap(stream, ref result.isValid);

            // A count of zero gives an empty array, and both names stay "Unknown".
            result.records = new OtfNameRecord[result.count];

            // Records follow the header back to back. Each read advances the stream by six 16-bit
            // fields.
            for (int i = 0; i < result.count; i++)
            {
                result.records[i] = OtfNameRecord.Read(stream, 0);
            }

            for (int i = 0; i < result.count; i++)
            {
                int platform = result.records[i].PlatformId;
                ushort family = result.records[i].NameId;
                int length = result.records[i].Length;
                int offset1 = result.records[i].Offset;

                // Each record's offset is relative to the string storage, which begins
                // stringOffset bytes after the table start. For example, a table at 1000 with
                // stringOffset 62 and a record offset 10 reads from 1072.
                long cursor = stream.Seek(starting + result.stringOffset + offset1, System.IO.SeekOrigin.Begin);

                byte[] data = new byte[length];

                int count = stream.Read(data, 0, length);

                // Platforms 0 and 3 store UTF-16 big-endian text, so they are decoded that way
                // only when the byte length is even. Odd lengths and other platforms go through
                // the single-byte decoder.
                string text = (platform == 0 || platform == 3) && (length % 2 == 0) ? System.Text.Encoding.BigEndianUnicode.GetString(data, 0, data.Length) : WinAnsiEncoding.DeployMenuItem.DisconnectServer(data, 0, data.Length);

                // Name ID 1 is the family name. It is stored in cjkFontFamily, and only the first
                // such record is kept.
                if (family == 1)
                {
                    if (result.cjkFontFamily == cNotknown)
                    {
                        result.cjkFontFamily = text;
                    }
                }

                // Name ID 6 is the PostScript name. It is stored in latinFontFamily, and only the
                // first such record is kept.
                if (family == 6)
                {
                    if (result.latinFontFamily == cNotknown)
                    {
                        result.latinFontFamily = text;
                    }
                }

                // Stop scanning once both names are found. A later record cannot replace an
                // earlier one, so more reading would change nothing.
                if (result.cjkFontFamily != cNotknown && result.latinFontFamily != cNotknown)
                {
                    break;
                }
            }

            // If the font has no name ID 6 record, fall back to the family name. If that is also
            // missing, "Unknown" remains.
            if (result.latinFontFamily == cNotknown)
            {
                result.latinFontFamily = result.cjkFontFamily;
            }

            // Spaces are removed because this value is used as the font's identifying name. For
            // example, "Times New Roman" becomes "TimesNewRoman".
            result.latinFontFamily = result.latinFontFamily.Replace(" ", "");

            return result;
        }
    }

    /// <summary>
    /// Represents name record.
    /// </summary>
    internal class OtfNameRecord : OtfTable
    {
        /// <summary>
        /// Platform.
        /// </summary>
        private ushort platformId;

        /// <summary>
        /// Platform Specific Encoding.
        /// </summary>
        private ushort encodingId;

        /// <summary>
        /// Language Id.
        /// </summary>
        private ushort languageId;

        /// <summary>
        /// Name Id.
        /// </summary>
        private ushort nameId;

        /// <summary>
        /// String Length
        /// </summary>
        private ushort length;

        /// <summary>
        /// String Offset
        /// </summary>
        private ushort offset;

        /// <summary>
        /// Initializes a new instance of the <see cref="OtfNameRecord"/> class.
        /// </summary>
        internal OtfNameRecord()
        {
        }

        /// <summary>
        /// Returns platform.
        /// </summary>
        internal ushort PlatformId
        {
            get { return platformId; }
            set { platformId = value; }
        }

        /// <summary>
        /// Returns platform specific encoding.
        /// </summary>
        internal ushort EncodingId
        {
            get { return encodingId; }
            set { encodingId = value; }
        }

        /// <summary>
        /// Returns language id.
        /// </summary>
        internal ushort LanguageId
        {
            get { return languageId; }
            set { languageId = value; }
        }

        /// <summary>
        /// Returns name id.
        /// </summary>
        internal ushort NameId
        {
            get { return nameId; }
            set { nameId = value; }
        }

        /// <summary>
        /// Returns string length.
        /// </summary>
        internal ushort Length
        {
            get { return length; }
            set { length = value; }
        }

        /// <summary>
        /// Returns string offset.
        /// </summary>
        internal ushort Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        /// <summary>
        /// Read a stream as name record.
        /// </summary>
        /// <param name="stream">Stream to read.</param>
        /// <param name="streamOffset">Stream Offset</param>
        /// <returns>Read value.</returns>
        internal static OtfNameRecord Read(System.IO.Stream stream, int streamOffset)
        {
            // Reads six consecutive 16-bit fields starting at the current position. It does not
            // seek to the record itself.
            long starting = stream.Position;
            OtfNameRecord result = new OtfNameRecord();

            if (streamOffset > 0)
            {
                result.IsValid = starting + streamOffset <= stream.Length;
            }

            result.platformId = DisposeBitmap(stream, ref result.isValid);
            result.encodingId = DisposeBitmap(stream, ref result.isValid);
            result.languageId = DisposeBitmap(stream, ref result.isValid);
            result.nameId = DisposeBitmap(stream, ref result.isValid);
            result.length = DisposeBitmap(stream, ref result.isValid);
            result.offset = DisposeBitmap(stream, ref result.isValid);

            return result;
        }
    }
}
